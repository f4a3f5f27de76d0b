/*
 * Decides whether a response is acceptable. Each HTMLValidator subclass checks one aspect of the
 * response through EsValido: body text, headers, media type or status code. HTMLValidatorSelector
 * is a serializable description that holds the settings for one of these checks. It builds the
 * matching validator on demand through CrearValidador.
 */
using System.Net.Http.Headers;
using System.Linq;

namespace Webflow._8.Validators{
    public abstract class HTMLValidator
    {
        public abstract bool EsValido(HTMLResponseHelper Respuesta);
    }

    public class HTMLValidatorContainsBody : HTMLValidator
    {
        public List<string> Expected;

        public HTMLValidatorContainsBody(List<string> _Expected)
        {
            Expected = _Expected;
        }

        /// <summary>
        /// Every expected string must appear in the body, compared without regard to case by
        /// lowering both sides. An empty list passes. Any exception, such as a null body or a null
        /// list, makes the response invalid.
        /// </summary>
        public override bool EsValido(HTMLResponseHelper Respuesta)
        {
            try
            {
                string Body = Respuesta.RespuestaString();
                bool HayCoincidencias = true;
                foreach(string s in Expected){
                    if(!Body.ToLower().Contains(s.ToLower())){
                        HayCoincidencias = false;
                        break;
                    }
                }
                return HayCoincidencias;        
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class HTMLValidatorContainsHeader : HTMLValidator
    {
        public Dictionary<string, string> Expected;

        public HTMLValidatorContainsHeader(Dictionary<string, string> _Expected)
        {
            Expected = _Expected;   
        }

        /// <summary>
        /// Each expected header must be present, and its value must contain the expected text as a
        /// case-sensitive substring, so {"Content-Type": "json"} accepts "application/json;
        /// charset=utf-8". An empty dictionary passes, and exceptions make the response invalid.
        /// </summary>
        public override bool EsValido(HTMLResponseHelper Respuesta)
        {
            try
            {
                bool HayCoincidencias = true;
                foreach(KeyValuePair<string, string> kv in Expected)
                {
                    if(!Respuesta.Headers.AllKeys.Contains(kv.Key) || !Respuesta.Headers[kv.Key].Contains(kv.Value)){
                        HayCoincidencias = false;
                        break;
                    }
                }            
                return HayCoincidencias;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class HTMLValidatorContentType : HTMLValidator
    {
        public MediaTypeHeaderValue ContentType;
        public HTMLValidatorContentType(MediaTypeHeaderValue _ContentType)
        {
            ContentType = _ContentType;   
        }

        /// <summary>
        /// Only the media type is compared, so parameters such as charset are ignored; a response
        /// without Content-Type is not valid.
        /// </summary>
        public override bool EsValido(HTMLResponseHelper Respuesta)
        {
            return Respuesta.ResponseContentType?.MediaType == ContentType.MediaType;
        }
    }

    public class HTMLValidatorResponseCode : HTMLValidator
    {
        public int ResponseCode;
        public HTMLValidatorResponseCode(int _ResponseCode)
        {
            ResponseCode = _ResponseCode;   
        }

        /// <summary>
        /// Exact equality only, so a range such as any 2xx code is not accepted.
        /// </summary>
        public override bool EsValido(HTMLResponseHelper Respuesta)
        {
            return Respuesta.ResponseCode == ResponseCode;
        }
    }
    
    [Serializable]
    public class HTMLValidatorSelector
    {
        /// <summary>
        /// Set by whichever constructor ran. The parameterless one leaves it at ContainsBody, the
        /// enum's first value, with no expected list.
        /// </summary>
        public ValidatorTypes Tipo { get; set; }
        public enum ValidatorTypes { ContainsBody, ContentType, ContainsHeaders, ResponseCode }

        /// <summary>
        /// Only the settings for the current Tipo are filled; the others stay at their defaults.
        /// </summary>
        List<string> Expected { get; set; }
        MediaTypeHeaderValue ContentType { get; set; }

        Dictionary<string, string> Headers;
        
        int ResponseCode;

        public HTMLValidatorSelector(List<string> _Expected)
        {
            Tipo = ValidatorTypes.ContainsBody;
            Expected = _Expected;
        }

        public HTMLValidatorSelector(MediaTypeHeaderValue _ContentType)
        {
            ContentType = _ContentType;   
            Tipo = ValidatorTypes.ContentType;
        }

        public HTMLValidatorSelector(Dictionary<string, string> _Headers)
        {
            Headers = _Headers;
            Tipo = ValidatorTypes.ContainsHeaders;
        }

        public HTMLValidatorSelector(int _ResponseCode)
        {
            ResponseCode = _ResponseCode;
            Tipo = ValidatorTypes.ResponseCode;
        }

        public HTMLValidatorSelector()
        {
        }

        /// <summary>
        /// Builds a new validator from the stored settings on each call. An enum value outside the
        /// four cases, e.g. one cast from an int, throws.
        /// </summary>
        public HTMLValidator CrearValidador()
        {
            switch(Tipo){
                case ValidatorTypes.ContainsBody:
                    return new HTMLValidatorContainsBody(Expected);
                case ValidatorTypes.ContentType:
                    return new HTMLValidatorContentType(ContentType);
                case ValidatorTypes.ContainsHeaders:
                    return new HTMLValidatorContainsHeader(Headers);
                case ValidatorTypes.ResponseCode:
                    return new HTMLValidatorResponseCode(ResponseCode);
                default:
                    throw new Exception("Tipo de validador no implementado");
            }            
        }

    }
    
}
