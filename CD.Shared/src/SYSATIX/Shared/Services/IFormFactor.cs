/*
 * Describes the host the app runs on: form factor, platform, OS, host name and device ids, plus
 * access to the Central object, navigation and the JavaScript runtime. Save stores an
 * authorization, device or user value chosen by SaveTypes.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Controles.Globales;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using static SYSATIX.Shared.Controles.Globales.GBWSConnect;

namespace SYSATIX.Shared.Services;

public interface IFormFactor
{
    Central principal { get; set; }
    NavigationManager navigationManager { get; set; }
    IJSRuntime JSRuntime { get; set; }

    string  GetFormFactor();
    string  GetPlatform();
    /// <summary>
    /// Probes.Diagnostico uses IsPCCapable to decide on the administrator check and IsServer to
    /// skip the ping and DNS tests.
    /// </summary>
    bool    IsPCCapable();
    bool    IsApp();
    bool    IsServer();
    Guid    GetDevice();
    string  GetAuthorization();
    string  GetUsuario();
    string  GetOS();
    string  GetHostName();
    List<string> GetDeviceId();

    enum SaveTypes
    {
        Authorization,
        Dispositivo,
        User
    }
    
    void Save(SaveTypes tipo, string valor, bool HttpOnly);
    void Cerrar();
}
