/*
 * Holds one named time zone of a calendar day, with its raw value, and marks whether it is skipped
 * or added.
 */
using enova365.pridarex.Kierowcy._dodatek.model.other;
using Soneta.Types;

namespace enova365.pridarex.Kierowcy._dodatek.model.other
{
    public class KalDzienStrefa
    {
        public enum RodzajStrefy
        {
            pomin, dodawana
        }

        public string Strefa { get; set; }
        public string Value { get; set; }
        public Time GetValueTime
        {
            get
            {
                // Parsed with Tools.Konwersja.GetTimeString on every read.
                return Tools.Konwersja.GetTimeString(Value);
            }
        }

        public RodzajStrefy Typ { get; set; } = RodzajStrefy.dodawana;

        public KalDzienStrefa(string strefa, string value)
        {
            Strefa = strefa;
            Value = value;

            PominStrefy();
        }

        private void PominStrefy()
        {
            // These four names are marked pomin; any other name, null included, stays dodawana.
            if (Strefa == "Planowany wymiar" || Strefa == "Plan pracy" || Strefa == "Rozpoczęcie dnia" || Strefa == "Suma pracy")
            {
                Typ = RodzajStrefy.pomin;
            }
        }

        public override string ToString()
        {
            return Strefa + " " + Value;
        }
    }
}
