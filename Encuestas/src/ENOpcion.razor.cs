/*
 * Component code for one option that writes the user's choice into the shared HOpcion and notifies
 * the parent through _actualizar.
 */
using Encuestas.Clases;
using static Encuestas.Clases.Delegados;
using Microsoft.AspNetCore.Components;

namespace Encuestas;

public partial class ENOpcion : ComponentBase
{
  [Parameter] public HOpcion? _opcion { get; set; }

  [Parameter] public EventCallback _actualizar { get; set; }

  int _starRating { get; set; }
  public int StarRating
  {
    get => _starRating;

    // Stores the rating as text, so 4 becomes "4", which RespuestaTexto returns for rating
    // options.
    set
    {
      _starRating = value;
      _opcion.RespuestaTexto = value.ToString();
      _actualizar.InvokeAsync();
      StateHasChanged();
    }
  }

  [Parameter] public DOpcion? _corregirRadio { get; set; }

  #region Métodos públicos

  public void Actualizar()
  {
    _opcion.Seleccionado = !_opcion.Seleccionado;

    // Only single-answer options that are neither open nor rating pass themselves to
    // _corregirRadio.
    if (!_opcion.Multiple && _opcion.Tipo != HOpcion.OpcionesTipo.Rating5Estrellas && !_opcion.UnaOpcion)
      _corregirRadio?.Invoke(_opcion);

    _actualizar.InvokeAsync();
    StateHasChanged();
  }

  #endregion

}
