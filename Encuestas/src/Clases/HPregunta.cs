/*
 * Groups the options of one question and decides from them whether the question is answered and
 * what its answers are. AgregarOpcion copies the question type into each option's flags.
 */
namespace Encuestas.Clases;

public class HPregunta
{
  #region Atributos

  public PreguntaTipo Tipo { get; private set; }
  public int PreguntaId { get; private set; }

  public string Pregunta { get; private set; }

  private List<HOpcion>? Opciones { get; set; }

  #endregion

  #region Métodos públicos

  public List<HOpcion>? OpcionesGet() => Opciones;

  public void AgregarOpcion(HOpcion opcion)
  {
    // Options of open and rating questions start selected, so only their typed text decides
    // whether the question is answered. Only multiple-answer questions set Multiple.
    opcion.UnaOpcion = Tipo is PreguntaTipo.PreguntaAbierta or PreguntaTipo.Rating5Estrellas;
    if (opcion.UnaOpcion)
      opcion.Seleccionado = true;

    opcion.Multiple = Tipo == PreguntaTipo.OpcionMultipleMuchasRespuestas;

    opcion.PreguntaId = PreguntaId;
    Opciones.Add(opcion);
  }

  #endregion

  #region Propiedades

  public HPregunta(int preguntaId, string pregunta, PreguntaTipo tipo)
  {
    PreguntaId = preguntaId;
    Pregunta = pregunta;
    Opciones = [];
    Tipo = tipo;
  }
  public bool Respondida
  {
    get
    {
      // Answered when at least one selected option has non-blank text. For example, a closed
      // option counts as soon as it is selected, because its text is its label.
      return Opciones.Count != 0 && Opciones.Where(f => f.Seleccionado && f.RespuestaTexto.Trim() != string.Empty).Count() > 0;
    }
  }

  public List<string> Respuesta
  {
    get
    {
      return Opciones.Count == 0
        ? []
        : Opciones.Where(
          f => 
          f.Seleccionado 
          && f.RespuestaTexto.Trim() != string.Empty)
          .Select(r => r.RespuestaTexto
          ).ToList();
    }
  }

  #endregion

  #region Enumeradores

  public enum PreguntaTipo
  {
    PreguntaAbierta = 1,
    OpcionMuktiple1Respuesta = 2,
    OpcionMultipleMuchasRespuestas = 3,
    VerdaderoFalso = 4,
    Rating5Estrellas =6
  }

  
  #endregion
}
