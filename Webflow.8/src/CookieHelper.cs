/*
 * Parses cookie header text into a key/value map and writes it back out as one header string.
 * Input is split on ';' and then on ','. Each piece with an '=' becomes a key and value through
 * Actualizar, so a later value for the same key replaces an earlier one. Pieces that mention path,
 * domain, httponly or expires are dropped. Updates and ToString both lock the dictionary.
 */
using System.Collections.Concurrent;

namespace Webflow._8;

public class CookieHelper
{  
    private ConcurrentDictionary<string, string> Cookies = new ConcurrentDictionary<string, string>();
    public CookieHelper()
    {

    }
    public CookieHelper(string _Cookies)
    {
        LoadFromString(_Cookies);
    }
    public void ActualizarCookies(string _Cookies)
    {
        LoadFromString(_Cookies);
    }
    public void Actualizar(string Clave, string Valor)
    {
        lock (Cookies)
        {
            if (Cookies.ContainsKey(Clave))
            {
                Cookies[Clave] = Valor;
            }
            else
            {
                Cookies.TryAdd(Clave, Valor);
            }
        }
    }
    private void LoadFromString(string Cookie)
    {
        // A null input is treated as empty text, so nothing is loaded.
        Cookie ??= "";
        foreach (string S in Cookie.Split(";".ToCharArray()))
        {
            // The attribute check ignores case and looks at the whole piece, key and value alike.
            // For example, "sid=abc; Path=/" keeps only sid=abc.
            foreach (string C in S.Split(",".ToCharArray()).Where(P => P.Contains("=") && !P.ToLower().Contains("path") && !P.ToLower().Contains("domain") && !P.ToLower().Contains("httponly") && !P.ToLower().Contains("expires")))
            {
                string Clave = C.Split("=".ToCharArray())[0].Trim();
                // The value is everything after the first '=' and before any ','.
                string Value = C.Substring(C.IndexOf("=") + 1).Split(",".ToCharArray())[0].Trim();
                // Pieces such as "=x" have an empty key and are skipped.
                if (Clave != "")
                {
                    // Strips one leading '=': "a==b" has the raw value "=b", which becomes "b".
                    Value = Value.StartsWith("=") ? Value[1..] : Value;
                    Actualizar(Clave, Value);
                }
            }
        }
    }
    public override string ToString()
    {
        string Result = "";
        try
        {
            lock (Cookies)
            {
                // Pairs are joined with ';' and no space, with no separator at the end. An empty
                // map gives "".
                Result = string.Join(";", Cookies.Select(C => string.Format("{0}={1}", C.Key, C.Value)));
            }
        }
        catch (Exception) { }
        return Result;
    }
}
