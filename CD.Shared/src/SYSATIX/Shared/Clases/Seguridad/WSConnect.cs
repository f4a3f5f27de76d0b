/*
 * Keeps a client WebSocket open to a security server, retrying failed connects and then running
 * one receive loop and one send loop while the socket is open. Outgoing messages wait in the
 * _envios queue; Enviar encrypts each one according to its operation and sends it. Incoming frames
 * are reassembled, stripped of trailing zero bytes, decrypted and handled by ProcesarMensaje. The
 * setup runs in order: HandShake brings an RSA public key, ActualizarSeguridad brings the AES
 * session key, token and session id and queues a ValidarGuid request, and the ValidarGuid reply
 * stores the device id and raises ConnectionChanged(true). When the send loop sees the socket
 * leave the Open state, it reports the disconnection and Reintentar reconnects unless Dispose has
 * run.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos.Seguridad;
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;
using System.Collections.Concurrent;
using System.Data;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Webflow._8;

namespace SYSATIX.Shared.Clases.Seguridad
{
    public class WSConnect : IDisposable
    {
        /// <summary>
        /// Replaced by a new ClientWebSocket on every connection attempt. Both loops read this
        /// field, so they follow whichever socket is current.
        /// </summary>
        ClientWebSocket? _conexion;
        /// <summary>
        /// Null until EstablecerSeguridad runs during HandShake. Encriptar for most operations and
        /// EncriptarDatos with cryptoCOMOnly false both need it.
        /// </summary>
        RSACryptoServiceProvider RSA;
        /// <summary>
        /// Built from the key and token received in ActualizarSeguridad. It protects every
        /// operation except HandShake and ActualizarSeguridad.
        /// </summary>
        Crypto _cryptoCOM;
        /// <summary>
        /// AES built from configured values read through StaticValues.Valor. It protects HandShake
        /// and ActualizarSeguridad, which travel before any session key exists.
        /// </summary>
        public Crypto _cryptoFijo { get; private set; } = new Crypto(Crypto.Tipo.AES, StaticValues.Valor("CD_FIXED_KEY", "<FIXED_KEY_PLACEHOLDER>"), StaticValues.Valor("CD_FIXED_IV", "<FIXED_IV_PLACEHOLDER>"));
        Central _principal;
        /// <summary>
        /// Servidor de seguridad
        /// </summary>
        string _wsServer;
        /// <summary>
        /// Limits each ConnectAsync call through the CancellationTokenSource in Conectar.
        /// </summary>
        int _timeoutSeconds;
        /// <summary>
        /// Intento actual
        /// </summary>
        private int _actualRetry;
        /// <summary>
        /// Once _actualRetry reaches this value after a failure, ConnectionFailedFinal is raised
        /// instead of trying again.
        /// </summary>
        private int _maxRetries = 10;
        //Estado de Conexion
        public bool _conectado { get; private set; }
        /// <summary>
        /// Set by Dispose. Reintentar checks it, so a disposed instance never reconnects.
        /// </summary>
        private bool _cerrado = false;
        /// <summary>
        /// True while the send loop is draining the queue. Dispose reads it from another thread,
        /// which is why it is volatile.
        /// </summary>
        private volatile bool _enviando = false;
        /// Cookies
        private Dictionary<string, string> _cookies;
        //Mensajes
        private ConcurrentQueue<HLogConnect> _logConnect = new();
        /// <summary>
        /// The receive thread, callers of EnviarLogs and ProcesarMensaje enqueue here, and only the
        /// send loop dequeues, so a concurrent queue is needed.
        /// </summary>
        private ConcurrentQueue<HSeguridadMensaje> _envios = new ConcurrentQueue<HSeguridadMensaje>();
        /// <summary>
        /// Pausar Reconectar
        /// Si está activo se espera el término de la pausa; pasado el tiempo límite se libera la conexión
        /// </summary>
        private bool __pausarReconectar = false;
        /// <summary>
        /// The setter first closes the current socket, without awaiting the close and ignoring any
        /// exception, and then stores the flag. The closed socket ends both loops, and Reintentar
        /// then waits while the flag is true.
        /// </summary>
        public bool _pausarReconectar { get { return __pausarReconectar; } set { try { _conexion.CloseAsync(WebSocketCloseStatus.Empty, "Cliente Desconectado", CancellationToken.None); } catch (Exception) { } __pausarReconectar = value; } }
        /// <summary>
        /// Visor when ws connection
        /// </summary>
        GBWSConnect _visor;
        /// <summary>
        /// Reports whether the code runs server-side (the IsWeb field) and persists the validated
        /// device id.
        /// </summary>
        private IFormFactor _formFactor { get; set; }
        /// <summary>
        /// Certificado enum estado
        /// </summary>
        private CertificadoEstados _estadoCertificado = CertificadoEstados.NoIniciado;
        /// <summary>
        /// Raised with true after ValidarGuid completes and with false when the send loop ends.
        /// </summary>
        public event dConnected? ConnectionChanged;
        private event dConnectedFailed? ConnectionFailedFinal;
        public enum CertificadoEstados
        {
            NoIniciado,
            OID,
            Parametros,
            Key,
            Implementado,
        }
        /// <summary>
        /// Nothing connects here; InitConectar must be called. The cookie dictionary is the same
        /// object held by central, not a copy.
        /// </summary>
        public WSConnect(string wsServer, IFormFactor formfactor, Central central, GBWSConnect visor, int timeoutSeconds = 25)
        {
            _wsServer = wsServer;
            _timeoutSeconds = timeoutSeconds;
            _formFactor = formfactor;
            _cookies = central._cookies;
            _principal = central;
            _visor = visor;
        }

        public bool Connected { get { return _conectado; } }

        /// <summary>
        /// Queues the event on the viewer and refreshes it when a viewer exists, then forwards the
        /// same data to the central log.
        /// </summary>
        private void LogConnect(Exception ex, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
        {
            var evento = new HLogEvento(ex, severidad, modulo, operacion, datos, _principal);
            _visor?.LogConnect.Enqueue(evento);
            _visor?.Actualizar();
            _principal.Log(ex, severidad, modulo, operacion, datos);
        }

        public void LogConnect(HLogEvento.EventosTipo tipo, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
        {
            var evento = new HLogEvento(tipo, severidad, modulo, operacion, datos, _principal);
            _visor?.LogConnect.Enqueue(evento);
            _visor?.Actualizar();
            _principal.Log(tipo, severidad, modulo, operacion, datos);
        }

        /// <summary>
        /// Comienza conexión y handshake
        /// </summary>
        public void InitConectar()
        {
            LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Iniciar WSConnect");
            // Starts Conectar on the thread pool and returns at once. The outcome shows up only
            // through ConnectionChanged or ConnectionFailedFinal.
            Task.Run(async () =>
            {
                return Conectar();
            });
        }

        /// <summary>
        /// Servidor de seguridad Conexión
        /// </summary>
        /// <returns></returns>
        private async Task Conectar()
        {
            _conexion = new ClientWebSocket();
            // Counts consecutive failed attempts. It is incremented before each try and reset to 0
            // on success, so each reconnect cycle gets the full budget again.
            _actualRetry++;

            // With the default of 25, the connect attempt is cancelled after 25 seconds and lands
            // in the catch below.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            try
            {
                await _conexion.ConnectAsync(new Uri(_wsServer), cts.Token);
                LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "WebSocket", "Conexión WebSocket");
                _actualRetry = 0; //Reset Reintentos
                // The receive and send loops run on separate threads, and each stops by itself
                // when the socket is no longer Open.
                Task.Run(async () =>
                {
                    return Recibir();
                });
                Task.Run(async () =>
                {
                    return Enviar();
                });
            }
            catch (Exception ex)
            {
                LogConnect(ex, HLogEvento.EventosSeveridad.Critico, "WebSocket", "Conexión WebSocket", new() { $"intento {_actualRetry}" });
                _conexion.Dispose();
                // With _maxRetries at 10, failures 1 to 9 retry immediately through the recursive
                // call, and the tenth raises the final-failure event.
                if (_actualRetry >= _maxRetries)
                {
                    ConnectionFailedFinal?.Invoke(ex, "Error al establecer conexión con servidor de seguridad");
                }
                else
                {
                    await Conectar();
                }
            }
        }

        /// <summary>
        /// Envio de mensaje a cola de salida, para el envio de LOG 
        /// </summary>
        /// <param name="eventos"></param>
        public void EnviarLogs(List<HLogEvento> eventos)
        {
            foreach(var e in eventos)
            {
                // Each event is stamped with the current device id before serialization.
                e.Dispositivo = _principal._dispositivo.Dispositivo;
            }
            // All events travel as one JSON string under "eventos". Encriptar sends EnviarLogs
            // with _cryptoCOM only, so this needs ActualizarSeguridad to have run.
            Dictionary<string, string> datos = new Dictionary<string, string>()
            {
                { "eventos", Newtonsoft.Json.JsonConvert.SerializeObject(eventos) },
            };
            _envios.Enqueue(new HSeguridadMensaje(Operaciones.EnviarLogs, datos));
        }

        /// <summary>
        /// Recepción de mensajes del servidor de seguridad
        /// </summary>
        /// <returns></returns>
        async private Task Recibir()
        {
            // Reads one whole message per pass until the socket leaves the Open state.
            while (_conexion != null && _conexion.State == WebSocketState.Open)
            {
                try
                {
                    // Reads in 40 KB chunks. A longer message is gathered chunk by chunk into ms
                    // until EndOfMessage.
                    byte[] buffer2 = new byte[1024 * 40];
                    var buffer = new ArraySegment<byte>(buffer2);
                    using (var ms = new MemoryStream())
                    {
                        var result = await _conexion.ReceiveAsync(buffer, CancellationToken.None);
                        LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Mensaje recibiendo");
                        ms.Write(buffer.Array, 0, result.Count);
                        while (!result.EndOfMessage)
                        {
                            buffer2 = new byte[1024 * 40];
                            buffer = new ArraySegment<byte>(buffer2);
                            result = await _conexion.ReceiveAsync(buffer, CancellationToken.None);
                            ms.Write(buffer.Array, 0, result.Count);
                        }
                        // Trailing zero bytes are removed before UTF-8 decoding. The payload is an
                        // HSeguridadLite envelope holding the operation and Base64 data.
                        var mensajelite = SerializadorJSON.DeSerializar<HSeguridadLite>(Encoding.UTF8.GetString(Limpiar(ms.ToArray())));
                        if (mensajelite != null)
                        {
                            LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Mensaje recibido", new() { mensajelite._operacion.ToString() });
                            // Decryption and dispatch run on the receive thread, so the next frame
                            // is not read until this one is handled.
                            ProcesarMensaje(Decriptar(mensajelite)!);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as bad JSON or a missing dictionary key, is logged, and
                    // the loop keeps reading while the socket stays open.
                    LogConnect(ex, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Mensaje recibir");
                }
            }
        }

        /// <summary>
        /// Chooses the key by operation, mirroring Encriptar: the fixed key for HandShake and
        /// ActualizarSeguridad, the session key for everything else.
        /// </summary>
        private HSeguridadMensaje? Decriptar(HSeguridadLite mensaje)
        {
            HSeguridadMensaje? msj;
            if (mensaje._operacion == Operaciones.HandShake || mensaje._operacion == Operaciones.ActualizarSeguridad)
            {
                //DesEncriptando con key Fija
                msj = SerializadorJSON.DeSerializar<HSeguridadMensaje>(Encoding.UTF8.GetString(_cryptoFijo.Decriptar(Convert.FromBase64String(mensaje._data), true)));
            }
            else
            {
                //DesEncriptando con key COM
                msj = SerializadorJSON.DeSerializar<HSeguridadMensaje>(Encoding.UTF8.GetString(_cryptoCOM.Decriptar(Convert.FromBase64String(mensaje._data), true)));
            }
            return msj;
        }

        /// <summary>
        /// Returns a copy up to the last non-zero byte and keeps interior zeros. For example,
        /// {7,0,9,0,0} gives pos 2 and returns {7,0,9}; an empty or all-zero array returns an empty
        /// array.
        /// </summary>
        public byte[] Limpiar(byte[] arreglo)
        {
            int pos = Array.FindLastIndex(arreglo, b => b != 0);
            if (pos == -1)
                return Array.Empty<byte>();

            byte[] copia = new byte[pos + 1];
            Array.Copy(arreglo, copia, pos + 1);
            return copia;
        }

        /// <summary>
        /// Todos los mensajes van a pasar por este switch
        /// Toma acción sobre cada uno de ellos segun el correponsal
        /// </summary>
        /// <param name="mensaje"></param>
        private void ProcesarMensaje(HSeguridadMensaje mensaje)
        {
            // Records each inbound message for VerLogs.
            _logConnect.Enqueue(new HLogConnect() { id = mensaje.Id, isEcho = mensaje.IsEcho, operacion = mensaje.Operacion, tipo = HLogConnect.Direccion.In });
            // A key missing from this dictionary throws KeyNotFoundException, which the catch in
            // Recibir logs.
            var datos = SerializadorJSON.DeSerializar<Dictionary<string, string>>(mensaje.JsonData); //Diccionario con datos del mensaje
            Dictionary<string, string> respuesta = new();
            switch (mensaje.Operacion)
            {
                case Operaciones.HandShake: //Coloco clave publica
                    {
                        // "x" carries the RSA public key as XML. The reply reuses the incoming id
                        // and operation so the server can match it.
                        EstablecerSeguridad(datos["x"]);
                        //Envio Respuesta a Mensaje
                        respuesta.Add("x", "true");
                        var msj = new HSeguridadMensaje(mensaje.Id, mensaje.Operacion, SerializadorJSON.Serializar(respuesta));
                        _envios.Enqueue(msj);
                        LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "WebSocket", "HandShake recibido", new() { $"mensajeId:{mensaje.Id}" });
                        
                        break;
                    }
                case Operaciones.ActualizarSeguridad://Usuario Key
                    {
                        // From here on, every operation other than HandShake and
                        // ActualizarSeguridad is encrypted and decrypted with this new key.
                        _cryptoCOM = new Crypto(Crypto.Tipo.AES, datos["Llave"], datos["Token"]);
                        _principal._dispositivo.IdSesion = new Guid(datos["Sesion"]);
                        //Envio Respuesta a Mensaje
                        respuesta.Add("x", "true");
                        var msj = new HSeguridadMensaje(mensaje.Id, mensaje.Operacion, SerializadorJSON.Serializar(respuesta));
                        LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "WebSocket", "Criptografía recibida", new() { $"mensajeId:{mensaje.Id}" });
                        // The acknowledgement is queued before the ValidarGuid request, and the
                        // single send loop keeps queue order on the wire.
                        _envios.Enqueue(msj);
                        respuesta.Clear();
                        //Pedido de GUID o validación de GUID
                        respuesta.Add("Dispositivo", _principal._dispositivo.Dispositivo!.ToString()!);
                        respuesta.Add("HostName", _principal._dispositivo.Hostname!);
                        respuesta.Add("OS", _principal._dispositivo.OS!);
                        respuesta.Add("MAC", _principal._dispositivo.DeviceId!);
                        // "1" when the form factor reports a server-side run, otherwise "0".
                        respuesta.Add("IsWeb", _formFactor.IsServer() ? "1" : "0");

                        var msjSgte = new HSeguridadMensaje(Operaciones.ValidarGuid, SerializadorJSON.Serializar(respuesta));
                        _envios.Enqueue(msjSgte);
                        LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "WebSocket", "Dispositivo enviando");
                        break;
                    }
                case Operaciones.ValidarGuid:
                    {
                        // The device id is stored and persisted before _conectado becomes true, so
                        // ConnectionChanged subscribers already see it.
                        ValidarGUID(new Guid(datos["Dispositivo"]));
                        LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "WebSocket", "Criptografía lista, UI iniciada");
                        _conectado = true;
                        //Conexion Realizada
                        ConnectionChanged?.Invoke(true);
                        break;
                    }
                case Operaciones.KeepAlive:
                    {
                        // KeepAlive is answered with the same id and operation.
                        respuesta.Add("x", "true");

                        var msj = new HSeguridadMensaje(mensaje.Id, mensaje.Operacion, SerializadorJSON.Serializar(respuesta));
                        _envios.Enqueue(msj);
                        break;
                    }
                // Inbound EnviarLogs needs no action beyond the logging below.
                case Operaciones.EnviarLogs:
                    {
                        break;
                    }
            }
            LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Mensaje recibido procesado", new() { $"mensajeId:{mensaje.Id}" });
        }

        /// <summary>
        /// Servidor de seguridad. Envio
        /// </summary>
        /// <returns></returns>
        async private Task Enviar()
        {
            // Polls the queue every 20 ms while the socket is open and sends everything queued on
            // each pass.
            while (_conexion != null && _conexion.State == WebSocketState.Open)
            {
                try
                {
                    while (_envios.Count > 0)
                    {
                        //Obtener Mensaje de Cola
                        _enviando = true;
                        _envios.TryDequeue(out HSeguridadMensaje? mensaje);
                        if (mensaje != null)
                        {
                            //Encriptar Mensaje (dependiendo de que etapa estamos)
                            var enviar = Encriptar(mensaje);
                            _logConnect.Enqueue(new HLogConnect() { id = mensaje.Id, isEcho = mensaje.IsEcho, operacion = mensaje.Operacion, tipo = HLogConnect.Direccion.Out });
                            var buffer = new ArraySegment<byte>(enviar, 0, enviar.Length);
                            // Each message goes out as a single binary frame marked as the end of
                            // the message.
                            await _conexion.SendAsync(buffer, WebSocketMessageType.Binary, true, CancellationToken.None);
                            LogConnect(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Mensaje Enviado", new() { mensaje.Operacion.ToString(), $"mensajeId:{mensaje.Id}" });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed send is logged, and the loop keeps running while the socket stays
                    // open.
                    LogConnect(ex, HLogEvento.EventosSeveridad.Hito, "WebSocket", "Mensaje Enviado");
                }
                _enviando = false;
                Thread.Sleep(20);
            }
            // Reached when the socket is no longer open. The send thread reports the disconnection
            // and then runs the reconnect logic itself.
            _conectado = false;
            ConnectionChanged?.Invoke(false);
            Reintentar();
        }

        /// <summary>
        /// Polls _pausarReconectar once a second. After 1200 polls, about 20 minutes, it disposes
        /// the instance instead of reconnecting.
        /// </summary>
        private void Reintentar()
        {
            int timeOut = 0;
            while(_pausarReconectar)
            {
                timeOut++;
                Thread.Sleep(1000);
                if(timeOut >= 1200)
                {
                    Dispose();
                    return;
                }
            }
            if (!_cerrado)
                InitConectar();
        }

        /// <summary>
        /// Encripta mensaje para enviar a servidor
        /// </summary>
        /// <param name="mensaje"></param>
        /// <returns></returns>
        private byte[] Encriptar(HSeguridadMensaje mensaje)
        {
            // HandShake and ActualizarSeguridad use the fixed key plus RSA, EnviarLogs uses the
            // session key alone, and every other operation uses the session key plus RSA.
            byte[] bMsj;
            switch (mensaje.Operacion)
            {
                case Operaciones.HandShake:
                case Operaciones.ActualizarSeguridad:
                    bMsj = mensaje.ToByte(_cryptoFijo, RSA);
                    break;
                case Operaciones.EnviarLogs:
                    bMsj = mensaje.ToByte(_cryptoCOM);
                    break;
                default:
                    bMsj = mensaje.ToByte(_cryptoCOM, RSA);
                    break;
            }
            //Envio exportando mensaje a lite que solo tiene operación y data.
            return new HSeguridadLite(mensaje.Operacion, Convert.ToBase64String(bMsj)).ToByte();
        }

        #region cifrados

        /// <summary>
        /// When cryptoCOMOnly is true, the text is encrypted with the session key only. Otherwise
        /// the UTF-8 bytes are AES-encrypted, the result is RSA-encrypted with PKCS#1 padding, and
        /// the output is Base64. PKCS#1 accepts at most the key length minus 11 bytes, for example
        /// 245 bytes with a 2048-bit key.
        /// </summary>
        public string EncriptarDatos(string datos, bool cryptoCOMOnly)
        {
            if (cryptoCOMOnly)
            {
                return _cryptoCOM.EncriptarTexto(datos, false);
            }
            else
            {
                var byteDatos = Encoding.UTF8.GetBytes(datos);
                return Convert.ToBase64String(
                            RSA.Encrypt(
                            _cryptoCOM.Encriptar(byteDatos, true),
                            RSAEncryptionPadding.Pkcs1));
            }
        }

        /// <summary>
        /// Uses only the fixed key, so it works before the handshake has finished.
        /// </summary>
        public string EncriptarDatosFijo(string datos)
        {
            return _cryptoFijo.EncriptarTexto(datos, false);
        }

        /// <summary>
        /// Needs _cryptoCOM, which is set only after ActualizarSeguridad.
        /// </summary>
        public string DecriptarDatos(string datos, bool zipeado = true)
        {
            return _cryptoCOM.DecriptarTexto(datos, zipeado);
        }

        #endregion

        #region Pasos de Protección

        /// <summary>
        /// A new provider is loaded from the server's XML key on each HandShake, replacing any
        /// earlier one.
        /// </summary>
        private void EstablecerSeguridad(string x)
        {
            RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(x);
        }

        /// <summary>
        /// Updates the in-memory device record and saves the id through the form factor.
        /// </summary>
        private void ValidarGUID(Guid dispositivo)
        {
            _principal._dispositivo.Dispositivo = dispositivo;
            _formFactor.Save(IFormFactor.SaveTypes.Dispositivo, dispositivo.ToString()!, true);
        }

        #endregion

        public DataTable VerLogs()
        {
            // Builds a DataTable from the inbound and outbound message records collected so far.
            return HLogConnect.ToDataTable(this._logConnect);
        }

        public void Dispose()
        {
            LogConnect(HLogEvento.EventosTipo.Advertencia, HLogEvento.EventosSeveridad.Critico, "WebSocket", "Disposing");
            // Set first so that a send loop ending during disposal does not reconnect through
            // Reintentar.
            _cerrado = true;
            // Lo que queda en cola (como los registros de Flush) sale antes de cerrar la conexión.
            SpinWait.SpinUntil(() => (_envios.IsEmpty && !_enviando) || _conexion?.State != WebSocketState.Open, TimeSpan.FromSeconds(5));
            try
            {
                if (_conexion != null)
                {
                    if (_conexion.State == WebSocketState.Open)
                    {
                        // The close is started but not awaited before the socket is disposed.
                        _conexion.CloseAsync(WebSocketCloseStatus.EndpointUnavailable, "Termino de vida", CancellationToken.None);
                    }
                    _conexion.Dispose();
                }
                // Drops both keys and any unsent messages; exceptions during cleanup are
                // swallowed.
                RSA = null;
                _cryptoCOM = null;
                _envios.Clear();
            }
            catch (Exception)
            {
            }
        }
    }
}
