/*
 * Declares the callback signatures for survey completion and for single-option notifications.
 */
namespace Encuestas.Clases;

public class Delegados
{

  public delegate void DEncuestaCompletada(bool completada);

  public delegate void DOpcion(HOpcion actual);

}
