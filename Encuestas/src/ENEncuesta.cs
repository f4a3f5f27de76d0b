/*
 * Renders a survey as a Blazor component: a header with the welcome text, one ENPregunta child per
 * question in a scrollable box, an error line and a submit button. Submitting converts the survey
 * to a DataTable for UsuarioId and hands it to the DelegadoEnvio callback. Any exception instead
 * becomes the error text, which turns on highlighting of unanswered questions in the children.
 * Children report answer changes through Actualizar, which clears the error once the survey
 * reports itself complete.
 */
using Encuestas.Clases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Data;

namespace Encuestas
{
    public class ENEncuesta : ComponentBase
    {
        [Parameter]
        public HEncuesta Encuesta { get; set; }
        [Parameter]
        public EnvioEncuesta DelegadoEnvio { get; set; }

        /// <summary>
        /// True while an error message is shown, and passed to every question so that unanswered
        /// ones are marked; it becomes false again once the error text is cleared.
        /// </summary>
        public bool ResaltarNoRespondidas => _strErrorEncuesta != string.Empty;
        [Parameter]
        public long UsuarioId { get; set; } = -1;
        public bool IsDebugMode { get; set; }
        [Parameter]
        public string ButtonClass { get; set; } = "btn btn-primary";
        /// <summary>
        /// Holds the message of the last exception caught in validar, or is empty. Its emptiness
        /// drives ResaltarNoRespondidas, so clearing it also removes the highlighting.
        /// </summary>
        public string _strErrorEncuesta { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "max-height:80vh; margin: 5px; ");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-center");
            builder.AddMarkupContent(4, "<img src=\"_content/CD.Shared/Imagenes/Logo-Simple.png\" class=\"logo40\" alt=\"Cargando\">\r\n\r\n        ");
            builder.OpenElement(5, "h5");
            builder.AddAttribute(6, "class", "m-1");
            builder.AddContent(7, Encuesta.Bienvenida);
            builder.CloseElement();
            if (IsDebugMode)
            {
                if (Encuesta.Completada)
                {
                    builder.AddMarkupContent(8, "<strong class=\"text-primary m-1\">Completada</strong>");
                }
                else
                {
                    builder.AddMarkupContent(9, "<strong class=\"text-red m-1\">Incompleta</strong>");
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n    <br>\r\n    ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "overflow-y: auto; max-height:60vh; overflow-x:hidden");
            // The same sequence numbers repeat for every question, which Blazor's diff accepts
            // because each iteration emits the same structure.
            foreach (HPregunta pregunta in Encuesta.Preguntas)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "form-control m-1");
                builder.OpenComponent<ENPregunta>(15);
                builder.AddComponentParameter(16, "_pregunta", pregunta);
                builder.AddComponentParameter(17, "IsDebugMode", IsDebugMode);
                // The callback is created with this component as receiver, so a child's change
                // runs Actualizar here and the survey re-renders with the new completion state.
                builder.AddComponentParameter(18, "_actualizar", EventCallback.Factory.Create(this, Actualizar));
                builder.AddComponentParameter(19, "Resaltar", ResaltarNoRespondidas);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n    ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "d-flex m-2 justify-content-center");
            builder.OpenElement(23, "center");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "text-danger");
            builder.AddContent(26, _strErrorEncuesta);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n    ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "d-flex m-2 justify-content-center");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");
            builder.OpenElement(32, "center");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", ButtonClass);
            builder.AddAttribute(35, "onclick", (Action)validar);
            builder.AddContent(36, "Enviar ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n    <br>");

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // IsDebugMode is not a parameter and is reset here, so the debug markup stays hidden
            // unless it is set after initialisation.
            IsDebugMode = false;
        }

        public delegate void EnvioEncuesta(DataTable dt);

        private void validar()
        {
            try
            {
                // If ToDataTable throws, nothing is sent and the exception message is shown.
                // DelegadoEnvio runs inside the same try, so a failure there is also shown as
                // error text.
                var dt = Encuesta.ToDataTable(UsuarioId);
                _strErrorEncuesta = string.Empty;
                DelegadoEnvio(dt);
                StateHasChanged(); // forzar refresco
            }
            catch (Exception e)
            {

                _strErrorEncuesta = e.Message;
                StateHasChanged(); // forzar refresco
            }

        }


        private void Actualizar()
        {
            // Only a completed survey clears the error. Otherwise the message and the highlighting
            // stay until the next submit.
            if(Encuesta.Completada)
            {
                _strErrorEncuesta = string.Empty;
            }
            StateHasChanged();
        }
    }
}
