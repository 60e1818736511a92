/*
 * Parses a month of calendar rows, given as CSV-style lines, into one object per day plus a totals
 * object. The first line gives a label for each day, the second gives each day's type and sets its
 * date, and every further line is split into zone entries. Each entry is added to the matching
 * day, and its column 32 value goes to Razem. Day objects are reached through reflection by
 * property name. A helper keeps the last zone name between calls through a ref variable. The other
 * types hold returned-overtime records and their summaries.
 */
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace enova365.pridarex.Kierowcy._dodatek.model.other
{
    /// <summary>
    /// Each value equals its percentage, so S50 casts to 50 and brak to 0.
    /// </summary>
    public enum EnumStawkaProcent
    {
        brak = 0,
        S50 = 50,
        S100 = 100,
    }
    public class KalendarzMiesiac
    {
        /// <summary>
        /// Number of days in Miesiac. Every per-day loop runs from 1 up to this value, so for a
        /// 30-day month kd31 keeps its default.
        /// </summary>
        public int IleDniMiesiac { get; set; }
        public String Miesiac { get; set; } = "";
        /// <summary>
        /// Collects the entry from column 32 of each data row. The constructor resets it on the
        /// first line, with an empty date and the label "Razem".
        /// </summary>
        public KalendarzDzien Razem { get; set; } = new KalendarzDzien();

        /// <summary>
        /// kd01 to kd31 are found by reflection as "kd" plus a two-digit day, so renaming them
        /// silently disables parsing for that day.
        /// </summary>
        public KalendarzDzien kd01 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd02 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd03 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd04 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd05 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd06 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd07 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd08 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd09 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd10 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd11 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd12 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd13 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd14 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd15 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd16 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd17 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd18 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd19 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd20 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd21 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd22 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd23 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd24 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd25 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd26 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd27 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd28 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd29 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd30 { get; set; } = new KalendarzDzien();
        public KalendarzDzien kd31 { get; set; } = new KalendarzDzien();

        /// <summary>
        /// Line order matters: index 0 holds day labels, index 1 holds day types and dates, and
        /// every later line holds zone values. The first two lines are used only when they have 33
        /// or 34 columns. Column 0 is read as the row label and columns 1 up to IleDniMiesiac as
        /// days.
        /// </summary>
        public KalendarzMiesiac(String miesiac, List<String> liniePliku)
        {
            Miesiac = miesiac;
            Date miesiacData = Tools.Konwersja.GetDateWithString(miesiac);
            IleDniMiesiac = Tools.Konwersja.IleDniMiesiac(miesiacData);
            // Two separate states are passed by ref to OdczytajNazweStrefy: one for the Razem
            // column and one for the day columns. The day state is shared by all days and rows.
            String ostatniaStrefaDnia = "";
            String ostatniaStrefa = "";
            for (int i = 0; i < liniePliku.Count(); i++)
            {
                var wartosci = liniePliku[i].Split(Tools.SeparatorCSV);

                if (i == 0)
                {
                    if (wartosci.Count() == 33 || wartosci.Count() == 34)
                    {
                        for (int d = 1; d <= IleDniMiesiac; d++)
                        {
                            // For example, d = 7 looks up the property "kd07". A name that is not
                            // found is skipped.
                            PropertyInfo field = this.GetType().GetProperty("kd" + d.ToString("00"));
                            if (field != null)
                            {
                                KalendarzDzien kal = (KalendarzDzien)field.GetValue(this);
                                kal.Dzien = wartosci[d];
                                field.SetValue(this, kal);
                            }
                        }
                        Razem = new KalendarzDzien();
                        Razem.Data = Date.Empty;
                        Razem.Dzien = "Razem";
                    }
                }
                else if (i == 1)
                {
                    if (wartosci.Count() == 33 || wartosci.Count() == 34)
                    {
                        for (int d = 1; d <= IleDniMiesiac; d++)
                        {
                            PropertyInfo field = this.GetType().GetProperty("kd" + d.ToString("00"));
                            if (field != null)
                            {
                                // Day d falls on the month's date plus d - 1. For d = 1 and
                                // 2024-02-01, that is 2024-02-01. The month check keeps only dates
                                // that stay inside the parsed month.
                                Date biezacyDzien = miesiacData.AddDays(d - 1);
                                if (biezacyDzien.Month == miesiacData.Month)
                                {
                                    KalendarzDzien kal = (KalendarzDzien)field.GetValue(this);
                                    kal.TypDnia = wartosci[d];
                                    kal.Data = miesiacData.AddDays(d - 1);
                                    field.SetValue(this, kal);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If this row has no column 32, or building the entry throws, the row simply
                    // adds nothing to Razem, and the per-day part below still runs.
                    try
                    {
                        var dzien = new KalDzienStrefa(wartosci[0], wartosci[32]);
                        var nazwaStrefy = Tools.OdczytajNazweStrefy(ref ostatniaStrefa, dzien);
                        dzien.Strefa = nazwaStrefy;
                        Razem.listaStref.Add(dzien);
                    }
                    catch (Exception)
                    {
                    }

                    for (int d = 1; d <= IleDniMiesiac; d++)
                    {
                        PropertyInfo field = this.GetType().GetProperty("kd" + d.ToString("00"));
                        if (field != null)
                        {
                            string nazwaStrefy = "";
                            KalendarzDzien kalDzien = (KalendarzDzien)field.GetValue(this);
                            var dzien = new KalDzienStrefa(wartosci[0], wartosci[d]);
                            nazwaStrefy = Tools.OdczytajNazweStrefy(ref ostatniaStrefaDnia, dzien);
                            dzien.Strefa = nazwaStrefy;

                            // With this flag true, the day branch below skips empty values and any
                            // value containing "-". Only the remaining values are added to that
                            // day.
                            bool wyswietlajDniePuste = true;
                            if (!wyswietlajDniePuste)
                            {
                                kalDzien.listaStref.Add(dzien);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(dzien.Value)) continue; //nie ma wartości, zatem idę, nie mam co dodawać
                                if (dzien.Value.Contains("-")) continue; // to jest nic nieznacząca wartość, zatem tym bardziej idę dalej
                                kalDzien.listaStref.Add(dzien);
                            }
                            field.SetValue(this, kalDzien);
                        }
                    }
                }
            }
        }
        public override String ToString()
        {
            return Miesiac;
        }
    }

    /// <summary>
    /// ToString shows the number of returned overtime entries only when there is at least one. For
    /// example, Name "A", Value "8" and two entries give "A [8] o:2". OddaneDyzury is never
    /// counted.
    /// </summary>
    public class ListaStrefXml
    {
        public String Name { get; set; }
        public String Value { get; set; }
        public List<ReturnedOvertimeDetails> OddaneNadgodziny { get; set; } = new List<ReturnedOvertimeDetails>();
        public List<ReturnedOvertimeDetails> OddaneDyzury { get; set; } = new List<ReturnedOvertimeDetails>();

        public override string ToString()
        {
            if (OddaneNadgodziny.Count > 0)
            {
                return Name + " [" + Value + "] o:" + OddaneNadgodziny.Count().ToString();
            }
            else
            {
                return Name + " [" + Value + "]";
            }
        }
    }

    public class ReturnedOvertimeDetails
    {
        public Time returnedOvertime { get; set; }
        public Date freeTimeDate { get; set; }
        public Time freeTimeForOvertime { get; set; }
        public Boolean returnedAtRequest { get; set; }
        public EnumStawkaProcent stawka { get; set; }
    }

    /// <summary>
    /// Pairs one returned-overtime record with a date passed in separately, which may differ from
    /// the record's freeTimeDate.
    /// </summary>
    public class NadgodzinyOddanePodsumowanie
    {
        public ReturnedOvertimeDetails NadgodzinyOddane { get; set; }
        public Date Data { get; set; }

        public NadgodzinyOddanePodsumowanie(ReturnedOvertimeDetails returned, Date data)
        {
            NadgodzinyOddane = returned;
            Data = data;
        }
    }


    public class OddNadgodzKiedy
    {
        public Date freeTimeDate { get; set; }
        public Time freeTimeForOvertime { get; set; }
        public Boolean returnedAtRequest { get; set; }
        public string componentName { get; set; }
        public EnumStawkaProcent stawka { get; set; }

        /// <summary>
        /// Copies every field of the record except returnedOvertime, and adds the component name.
        /// </summary>
        public OddNadgodzKiedy(ReturnedOvertimeDetails value, string componentName)
        {
            this.freeTimeDate = value.freeTimeDate;

            this.freeTimeForOvertime = value.freeTimeForOvertime;
            this.returnedAtRequest = value.returnedAtRequest;
            this.componentName = componentName;
            this.stawka = value.stawka;
        }
        public override String ToString()
        {
            // The result has the form "date [time]:" followed by "prac" when returnedAtRequest is
            // true, and "firma" otherwise.
            return this.freeTimeDate.ToString() + " ["+this.freeTimeForOvertime.ToString()+"]:" + (returnedAtRequest ? "prac" : "firma");
        }
    }
}
