/*
 * Asynchronous cookie store: set a value with an optional lifetime in days, and read with a
 * caller-given fallback.
 */
namespace SYSATIX.Shared.Services;

public interface ICookie
{
    #pragma warning disable IDE0060 // Quitar el parámetro no utilizado
    Task SetValue(string key, string value, int? days = null);
    Task<string> GetValue(string key, string def = "");
}
