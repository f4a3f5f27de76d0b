using System.Data;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Text;
using Webflow._8;
using Webflow._8.Decoders;
using Webflow._8.Decoders.DataTableHelper;
using Webflow._8.Validators;
using Xunit;
using static Webflow._8.HTMLStage;
using static Webflow._8.HTMLStage.HTMLStageConfiguration;
using WF8 = Webflow._8.Webflow;

namespace ContadorDigital.Tests.Webflow;

public class WebflowTests
{
    private const string ExpresionSalida = "(Sesion expirada)";

    private static HTMLProcess.HTMLProcessConfig ProcesoLogin(string url)
    {
        var paso = new HTMLStepConfiguration(url + "login", null, "POST", new HTMLValidatorSelector(new List<string> { "Bienvenido" }), new List<HTMLDecoderRule>(), "login")
        {
            Valores = { new HTMLValueCollection("usuario", "demo", HTMLValueCollection.Tipo.Fijo), new HTMLValueCollection("clave", "secreto", HTMLValueCollection.Tipo.Fijo) }
        };
        var union = new HTMLJoint { StepId = "login", SuccessAction = new HTMLJoint.ConditionSuccess { NextAction = HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess } };
        return new HTMLProcess.HTMLProcessConfig("Login", new() { paso }, new() { union }, "login", HTMLProcess.HTMLProcessConfig.LoggedOutType.None, ExpresionSalida);
    }

    private static Configuration ConfigTabla() => new()
    {
        ExpresionRegularRenglon = "<tr>.*?</tr>",
        Columnas =
        {
            new Configuration.Columns { Name = "Id", SQLDataType = typeof(string), ExpresionRegular = "<td class=\"id\">(.*?)</td>", UniqueRestriction = true },
            new Configuration.Columns { Name = "Nombre", SQLDataType = typeof(string), ExpresionRegular = "<td class=\"n\">(.*?)</td>" }
        }
    };

    private static HTMLStageConfiguration EtapaTabla(string url)
    {
        var paso = new HTMLStepConfiguration(url + "tabla", null, "GET", new HTMLValidatorSelector(new List<string> { "<table" }),
            new List<HTMLDecoderRule> { new HTMLDecoderToDataTable("Tabla", false, ConfigTabla(), HTMLDecoderToDataTable.TipoDecodificacion.HTML) }, "tabla");
        var union = new HTMLJoint { StepId = "tabla", SuccessAction = new HTMLJoint.ConditionSuccess { NextAction = HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess } };
        var proceso = new HTMLProcess.HTMLProcessConfig("Tabla", new() { paso }, new() { union }, "tabla", HTMLProcess.HTMLProcessConfig.LoggedOutType.ExitProcess, ExpresionSalida);
        return new HTMLStageConfiguration("Tabla", proceso, new List<HelperOutputConnector>(), StartModes.OneTime,
            new DataConnectorDataTable("Id", "Tabla"), (wf, salida, tarea) => salida, (wf, ex) => { });
    }

    private static async Task<(Exception? Fin, List<StageTask> Tareas)> Correr(ServidorWeb servidor, WF8.WebflowLogoutType tipo, int creditos = 200)
    {
        var fin = new TaskCompletionSource<Exception?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var tareas = new List<StageTask>();
        var wf = new WF8(Guid.NewGuid(), ExpresionSalida, ProcesoLogin(servidor.Url), new() { EtapaTabla(servidor.Url) }, tipo, new List<StageTask>(), _Creditos: creditos);
        wf.OnFinalize += (w, ex) => fin.TrySetResult(ex);
        wf.OnSQLData += (w, logs, lote) => { lock (tareas) tareas.AddRange(lote); };
        wf.Ejecutar();
        var resultado = await fin.Task.WaitAsync(TimeSpan.FromSeconds(60));
        wf.Dispose();
        return (resultado, tareas);
    }

    [Fact]
    public async Task Corrida_IniciaSesionYEntregaUnaTareaPorRenglon()
    {
        using var servidor = new ServidorWeb();
        var (fin, tareas) = await Correr(servidor, WF8.WebflowLogoutType.Continue);

        Assert.Null(fin);
        Assert.Equal(1, servidor.Logins);
        Assert.Equal(new[] { "101", "102", "103" }, tareas.Select(t => t.TaskId).OrderBy(t => t));
        Assert.Equal("Luis", tareas.Single(t => t.TaskId == "102").Properties["Nombre"].Value);
    }

    [Theory]
    [InlineData(WF8.WebflowLogoutType.Continue)]
    [InlineData(WF8.WebflowLogoutType.Reset)]
    public async Task SesionCaducada_PausaVuelveAIngresarYTermina(WF8.WebflowLogoutType tipo)
    {
        using var servidor = new ServidorWeb { TablasCaducas = 1 };
        var (fin, tareas) = await Correr(servidor, tipo);

        Assert.Null(fin);
        Assert.Equal(2, servidor.Logins);
        Assert.Equal(new[] { "101", "102", "103" }, tareas.Select(t => t.TaskId).OrderBy(t => t));
    }

    [Fact]
    public async Task CreditosAgotados_TerminaLaCorridaConError()
    {
        using var servidor = new ServidorWeb();
        var (fin, tareas) = await Correr(servidor, WF8.WebflowLogoutType.Continue, creditos: 1);

        Assert.Equal("Creditos agotados, finalizando", fin?.Message);
        Assert.Empty(tareas);
        Assert.Equal(0, servidor.PeticionesTabla);
    }

