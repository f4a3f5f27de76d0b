using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ContadorDigital.Tests.Webflow;

/// <summary>
/// Sitio de prueba en 127.0.0.1: POST /login (usuario=demo, clave=secreto) da una cookie de sesión;
/// GET /tabla muestra la tabla a una sesión viva, o "Sesion expirada". Las primeras
/// <see cref="TablasCaducas"/> peticiones de la tabla encuentran su sesión caducada.
/// GET /detalle?id=N tarda <see cref="Demora"/> ms y da "Saldo de N: N0"; las primeras
/// <see cref="DetallesFallidos"/> peticiones dan "Intente más tarde", y las de
/// <see cref="DetalleInvalido"/> lo dan siempre y tardan el triple. Las primeras
/// <see cref="DetallesCaducos"/> dan "Sesion expirada". Con <see cref="SinTipo"/> ninguna respuesta
/// lleva Content-Type.
/// </summary>
public sealed class ServidorWeb : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly HashSet<string> _sesiones = new();
    public string Url { get; }
    public int TablasCaducas;
    public int Logins;
    public int PeticionesTabla;
    public int Demora;
    public int DetallesFallidos;
    public string? DetalleInvalido;
    public int PeticionesDetalle;
    public int DetallesCaducos;
    public bool SinTipo;

    public ServidorWeb()
    {
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        Url = $"http://127.0.0.1:{puerto}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(Atender);
    }

    private async Task Atender()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            _ = Task.Run(() => Responder(ctx));
        }
    }

    private async Task Responder(HttpListenerContext ctx)
    {
        string cuerpo;
        if (ctx.Request.Url!.AbsolutePath == "/detalle")
        {
            string id = ctx.Request.QueryString["id"];
            await Task.Delay(id == DetalleInvalido ? 3 * Demora : Demora);
            int n = Interlocked.Increment(ref PeticionesDetalle);
            cuerpo = n <= DetallesCaducos ? "Sesion expirada" : n <= DetallesFallidos || id == DetalleInvalido ? "Intente más tarde" : $"<p>Saldo de {id}: {id}0</p>";
        }
        else
            lock (_sesiones)
            {
                string sesion = ctx.Request.Cookies["sesion"]?.Value ?? "";
                if (ctx.Request.Url!.AbsolutePath == "/login")
                {
                    string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (form.Contains("usuario=demo") && form.Contains("clave=secreto"))
                    {
                        Logins++;
                        sesion = Guid.NewGuid().ToString("N");
                        _sesiones.Add(sesion);
                        ctx.Response.Headers.Add("Set-Cookie", $"sesion={sesion}; path=/; HttpOnly");
                        cuerpo = "<html><body>Bienvenido demo</body></html>";
                    }
                    else cuerpo = "<html><body>Acceso denegado</body></html>";
                }
                else
                {
                    PeticionesTabla++;
                    if (PeticionesTabla <= TablasCaducas) _sesiones.Remove(sesion);
                    cuerpo = _sesiones.Contains(sesion)
                        ? "<table><tr><td class=\"id\">101</td><td class=\"n\">Ana</td></tr><tr><td class=\"id\">102</td><td class=\"n\">Luis</td></tr><tr><td class=\"id\">103</td><td class=\"n\">Eva</td></tr></table>"
                        : "<html><body>Sesion expirada, ingrese de nuevo</body></html>";
                }
            }
        byte[] datos = Encoding.UTF8.GetBytes(cuerpo);
        if (!SinTipo)
            ctx.Response.ContentType = "text/html; charset=utf-8";
        ctx.Response.OutputStream.Write(datos);
        ctx.Response.Close();
    }

    public void Dispose() => _listener.Close();
}
