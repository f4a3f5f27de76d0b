using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;
using static HSecurity;

namespace SYSATIX.Shared.Clases.Interfaces;


public interface IApplication
{
    /// <summary>
    /// Read-only name of the application.
    /// </summary>
    public string _name {get;}           
}
