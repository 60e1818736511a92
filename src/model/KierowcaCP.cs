/*
 * Gathers one driver's settlement data parsed from CSV lines. UzupelnijDane scans LiniePliku for
 * the driver line, the settlement-period line and the month block, then fills the names, the
 * company, the period bounds and a KalendarzMiesiac. The day lists and Time totals are not set
 * here; RazemGodzinySredniotygodniowe derives an hour balance from those totals. LiniePliku must
 * be filled before UzupelnijDane runs.
 */
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using enova365.pridarex.Kierowcy._dodatek.model.other;

namespace enova365.pridarex.Kierowcy._dodatek.model
{
    public class KierowcaCP
    {
        public Guid guidPracEnova { get; set; }
        /// <summary>
        /// For example, Imie "A", Nazwisko "B" and IdEnova "7" give "A B [7]"; a null part adds
        /// nothing to the text.
        /// </summary>
        public string Kierowca
        {
            get
            {
                return Kierowca_Imie + " " + Kierowca_Nazwisko + " [" + Kierowca_IdEnova + "]";
            }
        }
        public string Kierowca_Imie { get; set; }
        public string Kierowca_Nazwisko { get; set; }
        public string Kierowca_IdEnova { get; set; }
        public string Firma { get; set; }
        public List<string> LiniePliku { get; set; } = new List<string>();
        public string OkresRozliczeniowyOD { get; set; }
        public string OkresRozliczeniowyDO { get; set; }
        public Date DataStart { get; set; } = Date.Empty;
        public Date DataKoniec { get; set; } = Date.Empty;


        public List<KalendarzDzien> ListaDniKalendarza { get; set; } = new List<KalendarzDzien>();
        public List<NadgodzinyOddanePodsumowanie> ListaNadGodzOddane { get; set; } = new List<NadgodzinyOddanePodsumowanie>();
        public List<OddNadgodzKiedy> RozliczaneNadgodziny { get; set; } = new List<OddNadgodzKiedy>();
        public List<OddNadgodzKiedy> RozliczaneDyzury { get; set; } = new List<OddNadgodzKiedy>();

        public Time RazemSumaPracy { get; set; } = Time.Zero;
        public Time RazemCzasWolnyZaNadgodziny { get; set; } = Time.Zero;
        public Time RazemNadliczbowe { get; set; } = Time.Zero;
        public Time RazemOddaneDyzury { get; set; } = Time.Zero;
        public Time RazemWymiar { get; set; } = Time.Zero;
        public Time RazemSumaPlanu { get; set; } = Time.Zero;
        
 
        public Time RazemPrzestoj { get; set; } = Time.Zero;
        

        /// <summary>
        /// Work plus free time for overtime plus handed-over duties, minus overtime, plan and idle
        /// time. For example, 170h + 8h + 0h − 10h − 160h − 2h gives 6h.
        /// </summary>
        public Time RazemGodzinySredniotygodniowe
        {
            get
            {
                return RazemSumaPracy + (RazemCzasWolnyZaNadgodziny + RazemOddaneDyzury) - RazemNadliczbowe - RazemSumaPlanu - RazemPrzestoj;
            }
        }
        public Time RazemPrzestojWn { get; set; } = Time.Zero;
        public Time RazemPracaPonadPlan { get; set; } = Time.Zero;
        

        public KalendarzMiesiac KalendarzMiesiac { get; set; }

        public void UzupelnijDane()
        {
            // Each flag lets its section be read once, so the first matching line wins and later
            // matches are ignored.
            bool kierowcaOdczytany = false;
            bool okresOdczytany = false;
            bool miesiacOdczytany = false;
            for (int i = 0; i < LiniePliku.Count; i++)
            {
                if (kierowcaOdczytany == false)
                {
                    if (Tools.CzyLiniaZaczynaSieOd(LiniePliku[i], "Kierowca"))
                    {
                        var line = LiniePliku[i].Split(Tools.SeparatorCSV);
                        // A driver line that does not split into exactly four fields leaves the
                        // names and Firma unset but still counts as read.
                        if (line.Count() == 4)
                        {
                            // Field 1 is "Nazwisko Imię": the surname up to the first space.
                            string[] nazwa = line[1].Split(new char[] { ' ' }, 2);
                            Kierowca_Nazwisko = nazwa[0];
                            // With no space in the field, Kierowca_Imie is null.
                            Kierowca_Imie = nazwa.ElementAtOrDefault(1);
                            Firma = line[3];
                        }
                        kierowcaOdczytany = true;
                    }
                }
                if (okresOdczytany == false)
                {
                    if (Tools.CzyLiniaZaczynaSieOd(LiniePliku[i], "Okres rozliczeniowy"))
                    {
                        var line = LiniePliku[i].Split(Tools.SeparatorCSV);
                        // Unless the line has exactly three fields, both period bounds stay unset.
                        if (line.Count()==3)
                        {
                            OkresRozliczeniowyOD = line[1];
                            OkresRozliczeniowyDO = line[2];
                        }
                        okresOdczytany = true;
                    }
                }
                if (miesiacOdczytany == false)
                {
                    if (Tools.CzyLiniaZaczynaSieOd(LiniePliku[i], "Miesiąc"))
                    {
                        List<string> miesiac = new List<string>();

                        // Lines after "Miesiąc" are collected up to the first j where the line
                        // given by OdczytajKolejnaLiniePliku starts with "Norma czasu pracy:".
                        // Line j is still added, and i = j moves the outer scan past the block. If
                        // no such line exists, all remaining lines are taken.
                        for (int j = i + 1; j < LiniePliku.Count; j++)
                        {
                            string nextLine = Tools.OdczytajKolejnaLiniePliku(j, LiniePliku);

                            if (Tools.CzyLiniaZaczynaSieOd(nextLine, "Norma czasu pracy:"))
                            {
                                miesiac.Add(LiniePliku[j]);
                                i = j;
                                break;
                            }

                            miesiac.Add(LiniePliku[j]);
                        }

                        // The month is built from OkresRozliczeniowyOD as read so far, so the
                        // period line must come before the month line, or null is passed.
                        KalendarzMiesiac = new KalendarzMiesiac(OkresRozliczeniowyOD, miesiac);
                        miesiacOdczytany = true;

                    }
                }
            }
        }

        

        public override string ToString()
        {
            return Kierowca + " " + Firma;
        }
    }
}
