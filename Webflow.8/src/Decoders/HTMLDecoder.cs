/*
 * Turns one HTTP response into named values. HTMLDecoder runs each configured rule in list order
 * and stores what the rule extracts under the rule's Key, together with the rule's
 * ParameterNextStep flag. Every rule derives from HTMLDecoderRule and returns an
 * HTMLDecoderRuleHelper holding a found flag and a key/value pair. Rules read different parts of
 * the response: regex matches in the body, the whole body, the raw bytes, a header, the status
 * code, the logged URL, or a DataTable built from HTML, PDF or zipped-PDF text using a
 * Configuration of row and column patterns.
 */
using System.Data;
using System.Text.RegularExpressions;
using static System.Net.Mime.MediaTypeNames;
using System.Web;
using Docnet.Core;
using Docnet.Core.Models;
using Webflow._8.Decoders.DataTableHelper;
using Newtonsoft.Json.Linq;
using Webflow._8;

namespace Webflow._8.Decoders{
    public class HTMLDecoder
    {
        List<HTMLDecoderRule> Reglas;
        public HTMLDecoder(List<HTMLDecoderRule> _Reglas)
        {
            Reglas = _Reglas;
        }

        /// <summary>
        /// Keys must be unique across rules, since Dictionary.Add throws on a repeated Key.
        /// Encontrado is not consulted: a rule that finds nothing leaves Respuesta at its default,
        /// so its entry gets a null Value.
        /// </summary>
        public Dictionary<string, HTMLResponseHelper.HTMLResponseValue> CalcularRespuesta(HTMLResponseHelper Respuesta){
            Dictionary<string, HTMLResponseHelper.HTMLResponseValue> ret = new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
            foreach(HTMLDecoderRule Regla in Reglas){
                HTMLDecoderRule.HTMLDecoderRuleHelper res = Regla.Ejecutar(Respuesta);                
                ret.Add(Regla.Key, new HTMLResponseHelper.HTMLResponseValue {
                    Value = res.Respuesta.Value,
                    ParameterNextStep = Regla.ParameterNextStep
                });
            }

            return ret;
        }
    }

    [Serializable]
    public abstract class HTMLDecoderRule
    {
        public String Key;
        public bool ParameterNextStep;
        /// <summary>
        /// Only HTMLDecoderRuleExpression reads this flag; every other rule here passes false to
        /// the base constructor.
        /// </summary>
        public bool AllowMultipleValues;
        public abstract HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta);

        public HTMLDecoderRule(String _Key, bool _ParameterNextStep, bool _AllowMultipleValues)
        {
            Key = _Key;
            ParameterNextStep = _ParameterNextStep;
            AllowMultipleValues = _AllowMultipleValues;
        }

        public HTMLDecoderRule()
        {
        }
        