    private static HTMLResponseHelper Respuesta(string cuerpo, int codigo = 200, string tipo = "text/html")
    {
        var r = new HTMLResponseHelper(Encoding.UTF8) { ResponseCode = codigo, ResponseContentType = new MediaTypeHeaderValue(tipo) };
        r.Bytes = Encoding.UTF8.GetBytes(cuerpo);
        r.Headers.Add("X-Sesion", "viva; path=/");
        return r;
    }

    [Fact]
    public void DecoderExpresion_UnValorYVarios()
    {
        var r = Respuesta("Total: 450 MXN, Saldo: 20 MXN &amp; más");
        var uno = new HTMLDecoderRuleExpression("Total", false, false, @"Total: (\d+) (\w+)").Ejecutar(r);
        var varios = new HTMLDecoderRuleExpression("Montos", false, true, @"(\d+) MXN").Ejecutar(r);
        var ninguno = new HTMLDecoderRuleExpression("Nada", false, false, @"IVA: (\d+)").Ejecutar(r);

        Assert.True(uno.Encontrado);
        Assert.Equal("Total: 450 MXN°450°MXN", uno.Respuesta.Value);
        Assert.Equal("450 MXN°450°20 MXN°20", varios.Respuesta.Value);
        Assert.False(ninguno.Encontrado);
    }

    [Fact]
    public void DecoderTabla_DescartaClaveRepetidaYRenglonSinCoincidencias()
    {
        var r = Respuesta("<tr><td class=\"id\">1</td><td class=\"n\">A</td></tr><tr><td class=\"id\">1</td><td class=\"n\">B</td></tr><tr><td>x</td></tr><tr><td class=\"id\">2</td></tr>");
        var resultado = new HTMLDecoderToDataTable("T", false, ConfigTabla(), HTMLDecoderToDataTable.TipoDecodificacion.HTML).Ejecutar(r);
        var tabla = (DataTable)resultado.Respuesta.Value!;

        Assert.Equal(new[] { "1", "2" }, tabla.Rows.Cast<DataRow>().Select(f => f["Id"].ToString()));
        Assert.Equal("A", tabla.Rows[0]["Nombre"]);
        Assert.Equal(DBNull.Value, tabla.Rows[1]["Nombre"]);
    }

    [Fact]
    public void Validadores_DelSelector()
    {
        var r = Respuesta("<p>BIENVENIDO Demo</p>", 302, "text/html");
        Assert.True(new HTMLValidatorSelector(new List<string> { "bienvenido", "demo" }).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new List<string> { "bienvenido", "error" }).CrearValidador().EsValido(r));
        Assert.True(new HTMLValidatorSelector(new MediaTypeHeaderValue("text/html")).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new MediaTypeHeaderValue("application/json")).CrearValidador().EsValido(r));
        Assert.True(new HTMLValidatorSelector(new Dictionary<string, string> { ["X-Sesion"] = "viva" }).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new Dictionary<string, string> { ["X-Otra"] = "viva" }).CrearValidador().EsValido(r));
        Assert.True(new HTMLValidatorSelector(302).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(200).CrearValidador().EsValido(r));
    }

    [Fact]
    public void Cookies_SeQuedanSoloLosValoresYElUltimoGana()
    {
        var cookies = new CookieHelper("sesion=abc; Path=/; HttpOnly, idioma=es; expires=Wed, 21 Oct 2026 07:28:00 GMT; domain=x.mx");
        cookies.ActualizarCookies("sesion=xyz; path=/");

        Assert.Equal(new[] { "idioma=es", "sesion=xyz" }, cookies.ToString().Split(';').OrderBy(c => c));
        Assert.Equal("", new CookieHelper(null).ToString());
    }

    [Theory]
    [InlineData(Crypto.Tipo.AES, false)]
    [InlineData(Crypto.Tipo.AES, true)]
    [InlineData(Crypto.Tipo.TripleDES, true)]
    public void Crypto_IdaYVuelta(Crypto.Tipo tipo, bool zip)
    {
        string texto = string.Concat(Enumerable.Repeat("Contador Digital ñ ", 40));
        using var a = new Crypto(tipo);
        using var b = new Crypto(tipo, a.Llave, a.IV);

        string cifrado = a.EncriptarTexto(texto, zip);

        Assert.NotEqual(texto, cifrado);
        Assert.Equal(texto, b.DecriptarTexto(cifrado, zip));
    }

    [Fact]
    public void ZipFile_EntradasYContenido()
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) w.Write("uno");
            using (var w = new StreamWriter(zip.CreateEntry("dir/b.txt").Open())) w.Write("dos");
        }
        byte[] bytes = ms.ToArray();

        Assert.Equal(new[] { "a.txt", "dir/b.txt" }, global::Webflow._8.ZipFile.FileEntries(bytes));
        Assert.Equal("dos", Encoding.UTF8.GetString(global::Webflow._8.ZipFile.UnZipEntry(bytes, "dir/b.txt").ToArray()));
    }

    [Fact]
    public void Pdf_TextoDeUnaPagina()
    {
        string texto = PDF.GetText(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "TestData", "factura.pdf")));
        Assert.Contains("Factura 123 Total 450", texto);
    }
}
