/*
 * Wraps Json.NET with default settings; deserialization retries once on text that is still escaped
 * or wrapped in quotes.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace SYSATIX.Shared.Clases.Herramientas
{
    public class SerializadorJSON
    {
        public static string Serializar<T>(T objeto)
        {
            return JsonConvert.SerializeObject(objeto);
        }
        /// <summary>
        /// On any failure it unescapes and strips one pair of enclosing quotes. For example,
        /// "{\"a\":1}" becomes {"a":1}. Exceptions from the second attempt reach the caller.
        /// </summary>
        public static T? DeSerializar<T>(string objeto)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(objeto);
            }
            catch
            {
                // Intento unescape (JSON anterior venía con escape dobles '\"'.)
                string temp = Regex.Unescape(objeto);

                // Quitar comillas alrededor si existen
                if (temp.StartsWith("\"") && temp.EndsWith("\""))
                {
                    temp = temp.Substring(1, temp.Length - 2);
                }

                return JsonConvert.DeserializeObject<T>(temp);
            }
        }
    }
}
