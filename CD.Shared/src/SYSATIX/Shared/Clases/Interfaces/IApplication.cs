/*
 * Contract for an application object that exposes a read-only name.
 */
using SYSATIX.Shared.Controles.Globales;
using SYSATIX.Shared.Services;

namespace SYSATIX.Shared.Clases.Interfaces;


public interface IApplication
{
    public string _name {get;}           
}
