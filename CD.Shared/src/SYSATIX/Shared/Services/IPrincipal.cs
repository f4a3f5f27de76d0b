/*
 * Central application state contract: current user, version, server addresses, probe results,
 * cookies, device and paths, together with logging, initialization, flushing and WS connection
 * status. Connection changes are raised through wsConnectionChanged with a dConnected bool.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Clases.Tipos.Seguridad;
using SYSATIX.Shared.Controles.Globales;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using System.Data;
using static SYSATIX.Shared.Clases.Helpers.Entorno.HLogEvento;

namespace SYSATIX.Shared.Services;

public interface IPrincipal
{
    public HUsuario? _usuario { get; set; }
    string?                 _version { get; set; }
    HServers                _servers { get; set; }
    HProbes                 _pruebas { get; set; }
    Dictionary<string, string> _cookies { get; set; }
    HDispositivo?           _dispositivo { get; set; }
    AIS?                    _ais { get; set; }
    bool                    _isPCCapable { get; set; }

    bool WSConnected();

    delegate dGenerico ActualizarUI();

    // Conexión
    event dConnected? wsConnectionChanged;

    // Interfaz de programación
    enum GlobalPaths
    {
        ServerDirectory,
        ServerTempPath,
        ClientDirectory,
        ClientTemp,
        ClientLog
    } 

    /// <summary>
    /// Four Log overloads: with or without a leading asignacion string, each recording either an
    /// event type or an exception; datos is optional and may be null.
    /// </summary>
    void Log(string asignacion, EventosTipo tipo, EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null);
    void Log(EventosTipo tipo, EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null);
    void Log(string asignacion, Exception ex, EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null);
    void Log(Exception ex, EventosSeveridad severidad, string modulo, string operacion, List<string>? datos = null);

    // Librerias
    Dictionary<GlobalPaths, string>? _paths {get; set; }
    DataTable LogsConnect();
    /// <summary>
    /// Init takes the form factor and the navigation manager; the GBWSConnect argument may be null.
    /// </summary>
    Task Init(IFormFactor formfactor, NavigationManager navigationManager, GBWSConnect? visor);
    void Flush();
    protected bool _initialized { get; set; }

    bool Connected {get;}
}
