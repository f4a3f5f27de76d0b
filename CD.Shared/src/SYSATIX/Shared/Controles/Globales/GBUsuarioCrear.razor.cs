/*
 * Runs the sign-up form. Crear checks that a name, an e-mail and a password were entered, then
 * calls ServiciosEntorno.UsuarioCrear on a worker thread with the trimmed fields and the survey
 * table. The success and failure callbacks come back to the component's renderer through
 * InvokeAsync. On success, DelegadoActivar gets the trimmed e-mail and the password. On failure,
 * the exception message goes to ErrorStr and the form leaves its creating state.
 */
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using System.Data;

namespace SYSATIX.Shared.Controles.Globales;

/// <summary>
/// Formulario de cuenta nueva: crea el usuario con la encuesta contestada y, si el servicio lo acepta,
/// pide a Login el código de activación que llega por correo (DelegadoActivar).
/// </summary>
public partial class GBUsuarioCrear
{
    [Inject] private IPrincipal principal { get; set; }
    [Inject] private IFormFactor formFactor { get; set; }
    [Parameter] public dGenerico DelegadoOk { get; set; }
    [Parameter] public dGenerico DelegadoCancelar { get; set; }
    [Parameter] public DataTable? DtEncuesta { get; set; }
    [Parameter] public d2String DelegadoActivar { get; set; }
    [Parameter] public dString DelegadoRecuperar { get; set; }

    public string Nombre { get; set; } = string.Empty;
    public string Ap { get; set; } = string.Empty;
    public string Am { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string ErrorStr { get; set; } = string.Empty;
    private bool ErrorServicio { get; set; }
    private bool Creando { get; set; }

    private void Crear()
    {
        ErrorServicio = false;
        // Name and e-mail are tested after trimming, so whitespace alone counts as empty. The
        // password is compared as typed, so a password made of spaces passes and is sent
        // unchanged.
        if (Nombre.Trim() == string.Empty || Email.Trim() == string.Empty || Password == string.Empty)
        {
            ErrorStr = "Proporcione su nombre, correo electrónico y contraseña";
            return;
        }
        ErrorStr = string.Empty;
        Creando = true;
        // An absent DtEncuesta is replaced by an empty DataTable, so the service always receives a
        // table.
        Task.Run(() => ServiciosEntorno.UsuarioCrear((Central)principal, formFactor, Nombre.Trim(), Ap.Trim(), Am.Trim(), Email.Trim(), Telefono.Trim(), Password,
            DtEncuesta ?? new DataTable(),
            () => InvokeAsync(() => DelegadoActivar?.Invoke(Email.Trim(), Password)),
            ex => InvokeAsync(() =>
            {
                ErrorStr = ex.Message;
                ErrorServicio = true;
                Creando = false;
                StateHasChanged();
            })));
    }
}
