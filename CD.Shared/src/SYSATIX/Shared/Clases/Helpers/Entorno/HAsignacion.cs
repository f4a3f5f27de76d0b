/*
 * Groups an assignment string and a name with a DataTable of configuration rows.
 */
using System.Data;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public class HAsignacion
    {
        public string Asignacion;
        public string Nombre;
        public DataTable DTConfiguraciones;
    }

}
