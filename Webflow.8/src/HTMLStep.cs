/*
 * Sends one configured HTTP GET or POST request within a shared Webflow session and returns the
 * outcome as an HTMLResponseHelper. HTMLStepConfiguration holds the serializable settings and
 * builds an HTMLStep, which copies them and creates its validator and decoder. EjecutarAsync gets
 * an HttpClient from the Webflow and builds headers from the session cookies plus fixed or
 * parameter-sourced entries. It then sends the request, decompresses the body, validates and
 * decodes it, and feeds Set-Cookie back into the shared cookie store. Elapsed time and any
 * exception raised while sending or processing are reported to the Webflow under the client key it
 * handed out, and are recorded on the response rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Net;
using System.Threading;
using Webflow._8.Decoders;
using Webflow._8.Validators;
using System.Security.Cryptography.X509Certificates;

namespace Webflow._8
{
    /// <summary>
    /// Runtime form of a step. The lists and the parameter dictionary are the same instances held
    /// by the configuration, so a change made through either object is seen by both.
    /// </summary>
    public class HTMLStep : IDisposable
    {
        /// <summary>
        /// Values looked up whenever a header or form entry is Variable, and by ParameterUrlAdd; a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> Parametros;
        public List<HTMLValueCollection> Encabezados;
        public List<HTMLValueCollection> Valores;
        public string Metodo;
        public HTMLValidator Validador;
        public HTMLDecoder Decodificador;
        public string URL; //Url de request en formato (http o https)://URL:puerto/?q1=valor1&q2=valor2
        public Encoding Encoding;
        /// <summary>
        /// Key into Parametros whose value is appended to URL before sending; an empty string
        /// disables the append.
        /// </summary>
        public string ParameterUrlAdd;
        public int SleepTimeMS;
        public string Id;
        public HTMLStep(HTMLStepConfiguration Configuracion)
        {
            Parametros = Configuracion.Parametros;
            Encabezados = Configuracion.Encabezados;
            Valores = Configuracion.Valores;
            Metodo = Configuracion.Metodo;
            Validador = Configuracion.ValidadorConfig.CrearValidador();
            URL = Configuracion.URL;
            Decodificador = new HTMLDecoder(Configuracion.DecodificadorConfig);
            Encoding = Configuracion.Encoding;
            Id = Configuracion.Id;
            ParameterUrlAdd = Configuracion.ParameterUrlAdd;
            SleepTimeMS = Configuracion.SleepTimeMS;
        }
        /// <summary>
        /// Builds the header map in order: Cookie first when the session cookie string is
        /// non-empty, then each configured entry. For a Fijo entry, Valor is the header value; for
        /// a Variable entry, Valor is a key into Parametros. For example, {X-Token, "tok",
        /// Variable} with Parametros["tok"]="abc" yields X-Token: abc. A repeated name, including a
        /// configured Cookie when session cookies exist, makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        Dictionary<string, string> CalcularEncabezados(Webflow WF)
        {
            Dictionary<string, string> ResultadoEncabezados = new Dictionary<string, string>();
            if (WF.Cookies.ToString() != "")
            {
                ResultadoEncabezados.Add("Cookie", WF.Cookies.ToString());
            }
            // A null header list leaves only the cookie header.
            if (Encabezados == null) { return ResultadoEncabezados; }
            foreach (HTMLValueCollection encabezado in Encabezados)
            {
                if (encabezado.TipoValor == HTMLValueCollection.Tipo.Fijo)
                {
                    ResultadoEncabezados.Add(encabezado.Encabezado, encabezado.Valor);
                }
                else if (encabezado.TipoValor == HTMLValueCollection.Tipo.Variable)
                {
                    ResultadoEncabezados.Add(encabezado.Encabezado, Parametros[encabezado.Valor]);
                }
            }
            return ResultadoEncabezados;
        }
        /// <summary>
        /// Content-Type must go on the content headers because HttpRequestHeaders rejects content
        /// headers. Content-Type entries therefore need requestMessage.Content already set, which
        /// is why the POST branch assigns its body before calling this.
        /// </summary>
        void LlenarEncabezados(HttpRequestMessage requestMessage, Dictionary<string, string> Encabezados)
        {
            foreach (var header in Encabezados)
            {
                if (header.Key == "Content-Type")
                {
                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(header.Value);
                }
                else
                {
                    requestMessage.Headers.Add(header.Key, header.Value);
                }
            }
            // Set after the loop, so every request carries Cache-Control: no-cache, replacing any
            // Cache-Control added from the configuration.
            requestMessage.Headers.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true
            };

        }
        /// <summary>
        /// Does not throw for failures during sending or processing; callers read Succeeded,
        /// Excepcion and ExcepcionWeb. The URL append happens before the try block, so a missing
        /// ParameterUrlAdd key does escape, and the appended value stays in the URL field of this
        /// instance.
        /// </summary>
        public async Task<HTMLResponseHelper> EjecutarAsync(Webflow WF)
        {
            if (ParameterUrlAdd != "")
            {
                URL += Parametros[ParameterUrlAdd];
            }
            HTMLResponseHelper Respuesta = new HTMLResponseHelper(Encoding);
            Respuesta.LogEntrie.Method = this.Metodo.ToUpper();
            Respuesta.LogEntrie.StepId = Id;
            Respuesta.LogEntrie.Url = URL;
            // Timing spans everything up to the report, including the sleep and decoding; a 200 ms
            // request with SleepTimeMS 500 reports about 700 ms.
            DateTime MarcaInicial = DateTime.Now;
            // Guid.Empty marks "no client was obtained"; timing is reported only when
            // ExponerCliente returned a different key.
            Guid IdHelper = Guid.Empty;
            try
            {
                // The returned key identifies the client when time and errors are reported back
                // through ReportarEjecicionWebClient.
                var clientedata = WF.ExponerCliente(this);
                IdHelper = clientedata.Key;
                HttpClient client = clientedata.Value;
                // A method other than GET or POST matches no case, so nothing is sent and the
                // response carries only the log fields set above, though timing is still reported.
                switch (this.Metodo.ToUpper())
                {
                    case "GET":
                        using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, URL))
                        {
                            var Encabezados = CalcularEncabezados(WF);
                            LlenarEncabezados(requestMessage, Encabezados);
                            // Logged as Name:Value pairs joined by ';', for example
                            // "Cookie:a=1;Accept:text/html".
                            Respuesta.LogEntrie.Headers = string.Join(";", Encabezados.Select(x => string.Format("{0}:{1}", x.Key, x.Value)));
                            Respuesta.LogEntrie.Values = "";
                            using var Response = await client.SendAsync(requestMessage);
                            Respuesta.Bytes = await Response.Content.ReadAsByteArrayAsync();
                            // Thread.Sleep blocks the executing thread instead of yielding as an
                            // awaited delay would.
                            if (SleepTimeMS > 0)
                            {
                                Thread.Sleep(SleepTimeMS);
                            }
                            // Validation and decoding below see the decompressed bytes when the
                            // body was gzip or deflate, and the raw bytes otherwise.
                            Respuesta.Bytes = Descomprimir(Respuesta.Bytes);
                            Respuesta.ResponseCode = (int)Response.StatusCode;
                            Respuesta.ResponseContentType = Response.Content.Headers.ContentType;
                            foreach (var header in Response.Headers.AsEnumerable())
                            {
                                // Only response headers are copied; content headers such as
                                // Content-Type are read separately above, and a header with
                                // several values becomes one ';'-joined string.
                                Respuesta.Headers.Add(header.Key, string.Join(";", header.Value));
                            }
                            // Decoding runs whether or not validation passed; non-success status
                            // codes do not throw here and reach the validator.
                            Respuesta.Succeeded = Validador.EsValido(Respuesta);
                            Respuesta.LogEntrie.Success = Respuesta.Succeeded;
                            foreach (KeyValuePair<string, HTMLResponseHelper.HTMLResponseValue> Dato in Decodificador.CalcularRespuesta(Respuesta))
                            {
                                Respuesta.RespuestaDecoded.Add(Dato.Key, Dato.Value);
                            }
                            // Storing the cookies in the shared Webflow lets later steps send them
                            // through CalcularEncabezados.
                            if (Response.Headers.TryGetValues("Set-Cookie", out var setCookieHeaders))
                            {
                                WF.Cookies.ActualizarCookies(string.Join(";", setCookieHeaders));
                            }
                            Respuesta.LogEntrie.ResponseCode = (int)Response.StatusCode;
                            // A failure converting the body to text is ignored here, leaving the
                            // GET result intact; the POST branch has no such guard, so the same
                            // failure there reaches the outer catch.
                            try
                            {
                                Respuesta.LogEntrie.HTML = Respuesta.RespuestaString();
                            }
                            catch (Exception) { }
                            // A response without Content-Type, such as an empty body, leaves it null.
                            Respuesta.LogEntrie.ResponseContenttype = Respuesta.ResponseContentType?.MediaType;
                        }
                        break;
                    case "POST":
                        using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, URL))
                        {
                            var Encabezados = CalcularEncabezados(WF);
                            // An entry is sent when it is not optional, or when it is optional and
                            // its resolved value is non-empty. An optional "comment" whose
                            // parameter is "" is dropped, while a required one is sent as
                            // "comment=".
                            var Contenido = new FormUrlEncodedContent(from E in Valores where ((E.TipoValor == HTMLValueCollection.Tipo.Fijo ? E.Valor : Parametros[E.Valor]) != "" && E.Opcional) || !E.Opcional select new KeyValuePair<string, string>(E.Encabezado, (E.TipoValor == HTMLValueCollection.Tipo.Fijo ? E.Valor : Parametros[E.Valor])));
                            requestMessage.Content = Contenido;
                            LlenarEncabezados(requestMessage, Encabezados);
                            Respuesta.LogEntrie.Headers = string.Join(";", Encabezados.Select(x => string.Format("{0}:{1}", x.Key, x.Value)));
                            // Repeats the filter and value resolution used for the body, so the
                            // logged values match what was sent only while both stay identical.
                            Respuesta.LogEntrie.Values = string.Join(";", Valores.Where(E => ((E.TipoValor == HTMLValueCollection.Tipo.Fijo ? E.Valor : Parametros[E.Valor]) != "" && E.Opcional) || !E.Opcional).Select(E => string.Format("{0}:{1}", E.Encabezado, (E.TipoValor == HTMLValueCollection.Tipo.Fijo ? E.Valor : Parametros[E.Valor]))));
                            using var Response = await client.SendAsync(requestMessage);
                            Respuesta.Bytes = await Response.Content.ReadAsByteArrayAsync();
                            if (SleepTimeMS > 0)
                            {
                                Thread.Sleep(SleepTimeMS);
                            }
                            Respuesta.Bytes = Descomprimir(Respuesta.Bytes);
                            Respuesta.ResponseCode = (int)Response.StatusCode;
                            Respuesta.ResponseContentType = Response.Content.Headers.ContentType;
                            foreach (var header in Response.Headers.AsEnumerable())
                            {
                                Respuesta.Headers.Add(header.Key, string.Join(";", header.Value));
                            }
                            Respuesta.Succeeded = Validador.EsValido(Respuesta);
                            Respuesta.LogEntrie.Success = Respuesta.Succeeded;
                            var Datos = Decodificador.CalcularRespuesta(Respuesta);
                            foreach (KeyValuePair<string, HTMLResponseHelper.HTMLResponseValue> Dato in Datos)
                            {
                                Respuesta.RespuestaDecoded.Add(Dato.Key, Dato.Value);
                            }
                            if (Response.Headers.TryGetValues("Set-Cookie", out var setCookieHeaders))
                            {
                                WF.Cookies.ActualizarCookies(string.Join(";", setCookieHeaders));
                            }
                            Respuesta.LogEntrie.ResponseCode = (int)Response.StatusCode;
                            Respuesta.LogEntrie.HTML = Respuesta.RespuestaString();
                            Respuesta.LogEntrie.ResponseContenttype = Respuesta.ResponseContentType?.MediaType;
                        }
                        break;
                }
                // Timing is reported here on the normal path; each catch below reports it together
                // with the exception.
                if (IdHelper != Guid.Empty)
                {
                    var tiempo = (int)DateTime.Now.Subtract(MarcaInicial).TotalMilliseconds;
                    WF.ReportarEjecicionWebClient(IdHelper, tiempo);
                }
            }
            catch (HttpRequestException EWeb)
            {
                // Network-level failures surfaced by HttpClient land here and are stored in
                // ExcepcionWeb; any other exception goes to the next catch and is stored in
                // Excepcion.
                if (IdHelper != Guid.Empty)
                {
                    var tiempo = (int)DateTime.Now.Subtract(MarcaInicial).TotalMilliseconds;
                    WF.ReportarEjecicionWebClient(IdHelper, tiempo, EWeb);
                }
                Respuesta.ExcepcionWeb = EWeb;
                Respuesta.Succeeded = false;
                Respuesta.LogEntrie.Ex = EWeb;
                Respuesta.LogEntrie.Success = false;
            }
            catch (Exception E)
            {
                if (IdHelper != Guid.Empty)
                {
                    var tiempo = (int)DateTime.Now.Subtract(MarcaInicial).TotalMilliseconds;
                    WF.ReportarEjecicionWebClient(IdHelper, tiempo, E);
                }
                Respuesta.Excepcion = E;
                Respuesta.Succeeded = false;
                Respuesta.LogEntrie.Ex = E;
                Respuesta.LogEntrie.Success = false;
            }

            return Respuesta;
        }
        /// <summary>
        /// Tries gzip, then raw deflate, and returns the first successful result; when both throw,
        /// the input array itself is returned, or null for null input.
        /// </summary>
        public static byte[] Descomprimir(byte[] Buffer)
        {
            byte[] NewBuffer = Buffer;
            try
            {
                using (GZipStream decompressionStream = new GZipStream(new MemoryStream(Buffer), CompressionMode.Decompress))
                using (var decompressedStream = new MemoryStream()) 
                { 
                    decompressionStream.CopyTo(decompressedStream);
                    decompressedStream.Position = 0;
                    NewBuffer=decompressedStream.ToArray();
                    return NewBuffer;
                }
            }
            catch (Exception) { /*Ignoramos que no se haya podido Descomprimir como Gzip*/ }
            try
            {
                using (DeflateStream decompressionStream = new DeflateStream(new MemoryStream(Buffer), CompressionMode.Decompress))
                using (var decompressedStream = new MemoryStream())
                {
                    decompressionStream.CopyTo(decompressedStream);
                    decompressedStream.Position = 0;
                    NewBuffer = decompressedStream.ToArray();
                    return NewBuffer;
                }
            }
            catch (Exception) { /*Ignoramos que no se haya podido Descomprimir como Deflate*/ }

            return NewBuffer;
        }
        #region IDisposable Support
        /// <summary>
        /// Releases nothing; the HttpClient used by EjecutarAsync comes from the Webflow and is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
    /// <summary>
    /// One header or form entry. For Fijo, Valor is used literally; for Variable, Valor is a key
    /// into the step's Parametros. Opcional is read only by the POST form filter, and the
    /// three-argument constructor leaves it false.
    /// </summary>
    [Serializable]
    public class HTMLValueCollection
    {
        public enum Tipo { Fijo, Variable }
        public string Encabezado;
        public string Valor;
        public Tipo TipoValor;
        public bool Opcional;
        public HTMLValueCollection() { }
        public HTMLValueCollection(string _Encabezado, string _Valor, Tipo _TipoValor)
        {
            Encabezado = _Encabezado;
            Valor = _Valor;
            TipoValor = _TipoValor;
        }
    }
    /// <summary>
    /// Serializable settings for a step. Encoding defaults to UTF-8, ParameterUrlAdd to empty, and
    /// Parametros and Valores to empty collections, while Encabezados may stay null.
    /// </summary>
    [Serializable]
    public class HTMLStepConfiguration
    {
        public Dictionary<string, string> Parametros = new Dictionary<string, string>();
        public string URL; //Url de request en formato (http o https)://URL:puerto/?q1=valor1&q2=valor2
        public List<HTMLValueCollection> Encabezados;
        public List<HTMLValueCollection> Valores = new List<HTMLValueCollection>();
        public string Metodo;//GET o POST
        public HTMLValidatorSelector ValidadorConfig;
        public Encoding Encoding = Encoding.UTF8;
        public List<HTMLDecoderRule> DecodificadorConfig;
        public string ParameterUrlAdd = "";
        public string Id;
        public int SleepTimeMS;
        public HTMLStepConfiguration(string _URL, List<HTMLValueCollection> _Encabezados, string _Metodo, HTMLValidatorSelector _ValidadorConfig, List<HTMLDecoderRule> _DecodificadorConfig, string _Id)
        {
            URL = _URL;
            Encabezados = _Encabezados;
            Metodo = _Metodo;
            ValidadorConfig = _ValidadorConfig;
            DecodificadorConfig = _DecodificadorConfig;
            Id = _Id;
        }
        /// <summary>
        /// Each call builds a new step, but all steps built from one configuration share its
        /// Parametros dictionary and lists.
        /// </summary>
        public HTMLStep CrearStep()
        {
            return new HTMLStep(this);
        }
    }

}
