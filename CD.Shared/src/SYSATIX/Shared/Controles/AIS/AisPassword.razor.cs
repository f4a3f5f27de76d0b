/*
 * Blazor password prompt that opens a company, identified by Asignacion, through the shared AIS
 * service on the injected principal. The user types a password and presses Ingresar or Enter.
 * AbrirEmpresa sets Bloquear, which swaps the buttons for a spinning logo, then tries SHA256 and,
 * if that attempt reports failure, MD5. A success hands the returned DataTable to the parent's
 * DelegadoOK. A final failure shows its message in red and brings the buttons back. Cancelar only
 * invokes DelegadoCerrar, and the parent decides what closing means.
 */
using SYSATIX.Shared.Clases;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Seguridad;
using SYSATIX.Shared.Clases.Tipos;
using Encuestas;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Numerics;
using System.Threading.Tasks;

namespace SYSATIX.Shared.Controles.AIS
{
    public class AisPassword : ComponentBase
    {
        #region Parámetros de entrada / salida
        [Parameter] public dGenerico DelegadoCerrar { get; set; }
        [Parameter] public dVoidDataTable DelegadoOK { get; set; }
        #endregion

        #region Propiedades públicas de renderización más utilizadas
        [Inject] private Services.IPrincipal principal { get; set; }

        /// <summary>
        /// Updated only by the input's onchange, so it lags behind what is typed until the box
        /// loses focus; ManejarEnter relies on this.
        /// </summary>
        public string Password { get; set; } = string.Empty;
        public string Errores { get; set; } = string.Empty;
        #endregion

        #region Propiedades de estado
        [Parameter] public string Asignacion { get; set; } = string.Empty;
        [Parameter] public string EmpresaNombre { get; set; } = string.Empty;
        #endregion

        #region Propiedades privadas de UI
        private ElementReference botonLogin;
        private ElementReference cajaPassword;
        /// <summary>
        /// True while a login is pending: it hides the buttons and the error label, shows the
        /// loading logo, and makes further Enter presses do nothing.
        /// </summary>
        private bool Bloquear { get; set; } = false;
        #endregion

        #region Renderización
        /// <summary>
        /// Sequence numbers are literal constants so the renderer can match elements across
        /// renders. The conditional blocks use their own ranges (23–28, 29 and 30–42), so a number
        /// must not be reused between branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row  p-4 rounded-4 border-1 border-black   border navfondo");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class");

            // Encabezado con el nombre de la empresa
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.OpenElement(7, "center");
            builder.OpenElement(8, "h5");
            builder.AddContent(9, EmpresaNombre);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, " ");
            builder.AddMarkupContent(11, "<h6><label for=\"lblPass1\" class=\"mt-3\">Proporcione su contraseña.</label></h6>");
            builder.CloseElement();
            builder.AddMarkupContent(12, " ");

            // Caja del password
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "name", "lblPass1");
            builder.AddAttribute(17, "type", "password");
            builder.AddAttribute(18, "class", "form-control mt-3");
            builder.AddAttribute(19, "value", Password);
            builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ManejarEnter));
            builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // Trimmed, so a password of only spaces becomes empty and AbrirEmpresa rejects it
                // with the "Proporcione un password" message.
                Password = e.Value.ToString().Trim();
            }));
            builder.AddElementReferenceCapture(22, referencia => cajaPassword = referencia);
            builder.CloseElement();
            builder.CloseElement();

            // Mensaje de error
            if (Errores != string.Empty && !Bloquear)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "row");
                builder.OpenElement(25, "center");
                builder.OpenElement(26, "label");
                builder.AddAttribute(27, "class", "fw-bold text-danger mt-3  ");
                builder.AddContent(28, Errores);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (Bloquear)
            {
                // Indicador de carga
                builder.AddMarkupContent(29, "<div><center class=\"m-3\"><img src=\"_content/CD.Shared/Imagenes/Logo-Simple.png\" class=\"mini-rotating-logo\" alt=\"Cargando\"></center></div>");
            }
            else
            {
                // Botones
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "row mt-4");
                builder.OpenElement(32, "center");

                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "class", "btn btn-primary");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirEmpresa()));
                builder.AddElementReferenceCapture(36, referencia => botonLogin = referencia);
                builder.AddMarkupContent(37, "<div><span>\r\n                                Ingresar\r\n                            </span></div>");
                builder.CloseElement();

                builder.AddMarkupContent(38, " ");

                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "btn btn-outline-danger ");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DelegadoCerrar.Invoke()));
                builder.AddMarkupContent(42, "<div><span>\r\n                                Cancelar\r\n                            </span></div>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region On...()
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only on the first render, so later re-renders, for example after an error, do not
            // pull focus back to the box.
            if (firstRender)
            {
                // Establecer el foco en el campo de texto del Password una vez que se renderice
                cajaPassword.FocusAsync();
            }
        }
        #endregion

        #region Métodos de eventos
        private void AbrirEmpresa()
        {
            principal.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Navegacion,
                      Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Hito,
                      "AIS Click",
                      nameof(AisPassword),
                                 new List<string>() { "Ingresar" });
            // Set before either branch. On an empty password, ManejarError clears it again at
            // once, so the spinner stays up only while EmpresaAbrir is pending.
            Bloquear = true;
            if (Password != string.Empty)
            {
                LoginSHA256();
            }
            else
            {
                ManejarError(new Exception("Proporcione un password"));
            }
            // Renders the blocked state immediately. Results that arrive later re-render through
            // InvokeAsync in the handlers.
            StateHasChanged();
        }
        private void LoginSHA256()
        {
            // The failure callback discards its exception and retries with MD5, so a SHA256 error
            // is never shown; only the MD5 outcome reaches ManejarOk or ManejarError.
            principal._ais.EmpresaAbrir(Asignacion,
                Password,
                ManejarOk,
                ex => { LoginMD5(); },
                Clases.Scoped.AIS.EncType.SHA256);
        }
        private void LoginMD5()
        {
            principal._ais.EmpresaAbrir(Asignacion,
                Password,
                ManejarOk,
                ManejarError,
                Clases.Scoped.AIS.EncType.MD5);
        }
        /// <summary>
        /// May be called from the AIS callbacks, so the re-render goes through InvokeAsync.
        /// Clearing Bloquear brings the buttons back and lets the error label render, because the
        /// label is hidden while blocked.
        /// </summary>
        private void ManejarError(Exception ex)
        {
            Errores = ex.Message;
            Bloquear = false;
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Bloquear is cleared directly, while the parent's DelegadoOK and the re-render run on the
        /// component's dispatcher through InvokeAsync.
        /// </summary>
        private void ManejarOk(DataTable dt)
        {
            Bloquear = false;

            // Invokar en el hilo de Blazor
            InvokeAsync(() =>
            {
                DelegadoOK.Invoke(dt);
                StateHasChanged();
            });
        }
        /// <summary>
        /// Moving focus to the button blurs the input, which fires its onchange and stores the
        /// typed text in Password. The 400 ms delay leaves time for that event before AbrirEmpresa
        /// reads Password on the dispatcher.
        /// </summary>
        public void ManejarEnter(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                botonLogin.FocusAsync();
                Task.Run(async () =>
                {
                    await Task.Delay(400);
                    InvokeAsync(() =>
                    {
                        // A second Enter while the company is being opened starts nothing.
                        if (!Bloquear)
                        {
                            AbrirEmpresa();
                        }
                    });
                });
            }
        }
        #endregion
    }
}
