/*
 * Holds one parsed calendar day: its label, day type, date, time amounts and the zones read for
 * it.
 */
using Soneta.Types;
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek.model.other
{
    public class KalendarzDzien
    {
        public string Dzien { get; set; }
        public string TypDnia { get; set; }
        public Soneta.Types.Date Data { get; set; }

        /// <summary>
        /// The plan, start and work-time fields start as Time.Empty, while the overtime, duty,
        /// free-time, idle and over-plan amounts start at Time.Zero.
        /// </summary>
        public Soneta.Types.Time PlanowanyWymiar { get; set; } = Soneta.Types.Time.Empty;
        public Soneta.Types.Time PlanPracy { get; set; } = Soneta.Types.Time.Empty;
        public Soneta.Types.Time RozpoczecieDnia { get; set; } = Soneta.Types.Time.Empty;
        public Soneta.Types.Time SumaPracy { get; set; } = Soneta.Types.Time.Empty;
        public Soneta.Types.Time NadgodzinyDobowe { get; set; } = Soneta.Types.Time.Zero;
        public Soneta.Types.Time NadgodzinyOddane { get; set; } = Soneta.Types.Time.Zero;
        public Soneta.Types.Time DyzuryOddane { get; set; } = Soneta.Types.Time.Zero;
        public Soneta.Types.Time CzasWolnyZaNadgodziny { get; set; } = Soneta.Types.Time.Zero;
        public Soneta.Types.Time CzasWolnyZaDyzur { get; set; } = Soneta.Types.Time.Zero;
        public Soneta.Types.Time Przestoj { get; set; } = Time.Zero;
        public Soneta.Types.Time PracaPonadPlan { get; set; } = Soneta.Types.Time.Zero;

        /// <summary>
        /// listaStrefXml keeps the zones in XML form; listaStref keeps them as KalDzienStrefa with
        /// a skip-or-add flag.
        /// </summary>
        public List<ListaStrefXml> listaStrefXml { get; set; } = new List<ListaStrefXml>();
        public List<KalDzienStrefa> listaStref { get; set; } = new List<KalDzienStrefa>();

        public override string ToString()
        {
            return Dzien + " " + TypDnia + " [" + Data.ToString() + "]";
        }
    }
}
