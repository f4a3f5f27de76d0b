/*
 * Implements IFormFactor for a desktop run. Fixed answers report a desktop app rather than a
 * server, the OS and host name come from the runtime, and PC capability means running on Windows.
 * The device Guid, the authorization and the user are stored as entries of a JSON dictionary in
 * one file under the roaming application-data folder. Every read and write reopens that file under
 * one static lock, so all instances share it and a Save is visible to the next read.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Services;

namespace CD.Services;

/// <summary>
/// Datos del equipo con .NET simple (sin MAUI Essentials). La autorización, el dispositivo y el usuario
/// se guardan en un archivo de la carpeta de datos de aplicación del usuario.
/// </summary>
public class FormFactor : IFormFactor
{
    /// <summary>
    /// SpecialFolderOption.Create ensures the application-data folder exists. The ContadorDigital
    /// subfolder is only created by Save.
    /// </summary>
    private static readonly string Archivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ContadorDigital", "dispositivo.json");
    private static readonly object Bloqueo = new();

    public Central principal { get; set; }
    public NavigationManager navigationManager { get; set; }
    public IJSRuntime JSRuntime { get; set; }

    public string GetFormFactor() => "Desktop";
    public string GetPlatform() => RuntimeInformation.OSDescription;
    public bool IsPCCapable() => OperatingSystem.IsWindows();
    public bool IsApp() => true;
    public bool IsServer() => false;
    /// <summary>
    /// A missing or unparsable entry gives Guid.Empty instead of an error.
    /// </summary>
    public Guid GetDevice() => Guid.TryParse(Leer(IFormFactor.SaveTypes.Dispositivo), out var id) ? id : Guid.Empty;
    public string GetAuthorization() => Leer(IFormFactor.SaveTypes.Authorization);
    public string GetUsuario() => Leer(IFormFactor.SaveTypes.User);
    public string GetOS() => RuntimeInformation.OSDescription;
    public string GetHostName() => Environment.MachineName;

    /// <summary>
    /// Keeps the adapters' MAC addresses, without duplicates. It drops empty addresses and all-zero
    /// ones such as 000000000000.
    /// </summary>
    public List<string> GetDeviceId() => NetworkInterface.GetAllNetworkInterfaces()
        .Select(n => n.GetPhysicalAddress().ToString())
        .Where(mac => mac != string.Empty && mac.Trim('0') != string.Empty)
        .Distinct().ToList();

    public void Save(IFormFactor.SaveTypes tipo, string valor, bool HttpOnly)
    {
        lock (Bloqueo)
        {
            var valores = Valores();
            // This is a read-modify-write: the whole dictionary is loaded, one key named after the
            // enum value is set, and the file is rewritten, so the other keys survive.
            valores[tipo.ToString()] = valor;
            Directory.CreateDirectory(Path.GetDirectoryName(Archivo)!);
            File.WriteAllText(Archivo, JsonConvert.SerializeObject(valores));
        }
    }

    public void Cerrar() => Microsoft.Maui.Controls.Application.Current?.Quit();

    private static string Leer(IFormFactor.SaveTypes tipo)
    {
        lock (Bloqueo)
        {
            return Valores().TryGetValue(tipo.ToString(), out var valor) ? valor : string.Empty;
        }
    }

    private static Dictionary<string, string> Valores() => File.Exists(Archivo)
        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Archivo)) ?? new()
        : new();
}
