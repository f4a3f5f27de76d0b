/*
 * A three-stage password-recovery component that builds its markup by hand with RenderTreeBuilder,
 * choosing the markup from EstadoVisual. Stage one collects the email, and SolicitarOneTime asks
 * ServiciosEntorno for a one-time pass; on success it keeps the returned token and switches to
 * stage two. Stage two hosts GBCodigoVerificar with that email and token, and when the child
 * reports a valid code, the code is stored and stage three opens. ResetPassword checks the two
 * typed passwords locally, then sends email, token, code and new password, and hands email and
 * password to DelegadoOk on success. Each service callback re-renders through InvokeAsync so
 * StateHasChanged runs on the component's dispatcher, whatever thread calls back.
 */
using System;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SYSATIX.Shared.Controles.Globales
{
    public class GBPasswordRecuperar : ComponentBase
    {
        //Variables de clase
        public string _token;
        /// <summary>
        /// Starts at Etapa1 because an unset enum property holds its first member (value 0). It is
        /// changed only by the service and child callbacks.
        /// </summary>
        private Visual EstadoVisual { get; set; }
        [Parameter] public string Email { get; set; } = string.Empty;
        /// <summary>
        /// Called in ResetPassword with the email and the new password once the service confirms
        /// the reset.
        /// </summary>
        [Parameter] public d2String DelegadoOk { get; set; }
        /// <summary>
        /// Invoked with the null-conditional operator by every Cancelar button, so the parent may
        /// leave it unset.
        /// </summary>
        [Parameter] public dGenerico DelegadoCancelar { get; set; }
        /// <summary>
        /// Message shown in red under the buttons in stages one and three. It is filled either by
        /// the local checks in ResetPassword or by a service exception's Message.
        /// </summary>
        public string ErrorStr { get; set; } = string.Empty;
        public string Pass1 { get; set; } = string.Empty;
        public string Pass2 { get; set; } = string.Empty;
        /// <summary>
        /// Verification code received from GBCodigoVerificar in stage two and required by the reset
        /// call in stage three.
        /// </summary>
        public string Codigo { get; set; } = string.Empty;
        [Inject] private IPrincipal principal { get; set; }
        [Inject] private IFormFactor formFactor { get; set; }
        //Enumerados
        private enum Visual { Etapa1, Etapa2, Etapa3 }
        //Métodos
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal and never overlap between branches (0–38, 39–48,
            // 49–98). Because of this, the diffing algorithm treats each stage's frames as
            // distinct when the stage changes.
            switch (EstadoVisual)
            {
                case Visual.Etapa1:
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "p-4");
                    // Static HTML is inserted as raw markup, so no bindings or events can live
                    // inside these strings.
                    builder.AddMarkupContent(2, "<div class=\"row\"><div class=\"d-flex justify-content-center\"><img src=\"_content/CD.Shared/Imagenes/Logo-Simple.png\" width=\"90\" class=\"logo-small\" alt=\"Logo\"></div></div>\r\n            ");
                    builder.AddMarkupContent(3, "<div class=\"row\"><div class=\"d-flex justify-content-center\"><h2 class=\"m-3\">Recuperar contraseña</h2></div></div>\r\n            ");
                    builder.AddMarkupContent(4, "<div class=\"row mt-4\"><div class=\"d-flex justify-content-center\"><center><label for=\"txbEmail\" class=\"form-label m-2\" style=\"max-width:300px\">Proporcione el correo electrónico con el que registró su cuenta.</label></center></div></div>\r\n            ");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "row ");
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "d-flex justify-content-center mt-3");
                    builder.OpenElement(9, "input");
                    builder.AddAttribute(10, "name", "txbEmail1");
                    builder.AddAttribute(11, "style", "max-width:350px;");
                    builder.AddAttribute(12, "class", "form-control text-center");
                    builder.AddAttribute(13, "type", "email");
                    builder.AddAttribute(14, "value", Email);
                    // onchange fires when the field is committed (blur or Enter), not on each
                    // keystroke. Email is therefore only as current as the last commit when the
                    // button is clicked.
                    builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => { Email = e.Value.ToString(); }));
                    // The two-argument AddAttribute emits a valueless boolean attribute.
                    builder.AddAttribute(16, "autofocus");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\r\n            ");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "row mt-5");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "d-flex justify-content-center ");
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "class", "btn btn-danger m-2");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DelegadoCancelar?.Invoke(); }));
                    builder.AddContent(26, "Cancelar");
                    builder.CloseElement();
                    builder.AddMarkupContent(27, "\r\n                        ");
                    builder.OpenElement(28, "button");
                    builder.AddAttribute(29, "type", "button");
                    builder.AddAttribute(30, "class", "btn btn-primary m-2");
                    // SolicitarOneTime returns before the service answers, so any visible change
                    // comes from its callbacks rather than from the click's automatic re-render.
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SolicitarOneTime));
                    builder.AddMarkupContent(32, "Recuperar contraseña");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\r\n                ");
                    builder.OpenElement(34, "p");
                    builder.AddAttribute(35, "class", "text-center");
                    builder.OpenElement(36, "label");
                    builder.AddAttribute(37, "class", "form-label text-danger");
                    // Shows the error from a failed one-time-pass request.
                    builder.AddContent(38, ErrorStr);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                case Visual.Etapa2:
                    // Stage two delegates code entry and checking to the child, passing the email
                    // and the token needed to validate it.
                    builder.OpenComponent<GBCodigoVerificar>(39);
                    builder.AddComponentParameter(40, "Email", Email);
                    builder.AddComponentParameter(41, "Token", _token);
                    // The child reports the email and the accepted code; only the code is kept
                    // here. The stage is switched before the re-render is queued so the next
                    // render shows stage three.
                    builder.AddComponentParameter(42, "DelegadoValido", new d2String((email, codigo) =>
                    {
                        EstadoVisual = Visual.Etapa3;
                        Codigo = codigo;
                        // Queues the re-render on the dispatcher because the child may call this
                        // delegate outside the current render.
                        InvokeAsync(() =>
                        {
                            StateHasChanged();
                        });
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(43, "\r\n            ");
                    builder.OpenElement(44, "center");
                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "class", "btn btn-danger");
                    builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DelegadoCancelar?.Invoke(); }));
                    builder.AddContent(48, "Cancelar");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                // Stage three collects the new password twice and shows ErrorStr above the action
                // buttons.
                case Visual.Etapa3:
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "card text-center p-5 m-2");
                    builder.AddMarkupContent(51, "<h2>Escribe una nueva contraseña</h2>\r\n                ");
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "justify-content-center");
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "row  mt-3");
                    builder.AddMarkupContent(56, "<div class=\"col\"><label class=\"form-label\">Contraseña:</label></div>\r\n                        ");
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class", "col");
                    builder.OpenElement(59, "input");
                    builder.AddAttribute(60, "class", "form-control");
                    builder.AddAttribute(61, "name", "Pass1");
                    builder.AddAttribute(62, "type", "password");
                    builder.AddAttribute(63, "value", Pass1);
                    // As in stage one, Pass1 and Pass2 update on commit, which happens when the
                    // field loses focus as the user clicks Cambiar contraseña.
                    builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => { Pass1 = e.Value.ToString(); }));
                    builder.AddAttribute(65, "autofocus");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\r\n                    ");
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "row mt-3 mb-3");
                    builder.AddMarkupContent(69, "<div class=\"col\"><label class=\"form-label\">Confirma tu contraseña:</label></div>\r\n                        ");
                    builder.OpenElement(70, "div");
                    builder.AddAttribute(71, "class", "col");
                    builder.OpenElement(72, "input");
                    builder.AddAttribute(73, "class", "form-control");
                    builder.AddAttribute(74, "name", "Pass1");
                    builder.AddAttribute(75, "type", "password");
                    builder.AddAttribute(76, "value", Pass2);
                    builder.AddAttribute(77, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => { Pass2 = e.Value.ToString(); }));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(78, "\r\n                    ");
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "row  mt-4");
                    builder.OpenElement(81, "div");
                    builder.OpenElement(82, "p");
                    builder.AddAttribute(83, "class", "text-center mt-3");
                    builder.OpenElement(84, "label");
                    builder.AddAttribute(85, "class", "form-label text-danger");
                    builder.AddContent(86, ErrorStr);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(87, "\r\n                            ");
                    builder.OpenElement(88, "div");
                    builder.AddAttribute(89, "class", "d-flex justify-content-around");
                    builder.OpenElement(90, "button");
                    builder.AddAttribute(91, "class", "btn btn-danger");
                    builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DelegadoCancelar?.Invoke(); }));
                    builder.AddContent(93, "Cancelar");
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\r\n                                ");
                    builder.OpenElement(95, "button");
                    builder.AddAttribute(96, "class", "btn btn-primary");
                    // All password checks happen in ResetPassword, not in the inputs.
                    builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPassword));
                    builder.AddMarkupContent(98, "Cambiar contraseña");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
            }
        }
        /// <summary>
        /// Casts the injected principal to Central, so an implementation of another type throws
        /// InvalidCastException here. The service reports the outcome only through the token or
        /// exception callbacks.
        /// </summary>
        public void SolicitarOneTime()
        {
            ServiciosEntorno.OneTimePassSolicitar((Central)principal, formFactor, Email, 1,
                (token) =>
            {
                // The token is stored before the stage changes so that the stage-two render passes
                // a non-null Token to GBCodigoVerificar.
                _token = token;
                EstadoVisual = Visual.Etapa2;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            },
            (ex) =>
            {
                // Only the message is kept. The stage stays at Etapa1 so the user can correct the
                // email and retry.
                ErrorStr = ex.Message;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        /// <summary>
        /// Runs three local checks in order and stops at the first failure, re-rendering to show
        /// it. For example, "abc" vs "abd" gives the mismatch message, two empty fields give the
        /// empty message, "abc1234" twice (7 chars) gives the length message, and "abcd1234" twice
        /// reaches the service.
        /// </summary>
        public void ResetPassword()
        {
            if (Pass1 != Pass2)
            {
                ErrorStr = "La contraseña debe ser igual en los dos campos.";
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
                return;
            }
            // Reached only when both fields match. It is checked before the length rule so an
            // empty password gets its own message instead of the 8-character one.
            if (Pass1 == string.Empty)
            {
                ErrorStr = "Porporcione una contraseña.";
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
                return;
            }
            // Length counts UTF-16 code units, so 8 is the minimum number of chars as .NET
            // measures them.
            if (Pass1.Length < 8)
            {
                ErrorStr = "La contrsaeña debe ser de al menos 8 caracteres.";
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
                return;
            }
            // Combines values from all three stages: Email from stage one, _token from the
            // request, Codigo from the child, and Pass1 from stage three.
            ServiciosEntorno.OneTimePassReestablecer((Central)principal, formFactor, Email, _token, Pass1, Codigo,
                () =>
            {
                // On success no re-render is queued here; what follows is left to the DelegadoOk
                // handler.
                DelegadoOk(Email, Pass1);
            },
            (ex) =>
            {
                // The error stays on stage three, so the user can edit the passwords and submit
                // again with the same token and code.
                ErrorStr = ex.Message;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        
    }
}
