/*
 * Blazor component code that loads a DataSet of license options once, after the first render,
 * through principal._ais.LicenciasOpciones, which takes a success callback and an error callback.
 * The callbacks store the result or set an error flag, then ask the component to re-render. The
 * helper methods read that DataSet by table index: table 0 for groups and items, table 2 for which
 * features an option includes, and table 3 for restriction limits. All helpers dereference
 * DSLicenciasOpciones, so they must run only after CargarOpciones has stored it.
 */
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using System.Data;

namespace SYSATIX.Shared.Controles.AIS
{
    public partial class AisLicenseSelector
    {
        [Parameter] public dGenerico DelegadoCerrar { get; set; }
        [Parameter]
        public string RegistroPatronal { get; set; }

        [Inject] private IApi api { get; set; }

        [Inject] private NavigationManager navigationManager { get; set; }

        public DataSet DSLicenciasOpciones { get; set; }
        public bool ErrorCargar { get; set; }
        public bool CargandoLicencias { get; set; } = true;

        [Inject] private IPrincipal principal { get; set; }
        [Inject] private IFormFactor FormFactor { get; set; }

        /*
         * 0 - Grupos y Items
           1 - Licencias
           2- LicenciasOpcionesCaracteristasValidas
           3- LicenciasOpcionesRestricciones
           4- LicenciasLicencias
         * */
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Skips the request when a DataSet is already present, so an existing set is never
                // replaced.
                if (DSLicenciasOpciones == null)
                {
                    principal._ais.LicenciasOpciones(new dVoidDataSet(CargarOpciones), new dError(ManejarError));
                }

            }
        }

        private void CargarOpciones(DataSet dataSet)
        {
            // Success path: storing the set and clearing the loading flag before the re-render
            // lets the next render show the data.
            DSLicenciasOpciones = dataSet;
            CargandoLicencias = false;
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        private void ManejarError(Exception ex)
        {
            // CargandoLicencias stays true here, so ErrorCargar is the only sign that loading
            // failed.
            ErrorCargar = true;
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }



        /// <summary>
        /// True si el item es incluido
        /// </summary>
        private bool EvaluarCaracteristica(string caracteristica, string opcionId)
        {
            // Both ids are compared as strings, and a row must match both of them.
            var consulta = DSLicenciasOpciones.
                Tables[2].
                Rows.
                Cast<DataRow>().
                Where(b => b["CaracteristicaId"].ToString() == caracteristica &&
                b["LicenciaOpcionId"].ToString() == opcionId);

            return consulta.Count() > 0;
        }

        private string Restriccion(string opcionId, string restriccionId)
        {
            var consulta = DSLicenciasOpciones.
                Tables[3].
                Rows.
                Cast<DataRow>().
                Where(b =>
                b["LicenciaOpcionId"].ToString() == opcionId &&
                b["RestriccionId"].ToString() == restriccionId);

            // No matching row gives an empty string. With several matches, only the first row's
            // Limite is returned.
            if (consulta.Count() == 0)
            {
                return "";
            }
            return consulta.FirstOrDefault()["Limite"].ToString();
        }
        private string MobileOnly(string opcionId)
        {
            // Exact, case-sensitive match on these two option ids.
            if (opcionId == "Empresa-5000" || opcionId == "Corporativo")
            {
                return " col-1 esconderMobile";
            }
            else
            {
                return "col-1";
            }
        }
        public string _color = $"background-color: #fff3b0";
        /// <summary>
        /// The leading empty entry stands for items with no group. Distinct group names follow in
        /// the order they first appear in table 0.
        /// </summary>
        private List<string> ObntenerGrupos()
        {
            // obtenemos del set
            var grupos = new List<string>
            {
                ""
            };

            var consulta = DSLicenciasOpciones.
Tables[0].
Rows.
Cast<DataRow>().
Where(dr => dr["Grupo"] != DBNull.Value).
Select(dr => dr["Grupo"].ToString()).
Distinct();

            grupos.AddRange(consulta.ToArray());

            return grupos;
        }

        private IEnumerable<DataRow> ObtenerItems(string valor)
        {
            // A null group maps to an empty string, so it matches the empty entry from
            // ObntenerGrupos. Every row in the result has the same group, so the order comes from
            // "orden".
            return DSLicenciasOpciones.
                Tables[0].
                Rows.
                Cast<DataRow>().
                Where(dr => (dr["grupo"] == DBNull.Value ? string.Empty : dr["Grupo"].ToString()) == valor).
                OrderBy(dr => dr["grupo"].ToString()).
                ThenBy(dr => dr["orden"]);
        }
    }
}
