/*
 * Sealed subclass that adds nothing of its own: the constructor passes the type, Base64 key and
 * Base64 IV straight to the base class.
 */
using SYSATIX.Shared.Clases.Seguridad;
using SYSATIX.Shared.Clases.Tipos;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using Webflow._8;

namespace SYSATIX.Shared.Clases.Seguridad
{
    public sealed class Crypto : Webflow._8.Crypto
    {
        public Crypto(Tipo tipo, string llaveBase64, string ivBase64) : base(tipo, llaveBase64, ivBase64) { }

    }
}
