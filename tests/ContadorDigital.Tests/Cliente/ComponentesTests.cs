/*
 * Tests the client's startup wiring and the rules of single screens, rendering Blazor components
 * with bUnit. Most tests get a client already connected to the shared local server through Entorno
 * and give it to a bUnit context with Contexto. Some tests then read one-time codes from the
 * server console with Codigo. HProbes and HLogEvento are checked on their own, with no server
 * involved.
 */
using System.Data;
using Bunit;
using CD.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using SYSATIX;
using SYSATIX.Shared;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Controles.AIS;
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;
using Webflow._8;
using Xunit;
using static ContadorDigital.Tests.Cliente.Entorno;

namespace ContadorDigital.Tests.Cliente;

/// <summary>El arranque del cliente y las reglas de sus pantallas.</summary>
public class ComponentesTests
{
    /// <summary>
    /// Resolves the three client services from the app's own container to check which
    /// implementation each interface gets. It then builds the main window and checks that it hosts
    /// Routes at #app from wwwroot/index.html. Last, it renders Routes in bUnit to check that the
    /// /SUA route shows its page.
    /// </summary>
    [Fact]
    public void MauiProgram_RegistraServiciosYLaVentanaMontaRoutes()
    {
        using var scope = MauiProgram.CreateMauiApp().Services.CreateScope();
        Assert.IsType<Principal>(scope.ServiceProvider.GetRequiredService<IPrincipal>());
        Assert.IsType<FormFactor>(scope.ServiceProvider.GetRequiredService<IFormFactor>());
        Assert.IsType<ApiService>(scope.ServiceProvider.GetRequiredService<IApi>());

        // The call goes through Microsoft.Maui.IApplication, the interface that publicly exposes
        // CreateWindow, and passes a null activation state.
        var ventana = ((Microsoft.Maui.IApplication)new App()).CreateWindow(null!);
        var vista = Assert.IsType<BlazorWebView>(Assert.IsType<MainPage>(((Microsoft.Maui.Controls.Window)ventana).Page).Content);
        Assert.Equal("Contador Digital", ventana.Title);
        Assert.Equal("wwwroot/index.html", vista.HostPage);
        Assert.Equal(("#app", typeof(Routes)), (vista.RootComponents.Single().Selector, vista.RootComponents.Single().ComponentType));

        using var ctx = new BunitContext();
        // The test navigates before rendering, so the router resolves /SUA on its first render.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/SUA");
        Assert.Equal("SUA", ctx.Render<Routes>().Find("h3").TextContent);
    }

    /// <summary>
    /// Checks the login form's own validation. "abc" is rejected as a user name, and a valid email
    /// with an empty password is rejected too; neither case starts a login.
    /// </summary>
    [Fact]
    public async Task Login_UsuarioCortoYPasswordVacioNoLlamanAlServicio()
    {
        var c = await Conectar();
        using var ctx = Contexto(c);
        // The test keeps the current console length so that the final assertion looks only at text
        // written during this test, not by earlier tests on the shared server.
        int consola = Consola.Length;

        var login = await Ingresar(ctx, c, "abc", "Secreta#2026");
        Assert.StartsWith("Proporcione su usuario", login.Find(".alert-danger").TextContent);

        login.Find("#TxtUsuario").Change("alguien@despacho.mx");
        login.Find("#TxtPassword").Change("");
        login.Find("button.btn-primary").Click();
        Assert.Equal("Proporcione su contraseña", login.Find(".alert-danger").TextContent);

        // The login flag stays false, which shows that no login call was started.
        Assert.False(login.Instance._loggingin);
        Assert.DoesNotContain("Global:", Consola[consola..]);
    }

