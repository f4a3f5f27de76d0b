/*
 * Sets up the shared test environment. A module initializer picks a free loopback port and copies
 * stubs/local.env into environment variables, with the port rewritten. The local server starts
 * lazily, the first time Servidor is read, and writes into one StringWriter that tests read
 * through Consola. Conectar builds client services the same way the app does and waits for the
 * socket. Contexto hands those services to bUnit, and Tramite turns callback-style service calls
 * into awaitable tasks. All tests share one server and one console, and the assembly attribute
 * makes them run one at a time.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Bunit;
using CD.Services;
using Microsoft.Extensions.DependencyInjection;
using Servidor;
using SYSATIX;
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ContadorDigital.Tests.Cliente;

/// <summary>
/// Los ajustes locales de stubs/local.env apuntados a un puerto libre, el servidor local iniciado una
/// vez, y los servicios del cliente tal como MauiProgram los registra.
/// </summary>
public static class Entorno
{
    private static readonly StringWriter _consola = new();
    /// <summary>
    /// The Lazy wrapper creates and starts at most one server per test run, blocking until
    /// StartAsync finishes. The console writer is wrapped with TextWriter.Synchronized because
    /// request handlers can write to it from several threads.
    /// </summary>
    private static readonly Lazy<ServidorLocal> _servidor = new(() =>
    {
        var servidor = ServidorLocal.Crear(Puerto, TextWriter.Synchronized(_consola));
        servidor.App.StartAsync().GetAwaiter().GetResult();
        return servidor;
    });
    public static int Puerto { get; private set; }
    public static ServidorLocal Servidor => _servidor.Value;
    public static string Consola { get { lock (_consola) return _consola.ToString(); } }

    /// <summary>
    /// Runs when the test assembly loads, so the environment variables are set before MauiProgram
    /// or the server reads them.
    /// </summary>
    [ModuleInitializer]
    public static void Iniciar()
    {
        // Port 0 makes the OS pick a free port. The listener is stopped straight away so that the
        // server can bind the same port later.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        string raiz = AppContext.BaseDirectory;
        // Walks up from the build output folder to the folder that holds ContadorDigital.slnx,
        // where stubs/local.env is found.
        while (!File.Exists(Path.Combine(raiz, "ContadorDigital.slnx")))
            raiz = Path.GetDirectoryName(raiz)!;
        // Blank lines, lines without "=", and lines starting with "#" are skipped.
        foreach (var linea in File.ReadAllLines(Path.Combine(raiz, "stubs", "local.env")).Where(l => l.Contains('=') && !l.StartsWith('#')))
        {
            // The line is split at the first "=", so a value may itself contain "=".
            var (nombre, valor) = (linea[..linea.IndexOf('=')], linea[(linea.IndexOf('=') + 1)..]);
            Environment.SetEnvironmentVariable(nombre, nombre == "CD_PORT" ? Puerto.ToString() : valor.Replace(":5180", $":{Puerto}"));
        }
        // XDG_CONFIG_HOME is pointed at a new temporary folder, so whatever the client saves in
        // its per-user config starts empty on every run.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("cd-pruebas").FullName);
    }

    /// <summary>
    /// Takes the last match, which is the newest code sent to that address. Last throws if no code
    /// was ever written for it. The email is passed through Regex.Escape so its dots match
    /// literally, and {{6}} becomes the quantifier {6}.
    /// </summary>
    public static string Codigo(string email) =>
        Regex.Matches(Consola, $@"Correo para {Regex.Escape(email)}: su código es (\d{{6}})").Last().Groups[1].Value;

    /// <summary>
    /// The condition is checked before any delay, so a condition already true returns at once.
    /// Otherwise it is polled every 50 ms until the limit passes, then a TimeoutException is
    /// thrown.
    /// </summary>
    public static async Task Esperar(Func<bool> condicion, int segundos = 30)
    {
        var limite = DateTime.Now.AddSeconds(segundos);
        while (!condicion())
        {
            if (DateTime.Now > limite)
                throw new TimeoutException("La condición no se cumplió a tiempo");
            await Task.Delay(50);
        }
    }

    public record ClienteLocal(Principal Principal, IFormFactor FormFactor, IApi Api);

    /// <summary>Un cliente con los servicios de MauiProgram, ya conectado al servidor local.</summary>
    public static async Task<ClienteLocal> Conectar()
    {
        // Reading Servidor forces the server to start before the client tries to connect.
        _ = Servidor;
        // Each call builds a new container and scope, so every client gets its own Principal and
        // connection.
        var servicios = MauiProgram.CreateMauiApp().Services.CreateScope().ServiceProvider;
        var cliente = new ClienteLocal((Principal)servicios.GetRequiredService<IPrincipal>(), servicios.GetRequiredService<IFormFactor>(), servicios.GetRequiredService<IApi>());
        await cliente.Principal.Init(cliente.FormFactor, null, null);
        await Esperar(() => cliente.Principal.Connected);
        return cliente;
    }

    /// <summary>Un contexto de bUnit que inyecta los servicios de ese cliente.</summary>
    public static BunitContext Contexto(ClienteLocal cliente)
    {
        var ctx = new BunitContext();
        // Loose mode answers unplanned JavaScript calls with default values instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The same instances are registered, so components and the test share one connection and
        // state.
        ctx.Services.AddSingleton<IPrincipal>(cliente.Principal);
        ctx.Services.AddSingleton(cliente.FormFactor);
        ctx.Services.AddSingleton(cliente.Api);
        return ctx;
    }

    /// <summary>Login conectado, ya con el diagnóstico de Probes hecho; con usuario y contraseña, pulsa Ingresar.</summary>
    public static async Task<IRenderedComponent<Login>> Ingresar(BunitContext ctx, ClienteLocal cliente, string? email = null, string? password = null)
    {
        // _conectado is set to true, and the test then waits for the principal's probe results and
        // for the user box before typing. With no email, the form is returned untouched.
        var login = ctx.Render<Login>(p => p.Add(x => x._conectado, true));
        await Esperar(() => cliente.Principal._pruebas != null);
        login.WaitForElement("#TxtUsuario");
        if (email != null)
        {
            login.Find("#TxtUsuario").Change(email);
            login.Find("#TxtPassword").Change(password);
            login.Find("button.btn-primary").Click();
        }
        return login;
    }

    /// <summary>Completa el trámite con el servicio y devuelve el error, o null si salió bien.</summary>
    public static Task<Exception?> Tramite(Action<Action, Action<Exception>> llamada)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the
        // service's callback thread.
        var fin = new TaskCompletionSource<Exception?>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult means only the first callback counts; any later success or error is
        // ignored.
        llamada(() => fin.TrySetResult(null), ex => fin.TrySetResult(ex));
        // If neither callback fires within 60 seconds, the task fails with a TimeoutException.
        return fin.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }
}
