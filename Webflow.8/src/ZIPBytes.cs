/*
 * Compresses and decompresses byte arrays in the zlib format, entirely in memory.
 */
using System.IO.Compression;

namespace Webflow._8{
    public class ZipBytes{
        /// <summary>
        /// The output is read only after the ZLibStream is disposed, which writes the final
        /// compressed block. That dispose also closes Salida, but MemoryStream.ToArray still works
        /// on a closed stream.
        /// </summary>
        public static byte[] Zip(byte[] Datos)
        {
            using (MemoryStream Entrada = new MemoryStream(Datos)){
                using (MemoryStream Salida = new MemoryStream())
                {
                    using (ZLibStream Stream = new ZLibStream(Salida, CompressionLevel.SmallestSize)){ 
                        Entrada.CopyTo(Stream);
                        Stream.Flush();
                    }
                    return Salida.ToArray();
                }
            }
        }   

        /// <summary>
        /// Any failure, such as input that is not zlib data, returns the input unchanged, so data
        /// that was never compressed passes through as it is.
        /// </summary>
        public static byte[] UnZip(byte[] DatosComprimidos){
            try
            {
                using (MemoryStream Entrada = new MemoryStream(DatosComprimidos))
                {
                    using (MemoryStream Salida = new MemoryStream())
                    {
                        using (ZLibStream Stream = new ZLibStream(Entrada, CompressionMode.Decompress))
                        {
                            Stream.CopyTo(Salida);
                            Stream.Flush();
                            return Salida.ToArray();
                        }
                    }
                }            
            }
            catch (Exception)
            {
                return DatosComprimidos;
            }
        }    
    }
}
