/*
 * Checks the survey component under bUnit from data to submission. A DataSet shaped like the
 * survey query result is turned into a survey by HEncuesta.FromDataSet and rendered. Answers are
 * entered through element ids, and the DataTable handed to DelegadoEnvio is captured. The test
 * shows that an incomplete submission is held back and flagged, and that a complete one yields one
 * row per answer.
 */
using System.Data;
using Bunit;
using Encuestas;
using Encuestas.Clases;
using Xunit;

namespace ContadorDigital.Tests.Encuestas;

public class ENEncuestaTests
{
    /// <summary>Encuesta de cinco preguntas: abierta, una opción, varias, verdadero/falso y 5 estrellas.</summary>
    public static DataSet EncuestaDataSet()
    {
        var ds = new DataSet();
        // The single row of the first table supplies the ProgramacionId (7) that every submitted
        // row must carry, as the last checks assert.
        var t0 = ds.Tables.Add(); t0.Columns.Add("ProgramacionId", typeof(int)); t0.Columns.Add("EncuestaId", typeof(int)); t0.Rows.Add(7, 3);
        var t1 = ds.Tables.Add(); t1.Columns.Add("Bienvenida"); t1.Rows.Add("Cuéntenos de su despacho");
        var t2 = ds.Tables.Add(); t2.Columns.Add("PreguntaId", typeof(int)); t2.Columns.Add("Texto"); t2.Columns.Add("PreguntaTipoId", typeof(int));
        t2.Rows.Add(1, "¿Cómo nos conoció?", 1); t2.Rows.Add(2, "Tamaño del despacho", 2); t2.Rows.Add(3, "¿Qué usa hoy?", 3);
        t2.Rows.Add(4, "¿Lleva nómina?", 4); t2.Rows.Add(5, "Califique su sistema actual", 6);
        // Options are linked to their question by PreguntaId, and the element ids used below are
        // built from OpcionId, so option 21 is #opc21.
        var t3 = ds.Tables.Add(); t3.Columns.Add("OpcionId", typeof(int)); t3.Columns.Add("PreguntaId", typeof(int)); t3.Columns.Add("Texto"); t3.Columns.Add("OpcionTipoId", typeof(int));
        t3.Rows.Add(10, 1, "Respuesta", 1);
        t3.Rows.Add(20, 2, "1 a 5", 2); t3.Rows.Add(21, 2, "Más de 5", 2);
        t3.Rows.Add(30, 3, "Excel", 2); t3.Rows.Add(31, 3, "Papel", 2); t3.Rows.Add(32, 3, "Otro sistema", 2);
        t3.Rows.Add(40, 4, "Sí", 4); t3.Rows.Add(41, 4, "No", 5);
        t3.Rows.Add(50, 5, "Estrellas", 3);
        return ds;
    }

    [Fact]
    public void Enviar_EntregaUnRenglonPorRespuestaOMarcaLaQueFalta()
    {
        using var ctx = new BunitContext();
        DataTable? enviada = null;
        var encuesta = HEncuesta.FromDataSet(EncuestaDataSet());
        var cut = ctx.Render<ENEncuesta>(p => p.Add(x => x.Encuesta, encuesta).Add(x => x.DelegadoEnvio, dt => enviada = dt));

        cut.Find("#opclbl10").Change("Por un colega");
        // Both options of the one-choice question are set, and only the later one, option 20,
        // reaches the submitted rows as "2:1 a 5".
        cut.Find("#opc21").Change(true);
        cut.Find("#opc20").Change(true);
        cut.Find("#opc30").Change(true);
        cut.Find("#opc32").Change(true);
        cut.Find("#opc40").Change(true);
        // The star question is still unanswered, so this submit must be rejected with that
        // question's label flagged.
        cut.Find("button").Click();

        Assert.Null(enviada);
        Assert.Contains("La encuesta esta incompleta", cut.Find("span.text-danger").TextContent);
        Assert.Equal(new[] { "Califique su sistema actual" }, cut.FindAll("label.text-danger").Select(l => l.TextContent));

        // Clicking the fourth star answers the last question, and its submitted text is the star
        // count, "5:4".
        cut.Find("label[title='4 estrellas']").Click();
        cut.Find("button").Click();

        Assert.NotNull(enviada);
        Assert.Equal(new[] { "1:Por un colega", "2:1 a 5", "3:Excel", "3:Otro sistema", "4:Verdadero", "5:4" },
            enviada!.Rows.Cast<DataRow>().Select(r => $"{r["PreguntaId"]}:{r["RespuestaTexto"]}"));
        Assert.All(enviada.Rows.Cast<DataRow>(), r => Assert.Equal(7, r["ProgramacionId"]));
        Assert.Empty(cut.FindAll("label.text-danger"));
    }
}
