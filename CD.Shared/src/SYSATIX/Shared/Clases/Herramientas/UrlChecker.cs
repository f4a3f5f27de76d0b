using System;
using System.Net.Http;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SYSATIX.Shared.Clases.Herramientas
{
    public static class UrlChecker
    {
        // Static HttpClient (reused for all requests)
        private static readonly HttpClient _httpClient;

        /// <summary>
        /// One client is shared for the process lifetime, so these settings apply to every check.
        /// The proxy is disabled, so requests always go direct.
        /// </summary>
        static UrlChecker()
        {
            // Configure HttpClient with aggressive timeout and custom settings
            _httpClient = new HttpClient(new HttpClientHandler
            {
                // Ignore SSL certificate issues
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true,

                // Use default proxy (or none if not configured)
                UseProxy = false,
                Proxy = null
            })
            {
                // Applies per request. When it expires, HttpClient throws TaskCanceledException,
                // which is reported as RequestTimeout.
                Timeout = TimeSpan.FromSeconds(10) // Hard timeout
            };

            // Set a custom User-Agent
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ConnectivityMonitor/1.0 (Server-Side)");
        }

        /// <summary>
        /// Returns the HTTP status code of the given URL using HTTP/1.1.
        /// SSL certificate errors are ignored.
        /// </summary>
        public static async Task<HttpStatusCode> GetUrlStatusAsync(string url, CancellationToken ct = default)
        {
            // Never throws. Failures become 503, 408 or 500, so a caller cannot tell a real server
            // 503 from a DNS or connection failure. A cancelled ct also yields 408.
            // ResponseHeadersRead returns once headers arrive, and the body is never read.
            try
            {
                using HttpResponseMessage response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
                return response.StatusCode;
            }
            catch (HttpRequestException)
            {
                // Catch network errors, DNS failures, connection refused, etc.
                return HttpStatusCode.ServiceUnavailable;
            }
            catch (TaskCanceledException)
            {
                // Timeout or cancellation
                return HttpStatusCode.RequestTimeout;
            }
            catch (Exception)
            {
                // Any other unexpected error
                return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// Converting received Status Code into a bool for Connection Up or Down.
        /// </summary>
        public static bool StatusConverter(HttpStatusCode estatus)
        {
            // 2xx and 3xx count as up: 301 gives true, 404 or 408 gives false.
            int status = Convert.ToInt32(estatus);

            if (status >= 200 && status < 400) return true;

            return false;
        }
    }
}
