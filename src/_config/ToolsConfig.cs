/*
 * Holds configuration types: here the RodzajPremiowania enum, whose Caption attributes carry
 * display labels.
 */
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class ToolsConfig
    {
        public ToolsConfig()
        {
        }
        /// <summary>
        /// Typ wyliczenia na jaki mamy rozliczyć premię.
        /// </summary>
        public enum RodzajPremiowania
        {
            /// <summary>
            /// Without explicit values, odNetto is 0 and odBrutto is 1, so reordering the members
            /// changes their numbers.
            /// </summary>
            [Caption("Od Netto")]
            odNetto,
            [Caption("Od Brutto")]
            odBrutto,
        }
    }
}