    /// <summary>
    /// Creates an account, asks for a one-time code with type 1 and reads the code from the server
    /// console. It then pastes the whole six-digit code into the first box of GBCodigoVerificar.
    /// </summary>
    [Fact]
    public async Task CodigoVerificar_CodigoPegadoSeRepartePorLasCajas()
    {
        var c = await Conectar();
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.UsuarioCrear(c.Principal, c.FormFactor, "Luis", "Pérez", "", "pega@despacho.mx", "", "Secreta#2026", new DataTable(), () => ok(), e => error(e))));
        string token = null!;
        Assert.Null(await Tramite((ok, error) => ServiciosEntorno.OneTimePassSolicitar(c.Principal, c.FormFactor, "pega@despacho.mx", 1, t => { token = t; ok(); }, e => error(e))));
        string codigo = Codigo("pega@despacho.mx");
        using var ctx = Contexto(c);
        (string, string)? valido = null;
        var cut = ctx.Render<GBCodigoVerificar>(p => p.Add(x => x.Email, "pega@despacho.mx").Add(x => x.Token, token).Add(x => x.DelegadoValido, (e, cod) => valido = (e, cod)));

        // Only the first box gets all six digits, so DelegadoValido firing with the full code
        // shows that the component spreads a pasted code across the boxes.
        cut.Find("input.otp-input").Change(codigo);

        await Esperar(() => valido != null);
        Assert.Equal(("pega@despacho.mx", codigo), valido);
    }

    /// <summary>
    /// Renders the license selector for one employer registration after giving the principal an
    /// initialised AIS. The options DataSet loads from the server asynchronously, so the test waits
    /// for it before reading the markup.
    /// </summary>
    [Fact]
    public async Task LicenseSelector_NivelesPreciosLimitesYMarcas()
    {
        var c = await Conectar();
        c.Principal._ais = new AIS();
        c.Principal._ais.Init(c.FormFactor, c.Principal);
        using var ctx = Contexto(c);

        var cut = ctx.Render<AisLicenseSelector>(p => p.Add(x => x.RegistroPatronal, "Y5412345108"));
        cut.WaitForAssertion(() => Assert.NotNull(cut.Instance.DSLicenciasOpciones), TimeSpan.FromSeconds(30));
        var ds = cut.Instance.DSLicenciasOpciones;

        Assert.Equal(new[] { "Gratis", "Micro", "Pyme", "Corporativo" }, cut.FindAll("center > strong").Take(4).Select(s => s.TextContent));
        var precios = cut.FindAll("strong.text-success").Select(s => s.TextContent).ToList();
        Assert.Equal(3, precios.Count);
        Assert.Contains("199", precios[0]);
        Assert.Contains("9,990", precios[2]);
        // These are the eight highlighted limit cells, in rendered order, including two empty
        // ones.
        Assert.Equal(new[] { "1", "3", "10", "Ilimitadas", "", "", "2", "5" }, cut.FindAll("center.text-bg-primary").Select(l => l.TextContent));
        // There must be one "X" mark per row of the options table at index 2.
        Assert.Equal(ds.Tables[2].Rows.Count, cut.FindAll("center").Count(x => x.TextContent == "X"));
    }

    [Fact]
    public void HProbes_ResultadoYCausa()
    {
        // Every check passes unless a test turns it off, so each assertion switches off just the
        // failures it is testing.
        HProbes Prueba(bool privilegios = true, bool internet = true, bool dns = true, bool ws = true, bool grpc = true, bool api = true) =>
            new() { CumplePrivilegiosAdministrativos = privilegios, CumpleInternet = internet, CumpleDNS = dns, HayServicioWSServer = ws, HayServiciogRPCServer = grpc, HayServicioAPICServer = api };

        Assert.Equal((HProbes.Resultado.OK, 0), (Prueba().ResultadoFinal, Prueba().Causa.Count));
        // Privileges and DNS both fail here, yet only the privilege message is reported. The
        // result carries a single cause, chosen by priority.
        Assert.Equal(HProbes.Resultado.Error, Prueba(privilegios: false, dns: false).ResultadoFinal);
        Assert.Equal("La aplicación requiere privilegios administrativos.", Prueba(privilegios: false, dns: false).Causa.Single());
        // With DNS and the WebSocket server both down, the single cause is the internet message,
        // not a service message.
        Assert.Equal("Revise su conexión, no hay internet.", Prueba(dns: false, ws: false).Causa.Single());
        Assert.Equal(HProbes.Resultado.Error, Prueba(ws: false, api: false).ResultadoFinal);
        Assert.StartsWith("Lo sentimos, tenemos un problema en nuestro servicio. Estamos", Prueba(ws: false, api: false).Causa.Single());
        // Only the gRPC check fails here, and that lowers the result to Degradado rather than
        // Error.
        Assert.Equal(HProbes.Resultado.Degradado, Prueba(grpc: false).ResultadoFinal);
        Assert.Contains("la funcionalidad esta limitada", Prueba(grpc: false).Causa.Single());
    }

    /// <summary>
    /// Checks the two output forms of a log event: a pipe-separated text line, and a row appended
    /// to the table built by GenerarDT.
    /// </summary>
    [Fact]
    public void HLogEvento_LineaDeTextoYRenglonDeTabla()
    {
        var principal = new Principal { _dispositivo = new HDispositivo { IdSesion = Guid.NewGuid() } };
        var evento = new HLogEvento(HLogEvento.EventosTipo.Navegacion, HLogEvento.EventosSeveridad.Detalle, "AIS", "Navegacion", new() { "Empresas", "Resumen" }, principal);
        var tabla = HLogEvento.GenerarDT();

        evento.ToDataRow(ref tabla, principal);
        new HLogEvento(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "WebSocket", "Iniciar WSConnect", null!, principal).ToDataRow(ref tabla, principal);

        // The event was created with severity Detalle, but a navigation event reads back as Hito.
        Assert.Equal(HLogEvento.EventosSeveridad.Hito, evento.Severidad);
        // In the text form the data list is joined with "; ", so only the field separators produce
        // pipes.
        var campos = evento.ToString().Split('|');
        Assert.Equal(12, campos.Length);
        Assert.Equal(principal._dispositivo.IdSesion.ToString(), campos[0]);
        Assert.Equal(("Navegacion", "Hito", "Navegacion", "Empresas; Resumen"), (campos[4], campos[5], campos[7], campos[8]));
        // The principal has no user here, so the UsuarioId column holds DBNull.
        Assert.Equal(DBNull.Value, tabla.Rows[0]["UsuarioId"]);
        // In a table row the data items are joined with "|", and null data becomes an empty
        // string.
        Assert.Equal(("Empresas|Resumen", ""), (tabla.Rows[0]["Datos"], tabla.Rows[1]["Datos"]));
    }

    /// <summary>
    /// Uses a client with a signed-in account. It checks that choosing Resumen in the AIS menu
    /// updates the active section on the shared AIS object, swaps out the company list and
    /// highlights the chosen button.
    /// </summary>
    [Fact]
    public async Task AisMenu_ElegirSeccionLaActivaYRedibujaAisUI()
    {
        var c = await ServiciosTests.ClienteConSesion("menu@despacho.mx");
        using var ctx = Contexto(c);
        var ui = ctx.Render<AisUI>();
        Assert.Single(ui.FindComponents<AisEmpresas>());

        // The test finds the button by its exact text, so it needs exactly one nav button labelled
        // Resumen.
        ui.FindAll("nav button").Single(b => b.TextContent == "Resumen").Click();

        Assert.Equal(AIS.Seccion.Resumen, c.Principal._ais.SeccionActiva);
        Assert.Empty(ui.FindComponents<AisEmpresas>());
        Assert.Contains("btn-primary", ui.FindAll("nav button").Single(b => b.TextContent == "Resumen").ClassName);
    }
}
