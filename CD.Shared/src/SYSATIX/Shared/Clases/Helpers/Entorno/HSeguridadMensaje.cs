using System.Security.Cryptography;
using System.Text;
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Seguridad;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    /// <summary>
    /// A message envelope that holds the payload as JSON text, together with an Id and the
    /// operation.
    /// </summary>
    public record HSeguridadMensaje
    {
        

        private Guid _id;
        public Guid Id { get => _id; set => _id = value; }
        private Operaciones _operacion;
        public Operaciones Operacion { get => _operacion; set => _operacion = value; }
        private bool _echo;
        public bool IsEcho { get => _echo; set => _echo = value; }
        private string _data;
        public string JsonData { get => _data; set => _data = value; }

        /// <summary>
        /// Outgoing message: it gets a new Id, and IsEcho is false.
        /// </summary>
        public HSeguridadMensaje(Operaciones _operacion, object data)
        {
            Id = Guid.NewGuid();
            IsEcho = false;
            Operacion = _operacion;
            JsonData = SerializadorJSON.Serializar<Object>(data);

        }

        /// <summary>
        /// Echo of a received message: the caller's Id and JSON are kept as they are, and IsEcho is
        /// true.
        /// </summary>
        public HSeguridadMensaje(Guid id, Operaciones _operacion, string jsondata)
        {
            Id = id;
            IsEcho = true;
            Operacion = _operacion;
            JsonData = jsondata;

        }
        /// <summary>
        /// A parameterless constructor so JSON deserialization in FromByte can create the object.
        /// </summary>
        public HSeguridadMensaje()
        {

        }
        public byte[] ToByte(Crypto crypto, RSACryptoServiceProvider RSA)
        {
            var data = Encoding.UTF8.GetBytes(SerializadorJSON.Serializar(this)!);
            // The RSA layer comes first, using PKCS#1 v1.5 padding because the flag is false. RSA
            // can only encrypt a small block, so a larger JSON payload is encrypted block by block
            // (key size in bytes less the 11 bytes of padding) and the blocks are joined.
            byte[] miDataEncriptada = data.Chunk(RSA.KeySize / 8 - 11).SelectMany(bloque => RSA.Encrypt(bloque, false)).ToArray();
            return crypto.Encriptar(miDataEncriptada, true);

        }

        public byte[] ToByte(Crypto crypto)
        {
            var data = Encoding.UTF8.GetBytes(SerializadorJSON.Serializar(this)!);
            return crypto.Encriptar(data, true);

        }

        /// <summary>
        /// The reverse of the single-layer ToByte only: the bytes are base64-encoded before being
        /// passed to the text decryptor.
        /// </summary>
        public static HSeguridadMensaje FromByte(Crypto crypto, byte[] data)
        {
            return SerializadorJSON.DeSerializar<HSeguridadMensaje>(crypto.DecriptarTexto(Convert.ToBase64String(data), true))!;

        }
    }
}
