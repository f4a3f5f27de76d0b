namespace SYSATIX.Shared;

/// <summary>
/// Deployment settings read from environment variables (CD_WS_SERVER, CD_TOKEN_KEY, ...). With a
/// variable unset or empty, the value stays the one written in the code.
/// </summary>
public static class StaticValues
{
    public static string Valor(string variable, string original)
    {
        var valor = Environment.GetEnvironmentVariable(variable);
        return string.IsNullOrEmpty(valor) ? original : valor;
    }
}
