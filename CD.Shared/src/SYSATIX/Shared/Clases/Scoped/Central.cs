/*
 * Abstract base for the session state shared by the client: user, servers, device, AIS module,
 * websocket connection and logger. Derived classes implement Init, which must assign _wsConnect
 * and _dispositivo before tokens, encryption, decryption or log sending are used. The Log
 * overloads wrap their arguments into an HLogEvento that carries this instance and hand it to
 * Logger, which queues it. Logger later sends events back through EnviarLogs. Dispose flushes
 * pending logs, closes the connection and detaches ManejadorConexion.
 */
using System.Data;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Seguridad;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Clases.Tipos.Seguridad;
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using Webflow._8;

namespace SYSATIX.Shared.Clases.Scoped
{
	public abstract class Central : IPrincipal, IDisposable
    {
        public string _version { get; set; } = "3.0.0.0";
        public HUsuario _usuario { get; set; }
        public HProbes _pruebas { get; set; }
        /// <summary>
        /// False while _wsConnect is unassigned. WSConnected, by contrast, reads _conectado
        /// directly and needs the connection set.
        /// </summary>
        public bool Connected => _wsConnect != null && _wsConnect.Connected;
        public Dictionary<string, string> _cookies { get; set; } = [];
        public AIS _ais { get; set; }
        public HServers _servers { get; set; }
        public HDispositivo _dispositivo { get; set; }
        protected Logger _logger = new();
        protected WSConnect _wsConnect;
        public bool _isPCCapable { get; set; }
        /// <summary>
        /// AES instance used only by GenerarToken. Its key and IV are resolved through
        /// StaticValues.Valor by name.
        /// </summary>
        SYSATIX.Shared.Clases.Seguridad.Crypto _cryptoToken = new(Webflow._8.Crypto.Tipo.AES, StaticValues.Valor("CD_TOKEN_KEY", "YOUR_TOKEN_KEY"), StaticValues.Valor("CD_TOKEN_IV", "YOUR_TOKEN_IV"));
        protected bool _initialized { get; set; } = false;
        /// <summary>
        /// Explicit interface implementation mapping IPrincipal._initialized onto the protected
        /// property.
        /// </summary>
        bool IPrincipal._initialized { get => _initialized; set => _initialized = value; }
        public HApp.App _activeApp { get; set; }


        public Central()
        {
            // Server addresses are resolved once here through StaticValues.Valor.
            _servers = new() 
            { 
                _wsServer = StaticValues.Valor("CD_WS_SERVER", "wss://w.accounting-app.example/Handlers/Connect.ashx"),
                _svcServer = StaticValues.Valor("CD_SVC_SERVER", "https://w.accounting-app.example/Service.svc"),
                _gRPCServer = StaticValues.Valor("CD_GRPC_SERVER", "https://g.accounting-app.example/"),
                _APIServer = StaticValues.Valor("CD_API_SERVER", "https://a.accounting-app.example/"),
            };
        }

        public abstract Task Init(IFormFactor formfactor, NavigationManager navigationManager, GBWSConnect visor);

        public Dictionary<IPrincipal.GlobalPaths, string> _paths { get; set; } = [];
        /// <summary>
        /// Only creates the missing folders. It does not store them in _paths.
        /// </summary>
        public void CrearPaths(Dictionary<IPrincipal.GlobalPaths, string> paths)
        {
            foreach (var path in paths.Values)
            {
                var pathInfo = new DirectoryInfo(path);
                if (!pathInfo.Exists)
                    pathInfo.Create();
            }
        }

        #region Conexions
        public void WSPausarConexion(bool pausar)
        {
            _wsConnect._pausarReconectar = pausar;
        }
        public bool WSConnected()
        {
            return _wsConnect._conectado;
        }
        #endregion
        
        #region Logs
        public void Log(string asignacion, HLogEvento.EventosTipo tipo, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
            => _logger.Log(new(asignacion, tipo, severidad, modulo, operacion, datos ?? new(), this));

        public void Log(HLogEvento.EventosTipo tipo, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
            => _logger.Log(new(tipo, severidad, modulo, operacion, datos ?? new(), this));

        public void Log(string asignacion, Exception ex, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
            => _logger.Log(new(asignacion, ex, severidad, modulo, operacion, datos ?? new(), this));
		public void Log(Exception ex, HLogEvento.EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null)
			=> _logger.Log(new(ex, severidad, modulo, operacion, datos ?? new(), this));
        #endregion
        public void ReConnect()
        {
            _wsConnect.InitConectar();
        }
        public DataTable LogsConnect()
        {
            return _wsConnect.VerLogs();
        }
        public void Flush()
        {
            // The logger is flushed first so RegistrarServer can still send queued events through
            // EnviarLogs before the connection is disposed.
            if (_logger != null)
                _logger.Flush();
            if (_wsConnect != null)
                _wsConnect.Dispose();
        }

        public string GenerarToken()
        {
            // The source is the session id, '|', then the culture-formatted short date, short time
            // and seconds. The token text therefore changes at least once a second.
            var Source = $"{_dispositivo.IdSesion}|{DateTime.Now.ToShortDateString()}{DateTime.Now.ToShortTimeString()}{DateTime.Now.Second}";
            return _cryptoToken.EncriptarTexto(Source, false);
        }
        public string Encriptar(Dictionary<string, string> valores, bool cryptoCOMOnly = false)
        {
            // An existing "dispositivo" entry is kept. Otherwise the caller's dictionary is
            // modified in place. For example, {"ProductoId":"1"} is serialized with a
            // "dispositivo" entry added.
            if (!valores.ContainsKey("dispositivo"))
                valores.Add("dispositivo", _dispositivo.Dispositivo.ToString());
            var _valuesJson = JsonConvert.SerializeObject(valores);

            return _wsConnect.EncriptarDatos(_valuesJson, cryptoCOMOnly);
		}
        public string EncriptarFijo(string valores)
        {
            return _wsConnect.EncriptarDatosFijo(valores);
        }

		public string Decriptar(string encriptedData)
            =>  _wsConnect.DecriptarDatos(encriptedData, true);

        public void EnviarLogs(List<HLogEvento> eventos)
        {
            _wsConnect.EnviarLogs(eventos);
        }

        public event dConnected wsConnectionChanged = null;

        /// <summary>
        /// Relays connection changes from _wsConnect to wsConnectionChanged subscribers. The check
        /// avoids invoking an event that has no subscribers.
        /// </summary>
        public void ManejadorConexion(bool Conectado)
        {
            if (wsConnectionChanged != null)
                wsConnectionChanged(Conectado);
        }
        public void Dispose()
        {
            // Exceptions are swallowed so disposal never throws. Flush disposes _wsConnect before
            // the handler is detached.
            try
            {
                Flush();
                if (_wsConnect != null)
                    _wsConnect.ConnectionChanged -= ManejadorConexion;
            }
            catch (Exception) { }
        }
    }
}
