/*
 * Init fills the shared Central state from the form factor. It builds a device record with a fresh
 * session Guid, creates local folders when the form factor reports PC capability, starts the
 * logger and starts the server connection through WSConnect. The form factor receives references
 * to this instance and to the NavigationManager before WSConnect is built. The connection is
 * started before the instance is marked initialized and published as App.Pr.
 */
using Microsoft.AspNetCore.Components;
using SYSATIX;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Seguridad;
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;

namespace CD.Services;

/// <summary>
/// Estado principal del cliente: dispositivo, rutas, bitácora y la conexión con el servidor de
/// seguridad, que se inicia aquí.
/// </summary>
public class Principal : Central
{
    public override async Task Init(IFormFactor formfactor, NavigationManager navigationManager, GBWSConnect visor)
    {
        _isPCCapable = formfactor.IsPCCapable();
        // IdSesion is new on every Init, while Dispositivo and CredencialEncriptada come from what
        // the form factor stored. A new run therefore keeps the device and saved credential but
        // gets a new session.
        _dispositivo = new HDispositivo
        {
            Dispositivo = formfactor.GetDevice(),
            Usuario = formfactor.GetUsuario(),
            Hostname = formfactor.GetHostName(),
            OS = formfactor.GetOS(),
            DeviceId = string.Join(",", formfactor.GetDeviceId()),
            IdSesion = Guid.NewGuid(),
            CredencialEncriptada = formfactor.GetAuthorization()
        };
        if (_isPCCapable)
        {
            var cliente = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ContadorDigital");
            _paths = new()
            {
                [IPrincipal.GlobalPaths.ClientDirectory] = cliente,
                [IPrincipal.GlobalPaths.ClientTemp] = Path.Combine(cliente, "Temp"),
                [IPrincipal.GlobalPaths.ClientLog] = Path.Combine(cliente, "Log")
            };
            CrearPaths(_paths);
        }
        _logger.Init(this, formfactor);
        formfactor.principal = this;
        formfactor.navigationManager = navigationManager;
        _wsConnect = new WSConnect(_servers._wsServer, formfactor, this, visor);
        _wsConnect.ConnectionChanged += ManejadorConexion;
        _wsConnect.InitConectar();
        _initialized = true;
        App.Pr = this;
    }
}
