/*
 * Renders the AIS screen: a sticky menu every time, and the companies section only when the shared
 * AIS state's active section is Empresas. That state lives on the injected principal. It is
 * created and initialized the first time it is needed, and later instances reuse it. Both child
 * components receive ActualizarUI so they can make this component re-render after they change the
 * shared state.
 */
using SYSATIX.Shared.Clases;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace SYSATIX.Shared.Controles.AIS
{
    public class AisUI : ComponentBase
    {
        #region Propiedades públicas de renderización más utilizadas
        [Inject] private Services.IPrincipal principal { get; set; }
        [Inject] private Services.IFormFactor formFactorService { get; set; }
        /// <summary>
        /// Empty when no company is active; otherwise the active company's Asignacion, which is
        /// passed down to the menu.
        /// </summary>
        public string RegistroPatronal
        {
            get
            {
                if (principal._ais.EmpresaActiva != null)
                {
                    return principal._ais.EmpresaActiva.Asignacion;
                }
                return string.Empty;
            }
        }
        public Clases.Scoped.AIS.Seccion SeccionActiva
        {
            get
            {
                return principal._ais.SeccionActiva;
            }
        }
        #endregion

        #region Renderización
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Menú fijo
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position:sticky");
            builder.OpenComponent<AisMenu>(2);
            builder.AddComponentParameter(3, nameof(AisMenu.RegistroPatronal), RegistroPatronal);
            builder.AddComponentParameter(4, nameof(AisMenu.ActualizarUI), new dGenerico(ActualizarUI));
            builder.CloseComponent();
            builder.CloseElement();

            // Sección de empresas
            if (SeccionActiva == Clases.Scoped.AIS.Seccion.Empresas)
            {
                builder.OpenComponent<AisEmpresas>(5);
                builder.AddComponentParameter(6, nameof(AisEmpresas.DelegadoActualizar), new dGenerico(ActualizarUI));
                builder.CloseComponent();
            }
        }
        #endregion

        #region On..()
        protected override async Task OnInitializedAsync()
        {
            // Creates the state only when none exists, so whatever state the principal already
            // holds is kept.
            if (principal._ais == null)
            {
                principal._ais = new Clases.Scoped.AIS();
                principal._ais.Init(formFactorService, (Central)principal);
            }
            base.OnInitialized();
        }
        /// <summary>
        /// Logs on every render, not only the first, because firstRender is not checked.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito,
                "AIS", "UI loaded");
        }
        #endregion

        #region Métodos públicos
        public void ActualizarUI()
        {
            StateHasChanged();
        }
        #endregion
    }
}
