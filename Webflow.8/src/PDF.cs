/*
 * Extracts a PDF's text from an in-memory byte array with Docnet, page by page.
 */
using Docnet.Core;
using Docnet.Core.Models;

namespace Webflow._8
{
    public class PDF
    {
        public static string GetText(byte[] Archivo)
        {
            string Texto = "";
            using (var docReader = DocLib.Instance.GetDocReader(Archivo, new PageDimensions()))
            {
                // Pages are zero-based, and their text is concatenated with no separator between
                // pages.
                for (int i = 0; i < docReader.GetPageCount(); i++)
                {
                    using (var pageReader = docReader.GetPageReader(i))
                    {
                        Texto += pageReader.GetText();
                    }
                }
            }
            return Texto;
        }
    }
}
