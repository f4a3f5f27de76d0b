/*
 * Supplies a fixed catalog of the product apps shown to users. Apps() builds a new HApp for each
 * product, with its numeric id, its enum code, a display name, a logo path under the shared static
 * content and a list of feature bullets. Nothing is cached, so every call returns new records and
 * new lists that callers can change freely. Because HApp is a record holding a List, two calls
 * give records that are not Equal: record equality compares Features by reference, and each call
 * makes new lists.
 */
using System.Collections.Generic;
using static SYSATIX.Shared.Clases.Helpers.Entorno.HApp;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public record HApp
    {
        /// <summary>
        /// Values are explicit and not contiguous: 3 is unused. Ninguno (0) is the default of an
        /// unset ProductoCodigo and is not part of the Apps() catalog.
        /// </summary>
        public enum App
        {
            /// <summary>
            /// El App.Codigo no ha sido establecido. Por seguridad, cualquier App debe tener un código que lo identifique
            /// </summary>
            Ninguno = 0,
            /// <summary>
            /// Administrador IDSE SUA.
            /// </summary>
            AIS = 1,
            /// <summary>
            /// DM - Declaraciones y Referencias de Impuestos.
            /// </summary>
            DM = 2,
            /// <summary>
            /// Administrador IDSE SUA Despachos.
            /// </summary>
            AISD = 4,
            /// <summary>
            /// SUA Recuperacion
            /// </summary>
            SUAR = 5
        }

        /// <summary>
        /// In the catalog ProductoId always repeats the numeric value of ProductoCodigo, for
        /// example AISD gives ProductoId 4 and (int)App.AISD == 4. Keep the two in step when adding
        /// a product.
        /// </summary>
        public int ProductoId { get; set; }
        public App ProductoCodigo { get; set; }
        public string ProductoNombre { get; set; }
        public string Logo { get; set; }

        /// <summary>
        /// Set to a new list per call in Apps(). An HApp built elsewhere without an initializer
        /// leaves this null.
        /// </summary>
        public List<string> Features { get; set; }


        /// <summary>
        /// Builds four entries (AIS, AISD, SUAR, DM) and leaves out Ninguno. Each invocation
        /// allocates everything again, so no state is shared between calls.
        /// </summary>
        public static List<HApp> Apps()
        {
            var salida = new List<HApp>();

            HApp ais = new HApp()
            {
                ProductoCodigo = HApp.App.AIS,
                ProductoId = 1,
                ProductoNombre = "Administrador IDSE-SUA",
                Logo = "_content/CD.Shared/Imagenes/Logos/Logo-AIS.png",
                Features = new List<string>
                {
                    "Confronta IDSE vs SUA",
                    "Conciliación automática de diferencias en SUA",
                    "Descarga automática de EBA, EMA y SIPARE",
                    "Presentación masiva de movimientos al IDSE",
                    "Descarga de recibos de movimientos presentados"
                }
            };

            HApp aisd = new HApp()
            {
                ProductoCodigo = HApp.App.AISD,
                ProductoId = 4,
                ProductoNombre = "Cumplimiento IMSS - Despachos contables",
                Logo = "_content/CD.Shared/Imagenes/Logos/Logo-AISD.png",
                Features = new List<string>
                {
                    "Identifica diferencias entre IDSE, SUA y nóminas, evita multas por errores",
                    "Diseñado para monitorear cumplimiento de múltiples empresas de forma simple",
                    "Corrección automática de diferencias",
                    "Reportes avanzados con analíticas por empresa"
                }
            };

            HApp suar = new HApp()
            {
                ProductoCodigo = HApp.App.SUAR,
                ProductoId = 5,
                ProductoNombre = "SUA Recuperación",
                Logo = "_content/CD.Shared/Imagenes/Logos/Logo-REC.png",
                Features = new List<string>
                {
                    "Corrección datos corruptos en SUA",
                    "Reparación del SUA utilizando información completa del IDSE",
                    "Recuperación del SUA en caso de eliminación accidental o por daño de la computadora"
                }
            };

            HApp dm = new HApp()
            {
                 ProductoCodigo = HApp.App.DM,
                 ProductoId = 2,
                 ProductoNombre = "Mis impuestos",
                 Logo = "_content/CD.Shared/Imagenes/Logos/Logo-DM.png",
                 Features = new List<string>
                 {
                    "Descarga de CFDI del portal del SAT (emitidos y recibidos)",
                    "Conexión al buzón fiscal",
                    "Consulta de declaraciones presentadas",
                    "Consulta opinión de cumplimiento",
                    "Plantillas en excel para presentación de impuestos"
                 }
            };

            // The order of these Add calls is the order callers receive: AIS, AISD, SUAR, DM. It
            // follows neither the enum values nor ProductoId (1, 4, 5, 2).
            salida.Add(ais);
            salida.Add(aisd);
            salida.Add(suar);
            salida.Add(dm);

            return salida;
        }
    }
}
