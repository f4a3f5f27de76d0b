/*
 * Reads zip archives given as byte arrays: FileEntries lists entry paths, and UnZipEntry extracts
 * one entry's contents into a new MemoryStream.
 */
using System.IO.Compression;

namespace Webflow._8{
    public class ZipFile
    {
        /// <summary>
        /// Returns FullName values in archive order, so entries inside folders include their path.
        /// </summary>
        public static List<string> FileEntries(byte[] ZippedFile){
            List<string> Respuesta = new List<string> ();
            using (var MsInput = new MemoryStream(ZippedFile))
            {
                using (var Archive = new ZipArchive(MsInput, ZipArchiveMode.Read))
                {
                    Archive.Entries.ToList().ForEach( E => Respuesta.Add(E.FullName));
                }
            }
            return Respuesta;
        }

        /// <summary>
        /// Entry must be an exact FullName in the archive, or GetEntry returns null and Open
        /// throws. The returned stream is positioned at its end, so callers should use ToArray or
        /// reset Position first.
        /// </summary>
        public static MemoryStream UnZipEntry(byte[] ZippedFile, string Entry)
        {
            MemoryStream Respuesta = new MemoryStream();
            using (var MsInput = new MemoryStream(ZippedFile))
            {
                using (var Archive = new ZipArchive(MsInput, ZipArchiveMode.Read))
                {
                    using (var Entrada = Archive.GetEntry(Entry).Open())
                    {
                        Entrada.CopyTo(Respuesta);
                    }
                }
            }
            return Respuesta;
        }

    }
}
