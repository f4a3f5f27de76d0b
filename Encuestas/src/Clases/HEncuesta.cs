/*
 * Builds a survey from a four-table DataSet and turns its answers back into a flat DataTable with
 * one row per answer. FromDataSet brings in the questions and their options. Completada and
 * ToDataTable then read each question's Respondida and Respuesta, which depend on which options
 * were selected and filled in.
 */
using System.Data;

namespace Encuestas.Clases;

public class HEncuesta
{
  #region Atributos

  public int EncuestaId { get; private set; }
  public int ProgramacionId { get; private set; }
  public string Bienvenida { get; private set; }
  public List<HPregunta> Preguntas { get; private set; }

  #endregion

  #region Métodos públicos

  public HEncuesta(int programacionId, int encuestaId, string bienvenida)
  {
    Preguntas = [];
    EncuestaId = encuestaId;
    Bienvenida = bienvenida;
    ProgramacionId = programacionId;
  }

  public event Delegados.DEncuestaCompletada? DelegadoCompletado;

  /// <summary>
  /// Reading this also raises DelegadoCompletado with the same result, so every check notifies
  /// subscribers; a survey with no questions reports true.
  /// </summary>
  public bool Completada
  {
    get
    {
      int sinResponder = Preguntas.Where(p => !p.Respondida).Count();

      DelegadoCompletado?.Invoke(sinResponder == 0);

      return sinResponder == 0;
    }
  }

  /// <summary>
  /// Expects ProgramacionId and EncuestaId in table 0 row 0, Bienvenida in table 1 row 0, one
  /// question per row in table 2, and the options of all questions in table 3.
  /// </summary>
  public static HEncuesta FromDataSet(DataSet DS)
  {
    int programacionId = Convert.ToInt32(DS.Tables[0].Rows[0]["ProgramacionId"].ToString());
    int encuestaId = Convert.ToInt32(DS.Tables[0].Rows[0]["EncuestaId"]);
    string bienvenida = Convert.ToString(DS.Tables[1].Rows[0]["Bienvenida"]);

    HEncuesta resultado = new(programacionId, encuestaId, bienvenida);

    //RECORRIENDO PREGUNTAS
    foreach (DataRow dr in DS.Tables[2].Rows)
    {
      int preguntaId = Convert.ToInt32(dr["PreguntaId"]);
      string preguntaTexto = dr["Texto"].ToString();
      HPregunta.PreguntaTipo preguntaTipo = (HPregunta.PreguntaTipo)Convert.ToInt32(dr["PreguntaTipoId"]);

      HPregunta pregunta = new(preguntaId, preguntaTexto, preguntaTipo);


      //AGREGANDO OPCIONES A LA PREGUNTA
      foreach (DataRow drAux in from DataRow r in DS.Tables[3].Rows where Convert.ToInt32(r["PreguntaId"]) == Convert.ToInt32(dr["PreguntaId"]) select r)
      {
        // Options reach their question by matching PreguntaId, and all of table 3 is scanned again
        // for each question.
        HOpcion.OpcionesTipo opcionTipo = (HOpcion.OpcionesTipo)Convert.ToInt32(drAux["OpcionTipoId"]);
        int opcionId = Convert.ToInt32(drAux["OpcionId"]);
        string? opcionTexto = drAux["Texto"].ToString();

        HOpcion opcion = new(opcionId, opcionTipo, opcionTexto);
        pregunta.AgregarOpcion(opcion);
      }

      resultado.Preguntas.Add(pregunta);
    }
    return resultado;
  }

  public DataTable ToDataTable()
  {
    // -1 means no user, so UsuarioId stays DBNull in every row.
    return ToDataTable(-1);
  }

  public DataTable ToDataTable(long usuarioId)
  {
    DataTable dt = new DataTable();
    dt.Columns.Add("ProgramacionId", typeof(int));
    dt.Columns.Add("EncuestaId", typeof(int));
    dt.Columns.Add("PreguntaId", typeof(int));
    dt.Columns.Add("UsuarioId", typeof(long));
    dt.Columns.Add("RespuestaTexto", typeof(string));
    dt.Columns.Add("Fecha", typeof(DateTime));

    // Any unanswered question throws before a table is returned. Otherwise each answer string
    // becomes its own row, so a multiple-answer question with two selected options gives two rows
    // with the same PreguntaId.
    foreach (var pregunta in Preguntas)
    {
      if (!pregunta.Respondida)
        throw new Exception("La encuesta esta incompleta, favor de responder todas las preguntas");

      foreach (var respuesta in pregunta.Respuesta)
      {
        DataRow nuevaFila = dt.NewRow();
        nuevaFila["ProgramacionId"] = ProgramacionId;
        nuevaFila["EncuestaId"] = EncuestaId;
        nuevaFila["PreguntaId"] = pregunta.PreguntaId;

        if (usuarioId != -1)
          nuevaFila["UsuarioId"] = usuarioId;

        nuevaFila["RespuestaTexto"] = respuesta;
        nuevaFila["Fecha"] = DateTime.Now.ToUniversalTime();

        dt.Rows.Add(nuevaFila);
      }
    }

    // Marks the new rows Unchanged instead of Added.
    dt.AcceptChanges();

    return dt;
  }

  #endregion

}
