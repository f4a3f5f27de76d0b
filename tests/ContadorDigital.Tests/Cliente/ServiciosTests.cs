/*
 * Runs the client's own service classes against the local server: connection and reconnection,
 * sign-up and one-time codes, login, password recovery, AIS companies and licenses, the logger and
 * the probes. Callback APIs are awaited through Tramite, so each step's error or null can be
 * asserted. Accounts stay on the shared server for the whole run, so each test uses its own email.
 * ClienteConSesion chains the sign-up steps and is reused by ComponentesTests.
 */
using System.Data;
using Bunit;
using SYSATIX.Shared.Clases.Diagnostico;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Controles.Globales;
using Webflow._8;
using Xunit;
using static ContadorDigital.Tests.Cliente.Entorno;

namespace ContadorDigital.Tests.Cliente;

/// <summary>Los trabajos del cliente, por sus propias clases, contra el servidor local.</summary>
public class ServiciosTests
{
    /// <summary>
    /// Creates an account with fixed name and phone values. When no survey table is given, an empty
    /// one is sent.
    /// </summary>
    private static Task<Exception?> Crear(ClienteLocal c, string email, string password, DataTable? encuesta = null) =>
        Tramite((ok, error) => ServiciosEntorno.UsuarioCrear(c.Principal, c.FormFactor, "Ana", "López", "Ruiz", email, "5555555555", password, encuesta ?? new DataTable(), () => ok(), e => error(e)));

    /// <summary>
    /// Logs in with a password hash, not the plain password. Callers pass Crypto.GenerarSHA256 of
    /// the password.
    /// </summary>
    private static Task<Exception?> Entrar(ClienteLocal c, string email, string hash) =>
        Tramite((ok, error) => ServiciosEntorno.Login(c.Principal, c.FormFactor, email, hash, () => ok(), e => error(e)));

