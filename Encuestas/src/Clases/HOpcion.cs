/*
 * Holds one answer option and derives the text saved for it from its type: typed text for open and
 * rating options, the option's own label for closed ones, and fixed words for true and false.
 */
namespace Encuestas.Clases;

public class HOpcion
{
  #region Atributos

  private string _respuestaTexto{ get; set; }
  public int OpcionId { get; private set; }
  public int PreguntaId { get; set; }

  public OpcionesTipo Tipo { get; private set; }
  public string Texto { get; private set; }

  /// <summary>
  /// Seleccionado, Multiple and UnaOpcion are set by HPregunta.AgregarOpcion from the question
  /// type, and ENOpcion toggles Seleccionado.
  /// </summary>
  public bool Seleccionado { get; set; } = false;

  public bool Multiple { get; set; }

  public bool UnaOpcion { get; set; } = false;
  /// <summary>
  /// Never returns null, because a missing typed answer, an unknown type or an exception gives an
  /// empty string; HPregunta relies on this when it calls Trim.
  /// </summary>
  public string RespuestaTexto
  {
    get
    {
      string resultado;

      try
      {
        switch (Tipo)
        {
          case OpcionesTipo.TextoAbierto:
            resultado = _respuestaTexto;
            break;
          case OpcionesTipo.Cerrada:
            resultado = Texto;
            break;
          case OpcionesTipo.Rating5Estrellas:
            resultado = _respuestaTexto;
            break;
          case OpcionesTipo.Verdadero:
            resultado = "Verdadero";
            break;
          case OpcionesTipo.Falso:
            resultado = "Falso";
            break;
          default:
            resultado = string.Empty;
            break;
        }

        resultado = resultado ?? string.Empty;
      }
      catch (Exception)
      {
        resultado = string.Empty;
      }

      return resultado;
    }

    set => _respuestaTexto = value;
  }

  public enum OpcionesTipo
  {
    TextoAbierto = 1,
    Cerrada = 2,
    Rating5Estrellas = 3,
    Verdadero = 4,
    Falso = 5
  }
  #endregion

  #region Métodos públicos

  public HOpcion(int opcionId, OpcionesTipo tipo, string texto)
  {
    Tipo = tipo;
    Texto = texto;
    OpcionId = opcionId;
  }

  #endregion

}
