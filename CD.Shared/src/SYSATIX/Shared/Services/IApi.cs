/*
 * Data access by URL: a JSON or text GET, and a JSON POST of string key-value pairs.
 */
namespace SYSATIX.Shared.Services;

public interface IApi
{
    Object JsonDataGet(string url);
    string  DataGet(string url);
    Object  JsonDataPost(string url, Dictionary<string, string> valores);
}
