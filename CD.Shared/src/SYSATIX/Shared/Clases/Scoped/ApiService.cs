/*
 * Gives synchronous GET and form-POST access over one shared HttpClient by blocking on
 * Task.Run(...).Result, so failures surface wrapped in AggregateException. DataGet returns the raw
 * body, while the Json variants parse it with JObject.Parse, which throws if the body is not a
 * JSON object.
 */
using SYSATIX.Shared.Services;
using Newtonsoft.Json.Linq;

namespace SYSATIX.Shared.Clases.Scoped
{
    public class ApiService : IApi
    {
        private HttpClient _httpClient;
        public ApiService()
        {
            _httpClient = new HttpClient();
        }
        public object JsonDataGet(string url)
        {

            var result = Task.Run(
            async () =>
            {
                // GetStringAsync throws on a non-success status.
                return await _httpClient.GetStringAsync(url);
            }).Result;

            return JObject.Parse(result);
        }

        public string DataGet(string url)
        {
            var result = Task.Run(
            async () =>
            {
                return await _httpClient.GetStringAsync(url);
            }).Result;

            return result;
        }

        public object JsonDataPost(string url, Dictionary<string, string> valores)
        {
            var result = Task.Run(
            async () =>
            {
                var respuesta = await _httpClient.PostAsync(url, new FormUrlEncodedContent(valores));
                // Turns an error status into an exception before the body is read.
                respuesta.EnsureSuccessStatusCode();
                return await respuesta.Content.ReadAsStringAsync();
            }).Result;

            return JObject.Parse(result);
        }
    }
}
