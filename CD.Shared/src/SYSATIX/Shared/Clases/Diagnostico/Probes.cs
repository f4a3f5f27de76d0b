/*
 * Runs environment checks and gathers the results into an HProbes object. Diagnostico picks checks
 * by form factor: the Windows administrator test runs only on PC-capable devices, and the ping and
 * DNS tests run only when not on the server, with skipped checks counted as passed. The three
 * service addresses in principal._servers are then probed through UrlChecker on every form factor.
 */
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace SYSATIX.Shared.Clases.Diagnostico;

public class Probes
{
    public static async Task<HProbes> Diagnostico(IFormFactor formFactor, SYSATIX.Shared.Services.IPrincipal principal)
    {
        bool CumpleAPI;

        // PRIVILEGIOS
        bool privilegios;
        // Non-PC devices pass this check without querying Windows, so TienePrivilegios is only
        // read on PC-capable form factors.
        if (!formFactor.IsPCCapable())
            privilegios = true;
        else
            privilegios = TienePrivilegios;

        // INTERNET
        bool hayInternet;
        if (formFactor.IsServer())
            hayInternet = true;
        else
            hayInternet = HayInternet();

        // DNS
        bool hayDNS;
        if (formFactor.IsServer())
            hayDNS = true;
        else
            hayDNS = await HayDNS(StaticValues.Valor("CD_DNS_HOST", "www.google.com"));

        // SERVIODORES
        HttpStatusCode statusCode;
        // Each probe is awaited before the next starts, so the three checks run one after another
        // and their times add up.
        statusCode = await UrlChecker.GetUrlStatusAsync(principal._servers._svcServer!);
        bool hayServicioSVC = UrlChecker.StatusConverter(statusCode);

        statusCode = await UrlChecker.GetUrlStatusAsync(principal._servers._gRPCServer!);
        bool hayServiciogRPC = UrlChecker.StatusConverter(statusCode);

        statusCode = await UrlChecker.GetUrlStatusAsync(principal._servers._APIServer!);
        CumpleAPI = UrlChecker.StatusConverter(statusCode);

        HProbes probes = new HProbes()
        {
            // General
            CumplePrivilegiosAdministrativos = privilegios,
            CumpleInternet = hayInternet,
            CumpleDNS = hayDNS,

            // Servidores
            HayServicioWSServer = hayServicioSVC,
            HayServicioAPICServer = CumpleAPI,
            HayServiciogRPCServer = hayServiciogRPC
        };

        return probes;
    }

    /// <summary>
    /// Returns true when the name resolves to a host entry; any exception, socket-related or not,
    /// gives false.
    /// </summary>
    public static async Task<bool> HayDNS(string ServerFQDN)
    {
        try
        {
            await System.Net.Dns.GetHostEntryAsync(ServerFQDN);
            return true;
        }
        catch (System.Net.Sockets.SocketException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool HayInternet()
    {
        try
        {
            // Addresses are split on commas only; with the two shown, a run where every ping fails
            // costs 3 × 2 = 6 pings.
            string[] servers = StaticValues.Valor("CD_PING_SERVERS", "8.8.8.8,4.2.2.2").Split(',');

            // Realizar pruebas en múltiples servidores
            using (var pinger = new Ping())
            {
                // Up to three rounds over the whole list; the first successful reply from any
                // server ends the method with true.
                for (var i = 1; i<=3; i++)
                {
                    foreach (string server in servers)
                    {
                        try
                        {
                            // Synchronous send with a 2000 ms timeout, so six timed-out pings can
                            // block the caller for about 12 seconds.
                            var reply = pinger.Send(server, 2000); // Tiempo de espera de 2 segundos
                                                                  
                            if (reply.Status == IPStatus.Success)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            // Ignorar excepciones por servidores inaccesibles
                        }
                    }
                }
            }
        }
        catch
        {
            // Ignorar excepciones generales
        }

        return false;
    }

    public static bool TienePrivilegios
    {
        get
        {
            // Checks whether the current Windows account is in the built-in Administrators role;
            // the identity is disposed after the check.
            using (WindowsIdentity? identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
