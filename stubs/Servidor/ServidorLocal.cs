using System.Collections.Concurrent;
using System.Data;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYSATIX.Shared;
using Webflow._8;

namespace Servidor;

/// <summary>El servidor y su estado en memoria.</summary>
public partial class ServidorLocal
{
    public WebApplication App { get; private set; }
    public TextWriter Consola { get; private set; }
    /// <summary>Llave RSA del servidor.</summary>
    private readonly RSA _rsa = RSA.Create(2048);
    /// <summary>
    /// The fixed AES pair decrypts the programming value in the /api/encuestas path, so it must
    /// match the pair the client uses.
    /// </summary>
    private readonly Crypto _fijo = new(Crypto.Tipo.AES, StaticValues.Valor("CD_FIXED_KEY", ""), StaticValues.Valor("CD_FIXED_IV", ""));
    private readonly Crypto _token = new(Crypto.Tipo.AES, StaticValues.Valor("CD_TOKEN_KEY", ""), StaticValues.Valor("CD_TOKEN_IV", ""));
    private readonly JObject _datos;
    private readonly ConcurrentDictionary<Guid, Sesion> _sesiones = new();
    /// <summary>Usuario que entró desde cada dispositivo; una sesión nueva del mismo dispositivo lo conserva.</summary>
    private readonly ConcurrentDictionary<Guid, string> _usuarios = new();
    public ConcurrentDictionary<string, Cuenta> Cuentas { get; } = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, Codigo> _codigos = new();
    private readonly ConcurrentDictionary<string, string> _credenciales = new();
    private readonly ConcurrentDictionary<string, Empresa> _empresas = new();
    private int _logsRecibidos;
    public int LogsRecibidos => _logsRecibidos;

    public class Sesion
    {
        public Guid Id = Guid.NewGuid();
        public Crypto Llave = new(Crypto.Tipo.AES);
        public Guid Dispositivo;
        public string? Usuario;
        public System.Net.WebSockets.WebSocket? Socket;
    }

    public class Cuenta
    {
        public long UID;
        /// <summary>Hash hexadecimal de la contraseña: SHA256, o MD5 en cuentas antiguas.</summary>
        public string Nombre = "", Apellidos = "", Email = "", Telefono = "", Hash = "", Encuesta = "";
        public bool Verificada;
    }

    public record Codigo(string Email, string Valor);

    public record Empresa(string Asignacion, string Nombre, string Hash);

    public static ServidorLocal Crear(int puerto, TextWriter consola)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{puerto}");
        var servidor = new ServidorLocal(consola) { App = builder.Build() };
        servidor.Rutas();
        return servidor;
    }

    private ServidorLocal(TextWriter consola)
    {
        Consola = consola;
        _datos = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.json")));
    }

    private void Rutas()
    {
        App.UseWebSockets();
        App.Map("/Handlers/Connect.ashx", Conectar);
        App.MapPost("/Servicios/Global.svc", ctx => Wcf(ctx, "Global"));
        App.MapPost("/Servicios/AIS.svc", ctx => Wcf(ctx, "AIS"));
        App.MapGet("/", () => "Contador Digital: servidor local");
        App.MapGet("/Service.svc", () => "Service");
        App.MapGet("/api/encuestas/{**p}", (string p) =>
        {
            string programacion;
            try { programacion = _fijo.DecriptarTexto(p); } catch (Exception) { return Results.BadRequest(); }
            // Only a decrypted value of "1" returns the survey; any other value gives 404, and a
            // path that fails to decrypt gives 400.
            return programacion == "1" ? Results.Text(_datos["encuesta"]!.ToString(), "application/json") : Results.NotFound();
        });
        App.MapGet("/api/licenciasopciones/ais", () => Results.Text(_datos["licencias"]!.ToString(), "application/json"));
    }

    /// <summary>Cierra todos los WebSocket, como una caída de red; los clientes deben reconectarse.</summary>
    public void CerrarConexiones()
    {
        foreach (var sesion in _sesiones.Values)
            sesion.Socket?.Abort();
    }

    private static DataSet DataSetDe(JToken datos) => JsonConvert.DeserializeObject<DataSet>(datos.ToString())!;

    private string NuevoCodigo(string email)
    {
        string token = Guid.NewGuid().ToString("N");
        string valor = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        _codigos[token] = new Codigo(email, valor);
        Consola.WriteLine($"Correo para {email}: su código es {valor}");
        return token;
    }
}
