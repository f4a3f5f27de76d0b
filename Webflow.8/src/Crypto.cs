/*
 * Wraps AES or TripleDES encryption with optional compression, and adds static helpers for MD5 and
 * SHA-256 hex hashing. Each instance holds one provider. It either gets a new random key and IV,
 * readable as Base64 through Llave and IV, or it uses a Base64 key and IV given to the second
 * constructor. The text methods chain UTF-8, optional ZipBytes compression, encryption and Base64,
 * and decryption runs the same steps in reverse. Both sides must therefore agree on algorithm,
 * key, IV and zip flag. Dispose releases the provider.
 */
using System.Security.Cryptography;
using System.Text;

namespace Webflow._8;

public class Crypto:IDisposable
{
    public enum Tipo
    {
        AES,
        TripleDES
    }

    public static string GenerarMD5(string cadena)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(cadena);
        byte[] hashBytes = MD5.Create().ComputeHash(inputBytes);
        // Convert.ToHexString returns uppercase hex, so an MD5 result is 32 characters long.
        return Convert.ToHexString(hashBytes);
    }

    public static string GenerarSHA256(string password)
    {
        // Null or empty input returns an empty string, not the hash of empty input.
        if (string.IsNullOrEmpty(password)) return string.Empty;

        byte[] bytes = Encoding.UTF8.GetBytes(password);
        using var sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(bytes);
        return Convert.ToHexString(hash);
    }

    public Tipo TipoEncriptacion { get; init; }

    private readonly SymmetricAlgorithm _provider;

    public string IV => Convert.ToBase64String(_provider.IV);
    public string Llave => Convert.ToBase64String(_provider.Key);

    /// <summary>
    /// Inicializa el cryptografo con el algoritmo especificado generando nueva IV y nueva llave
    /// </summary>
    public Crypto(Tipo tipo)
    {
        TipoEncriptacion = tipo;
        _provider = CrearProveedor(tipo);
        // Pass these generated values to the other constructor, through IV and Llave, to decrypt
        // later.
        _provider.GenerateIV();
        _provider.GenerateKey();
    }

    /// <summary>
    /// Inicializa el cryptografo con una llave e IV especificadas (desencriptado)
    /// </summary>
    
    public Crypto(Tipo tipo, string llaveBase64, string ivBase64)
    {
        TipoEncriptacion = tipo;
        _provider = CrearProveedor(tipo);
        // The decoded key must be a length the algorithm accepts, or the setter throws. Malformed
        // Base64 throws FormatException.
        _provider.Key = Convert.FromBase64String(llaveBase64);
        _provider.IV = Convert.FromBase64String(ivBase64);
    }

    // ============================
    // Métodos privados auxiliares
    // ============================

    private static SymmetricAlgorithm CrearProveedor(Tipo tipo)
    {
        // The default branch is only reached by an integer cast to Tipo that is not one of its two
        // members.
        return tipo switch
        {
            Tipo.AES => Aes.Create(),
            Tipo.TripleDES => TripleDES.Create(),
            _ => throw new ArgumentException("Algoritmo no soportado")
        };
    }

    // ============================
    // Métodos públicos
    // ============================

    
    public byte[] Encriptar(byte[] datos, bool zipear = false)
    {
        var bytesAEncriptar = datos;

        // Compression happens before encryption, so Decriptar must decompress after decrypting.
        if (zipear)
        {
            bytesAEncriptar = ZipBytes.Zip(datos);
        }

        // A new encryptor is made on each call, so one instance can encrypt many buffers with the
        // same key and IV.
        using var encryptor = _provider.CreateEncryptor();
        return Transformar(bytesAEncriptar, encryptor);
    }

    public byte[] Decriptar(byte[] datos, bool zipeado = false)
    {
        using var decryptor = _provider.CreateDecryptor();
        var resultado = Transformar(datos, decryptor);

        if (zipeado)
        {
            return ZipBytes.UnZip(resultado);
        }

        return resultado;
    }

    private static byte[] Transformar(byte[] buffer, ICryptoTransform transform)
    {
        using var ms = new MemoryStream();
        using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
        {
            cs.Write(buffer, 0, buffer.Length);
            // Writes the final padded block before the bytes are read. MemoryStream.ToArray still
            // works after the CryptoStream has closed it.
            cs.FlushFinalBlock();
        }
        return ms.ToArray();
    }

    public string LeerTexto64(byte[] bytes)
        => Convert.ToBase64String(bytes);

    public byte[] LeerBytes64(string texto)
        => Convert.FromBase64String(texto);

    public string LeerTextoUnicode(byte[] bytes)
        => Encoding.UTF8.GetString(bytes);

    public byte[] LeerBytesUnicode(string texto)
        => Encoding.UTF8.GetBytes(texto);

    public string EncriptarTexto(string texto, bool zipear = false)
        => LeerTexto64(Encriptar(LeerBytesUnicode(texto), zipear));

    public string DecriptarTexto(string texto, bool zipeado = false)
        => LeerTextoUnicode(Decriptar(LeerBytes64(texto), zipeado));
    
    public void Dispose()
    {
        _provider?.Dispose();
    }
}
