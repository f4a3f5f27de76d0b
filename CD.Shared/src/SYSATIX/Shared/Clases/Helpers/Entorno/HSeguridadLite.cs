/*
 * Pairs an operation with a text payload and turns the whole record into UTF-8 JSON bytes through
 * SerializadorJSON.
 */
using System.Text;
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Scoped;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public record HSeguridadLite
    {
        private Operaciones _op;
        public Operaciones _operacion { get => _op; set => _op = value; }

        private string _texto;
        public string _data { get => _texto; set => _texto = value; }
      

        public HSeguridadLite(Operaciones operacion, string data)
        {
            _operacion = operacion;
            _data = data;
           
        }

        public byte[] ToByte()
        {
            // The ! only silences the null warning, and a null result would make GetBytes throw.
            return Encoding.UTF8.GetBytes(SerializadorJSON.Serializar(this)!);
        }
      
    }
}
