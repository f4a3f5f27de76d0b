using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Herramientas;

namespace Servidor;

/// <summary>Seguridad de la conexión por WebSocket: saludo, llaves de sesión y dispositivo.</summary>
public partial class ServidorLocal
{
    private async Task Conectar(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        var sesion = new Sesion { Socket = socket };
        _sesiones[sesion.Id] = sesion;
        await Enviar(sesion, Operaciones.HandShake, new() { ["x"] = _rsa.ToXmlString(false) });
        var buffer = new byte[64 * 1024];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var ms = new MemoryStream();
                WebSocketReceiveResult recibido;
                do
                {
                    recibido = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    ms.Write(buffer, 0, recibido.Count);
                } while (!recibido.EndOfMessage);
                if (recibido.MessageType == WebSocketMessageType.Close)
                    break;
                var lite = SerializadorJSON.DeSerializar<HSeguridadLite>(Encoding.UTF8.GetString(ms.ToArray()))!;
                await Procesar(sesion, Abrir(sesion, lite));
            }
        }
        catch (WebSocketException) { }
        catch (OperationCanceledException) { }
    }

    /// <summary>Saludo y ActualizarSeguridad llegan con la llave fija sobre RSA; los registros solo con la de sesión; lo demás, sesión sobre RSA.</summary>
    private HSeguridadMensaje Abrir(Sesion sesion, HSeguridadLite lite)
    {
        byte[] datos = Convert.FromBase64String(lite._data);
        byte[] json = lite._operacion switch
        {
            Operaciones.HandShake or Operaciones.ActualizarSeguridad => DescifrarRsa(_fijo.Decriptar(datos, true)),
            Operaciones.EnviarLogs => sesion.Llave.Decriptar(datos, true),
            _ => DescifrarRsa(sesion.Llave.Decriptar(datos, true))
        };
        return SerializadorJSON.DeSerializar<HSeguridadMensaje>(Encoding.UTF8.GetString(json))!;
    }

    /// <summary>El cliente cifra con RSA bloque por bloque; cada bloque cifrado mide lo que la llave.</summary>
    private byte[] DescifrarRsa(byte[] datos) => datos.Chunk(_rsa.KeySize / 8).SelectMany(bloque => _rsa.Decrypt(bloque, RSAEncryptionPadding.Pkcs1)).ToArray();

    private async Task Procesar(Sesion sesion, HSeguridadMensaje mensaje)
    {
        var datos = SerializadorJSON.DeSerializar<Dictionary<string, string>>(mensaje.JsonData)!;
        switch (mensaje.Operacion)
        {
            case Operaciones.HandShake when mensaje.IsEcho:
                await Enviar(sesion, Operaciones.ActualizarSeguridad, new() { ["Llave"] = sesion.Llave.Llave, ["Token"] = sesion.Llave.IV, ["Sesion"] = sesion.Id.ToString() });
                break;
            case Operaciones.ValidarGuid:
                var dispositivo = Guid.Parse(datos["Dispositivo"]);
                if (dispositivo == Guid.Empty)
                    dispositivo = Guid.NewGuid();
                sesion.Dispositivo = dispositivo;
                sesion.Usuario = _usuarios.GetValueOrDefault(dispositivo);
                Consola.WriteLine($"Dispositivo {dispositivo} conectado ({datos["HostName"]}, {datos["OS"]})");
                await Enviar(sesion, Operaciones.ValidarGuid, new() { ["Dispositivo"] = dispositivo.ToString() });
                break;
            case Operaciones.EnviarLogs:
                int eventos = JArray.Parse(datos["eventos"]).Count;
                Consola.WriteLine($"Registros recibidos: {eventos} (total {Interlocked.Add(ref _logsRecibidos, eventos)})");
                break;
        }
    }

    private async Task Enviar(Sesion sesion, Operaciones operacion, Dictionary<string, string> datos)
    {
        var mensaje = new HSeguridadMensaje { Id = Guid.NewGuid(), Operacion = operacion, JsonData = SerializadorJSON.Serializar(datos) };
        byte[] json = Encoding.UTF8.GetBytes(SerializadorJSON.Serializar(mensaje));
        byte[] cifrado = operacion is Operaciones.HandShake or Operaciones.ActualizarSeguridad ? _fijo.Encriptar(json, true) : sesion.Llave.Encriptar(json, true);
        await sesion.Socket!.SendAsync(new HSeguridadLite(operacion, Convert.ToBase64String(cifrado)).ToByte(), WebSocketMessageType.Binary, true, CancellationToken.None);
    }
}
