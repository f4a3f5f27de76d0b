/*
 * Renders one survey question: its text, its current answer in debug mode, and an ENOpcion child
 * for each option. An option change re-renders the question and is forwarded to the parent survey
 * through _actualizar. CorregirRadio lets an option clear the selection of its sibling options.
 */
using Encuestas.Clases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace Encuestas
{
    public class ENPregunta : ComponentBase
    {
        [Parameter]
        public bool IsDebugMode { get; set; }

        [Parameter]
        public bool Resaltar { get; set; }

        [Parameter]
        public EventCallback _actualizar { get; set; }

        [Parameter]
        public HPregunta _pregunta { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-start");
            builder.OpenElement(4, "label");
            // The label turns red only when the parent asks for highlighting and this question
            // still has no answer. Otherwise only the base classes apply.
            builder.AddAttribute(5, "class", "form-text m-1 " + (Resaltar && !_pregunta.Respondida ? "text-danger" : ""));
            builder.AddContent(6, _pregunta.Pregunta);
            builder.CloseElement();
            if (IsDebugMode)
            {
                if (!_pregunta.Respondida)
                {
                    builder.AddMarkupContent(7, "<strong class=\"form-text text-red m-1 \">Sin respuesta</strong>");
                }
                else
                {
                    builder.OpenElement(8, "strong");
                    builder.AddAttribute(9, "class", " form-text text-green m-1");
                    // The debug view joins the answer values with a vertical bar.
                    builder.AddContent(10, string.Join("|", _pregunta.Respuesta));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            foreach (HOpcion op in _pregunta.OpcionesGet())
            {
                builder.OpenComponent<ENOpcion>(14);
                builder.AddComponentParameter(15, "_opcion", op);
                // Re-renders this question first so its label and debug text reflect the new
                // answer, then notifies the survey without awaiting the returned task.
                builder.AddComponentParameter(16, "_actualizar", EventCallback.Factory.Create(this, () =>
                {
                    StateHasChanged();
                    _ = _actualizar.InvokeAsync();
                }));
                builder.AddComponentParameter(17, "_corregirRadio", new Clases.Delegados.DOpcion(CorregirRadio));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Deselects every option whose OpcionId differs from the given one and leaves that
        /// option's own state untouched. For example, with options 1, 2 and 3 and option 2 passed
        /// in, options 1 and 3 end up unselected.
        /// </summary>
        public void CorregirRadio(HOpcion opcion)
        {

            foreach (HOpcion op in _pregunta.OpcionesGet())
            {
                if (op.OpcionId != opcion.OpcionId)
                {
                    op.Seleccionado = false;
                }
            }
        }
    }


}