        public class HTMLDecoderRuleHelper{
            public bool Encontrado;
            public KeyValuePair<string, object> Respuesta;
        }
    }

    [Serializable]
    public class HTMLDecoderRuleExpression : HTMLDecoderRule
    {

        public String ExpresionRegular;        
        public HTMLDecoderRuleExpression(String _Key, bool _ParameterNextStep, bool _AllowMultipleValues, String _ExpresionRegular) : base(_Key, _ParameterNextStep, _AllowMultipleValues){            
            ExpresionRegular = _ExpresionRegular;
        }

        public HTMLDecoderRuleExpression()
        {
        }

        /// <summary>
        /// Values are HTML-decoded and joined with '°'. With AllowMultipleValues every group of
        /// every match is kept, including group 0, so the pattern id=(\d+) on "id=1 id=2" yields
        /// "id=1°1°id=2°2".
        /// </summary>
        public override HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            String Body = Respuesta.RespuestaString();
            HTMLDecoderRuleHelper ret = new HTMLDecoderRuleHelper();
            Regex R = new Regex(ExpresionRegular);
            if(R.IsMatch(Respuesta.RespuestaString())){
                List<string> Encontrado = new List<string>();
                if(AllowMultipleValues){
                    foreach(Match o in R.Matches(Body)){
                        foreach(Group g in o.Groups){      
                            Encontrado.Add( HttpUtility.HtmlDecode(g.Value));                            
                        }
                    }
                }else{
                    // Only the first match is used here. Group 0 equals the whole match and is
                    // added without HTML-decoding, then each capture group is added decoded, so
                    // id=(\d+) on "id=7 id=8" yields "id=7°7". A pattern without capture groups
                    // yields just the raw match.
                    foreach(Group g in R.Match(Body).Groups){              
                        if(g.Value != R.Match(Body).Value && R.Match(Body).Groups.Count > 1){
                            Encontrado.Add( HttpUtility.HtmlDecode(g.Value));    
                        }else{
                            Encontrado.Add( R.Match(Body).Value );   
                        }
                    }
                }
                ret.Respuesta = new KeyValuePair<string, object>(Key, String.Join("°", Encontrado));                
                ret.Encontrado = true;
            }else{
                ret.Encontrado = false;
            }       
            return ret;
        }
    }

    [Serializable]
    public class HTMLDecoderFullBody : HTMLDecoderRule
    {
        public HTMLDecoderFullBody(String _Key, bool _ParameterNextStep) : base(_Key, _ParameterNextStep, false)
        {

        }

        public HTMLDecoderFullBody()
        {
        }

        /// <summary>
        /// Returns the body text as it is; the rule counts as found only when that text is
        /// non-empty.
        /// </summary>
        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            String Body = Respuesta.RespuestaString();
            return new HTMLDecoderRuleHelper(){
                Respuesta = new KeyValuePair<string, object>(Key, Body),
                Encontrado = Body != ""
            };             
        }
    }

    [Serializable]
    public class HTMLDecoderFile : HTMLDecoderRule
    {
        public HTMLDecoderFile(String _Key, bool _ParameterNextStep) : base(_Key, _ParameterNextStep, false)
        {
        }

        public HTMLDecoderFile()
        {
        }

        /// <summary>
        /// Passes the raw response byte array through as the value; the rule counts as found only
        /// when Bytes is not null.
        /// </summary>
        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            HTMLDecoderRuleHelper ret = new HTMLDecoderRuleHelper();
            if(Respuesta.Bytes != null){
                ret.Respuesta = new KeyValuePair<string, object> (Key, Respuesta.Bytes);
                ret.Encontrado = true;
            }else{
                ret.Encontrado = false;
            }            
            return ret;
        }
    }

    [Serializable]
    public class HTMLDecoderToDataTable : HTMLDecoderRule
    {
        public Configuration Config;
        public TipoDecodificacion Decoding;
        /// <summary>
        /// Selects where the text to parse comes from: the response string, PDF text from the
        /// bytes, or PDF text from the first entry of a zip archive held in the bytes.
        /// </summary>
        public enum TipoDecodificacion { HTML, PDF, ZIP_PDF }
        public string TempPathFolder = Path.GetTempPath();

        public HTMLDecoderToDataTable(String _Key, bool _ParameterNextStep, Configuration _Config, TipoDecodificacion _TipoDecodificacion) : base(_Key, _ParameterNextStep, false)
        {
            Config = _Config;
            Decoding = _TipoDecodificacion;
        }

        public HTMLDecoderToDataTable()
        {
        }

        public static String LeerPDF(MemoryStream Archivo){
            return PDF.GetText(Archivo.ToArray());
        }

        /// <summary>
        /// Builds a typed DataTable. It gets the text, optionally narrows it with the general
        /// pattern, then turns each row-pattern match into a row whose cells come from group 1 of
        /// each column pattern.
        /// </summary>
        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            HTMLDecoderRuleHelper dt = new HTMLDecoderRuleHelper();
            DataTable ret = new DataTable();
            foreach(Configuration.Columns C in Config.Columnas){
                ret.Columns.Add(C.Name, C.SQLDataType);
            }

            Regex RenglonRegex = new Regex(Config.ExpresionRegularRenglon);
            String Body = "";
            switch (Decoding)
            {
                case TipoDecodificacion.HTML:
                    Body = Respuesta.RespuestaString();
                    break;

                case TipoDecodificacion.PDF:
                    Body = LeerPDF(new MemoryStream( Respuesta.Bytes));
                    break;

                case TipoDecodificacion.ZIP_PDF:
                    // FirstOrDefault takes the first entry in archive order, and any other entries
                    // are ignored.
                    Body = PDF.GetText( ZipFile.UnZipEntry(Respuesta.Bytes, ZipFile.FileEntries(Respuesta.Bytes).FirstOrDefault()).ToArray());
                    break;
            }

            // When the general pattern matches, the body becomes all of its matches joined, each
            // preceded by a space, e.g. " A B" for matches A and B. When it does not match, the
            // original body is kept.
            if(Config.ExpresionRegularGeneral != null && Config.ExpresionRegularGeneral != String.Empty){
                Regex General = new Regex(Config.ExpresionRegularGeneral);
                if(General.IsMatch(Body)){
                    String NewBody = "";
                    foreach(Match m in General.Matches(Body)){
                        NewBody = NewBody + " " + m.Value;
                    }
                    Body = NewBody;
                }
            }            
            
            foreach(Match R in RenglonRegex.Matches(Body)){
                DataRow DR = ret.NewRow();
                bool AlMenosUnRegistro = false;
                String _Match = R.Value;

                bool HayClaveRepetida = false;

                foreach(Configuration.Columns C in Config.Columnas){
                    Regex regexTemp = new Regex(C.ExpresionRegular);
                    if(regexTemp.IsMatch(_Match)){
                        AlMenosUnRegistro = true;
                        // Each cell takes capture group 1, trimmed. A column pattern without a
                        // group 1 sets an empty string, and a column whose pattern fails stays
                        // DBNull.
                        DR[C.Name] = regexTemp.Match(_Match).Groups[1].Value.Trim();
                    }

                    // Uniqueness is checked only against rows already added to the table. An unset
                    // cell reads as an empty string, so it collides with any earlier row whose
                    // cell is also empty or DBNull.
                    if(C.UniqueRestriction)
                        if(ret.Rows.Cast<DataRow>().Where( DR1 => DR1[C.Name].ToString() == DR[C.Name].ToString()).Count() > 0)
                            HayClaveRepetida = true;
                }

                // A row is kept only if at least one column pattern matched and no unique column
                // repeated an earlier value. For example, with a unique Id column, a second row
                // with Id 5 is dropped.
                if(AlMenosUnRegistro && !HayClaveRepetida)
                {
                     ret.Rows.Add(DR);
                }
            }

            // Counts as found only when at least one row was kept; the table, possibly empty, is
            // returned either way.
            dt.Encontrado = ret.Rows.Count > 0;
            dt.Respuesta = new KeyValuePair<string, object>(Key, ret);
            return dt;
        }

    }

    [Serializable]
    public class HTMLDecoderHeader : HTMLDecoderRule
    {    
        public HTMLDecoderHeader(string _Key, bool _ParameterNextStep) : base(_Key, _ParameterNextStep, false)
        {
            Key = _Key;
            ParameterNextStep = _ParameterNextStep;
        }

        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            HTMLDecoderRuleHelper ret = new HTMLDecoderRuleHelper();
            ret.Encontrado = false;
            // Key is also the header name. Only the text before the first ';' is kept, so
            // "text/html; charset=utf-8" yields "text/html". A missing header leaves the result
            // not found.
            if(Respuesta.Headers.AllKeys.Contains(Key)){
                ret.Respuesta = new KeyValuePair<string, object> (Key, Respuesta.Headers[Key].Split(';')[0]);
                ret.Encontrado = true;
            }
            return ret;
        }
    }

    public class HTMLDecoderResponseCode : HTMLDecoderRule
    {    
        public HTMLDecoderResponseCode(String _Key, bool _ParameterNextStep) : base(_Key, _ParameterNextStep, false)
        {
            Key = _Key;
            ParameterNextStep = _ParameterNextStep;
        }

        /// <summary>
        /// Always reports found, with the status code as the value.
        /// </summary>
        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            return new     HTMLDecoderRuleHelper(){
                    Respuesta = new KeyValuePair<string, object> (Key, Respuesta.ResponseCode),
                    Encontrado = true
                };                
        }
    }

    public class HTMLDecoderURL : HTMLDecoderRule
    {    
        public HTMLDecoderURL(String _Key, bool _ParameterNextStep) : base(_Key, _ParameterNextStep, false)
        {
            Key = _Key;
            ParameterNextStep = _ParameterNextStep;
        }

        /// <summary>
        /// Always reports found; the value is the URL recorded in the response's LogEntrie.
        /// </summary>
        public override HTMLDecoderRule.HTMLDecoderRuleHelper Ejecutar(HTMLResponseHelper Respuesta)
        {
            return new HTMLDecoderRuleHelper(){
                    Respuesta = new KeyValuePair<string, object> (Key, Respuesta.LogEntrie.Url),
                    Encontrado = true
                }; 
        }
    }
}
