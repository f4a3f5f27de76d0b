/*
 * Describes how HTMLDecoderToDataTable cuts text into rows and columns: a row pattern, an optional
 * whole-text filter, and a pattern and type for each column.
 */
using Docnet.Core;
using Docnet.Core.Models;
using Webflow._8.Decoders;

namespace Webflow._8.Decoders.DataTableHelper
{    
    [Serializable]
    public class Configuration
    {
        public String ExpresionRegularRenglon;
        public String ExpresionRegularGeneral;
        public List<Columns> Columnas = new List<Columns>();

        [Serializable]
        public class Columns
        {
            public String Name;
            public Type SQLDataType;
            /// <summary>
            /// The default pattern captures the whole row text as group 1, which is the group the
            /// decoder reads.
            /// </summary>
            public String ExpresionRegular = "(.*)";
            public bool UniqueRestriction;

            public Columns()
            {
            }
        }
    }
}
