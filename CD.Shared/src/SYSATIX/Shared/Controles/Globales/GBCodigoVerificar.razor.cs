/*
 * Drives a six-box entry for a numeric one-time code and sends the code for verification once
 * every box holds a digit. Each box's property setter passes its input through Validar, which
 * keeps one digit and spreads a pasted multi-digit value into the following boxes. The setter then
 * calls VerificaValido, which joins the six digits and, when all of them parse, starts ValidarOTP.
 * ManejarTecla only moves keyboard focus between the inputs. ValidarOTP calls the environment
 * service off the render thread and reports back through DelegadoValido or ErrorStr.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Concurrent;

namespace SYSATIX.Shared.Controles.Globales;

public partial class GBCodigoVerificar
{
    /// <summary>
    /// Backing fields for each box's text. Validar writes later boxes' fields directly, so a paste
    /// fills them without running their setters.
    /// </summary>
    private string _codigo1;
    private string _codigo2;
    private string _codigo3;
    private string _codigo4;
    private string _codigo5;
    private string _codigo6;
    /// <summary>
    /// References to the six inputs, used only to move focus.
    /// </summary>
    private ElementReference C1;
    private ElementReference C2;
    private ElementReference C3;
    private ElementReference C4;
    private ElementReference C5;
    private ElementReference C6;
    [Inject] private IPrincipal principal { get; set; }
    [Inject] private IFormFactor formFactor { get; set; }
    [Parameter] public d2String DelegadoValido { get; set; }
    [Parameter] public string Email { get; set; }
    [Parameter] public string Token { get; set; }
    /// <summary>
    /// ErrorStr takes the exception message from a failed verification. Validando is true from the
    /// moment a full code is sent until either callback clears it.
    /// </summary>
    public string ErrorStr { get; set; } = null;
    public bool Validando { get; set; } = false;

    private string Codigo1
    {
        get => _codigo1;
        set
        {
            // Each setter keeps this order. Normalizing first lets VerificaValido see the final
            // digits, including any filled by a paste, and the component then re-renders.
            _codigo1 = Validar(value, 1);
            VerificaValido();
            StateHasChanged();
        }
    }
    private string Codigo2
    {
        get => _codigo2;
        set
        {
            _codigo2 = Validar(value, 2);
            VerificaValido();
            StateHasChanged();
        }
    }
    private string Codigo3
    {
        get => _codigo3;
        set
        {
            _codigo3 = Validar(value, 3);
            VerificaValido();
            StateHasChanged();
        }
    }
    private string Codigo4
    {
        get => _codigo4;
        set
        {
            _codigo4 = Validar(value, 4);
            VerificaValido();
            StateHasChanged();
        }
    }
    private string Codigo5
    {
        get => _codigo5;
        set
        {
            _codigo5 = Validar(value, 5);
            VerificaValido();
            StateHasChanged();
        }
    }
    private string Codigo6
    {
        get => _codigo6;
        set
        {
            _codigo6 = Validar(value, 6);
            VerificaValido();
            StateHasChanged();
        }
    }
    public void ManejarTecla(KeyboardEventArgs e, int etiqueta)
    {
        // Any digit key moves focus to the next box, and box 6 wraps around to box 1.
        if (e.Key == "1" || e.Key == "2" || e.Key == "3" || e.Key == "4" || e.Key == "5" || e.Key == "6" || e.Key == "7" || e.Key == "8" || e.Key == "9" || e.Key == "0")
        {
            switch (etiqueta)
            {
                case 1:
                    C2.FocusAsync();
                    break;
                case 2:
                    C3.FocusAsync();
                    break;
                case 3:
                    C4.FocusAsync();
                    break;
                case 4:
                    C5.FocusAsync();
                    break;
                case 5:
                    C6.FocusAsync();
                    break;
                case 6:
                    C1.FocusAsync();
                    break;
            }
        }
        else
        {
            // Backspace moves focus back one box. Box 1 has no case here, so it keeps focus.
            if (e.Key == "Backspace")
            {
                switch (etiqueta)
                {
                    case 2:
                        C1.FocusAsync();
                        break;
                    case 3:
                        C2.FocusAsync();
                        break;
                    case 4:
                        C3.FocusAsync();
                        break;
                    case 5:
                        C4.FocusAsync();
                        break;
                    case 6:
                        C5.FocusAsync();
                        break;
                }
            }
            else
            {
                // Ctrl+V moves focus forward the same way a digit does. The pasted text itself is
                // spread across the boxes by Validar.
                if (e.CtrlKey && e.Key.ToLower() == "v")
                {
                    // Pegado de código completo
                    switch (etiqueta)
                    {
                        case 1:
                            C2.FocusAsync();
                            break;
                        case 2:
                            C3.FocusAsync();
                            break;
                        case 3:
                            C4.FocusAsync();
                            break;
                        case 4:
                            C5.FocusAsync();
                            break;
                        case 5:
                            C6.FocusAsync();
                            break;
                        case 6:
                            C1.FocusAsync();
                            break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the text to keep in box posicion. Input that does not parse as an int, whether
    /// non-numeric or out of range, clears the box.
    /// </summary>
    private string Validar(string valor, int posicion)
    {
        if(int.TryParse(valor, out int intValor))
        {
            if (intValor.ToString().Length == 1)
                return valor;
            else
            {
                int numItems;
                // numItems is the exclusive upper bound of box numbers to fill, capped at 7 so box
                // 6 is the last. Example: "123456" in box 1 gives 6-1+1=6, which is not below 6,
                // so numItems is 7; the loop sets boxes 2 to 6 to "2" through "6", and box 1 keeps
                // "1". "12" in box 1 gives numItems 3 and fills only box 2. Digits that would go
                // past box 6 are dropped.
                if (valor.Length - 1 + posicion < 6)
                    numItems = valor.Length + posicion;
                else
                    numItems = 7;
                // index walks the pasted string from its second character, in step with the box
                // number i.
                int index = 0;
                for (int i = posicion + 1; i < numItems; i++)
                {
                    index++;
                    switch (i)
                    {
                        case 2:
                            _codigo2 = valor.Substring(index, 1);
                            break;
                        case 3:
                            _codigo3 = valor.Substring(index, 1);
                            break;
                        case 4:
                            _codigo4 = valor.Substring(index, 1);
                            break;
                        case 5:
                            _codigo5 = valor.Substring(index, 1);
                            break;
                        case 6:
                            _codigo6 = valor.Substring(index, 1);
                            break;
                    }
                }
                return valor.Substring(0, 1);
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Builds the code box by box and returns false at the first box that does not parse, so
    /// nothing is sent until all six hold digits. For example, boxes 4,0,7,1,9,2 yield "407192".
    /// Because every setter calls this, editing a box while all six are full sends the code again.
    /// </summary>
    private bool VerificaValido()
    {
        var codigo = string.Empty;
        if(!int.TryParse(_codigo1, out int intValue))
            return false;
        codigo += intValue;
        if (!int.TryParse(_codigo2, out intValue))
            return false;
        codigo += intValue;
        if (!int.TryParse(_codigo3, out intValue))
            return false;
        codigo += intValue;
        if (!int.TryParse(_codigo4, out intValue))
            return false;
        codigo += intValue;
        if (!int.TryParse(_codigo5, out intValue))
            return false;
        codigo += intValue;
        if (!int.TryParse(_codigo6, out intValue))
            return false;
        codigo += intValue;
        Validando = true;
        ValidarOTP(codigo);
        return true;
    }
    public void ValidarOTP(string codigo)
    {
        Validando = true;
        StateHasChanged();
        // The verification runs on a thread-pool task so the UI is not held up. Its callbacks may
        // then run off the component's dispatcher, which is why they re-render through
        // InvokeAsync.
        _ = Task.Run(() =>
        {
            // The injected principal must be a Central for this cast to succeed.
            ServiciosEntorno.OneTimePassVerificar((Central)principal, formFactor, Email, Token, codigo, () =>
            {
                // On success the parent receives the email and the verified code.
                DelegadoValido?.Invoke(Email, codigo);
                Validando = false;
                InvokeAsync(() => StateHasChanged());
            }, (ex) =>
            {
                ErrorStr = ex.Message;
                Validando = false;
                InvokeAsync(() => StateHasChanged());
            });
        });
    }
}
