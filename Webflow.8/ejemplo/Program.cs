// Ejemplo de Webflow.8: un sitio de dos páginas en 127.0.0.1 (formulario de acceso y tabla), un
// proceso de login que envía el formulario y una etapa que decodifica la tabla en tareas.
using System.Data;
using System.Net;
using System.Text;
using Webflow._8;
using Webflow._8.Decoders;
using Webflow._8.Decoders.DataTableHelper;
using Webflow._8.Validators;
using static Webflow._8.HTMLStage;
using static Webflow._8.HTMLStage.HTMLStageConfiguration;

// The listener and both webflow steps share this base address; the steps append login and tabla to
// it.
const string Url = "http://127.0.0.1:8765/";
var sitio = new HttpListener();
sitio.Prefixes.Add(Url);
sitio.Start();
// Serves requests on a background task until the program ends. A request to /login whose body
// exactly matches the expected form text gets a welcome reply and a sesion cookie. Any other path
// returns the two-row table only when that cookie is present, and otherwise returns the text both
// processes treat as logged out.
_ = Task.Run(async () =>
{
    while (true)
    {
        var ctx = await sitio.GetContextAsync();
        string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
        string html;
        if (ctx.Request.Url!.AbsolutePath == "/login")
        {
            html = form == "usuario=demo&clave=secreto" ? "Bienvenido demo" : "Acceso denegado";
            if (html.StartsWith("Bienvenido")) ctx.Response.Headers.Add("Set-Cookie", "sesion=1; path=/");
        }
        else
        {
            html = ctx.Request.Cookies["sesion"] == null ? "Sesion expirada"
                : "<table><tr><td>101</td><td>Ana López</td></tr><tr><td>102</td><td>Luis Pérez</td></tr></table>";
        }
        ctx.Response.ContentType = "text/html; charset=utf-8";
        ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(html));
        ctx.Response.Close();
    }
});

// Builds a joint that ends its process successfully once the named step succeeds.
HTMLJoint Fin(string paso) => new() { StepId = paso, SuccessAction = new() { NextAction = HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess } };

// The step succeeds only if the reply contains the welcome word. The listener compares the whole
// request body, so the posted fields must encode to exactly the string it expects.
var login = new HTMLStepConfiguration(Url + "login", null, "POST", new HTMLValidatorSelector(new List<string> { "Bienvenido" }), new(), "login")
{
    Valores = { new("usuario", "demo", HTMLValueCollection.Tipo.Fijo), new("clave", "secreto", HTMLValueCollection.Tipo.Fijo) }
};
var procesoLogin = new HTMLProcess.HTMLProcessConfig("Login", new() { login }, new() { Fin("login") }, "login", HTMLProcess.HTMLProcessConfig.LoggedOutType.None, "(Sesion expirada)");

var columnas = new Configuration { ExpresionRegularRenglon = "<tr>.*?</tr>" };
columnas.Columnas.Add(new() { Name = "Id", SQLDataType = typeof(string), ExpresionRegular = "<td>(\\d+)</td>" });
// The Nombre pattern matches the id cell without capturing it, so its group takes the second cell.
// On the first row that is Ana López rather than 101.
columnas.Columnas.Add(new() { Name = "Nombre", SQLDataType = typeof(string), ExpresionRegular = "<td>\\d+</td><td>(.*?)</td>" });
var tabla = new HTMLStepConfiguration(Url + "tabla", null, "GET", new HTMLValidatorSelector(new List<string> { "<table" }),
    new() { new HTMLDecoderToDataTable("Tabla", false, columnas, HTMLDecoderToDataTable.TipoDecodificacion.HTML) }, "tabla");
var procesoTabla = new HTMLProcess.HTMLProcessConfig("Tabla", new() { tabla }, new() { Fin("tabla") }, "tabla", HTMLProcess.HTMLProcessConfig.LoggedOutType.ExitProcess, "(Sesion expirada)");
var etapa = new HTMLStageConfiguration("Tabla", procesoTabla, new(), StartModes.OneTime, new DataConnectorDataTable("Id", "Tabla"), (wf, salida, tarea) => salida, (wf, ex) => { });

var terminado = new TaskCompletionSource<Exception?>();
var webflow = new Webflow._8.Webflow(Guid.NewGuid(), "(Sesion expirada)", procesoLogin, new() { etapa }, Webflow._8.Webflow.WebflowLogoutType.Continue, new List<StageTask>());
webflow.OnSQLData += (wf, logs, tareas) =>
{
    foreach (var t in tareas) Console.WriteLine($"Tarea {t.TaskId}: {t.Properties["Nombre"].Value}");
};
webflow.OnFinalize += (wf, ex) => terminado.TrySetResult(ex);
webflow.Ejecutar();
// Waits up to 60 seconds. If OnFinalize has not fired by then, WaitAsync throws TimeoutException
// and the disposal and output lines below do not run.
var error = await terminado.Task.WaitAsync(TimeSpan.FromSeconds(60));
webflow.Dispose();
Console.WriteLine(error == null ? "OnFinalize: terminado sin error" : "OnFinalize: " + error.Message);
sitio.Stop();