    /// <summary>
    /// Asks for a one-time code with type 1. Only the token comes back through the callback; the
    /// code itself must be read from the console with Codigo.
    /// </summary>
    private static async Task<string> PedirCodigo(ClienteLocal c, string email)
    {
        string token = null!;
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.OneTimePassSolicitar(c.Principal, c.FormFactor, email, 1, t => { token = t; ok(); }, e => error(e))));
        return token;
    }

    /// <summary>Una cuenta verificada y con sesión iniciada.</summary>
    public static async Task<ClienteLocal> ClienteConSesion(string email)
    {
        // Each step asserts success, so the order matters. The account must exist before a code is
        // requested, and activation needs both the token and the code. Reusing an email fails at
        // the first step, because the account already exists.
        var c = await Conectar();
        Assert.Null(await Crear(c, email, "Secreta#2026"));
        string token = await PedirCodigo(c, email);
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.UsuarioActivar(c.Principal, c.FormFactor, token, Codigo(email), () => ok(), e => error(e))));
        Assert.Null(await Entrar(c, email, Crypto.GenerarSHA256("Secreta#2026")));
        return c;
    }

    [Fact]
    public async Task Conexion_SaludoLlavesYDispositivo_YReconectaSiSeCae()
    {
        var c = await Conectar();
        Guid sesion = c.Principal._dispositivo.IdSesion;

        Assert.NotEqual(Guid.Empty, c.Principal._dispositivo.Dispositivo);
        Assert.Equal(c.Principal._dispositivo.Dispositivo, c.FormFactor.GetDevice());

        var estados = new List<bool>();
        // Every change in connection state is recorded, so the test can check the order of the
        // disconnect and the reconnect.
        c.Principal.wsConnectionChanged += estados.Add;
        // Aborting every server socket makes the client see a dropped connection.
        Entorno.Servidor.CerrarConexiones();
        await Esperar(() => estados.Count >= 2 && c.Principal.Connected);

        Assert.Equal(new[] { false, true }, estados.Take(2));
        // A reconnect opens a new session but keeps the same device id.
        Assert.NotEqual(sesion, c.Principal._dispositivo.IdSesion);
        Assert.Equal(c.FormFactor.GetDevice(), c.Principal._dispositivo.Dispositivo);
    }

    [Fact]
    public async Task CuentaNueva_CodigoVerificadoActivadoYSesionConCredencial()
    {
        var c = await Conectar();
        // Copy gives a table detached from the test DataSet.
        var encuesta = Encuestas.ENEncuestaTests.EncuestaDataSet().Tables[2].Copy();

        Assert.Null(await Crear(c, "nueva@despacho.mx", "Secreta#2026", encuesta));
        // A second sign-up with the same email must fail, even with a different password.
        Assert.Contains("Ya existe una cuenta", (await Crear(c, "nueva@despacho.mx", "Otra#2026"))?.Message);
        string token = await PedirCodigo(c, "nueva@despacho.mx");
        string codigo = Codigo("nueva@despacho.mx");
        // The code sent is the correct one plus a deliberately wrong one: 000000, or 111111 when
        // 000000 happens to be the real code. This guarantees a mismatch, and verification must
        // fail.
        Assert.NotNull(await Tramite((ok, error) => ServiciosEntorno.OneTimePassVerificar(c.Principal, c.FormFactor, "nueva@despacho.mx", token, "000000" == codigo ? "111111" : "000000", () => ok(), e => error(e))));
        // A successful verification does not use up the token. The same token and code still
        // activate the account on the next line.
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.OneTimePassVerificar(c.Principal, c.FormFactor, "nueva@despacho.mx", token, codigo, () => ok(), e => error(e))));
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.UsuarioActivar(c.Principal, c.FormFactor, token, codigo, () => ok(), e => error(e))));
        Assert.Null(await Entrar(c, "nueva@despacho.mx", Crypto.GenerarSHA256("Secreta#2026")));

        Assert.Equal("Ana", c.Principal._usuario.Nombre);
        Assert.Equal("nueva@despacho.mx", c.FormFactor.GetUsuario());
        // The login stores an encrypted credential in FormFactor. A second client built afterwards
        // loads it when it connects and can log in with it alone.
        string credencial = c.FormFactor.GetAuthorization();
        Assert.NotEmpty(credencial);

        var otro = await Conectar();
        Assert.Equal(credencial, otro.Principal._dispositivo.CredencialEncriptada);
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.Login(otro.Principal, otro.FormFactor, credencial, () => ok(), e => error(e))));
        Assert.Equal("López Ruiz", otro.Principal._usuario.Apellidos);
    }

    [Fact]
    public async Task Login_ContrasenaIncorrectaFallaConSHA256YMD5_YCuentaMD5PasaASHA256()
    {
        var c = await Conectar();
        // Puts an account straight into the server with an MD5 hash, the older hash form.
        Entorno.Servidor.Cuentas["antigua@despacho.mx"] = new() { UID = 7, Nombre = "Eva", Email = "antigua@despacho.mx", Hash = Crypto.GenerarMD5("Vieja#2019"), Verificada = true };
        using var ctx = Contexto(c);

        var login = await Ingresar(ctx, c, "antigua@despacho.mx", "Equivocada#1");
        // The error message appears asynchronously, so the test waits up to 30 seconds for it.
        login.WaitForAssertion(() => Assert.Equal("Usuario y/o contraseña inválida", login.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(30));
        Assert.Null(c.Principal._usuario);

        login.Find("#TxtPassword").Change("Vieja#2019");
        login.Find("button.btn-primary").Click();
        // Success is observed on the server: the stored hash must be rewritten as the SHA256 of
        // the same password.
        await Esperar(() => Entorno.Servidor.Cuentas["antigua@despacho.mx"].Hash == Crypto.GenerarSHA256("Vieja#2019"));
        Assert.Equal("Eva", c.Principal._usuario?.Nombre);
    }

    [Fact]
    public async Task Login_CuentaSinVerificarPideElCodigo()
    {
        var c = await Conectar();
        // The account is created but never activated, and no code is requested here.
        Assert.Null(await Crear(c, "pendiente@despacho.mx", "Secreta#2026"));
        using var ctx = Contexto(c);

        var login = await Ingresar(ctx, c, "pendiente@despacho.mx", "Secreta#2026");

        login.WaitForAssertion(() => Assert.Contains("Verifica tu cuenta", login.Markup), TimeSpan.FromSeconds(30));
        Assert.Equal(Login.EstadoVisual.ActivarCuenta, login.Instance.Visual);
        // A six-digit code now exists for this email. Since the test never asked for one, the
        // login flow must have sent it.
        Assert.Matches(@"^\d{6}$", Codigo("pendiente@despacho.mx"));
    }

    [Fact]
    public async Task Login_EncuestaDeCuentaNuevaLlegaPorApi()
    {
        var c = await Conectar();
        using var ctx = Contexto(c);
        // With no email given, the form only renders; pressing the dark button opens the
        // new-account survey.
        var login = await Ingresar(ctx, c);

        login.Find("button.btn-dark").Click();

        login.WaitForAssertion(() => Assert.Contains("cuéntenos de su despacho", login.Find("h5").TextContent), TimeSpan.FromSeconds(30));
        // The survey fetched through the API must show five question labels ending in "?".
        Assert.Equal(5, login.FindAll("label.form-text.m-1").Count(l => l.TextContent.EndsWith("?")));
    }

    [Fact]
    public async Task RecuperarPassword_ReglasEnOrdenYLuegoEntraConLaNueva()
    {
        var c = await Conectar();
        Assert.Null(await Crear(c, "olvido@despacho.mx", "Secreta#2026"));
        using var ctx = Contexto(c);
        (string Email, string Pass)? ok = null;
        var cut = ctx.Render<GBPasswordRecuperar>(p => p.Add(x => x.Email, "olvido@despacho.mx").Add(x => x.DelegadoOk, (e, pass) => ok = (e, pass)));

        // The first button press sends a recovery code. The code read from the console then goes
        // into the OTP box, and that unlocks the password fields.
        cut.Find("button.btn-primary").Click();
        cut.WaitForElement("input.otp-input", TimeSpan.FromSeconds(30)).Change(Codigo("olvido@despacho.mx"));
        cut.WaitForElement("input[name=Pass1]", TimeSpan.FromSeconds(30));

        // Both password inputs are named Pass1 and are told apart by position. Each attempt waits
        // until the error label shows the expected text.
        void Intentar(string p1, string p2, string error = "")
        {
            cut.FindAll("input[name=Pass1]")[0].Change(p1);
            cut.FindAll("input[name=Pass1]")[1].Change(p2);
            cut.Find("button.btn-primary").Click();
            cut.WaitForAssertion(() => Assert.Equal(error, cut.Find("label.text-danger").TextContent));
        }
        Intentar("Nueva#2026", "Nueva#2027", "La contraseña debe ser igual en los dos campos.");
        Intentar("", "", "Porporcione una contraseña.");
        Intentar("Corta1", "Corta1", "La contrsaeña debe ser de al menos 8 caracteres.");
        cut.FindAll("input[name=Pass1]")[0].Change("Nueva#2026");
        cut.FindAll("input[name=Pass1]")[1].Change("Nueva#2026");
        // Only a matching pair of at least 8 characters gets past the checks above, in the order
        // mismatch, empty, then short.
        cut.Find("button.btn-primary").Click();

        await Esperar(() => ok != null);
        Assert.Equal(("olvido@despacho.mx", "Nueva#2026"), ok!.Value);
        // After recovery the principal is already signed in. A fresh login with the new hash must
        // also succeed.
        Assert.Equal("Ana", c.Principal._usuario?.Nombre);
        Assert.Null(await Entrar(c, "olvido@despacho.mx", Crypto.GenerarSHA256("Nueva#2026")));
    }

    [Fact]
    public async Task AIS_EmpresasLicenciasYLicenciasRechazadas()
    {
        var c = await ClienteConSesion("ais@despacho.mx");
        var ais = new AIS();
        ais.Init(c.FormFactor, c.Principal);
        // Works like Tramite but carries the callback's value, so each call yields a value and an
        // error, one of them null.
        Task<(T?, Exception?)> Resultado<T>(Action<Action<T>, SYSATIX.Shared.Clases.Tipos.dError> llamada) where T : class
        {
            var fin = new TaskCompletionSource<(T?, Exception?)>();
            llamada(valor => fin.TrySetResult((valor, null)), ex => fin.TrySetResult((null, ex)));
            return fin.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        var (creada, _) = await Resultado<DataTable>((ok, error) => ais.EmpresaCrear("Y5412345108", "ClaveEmpresa1", "Comercial Norte", dt => ok(dt), error));
        Assert.Equal("Comercial Norte", creada!.Rows[0]["EmpresaNombre"]);
        var (abierta, _) = await Resultado<DataTable>((ok, error) => ais.EmpresaAbrir("Y5412345108", "ClaveEmpresa1", dt => ok(dt), error));
        Assert.Equal("Y5412345108", abierta!.Rows[0]["Asignacion"]);
        // Opening the same registration with a wrong company password fails with the
        // invalid-credentials message.
        var (_, rechazo) = await Resultado<DataTable>((ok, error) => ais.EmpresaAbrir("Y5412345108", "Otra", dt => ok(dt), error));
        Assert.Equal("Registro patronal o contraseña inválida", rechazo?.Message);

        var (porWcf, _) = await Resultado<DataSet>((ok, error) => ais.LicenciasOpciones(ds => ok(ds), error));
        // The options are fetched twice, once through the service endpoint and once through IApi,
        // and both must give the same number of rows in table 4.
        var (porApi, _) = await Resultado<DataSet>((ok, error) => ais.LicenciasOpciones(c.Api, ds => ok(ds), error));
        Assert.Equal(5, porWcf!.Tables.Count);
        Assert.Equal(porWcf.Tables[4].Rows.Count, porApi!.Tables[4].Rows.Count);

        // LicensesGet must report an error and no DataSet.
        var (licencias, error) = await Resultado<DataSet>((ok, error) => ais.LicensesGet(ds => ok(ds), error));
        Assert.Null(licencias);
        Assert.NotNull(error);
    }

    [Fact]
    public async Task Logger_EnviaLosEventosEnColaYFlushLoQueQueda()
    {
        var c = await Conectar();
        int antes = Entorno.Servidor.LogsRecibidos;

        c.Principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "Pruebas", "Evento 1");
        c.Principal.Log(new Exception("falla"), HLogEvento.EventosSeveridad.Critico, "Pruebas", "Evento 2");
        c.Principal.Flush();

        // The server counter is shared by all tests, so the test waits for an increase of at least
        // two rather than an exact value. It allows only 10 seconds.
        await Esperar(() => Entorno.Servidor.LogsRecibidos >= antes + 2, segundos: 10);
    }

    [Fact]
    public async Task Probes_OkConLosAjustesLocalesYDegradadoSinApi()
    {
        var c = await Conectar();
        var ok = await Probes.Diagnostico(c.FormFactor, c.Principal);

        // The record is copied with only the API address changed, so the other server addresses
        // stay as they were. The test expects the API probe to fail at the new address.
        c.Principal._servers = c.Principal._servers with { _APIServer = "http://127.0.0.1:9/" };
        var sinApi = await Probes.Diagnostico(c.FormFactor, c.Principal);

        Assert.Equal(HProbes.Resultado.OK, ok.ResultadoFinal);
        // Losing only the API lowers the diagnosis to Degradado, with a single cause saying
        // functionality is limited.
        Assert.Equal(HProbes.Resultado.Degradado, sinApi.ResultadoFinal);
        Assert.Contains("la funcionalidad esta limitada", sinApi.Causa.Single());
    }
}
