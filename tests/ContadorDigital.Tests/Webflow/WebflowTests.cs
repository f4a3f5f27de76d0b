/*
 * Exercises the Webflow engine against the local ServidorWeb. Each run logs in with a one-step
 * process, then runs one or two stages whose single-step processes fetch a page, validate it by
 * text and decode it into task properties. Correr builds a run, waits for OnFinalize and collects
 * every batch from OnSQLData, so tests can assert on the finish error, the finalize count, the
 * delivered tasks and the heartbeat stage table. The server's counters script session expiry,
 * failing or slow detail pages and a missing Content-Type. The remaining facts test decoders,
 * validators, cookies, encryption with compression, zip entries and PDF text on their own.
 */
using System.Buffers.Binary;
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
    /// <summary>
    /// This is the pattern the engine matches in responses to detect a lost session. ServidorWeb's
    /// expiry pages start with this text, and every process here is given it.
    /// </summary>
    private const string ExpresionSalida = "(Sesion expirada)";

    private static HTMLProcess.HTMLProcessConfig ProcesoLogin(string url)
    {
        // Posts the fixed form values the test server accepts; the server then sets the session
        // cookie and replies with a page containing "Bienvenido", the text this validator
        // requires.
        var paso = new HTMLStepConfiguration(url + "login", null, "POST", new HTMLValidatorSelector(new List<string> { "Bienvenido" }), new List<HTMLDecoderRule>(), "login")
        {
            Valores = { new HTMLValueCollection("usuario", "demo", HTMLValueCollection.Tipo.Fijo), new HTMLValueCollection("clave", "secreto", HTMLValueCollection.Tipo.Fijo) }
        };
        var union = new HTMLJoint { StepId = "login", SuccessAction = new HTMLJoint.ConditionSuccess { NextAction = HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess } };
        // The login process starts at its only step and uses LoggedOutType.None, so it does not
        // react to the expiry pattern.
        return new HTMLProcess.HTMLProcessConfig("Login", new() { paso }, new() { union }, "login", HTMLProcess.HTMLProcessConfig.LoggedOutType.None, ExpresionSalida);
    }

    /// <summary>
    /// Each non-overlapping &lt;tr&gt;...&lt;/tr&gt; match becomes one row, and each column takes
    /// its regex's first group. The unique flag on Id makes a repeated key drop the later row, as
    /// the table decoder test shows.
    /// </summary>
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
        // ExitProcess makes a detected expiry end the table process, which is how the expiry tests
        // force a new login.
        var proceso = new HTMLProcess.HTMLProcessConfig("Tabla", new() { paso }, new() { union }, "tabla", HTMLProcess.HTMLProcessConfig.LoggedOutType.ExitProcess, ExpresionSalida);
        // DataConnectorDataTable turns each row of the decoded "Tabla" table into a task keyed by
        // its Id column, so the tests see tasks 101, 102 and 103 carrying a Nombre property.
        return new HTMLStageConfiguration("Tabla", proceso, new List<HelperOutputConnector>(), StartModes.OneTime,
            new DataConnectorDataTable("Id", "Tabla"), (wf, salida, tarea) => salida, (wf, ex) => { });
    }

    /// <summary>
    /// Etapa que pide /detalle?id= con el Id de la tarea y entrega una tarea con su Saldo; un
    /// error de validación termina el proceso en su primer intento, para que la etapa reintente.
    /// </summary>
    private static HTMLStageConfiguration EtapaDetalle(string url, StartModes modo, Action<WF8>? alLograr = null)
    {
        // The task's Id property is appended to the URL, so task 102 requests detalle?id=102. The
        // server answers "Saldo de 102: 1020", and the lookbehind captures just 1020.
        var paso = new HTMLStepConfiguration(url + "detalle?id=", null, "GET", new HTMLValidatorSelector(new List<string> { "Saldo" }),
            new List<HTMLDecoderRule> { new HTMLDecoderRuleExpression("Saldo", false, false, @"(?<=: )\d+") }, "detalle") { ParameterUrlAdd = "Id" };
        var union = new HTMLJoint { StepId = "detalle", SuccessAction = new HTMLJoint.ConditionSuccess { NextAction = HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess } };
        var proceso = new HTMLProcess.HTMLProcessConfig("Detalle", new() { paso }, new() { union }, "detalle", HTMLProcess.HTMLProcessConfig.LoggedOutType.ExitProcess, ExpresionSalida) { Retries = 1 };
        // IsTaskId marks Id as the key of each delivered task, which is why results carry their
        // ids even when the input tasks have none.
        var salida = new DataConnectorDiccionario(new()
        {
            new() { OriginalKey = "Id", FinalKey = "Id", IsTaskId = true },
            new() { OriginalKey = "Saldo", FinalKey = "Saldo" }
        });
        return new HTMLStageConfiguration("Detalle", proceso, new List<HelperOutputConnector>(), modo, salida,
            (wf, resultado, tarea) => { alLograr?.Invoke(wf); return resultado; }, (wf, ex) => { });
    }

    /// <summary>
    /// Builds an input task whose Id property is the value ParameterUrlAdd appends to the detail
    /// URL.
    /// </summary>
    private static StageTask Tarea(string id) => new(Guid.Empty) { TaskId = id, Properties = { ["Id"] = new HTMLResponseHelper.HTMLResponseValue { Value = id } } };

    private record Corrida(Exception? Fin, List<StageTask> Tareas, int Finales, WF8.HeartBeatHelper AlFinal);

    /// <summary>
    /// Runs one Webflow to completion and returns its finish error, every task delivered through
    /// OnSQLData, how many times OnFinalize fired and the heartbeat taken at the first finalize.
    /// </summary>
    private static async Task<Corrida> Correr(ServidorWeb servidor, WF8.WebflowLogoutType tipo, int creditos = 200, List<HTMLStageConfiguration>? etapas = null, List<StageTask>? iniciales = null)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
        // OnFinalize handler on the engine's thread.
        var fin = new TaskCompletionSource<Exception?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var tareas = new List<StageTask>();
        int finales = 0;
        WF8.HeartBeatHelper? alFinal = null;
        var wf = new WF8(Guid.NewGuid(), ExpresionSalida, ProcesoLogin(servidor.Url), etapas ?? new() { EtapaTabla(servidor.Url) }, tipo, iniciales ?? new List<StageTask>(), _Creditos: creditos);
        // Counting finalizations and keeping only the first heartbeat let tests check that
        // OnFinalize fires exactly once; TrySetResult ignores any later call.
        wf.OnFinalize += (w, ex) => { Interlocked.Increment(ref finales); alFinal ??= w.GetHeartBeatData(); fin.TrySetResult(ex); };
        // Batches can arrive from several threads, so the list is locked while they are added.
        wf.OnSQLData += (w, logs, lote) => { lock (tareas) tareas.AddRange(lote); };
        wf.Ejecutar();
        // Throws a TimeoutException if the run never finalizes within a minute.
        var resultado = await fin.Task.WaitAsync(TimeSpan.FromSeconds(60));
        // The pause gives a duplicate OnFinalize or a late batch time to be recorded before the
        // run is disposed and the counts are checked.
        await Task.Delay(500);
        wf.Dispose();
        return new Corrida(resultado, tareas, finales, alFinal!);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Corrida_IniciaSesionYEntregaUnaTareaPorRenglon(bool sinTipo)
    {
        using var servidor = new ServidorWeb { SinTipo = sinTipo };
        // In both cases the three rows arrive after a single login, so decoding works even when
        // the server sends no Content-Type.
        var (fin, tareas, _, _) = await Correr(servidor, WF8.WebflowLogoutType.Continue);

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
        // The first table request removes the session and returns the expiry page, so the run must
        // log in again and fetch the table again. Two logins and all three rows show this for both
        // logout modes.
        using var servidor = new ServidorWeb { TablasCaducas = 1 };
        var (fin, tareas, _, _) = await Correr(servidor, tipo);

        Assert.Null(fin);
        Assert.Equal(2, servidor.Logins);
        Assert.Equal(new[] { "101", "102", "103" }, tareas.Select(t => t.TaskId).OrderBy(t => t));
    }

    [Fact]
    public async Task CreditosAgotados_TerminaLaCorridaConError()
    {
        using var servidor = new ServidorWeb();
        // With one credit, the run ends with this error before the table stage sends any request.
        var (fin, tareas, _, _) = await Correr(servidor, WF8.WebflowLogoutType.Continue, creditos: 1);

        Assert.Equal("Creditos agotados, finalizando", fin?.Message);
        Assert.Empty(tareas);
        Assert.Equal(0, servidor.PeticionesTabla);
    }

    [Fact]
    public async Task DosNiveles_LaEtapaAlimentadaCorreAntesDeFinalizar()
    {
        using var servidor = new ServidorWeb();
        var tabla = EtapaTabla(servidor.Url);
        // Only tasks whose Id is exactly 102 are forwarded from the table stage to the Detalle
        // stage.
        tabla.OutQueueName.Add(new HelperOutputConnector("Detalle") { PropertyId = "Id", Expresionregular = "^102$" });
        WF8.HeartBeatHelper? durante = null;
        // The Detalle stage's success callback takes a heartbeat snapshot while the run is still
        // live.
        var (fin, tareas, finales, alFinal) = await Correr(servidor, WF8.WebflowLogoutType.Continue,
            etapas: new() { tabla, EtapaDetalle(servidor.Url, StartModes.OneTime, wf => durante = wf.GetHeartBeatData()) });

        Assert.Null(fin);
        // The run finalizes once, and only after the fed stage has completed its task, as
        // TasksSuccess 1 in the final heartbeat shows.
        Assert.Equal(1, finales);
        Assert.Equal(1, alFinal.DTStages.Select("StageId = 'Detalle'").Single()["TasksSuccess"]);
        var detalle = tareas.Single(t => t.Properties.ContainsKey("Saldo"));
        Assert.Equal(("102", "1020"), (detalle.TaskId, detalle.Properties["Saldo"].Value));
        Assert.True(durante!.IsLoggedIn);
        // While it runs, the fed stage reports level 2 and the session is still logged in.
        Assert.Equal(2, durante.DTStages.Select("StageId = 'Detalle'").Single()["LevelId"]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Recurrente_ConPaginasLentas_FinalizaUnaVezConTodosLosResultados(bool conId)
    {
        // With each detail request taking 300 ms, the run must wait for requests in flight rather
        // than finalize early or more than once.
        using var servidor = new ServidorWeb { Demora = 300 };
        var iniciales = new List<StageTask> { Tarea("101"), Tarea("102"), Tarea("103") };
        // With conId false, the input tasks have no TaskId; results still show 101 to 103 because
        // the output connector takes the task id from Id.
        iniciales.ForEach(t => t.TaskId = conId ? t.TaskId : null);
        var (fin, tareas, finales, _) = await Correr(servidor, WF8.WebflowLogoutType.Continue,
            etapas: new() { EtapaDetalle(servidor.Url, StartModes.Recurrent) }, iniciales: iniciales);

        Assert.Null(fin);
        Assert.Equal(1, finales);
        Assert.Equal(new[] { "101:1010", "102:1020", "103:1030" }, tareas.Select(t => $"{t.TaskId}:{t.Properties["Saldo"].Value}").OrderBy(t => t));
    }

    [Fact]
    public async Task Recurrente_TareaQueNuncaValida_FallaSinFrenarLaCorridaNiPrestarSusValores()
    {
        using var servidor = new ServidorWeb { Demora = 100, DetalleInvalido = "102" };
        var etapa = EtapaDetalle(servidor.Url, StartModes.Recurrent);
        (etapa.MaxThreads, etapa.MaxRetryTask, etapa.ProcessConfig.Retries) = (2, 1, 2);
        var (fin, tareas, finales, alFinal) = await Correr(servidor, WF8.WebflowLogoutType.Continue,
            etapas: new() { etapa }, iniciales: new() { Tarea("101"), Tarea("102"), Tarea("103") });

        Assert.Null(fin);
        Assert.Equal(1, finales);
        // Only 101 and 103 are delivered, each with its own Saldo, and no row for 102 appears.
        Assert.Equal(new[] { "101:1010", "103:1030" }, tareas.Select(t => $"{t.TaskId}:{t.Properties["Saldo"].Value}").OrderBy(t => t));
        var detalle = alFinal.DTStages.Rows[0];
        // The heartbeat counts the two successes and the single failure of 102.
        Assert.Equal((2, 1), ((int)detalle["TasksSuccess"], (int)detalle["TasksFailed"]));
    }

    /// <summary>
    /// Con <paramref name="caducos"/>, el proceso no sale al caducar la sesión (None) y tiene dos
    /// intentos propios, sin reintentos de la etapa: una sesión caducada gasta uno solo. La tarea
    /// lleva además una propiedad sin valor.
    /// </summary>
    [Theory]
    [InlineData(1, 0, 2, 1, 0)]
    [InlineData(9, 0, 4, 0, 1)]
    [InlineData(0, 1, 2, 1, 0)]
    public async Task EtapaUnica_ReintentaLaTareaYSiempreTermina(int fallidos, int caducos, int peticiones, int logradas, int falladas)
    {
        // Cases traced: one failing reply then success gives two requests and one success. Nine
        // failures exhaust the attempts after four requests, and the task counts as failed. One
        // expired reply under LoggedOutType.None gives two requests and one success.
        using var servidor = new ServidorWeb { DetallesFallidos = fallidos, DetallesCaducos = caducos };
        var etapa = EtapaDetalle(servidor.Url, StartModes.OneTime);
        if (caducos > 0)
            (etapa.ProcessConfig.LoggedOutAction, etapa.ProcessConfig.Retries, etapa.MaxRetryTask) = (HTMLProcess.HTMLProcessConfig.LoggedOutType.None, 2, 0);
        var tarea = Tarea("102");
        tarea.Properties["Nota"] = new HTMLResponseHelper.HTMLResponseValue();
        var (fin, tareas, finales, alFinal) = await Correr(servidor, WF8.WebflowLogoutType.Continue,
            etapas: new() { etapa }, iniciales: new() { tarea });

        Assert.Null(fin);
        Assert.Equal(1, finales);
        Assert.Equal(peticiones, servidor.PeticionesDetalle);
        Assert.Equal(logradas, tareas.Count);
        var fila = alFinal.DTStages.Rows[0];
        Assert.Equal((logradas, falladas), ((int)fila["TasksSuccess"], (int)fila["TasksFailed"]));
    }

    [Fact]
    public async Task Recurrente_AlDesecharLaCorrida_SuEtapaTermina()
    {
        // Each detail request takes three seconds, so disposing after one second stops the run
        // while its request is still pending.
        using var servidor = new ServidorWeb { Demora = 3000 };
        var wf = new WF8(Guid.NewGuid(), ExpresionSalida, ProcesoLogin(servidor.Url), new() { EtapaDetalle(servidor.Url, StartModes.Recurrent) }, WF8.WebflowLogoutType.Continue, new() { Tarea("101") });
        wf.Ejecutar();
        await Task.Delay(1000);
        wf.Dispose();
        await Task.Delay(500);

        // Half a second after Dispose, the stage's heartbeat status must read Finished.
        Assert.Equal("Finished", wf.GetHeartBeatData().DTStages.Rows[0]["Status"]);
    }

    /// <summary>
    /// Agent whose task request always throws, with a one-seat config and reporting overrides that
    /// do nothing.
    /// </summary>
    private sealed class AgenteSinServidor() : HTMLAgent("AgenteSinServidor", 30, 0)
    {
        protected override DataSet SolicitarTareas(int ClusterId, int NodoId, int Seats) => throw new InvalidOperationException("Servidor de tareas inaccesible");
        protected override WF8 WFFactory(Guid WebFlowIdSession, DataSet Datos, StageTask Tarea) => throw new NotSupportedException();
        protected override HelperConfig LoadConfig(string Cluster) => new() { Seats = 1 };
        public override void ReportarHeartBeat(int ClusterId, int NodoId, DataTable HeartBeatData) { }
        public override void ReportarLog(Guid WebflowIdSession, DataSet Log) { }
    }

    [Fact]
    public async Task Agente_PrimeraRondaFallida_QuedaEnSuRegistro()
    {
        // The log is deleted first so text left by an earlier run cannot satisfy the assertion.
        File.Delete("AgenteSinServidor_log.txt");
        // The agent is kept alive for one second so its first round can run and log the failure.
        using (new AgenteSinServidor())
            await Task.Delay(1000);

        Assert.Contains("ERROR Servidor de tareas inaccesible", File.ReadAllText("AgenteSinServidor_log.txt"));
    }

    private static HTMLResponseHelper Respuesta(string cuerpo, int codigo = 200, string tipo = "text/html")
    {
        // Builds an in-memory response with a status code, a content type and an X-Sesion header
        // that the header validator checks.
        var r = new HTMLResponseHelper(Encoding.UTF8) { ResponseCode = codigo, ResponseContentType = new MediaTypeHeaderValue(tipo) };
        r.Bytes = Encoding.UTF8.GetBytes(cuerpo);
        r.Headers.Add("X-Sesion", "viva; path=/");
        return r;
    }

    [Fact]
    public void DecoderExpresion_UnValorYVarios()
    {
        var r = Respuesta("Total: 450 MXN, Saldo: 20 MXN &amp; más");
        // Without the many flag, the first match is returned as its whole text and its groups
        // joined by °, giving "Total: 450 MXN°450°MXN".
        var uno = new HTMLDecoderRuleExpression("Total", false, false, @"Total: (\d+) (\w+)").Ejecutar(r);
        // With the flag, every match adds its whole text and its group in order, giving "450
        // MXN°450°20 MXN°20".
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
        // The input has four rows: id 1 with A, a repeat of id 1, a row with no matching cells,
        // and id 2 with no name.
        var r = Respuesta("<tr><td class=\"id\">1</td><td class=\"n\">A</td></tr><tr><td class=\"id\">1</td><td class=\"n\">B</td></tr><tr><td>x</td></tr><tr><td class=\"id\">2</td></tr>");
        var resultado = new HTMLDecoderToDataTable("T", false, ConfigTabla(), HTMLDecoderToDataTable.TipoDecodificacion.HTML).Ejecutar(r);
        var tabla = (DataTable)resultado.Respuesta.Value!;

        // The repeated key and the row that matches no column are both dropped, while the id-only
        // row is kept with DBNull for Nombre.
        Assert.Equal(new[] { "1", "2" }, tabla.Rows.Cast<DataRow>().Select(f => f["Id"].ToString()));
        Assert.Equal("A", tabla.Rows[0]["Nombre"]);
        Assert.Equal(DBNull.Value, tabla.Rows[1]["Nombre"]);
    }

    [Fact]
    public void Validadores_DelSelector()
    {
        var r = Respuesta("<p>BIENVENIDO Demo</p>", 302, "text/html");
        // Body text is matched without regard to case and every string is required, so adding
        // "error" makes validation fail.
        Assert.True(new HTMLValidatorSelector(new List<string> { "bienvenido", "demo" }).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new List<string> { "bienvenido", "error" }).CrearValidador().EsValido(r));
        Assert.True(new HTMLValidatorSelector(new MediaTypeHeaderValue("text/html")).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new MediaTypeHeaderValue("application/json")).CrearValidador().EsValido(r));
        // The X-Sesion value "viva; path=/" satisfies "viva", while a header that is absent fails.
        Assert.True(new HTMLValidatorSelector(new Dictionary<string, string> { ["X-Sesion"] = "viva" }).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(new Dictionary<string, string> { ["X-Otra"] = "viva" }).CrearValidador().EsValido(r));
        // The status validator accepts the response's 302 and rejects 200.
        Assert.True(new HTMLValidatorSelector(302).CrearValidador().EsValido(r));
        Assert.False(new HTMLValidatorSelector(200).CrearValidador().EsValido(r));
    }

    [Fact]
    public void Cookies_SeQuedanSoloLosValoresYElUltimoGana()
    {
        // Only name=value pairs are kept; the Path, HttpOnly, expires and domain attributes are
        // dropped, and the update replaces the earlier sesion value.
        var cookies = new CookieHelper("sesion=abc; Path=/; HttpOnly, idioma=es; expires=Wed, 21 Oct 2026 07:28:00 GMT; domain=x.mx");
        cookies.ActualizarCookies("sesion=xyz; path=/");

        Assert.Equal(new[] { "idioma=es", "sesion=xyz" }, cookies.ToString().Split(';').OrderBy(c => c));
        // A null header yields an empty string.
        Assert.Equal("", new CookieHelper(null).ToString());
    }

    [Theory]
    [InlineData(Crypto.Tipo.AES, false)]
    [InlineData(Crypto.Tipo.AES, true)]
    [InlineData(Crypto.Tipo.TripleDES, true)]
    public void Crypto_IdaYVuelta(Crypto.Tipo tipo, bool zip)
    {
        // Repeated text containing ñ carries multi-byte UTF-8 through encryption and compression
        // and back.
        string texto = string.Concat(Enumerable.Repeat("Contador Digital ñ ", 40));
        using var a = new Crypto(tipo);
        // The second instance reuses the first's key and IV, so decrypting must give back the
        // original text.
        using var b = new Crypto(tipo, a.Llave, a.IV);

        string cifrado = a.EncriptarTexto(texto, zip);

        Assert.NotEqual(texto, cifrado);
        Assert.Equal(texto, b.DecriptarTexto(cifrado, zip));
        if (zip)
        {
            byte[] datos = Encoding.UTF8.GetBytes(texto), comprimido = ZipBytes.Zip(datos);
            uint x = 1, y = 0;
            // Computes the Adler-32 checksum of the input, which a zlib stream ends with in
            // big-endian order; a match shows that ZipBytes writes the zlib format.
            foreach (byte d in datos) { x = (x + d) % 65521; y = (y + x) % 65521; }
            Assert.Equal(y << 16 | x, BinaryPrimitives.ReadUInt32BigEndian(comprimido.AsSpan(^4)));
            Assert.Equal(datos, ZipBytes.UnZip(comprimido));
        }
    }

    [Fact]
    public void ZipFile_EntradasYContenido()
    {
        var ms = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed, which writes its
        // central directory, so ToArray sees a complete zip.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) w.Write("uno");
            using (var w = new StreamWriter(zip.CreateEntry("dir/b.txt").Open())) w.Write("dos");
        }
        byte[] bytes = ms.ToArray();

        // Entries are listed with their folder path, and UnZipEntry looks one up by that full
        // name.
        Assert.Equal(new[] { "a.txt", "dir/b.txt" }, global::Webflow._8.ZipFile.FileEntries(bytes));
        Assert.Equal("dos", Encoding.UTF8.GetString(global::Webflow._8.ZipFile.UnZipEntry(bytes, "dir/b.txt").ToArray()));
    }

    [Fact]
    public void Pdf_TextoDeUnaPagina()
    {
        // The PDF is read from the TestData folder beside the test binaries, and its text must
        // contain the invoice line.
        string texto = PDF.GetText(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "TestData", "factura.pdf")));
        Assert.Contains("Factura 123 Total 450", texto);
    }
}
