/*
 * Describes a leave entry by its definition and date range, and formats it for display.
 */
using Soneta.Types;

namespace enova365.pridarex.Kierowcy._dodatek.model.other
{
    public class KalDzienUrlop
    {
        public string Definicja { get; set; }
        public Date Start { get; set; } = Date.Empty;
        public Date Stop { get; set; } = Date.Empty;

        public override string ToString()
        {
            string print = Definicja;
            // A one-day leave prints a single dd.MM.yyyy date; a longer one prints start...stop.
            if (Start == Stop)
            {
                print = print + " [" + Start.ToString("dd.MM.yyyy") + "]";
            }
            else
            {
                print = print + " [" + Start.ToString("dd.MM.yyyy") + "..." + Stop.ToString("dd.MM.yyyy") + "]";
            }
            return print;
        }
    }
}
