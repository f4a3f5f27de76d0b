/*
 * Holds the pass or fail result of six environment checks and derives from them an overall status
 * and a message for the user. The six flags are plain settable values. ResultadoFinal and Causa
 * are worked out again on every read and are skipped by JSON serialization, so only the flags are
 * carried in the JSON.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json.Serialization;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public record HProbes
    {

        public enum Resultado
        {
            OK,
            Degradado,
            Error,

        }

        private bool _privilegiados = false;
        public bool CumplePrivilegiosAdministrativos { get => _privilegiados; set => _privilegiados = value; }

        private bool _internet = false;
        public bool CumpleInternet { get => _internet; set => _internet = value; }

        private bool _dns = false;
        public bool CumpleDNS { get => _dns; set => _dns = value; }

        private bool _servicioWS = false;
        public bool HayServicioWSServer { get => _servicioWS; set => _servicioWS = value; }

        private bool _servicioGRPC = false;
        public bool HayServiciogRPCServer { get => _servicioGRPC; set => _servicioGRPC = value; }
        private bool _servicioAPIC = false;
        public bool HayServicioAPICServer { get => _servicioAPIC; set => _servicioAPIC = value; }

        [JsonIgnore]
        public Resultado ResultadoFinal
        {
            get
            {
                // OK needs all six checks to pass. A failure in privileges, internet, DNS or the
                // WS service gives Error. When those four pass, a missing gRPC or APIC service
                // gives only Degradado.
                if (CumplePrivilegiosAdministrativos && CumpleInternet && CumpleDNS && HayServicioAPICServer && HayServiciogRPCServer && HayServicioWSServer)
                    return Resultado.OK;
                else
                {
                    if ((!CumplePrivilegiosAdministrativos) || (!CumpleInternet) || (!CumpleDNS) || (!HayServicioWSServer))
                        return Resultado.Error;
                    else
                        return Resultado.Degradado;
                }
            }
        }
        [JsonIgnore]

        public List<string> Causa
        {
            get
            {
                // The checks are tested in order of priority, and only the first group that fails
                // adds a message. The list therefore holds at most one entry, and it is empty when
                // every check passes.
                var result = new List<string>();
                if (!CumplePrivilegiosAdministrativos)
                {
                    result.Add("La aplicación requiere privilegios administrativos.");
                }
                else
                {
                    if ((!CumpleInternet) || (!CumpleDNS))
                    {
                        // Internet and DNS failures share this one message.
                        result.Add("Revise su conexión, no hay internet.");
                    }
                    else
                    {
                        if ((CumpleInternet) && (CumpleInternet) && (!HayServicioWSServer))
                        {
                            result.Add("Lo sentimos, tenemos un problema en nuestro servicio. Estamos trabajando para reestablecerlo, por favor intente de nuevo más tarde.");
                        }
                        else
                        {
                            if ((CumpleInternet) && (CumpleInternet) && (HayServicioWSServer))
                            {
                                // This is the same case that ResultadoFinal reports as Degradado.
                                if ((!HayServiciogRPCServer) || (!HayServicioAPICServer))
                                {
                                    result.Add("Lo sentimos, tenemos un problema en nuestro servicio. Hemos podido ingresar pero la funcionalidad esta limitada, algunas secciones no se cargarán, estamos trabajando para resolverlo a la brevedad.");
                                }
                            }
                        }
                    }
                }
                return result;
            }
        }

    }
}
