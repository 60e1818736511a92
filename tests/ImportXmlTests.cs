/*
 * Runs the XML driver working-time import end to end against a fresh session. Each test adds an
 * employee, stores mapping and option settings, then calls the importer's private ImportTest with
 * a parameters object that names up to four files. The four inputs are a monthly timesheet XML, a
 * foreign-amounts XML, a per-diem XML and a semicolon CSV of sanitary costs, all built by the
 * helpers at the bottom. Results are read back from plan and work days, zones, absences, allowance
 * histories, per-diem statements and the importer's private log. Several tests also count session
 * saves, to check that one import commits once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Delegacje;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using enova365.pridarex.Kierowcy._dodatek;
using enova365.pridarex.Kierowcy._dodatek._config;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using enova365.pridarex.Kierowcy._dodatek.model.other;
using PriveTec.Kierowcy._dodatek._config.model;
using Xunit;

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// Import CP Kierowcy (XML) as the host runs it: CreateReader10 (refused by the stand-in's licence),
    /// then the dialog's OK with the chosen files. Settings are stored before CreateReader10.
    /// </summary>
    public class ImportXmlTests
    {
        #region [Zadania]

        /// <summary>
        /// The plan day takes its start from "Rozpoczęcie dnia" and its length from "Planowany
        /// wymiar", giving 6:00+8:00. The work day reuses that start with "Suma pracy", giving
        /// 6:00+9:00. The mapped night component is added as a plain 1:30 zone with no start hour.
        /// </summary>
        [Fact]
        public void ArkuszDajeDzienPlanuIDzienPracyZeStrefami()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujStrefy(session, ("Dodatki nocne", "Nocne"));
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            object wynik = Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Planowany wymiar=8:00", "Rozpoczęcie dnia=6:00", "Suma pracy=9:00", "Dodatki nocne=1:30")));

            Assert.Equal("OK", wynik);
            Assert.Equal("Pracy: Praca 6:00+8:00", Plan(prac, D(4)));
            Assert.Equal("Praca 6:00+9:00, Nocne 1:30", Praca(prac, D(4)));
            Assert.Equal(1, filtr.Session.Saved);
        }

        /// <summary>
        /// The amounts for one month become a single allowance history entry. Its period and
        /// validity both span that whole month, its base is the amount in PLN, and its element
        /// comes from the country mapping.
        /// </summary>
        [Fact]
        public void NaleznosciZagraniczneDajaHistorieDodatkuZaKrajIMiesiac()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            DefinicjaElementu element = Element(session, "Należność DE");
            MapujDodatki(session, new DodatekPlikEnova(session) { KrajDodatekST = "DE", DefinicjaElementu = element });
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, nalZagr: Naleznosci("03-2024", Kierowca("K1", "de=123.45"))); // the country matches in any letter case

            DodHistoria h = Assert.Single(KadryModule.GetInstance(session).Dodatki.WgNazwy(prac, "Należność DE").Historia);
            Assert.Equal("2024-03-01..2024-03-31", h.Okres.ToString());
            Assert.Equal(h.Okres, h.Aktualnosc);
            Assert.Same(element, h.Element);
            Assert.Equal("123.45 PLN", h.Podstawa.ToString());
            Assert.Equal(1, filtr.Session.Saved);
        }

        /// <summary>
        /// Two rows for the same driver, country and month are summed into one statement: 100.50 +
        /// 20.25 = 120.75. The sum is compared to six decimal places because Diety is a floating
        /// value.
        /// </summary>
        [Fact]
        public void DietyDajaJednoZestawienieNaPracownikaKrajIMiesiac()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session, pakietMobilnosci: true);
            KrajDelegacji de = Kraj(session, "DE");
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, diety: Diety(Dieta("K1", "DE", "100.50"), Dieta("K1", "DE", "20.25")));

            ZestDietPakietMobil z = Assert.Single(Zestawienia(session));
            Assert.Same(prac, z.Pracownik);
            Assert.Same(de, z.KrajOddelegowania);
            Assert.Equal(new YearMonth(2024, 3), z.Miesiac);
            Assert.Equal(120.75, z.Diety, 6);
            Assert.Equal(1, filtr.Session.Saved);
        }

        /// <summary>
        /// The CSV amounts use a decimal comma and are grouped by calendar month. The two rows in
        /// the first month give 8,60 + 4,30 = 12.90, and 5,00 stands alone in the next month.
        /// Importing the same file a second time must leave exactly that result, so a repeat
        /// replaces each month's entry rather than adding to it.
        /// </summary>
        [Fact]
        public void SanitariatyDajaHistorieDodatkuNaPracownikaIMiesiac()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujSanitariaty(session, Element(session, "Sanitariaty"), true);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            string plik = Sanitariaty(Sanitariat("K1", "2024-03-05", "8,60"), Sanitariat("K1", "2024-03-20", "4,30"), Sanitariat("K1", "2024-04-02", "5,00"));

            Importuj(filtr, sanitariaty: plik);
            Assert.Equal(1, filtr.Session.Saved);
            Importuj(filtr, sanitariaty: plik);

            Assert.Equal("2024-03-01..2024-03-31 12.90 PLN; 2024-04-01..2024-04-30 5.00 PLN", HistoriaDodatku(prac, "Sanitariaty"));
        }

        /// <summary>
        /// All four files come from one parameters object. The sheet carries the unknown day type
        /// Q, and each other file carries one unknown code (Z0, D0, S0). The log positions of those
        /// messages must rise in that order, which shows the files are read as timesheet, foreign
        /// amounts, per diems, sanitary costs, with one save for all of them.
        /// </summary>
        [Fact]
        public void CzteryPlikiZJednegoOknaWKolejnosciIZapisJedenRaz()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session, pakietMobilnosci: true);
            Kraj(session, "DE");
            MapujDodatki(session, new DodatekPlikEnova(session) { KrajDodatekST = "DE", DefinicjaElementu = Element(session, "Należność DE") });
            MapujSanitariaty(session, Element(session, "Sanitariaty"), true);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            object wynik = Importuj(filtr,
                plik: Arkusz(Dzien("2024-03-04", "P", "Suma pracy=8:00") + Dzien("2024-03-05", "Q")),
                nalZagr: Naleznosci("03-2024", Kierowca("K1", "DE=10"), Kierowca("Z0", "DE=10")),
                diety: Diety(Dieta("K1", "DE", "30"), Dieta("D0", "DE", "30")),
                sanitariaty: Sanitariaty(Sanitariat("K1", "2024-03-05", "2,00"), Sanitariat("S0", "2024-03-05", "2,00")));

            Assert.Equal("OK", wynik);
            Assert.Equal("Praca 8:00", Praca(prac, D(4)));
            Assert.Equal("2024-03-01..2024-03-31 10.00 PLN", HistoriaDodatku(prac, "Należność DE"));
            Assert.Single(Zestawienia(session));
            Assert.Equal("2024-03-01..2024-03-31 2.00 PLN", HistoriaDodatku(prac, "Sanitariaty"));
            Assert.Equal(1, filtr.Session.Saved);
            List<string> log = Wpisy(filtr);
            // IndexOf gives -1 for a message that is absent, so the first check proves all four
            // were logged and the second that they appear in this order.
            int[] kolejnosc = new[] { "Dla dnia typu: Q brak domyślnej akcji.", "Brak pracownika w Enova o kodzie: Z0",
                "Brak pracownika w Enova o kodzie: D0", "Brak pracownika w Enova o kodzie: S0" }.Select(l => log.IndexOf(l)).ToArray();
            Assert.DoesNotContain(-1, kolejnosc);
            Assert.Equal(kolejnosc.OrderBy(i => i), kolejnosc);
        }

        #endregion

        #region [Arkusz czasu pracy]

        /// <summary>
        /// A "W" day on a calendar holiday gets no plan day, and on a Saturday it becomes a plain
        /// free day. "Wx" is mapped by day-definition Guid: it is applied on the day after the
        /// holiday but still gives no plan day on the Sunday. "P*" is read as a working day. The
        /// mapped free day gets no work entry.
        /// </summary>
        [Fact]
        public void DniWolneWgMapowaniaDniANiedzieleISwietaZKalendarzaPracownika()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            KalendModule kal = KalendModule.GetInstance(session);
            kal.Swieta.Add(new Date(2024, 5, 1));
            DzienPlikEnova2.ZapiszGrupyConfig(new List<DzienPlikEnova> { new DzienPlikEnova(session) { NazwaDniaST = "Wx", DefinicjaDnia = kal.DefinicjeDni[new Guid("00000000-0006-0002-0007-000000000000")] } }, session);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-05-01", "W") + Dzien("2024-05-02", "Wx") + Dzien("2024-05-04", "W")
                + Dzien("2024-05-05", "Wx") + Dzien("2024-05-06", "P*", "Planowany wymiar=8:00")));

            Assert.Null(Plan(prac, new Date(2024, 5, 1)));
            Assert.Equal("Wolny za święto: ", Plan(prac, new Date(2024, 5, 2)));
            Assert.Equal("Wolny: ", Plan(prac, new Date(2024, 5, 4)));
            Assert.Null(Plan(prac, new Date(2024, 5, 5)));
            Assert.Equal("Pracy: Praca 8:00", Plan(prac, new Date(2024, 5, 6)));
            Assert.Null(Praca(prac, new Date(2024, 5, 2)));
        }

        /// <summary>
        /// Each unknown day type and each mapped zone without a definition is logged once, however
        /// often it recurs. Days of unknown type get no work day. The undefined zone is dropped
        /// while the rest of that day is still written.
        /// </summary>
        [Fact]
        public void NieznanyTypDniaIStrefaBezDefinicjiLogowaneRaz()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujStrefy(session, ("Dyżur 50%", null));
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "Q", "Suma pracy=8:00") + Dzien("2024-03-05", "Q", "Suma pracy=8:00")
                + Dzien("2024-03-06", "P", "Suma pracy=8:00", "Dyżur 50%=1:00") + Dzien("2024-03-07", "P", "Suma pracy=8:00", "Dyżur 50%=2:00")));

            Assert.Null(Praca(prac, D(4)));
            Assert.Equal("Praca 8:00", Praca(prac, D(6)));
            List<string> log = Wpisy(filtr);
            Assert.Single(log, "Dla dnia typu: Q brak domyślnej akcji.");
            Assert.Single(log, "Dla strefy: Dyżur 50% nie wybrano definicji strefy.");
        }

        /// <summary>
        /// The existing plan and work day are built by hand first. The two flags separately decide
        /// whether the imported plan and the imported work replace them, and in every case the day
        /// must stay single. With a flag off, the old "Wolny" plan or the old 3:00 work zone
        /// survives.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void NadpisywanieIstniejacychDniWgUstawien(bool nadpiszDP, bool nadpiszNormaDP)
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            KalendModule kal = KalendModule.GetInstance(session);
            var plan = new DzienPlanu(prac, D(4)) { Definicja = kal.DefinicjeDni[DefinicjaDnia.Wolny] };
            kal.DniKalendarza.AddRow(plan);
            var praca = new DzienPracy(prac, D(4));
            kal.DniPracy.AddRow(praca);
            var strefa = new StrefaPracy(praca) { Definicja = kal.DefinicjeStref[DefinicjaStrefy.Pracy] };
            strefa.Praca.Czas = new Time(3, 0);
            kal.StrefyPracy.AddRow(strefa);
            configEKCP.SetValue(session, configEKCP.nazwaNadpiszDP, nadpiszDP);
            configEKCP.SetValue(session, configEKCP.nazwaNadpiszNormaDP, nadpiszNormaDP);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Planowany wymiar=8:00", "Rozpoczęcie dnia=6:00", "Suma pracy=9:00")));

            Assert.Single(kal.DniKalendarza, d => ((DzienPlanu)d).Data == D(4));
            Assert.Single(kal.DniPracy, d => ((DzienPracy)d).Data == D(4));
            Assert.Equal(nadpiszNormaDP ? "Pracy: Praca 6:00+8:00" : "Wolny: ", Plan(prac, D(4)));
            Assert.Equal(nadpiszDP ? "Praca 6:00+9:00" : "Praca 3:00", Praca(prac, D(4)));
        }

        /// <summary>
        /// With returned-overtime handling on, the 3:00 returned on the source day stays there as
        /// its own zone. Free time taken later is split by the detail records. The 2:00 returned
        /// not at request becomes the company settlement, and the 1:00 returned at request becomes
        /// the employee settlement. Free time with no detail record, such as the 0:30 on the last
        /// day, becomes a completion without request.
        /// </summary>
        [Fact]
        public void CzasWolnyZaNadgodzinyRozliczanyWgOddanychNadgodzin()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            // The settlement zones are looked up by these exact names, so they must exist before
            // the import; DefStrefy creates each one only when it is missing.
            foreach (string n in new[] { "Rozliczenie nadgodzin (firma)", "Rozliczenie nadgodzin (prac)", "Uzupełnienie nadgodzin bez wniosku", "Nadgodziny oddane" })
                DefStrefy(session, n);
            MapujStrefy(session, (@"Nadgodziny dobowe\Dodatki 50%", "Nadgodziny dobowe 50%"));
            configEKCP.SetValue(session, configEKCP.nazwaUzyjOddaniaNadgodzin, true);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(
                Dzien("2024-03-04", "P", "Suma pracy=10:00", @"Nadgodziny dobowe\Dodatki 50%=1:00",
                    "Nadgodziny oddane=3:00|" + Oddane("2024-03-06", "2:00", false) + Oddane("2024-03-07", "1:00", true))
                + Dzien("2024-03-06", "P", "Suma pracy=6:00", "Czas wolny za nadgodziny=2:00")
                + Dzien("2024-03-07", "P", "Suma pracy=7:00", "Czas wolny za nadgodziny=1:00")
                + Dzien("2024-03-08", "P", "Suma pracy=8:00", "Czas wolny za nadgodziny=0:30")));

            Assert.Equal("Praca 10:00, Nadgodziny dobowe 50% 1:00, Nadgodziny oddane 3:00", Praca(prac, D(4)));
            Assert.Equal("Praca 6:00, Rozliczenie nadgodzin (firma) 2:00, Uzupełnienie nadgodzin bez wniosku 1:00", Praca(prac, D(6)));
            Assert.Equal("Praca 7:00, Rozliczenie nadgodzin (prac) 1:00", Praca(prac, D(7)));
            Assert.Equal("Praca 8:00, Uzupełnienie nadgodzin bez wniosku 0:30", Praca(prac, D(8)));
        }

        /// <summary>
        /// With handling off, the "Nadgodziny oddane" component goes through the ordinary zone
        /// mapping. With it on, the component goes to the fixed returned-overtime zone as one 1:30
        /// total. With splitting also on, the 50% and 100% sub-components (1:00 and 0:30) replace
        /// that total.
        /// </summary>
        [Theory]
        [InlineData(false, false, "Praca 8:00, Oddane wg mapowania 1:30")]
        [InlineData(true, false, "Praca 8:00, Nadgodziny oddane 1:30")]
        [InlineData(true, true, "Praca 8:00, Nadgodziny oddane 50% 1:00, Nadgodziny oddane 100% 0:30")]
        public void NadgodzinyOddaneWgUstawienRozliczania(bool uzyjOddania, bool rozdziel, string strefy)
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            foreach (string n in new[] { "Nadgodziny oddane", "Nadgodziny oddane 50%", "Nadgodziny oddane 100%" })
                DefStrefy(session, n);
            MapujStrefy(session, ("Nadgodziny oddane", "Oddane wg mapowania"));
            configEKCP.SetValue(session, configEKCP.nazwaUzyjOddaniaNadgodzin, uzyjOddania);
            configEKCP.SetValue(session, configEKCP.nazwaDSNOrozdziel, rozdziel);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Suma pracy=8:00", "Nadgodziny oddane=1:30",
                @"Nadgodziny oddane\Dodatki 50%=1:00", @"Nadgodziny oddane\Dodatki 100%=0:30")));

            Assert.Equal(strefy, Praca(prac, D(4)));
        }

        /// <summary>
        /// When enabled, the 2:00 of free time for on-call duty is taken off the 8:00 plan zone,
        /// leaving 6:00. When disabled, the plan keeps its full planned length.
        /// </summary>
        [Theory]
        [InlineData(true, "Pracy: Praca 6:00")]
        [InlineData(false, "Pracy: Praca 8:00")]
        public void CzasWolnyZaDyzurSkracaStrefePlanuGdyWlaczony(bool uzyjOddaniaDyzur, string plan)
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            configEKCP.SetValue(session, configEKCP.nazwaUzyjOddaniaDyzur, uzyjOddaniaDyzur);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Planowany wymiar=8:00", "Suma pracy=6:00", "Czas wolny za dyżur=2:00")));

            Assert.Equal(plan, Plan(prac, D(4)));
        }

        /// <summary>
        /// Consecutive days of one mapped type form one absence: the first two days give one leave,
        /// and the lone day after a working day gives another. A different type starts its own
        /// absence with its own definition. A row without a definition is logged, and a row with
        /// Uzywaj false produces nothing. Absence days get no work day, and importing the same
        /// sheet a second time adds no duplicates.
        /// </summary>
        [Fact]
        public void NieobecnosciWgMapowaniaJednaNaCiagDni()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            KalendModule kal = KalendModule.GetInstance(session);
            NieobecnoscPlikEnova2.ZapiszGrupyConfig(new List<NieobecnoscPlikEnova> {
                new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = "U", DefinicjaNieobecnosci = kal.DefNieobecnosci[DefinicjaNieobecnosci.UrlopWypoczynkowy], NaZadanie = true },
                new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = "Uo", DefinicjaNieobecnosci = kal.DefNieobecnosci[new Guid("00000000-0006-0005-0011-000000000000")], NaZadanie = true },
                new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = "Nn" },
                new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = "C", DefinicjaNieobecnosci = kal.DefNieobecnosci[new Guid("00000000-0006-0005-0003-000000000000")], Uzywaj = false } }, session);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);
            string arkusz = Arkusz(Dzien("2024-03-04", "U", "Planowany wymiar=8:00") + Dzien("2024-03-05", "U", "Planowany wymiar=8:00")
                + Dzien("2024-03-06", "P", "Suma pracy=8:00") + Dzien("2024-03-07", "U", "Planowany wymiar=8:00")
                + Dzien("2024-03-08", "Uo", "Planowany wymiar=8:00") + Dzien("2024-03-11", "P", "Suma pracy=8:00")
                + Dzien("2024-03-12", "C", "Planowany wymiar=8:00") + Dzien("2024-03-13", "P", "Suma pracy=8:00"));

            Importuj(filtr, plik: arkusz);
            Importuj(filtr, plik: arkusz);

            Assert.Equal(new[] {
                "Urlop wypoczynkowy 2024-03-04..2024-03-05 NaŻądanie",
                "Urlop wypoczynkowy 2024-03-07..2024-03-07 NaŻądanie",
                "Urlop okolicznościowy 2024-03-08..2024-03-08 Planowy" },
                kal.Nieobecnosci.Cast<NieobecnośćPracownika>().Where(n => n.Pracownik == prac).OrderBy(n => n.Okres.From)
                    .Select(n => n.Definicja.Nazwa + " " + n.Okres + " " + n.Urlop.Przyczyna));
            Assert.Null(Praca(prac, D(4)));
            Assert.Null(Praca(prac, D(8)));
            Assert.Contains("Brak definicji obecności dla dnia: Nn", Wpisy(filtr));
        }

        /// <summary>
        /// In calculated mode, the weekly-average overtime left after plan, daily overtime and
        /// downtime lands on the last working day of the sheet. In file mode, the zone can only
        /// come from a matching component, which this sheet lacks, so nothing is added and the
        /// missing zone is logged.
        /// </summary>
        [Theory]
        [InlineData(Map4TransStrefa.StrefaTyp.Wyliczana, "Praca 9:00, Nadgodziny średniotygodn.Dod. 1:30")]
        [InlineData(Map4TransStrefa.StrefaTyp.Plik, "Praca 9:00")]
        public void StrefaSredniotygodniowaNaOstatnimDniuPracy(Map4TransStrefa.StrefaTyp rodzaj, string strefy)
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            StrefaPlikEnova2.ZapiszGrupyConfig(new List<StrefaPlikEnova> { new StrefaPlikEnova(session) {
                Nazwa = "Nadgodz. średniotygodn.", DefinicjaStrefy = DefStrefy(session, "Nadgodziny średniotygodn.Dod."), StrefaPlik = rodzaj } }, session);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            // 19:00 of work - 16:00 of plan - 1:00 of daily overtime - 0:30 of downtime
            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Plan pracy=8:00", "Suma pracy=10:00", "Nadgodziny dobowe=1:00")
                + Dzien("2024-03-05", "P", "Plan pracy=8:00", "Suma pracy=9:00", @"Suma pracy\Przestój=0:30")));

            Assert.Equal("Praca 10:00", Praca(prac, D(4)));
            Assert.Equal(strefy, Praca(prac, D(5)));
            Assert.Equal(rodzaj == Map4TransStrefa.StrefaTyp.Plik, Wpisy(filtr).Contains("Nie ustawiono strefy dla: Nadgodz. średniotygodn."));
        }

        /// <summary>
        /// The Sunday-and-holiday bonus on an absence day gives that day no work entry. Its 4:00
        /// appears instead on the last working day of the sheet, after the regular work zone.
        /// </summary>
        [Fact]
        public void DodatkiNSUrlopuNaOstatnimDniuPracy()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujStrefy(session, ("Dodatki N-Ś", "Praca w niedziele i święta Dod"));
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, plik: Arkusz(Dzien("2024-03-04", "P", "Suma pracy=8:00") + Dzien("2024-03-05", "U", "Dodatki N-Ś=4:00")
                + Dzien("2024-03-06", "P", "Suma pracy=7:00")));

            Assert.Equal("Praca 8:00", Praca(prac, D(4)));
            Assert.Null(Praca(prac, D(5)));
            Assert.Equal("Praca 7:00, Praca w niedziele i święta Dod 4:00", Praca(prac, D(6)));
        }

        #endregion

        #region [Należności zagraniczne]

        /// <summary>
        /// A repeat import of the same month replaces 100 with 150 in that month's entry. Another
        /// month adds a new entry, and the allowance row itself stays single.
        /// </summary>
        [Fact]
        public void NaleznosciPonownyImportMiesiacaZastepujeKwoteAInnyMiesiacDodajeZapis()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujDodatki(session, new DodatekPlikEnova(session) { KrajDodatekST = "DE", DefinicjaElementu = Element(session, "Należność DE") });
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, nalZagr: Naleznosci("03-2024", Kierowca("K1", "DE=100")));
            Importuj(filtr, nalZagr: Naleznosci("03-2024", Kierowca("K1", "DE=150")));
            Importuj(filtr, nalZagr: Naleznosci("04-2024", Kierowca("K1", "DE=80")));

            Assert.Single(KadryModule.GetInstance(session).Dodatki);
            Assert.Equal("2024-03-01..2024-03-31 150.00 PLN; 2024-04-01..2024-04-30 80.00 PLN", HistoriaDodatku(prac, "Należność DE"));
        }

        /// <summary>
        /// Only the mapped, enabled country that has an element is written. A disabled row, a row
        /// without an element and an unmapped country each get their own message. An unknown driver
        /// code is logged under the driver's name, and the zero amount is skipped without any
        /// message.
        /// </summary>
        [Fact]
        public void NaleznosciKrajNiezmapowanyWylaczonyLubBezElementuLogowany()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            MapujDodatki(session,
                new DodatekPlikEnova(session) { KrajDodatekST = "DE", DefinicjaElementu = Element(session, "Należność DE") },
                new DodatekPlikEnova(session) { KrajDodatekST = "CZ", DefinicjaElementu = Element(session, "Należność CZ"), Uzywaj = false },
                new DodatekPlikEnova(session) { KrajDodatekST = "AT" });
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, nalZagr: Naleznosci("03-2024", Kierowca("K1", "DE=10", "CZ=20", "AT=30", "FR=40", "PL=0"), Kierowca("X9", "DE=50")));

            Assert.Equal("2024-03-01..2024-03-31 10.00 PLN", HistoriaDodatku(prac, "Należność DE"));
            Assert.Single(KadryModule.GetInstance(session).Dodatki);
            List<string> log = Wpisy(filtr);
            Assert.Contains("Kraj: CZ - pominięty.", log);
            Assert.Contains("Kraj: AT w ustawieniach brak mapowania Dodatku.", log);
            Assert.Contains("Brak kraju: FR w ustawieniach mapowania Dodatku.", log);
            Assert.Contains("Pracownik: Kowalski Jan - brak kodu enova.", log);
            Assert.DoesNotContain(log, l => l.Contains("PL"));
        }

        #endregion

        #region [Diety]

        /// <summary>
        /// Source code A is translated to AT through the country mapping. An unknown code, an
        /// employee without the mobility package and an existing statement for the same employee,
        /// country and month are each logged and skipped. So the existing statement keeps its 1 and
        /// the extra 5 is not added.
        /// </summary>
        [Fact]
        public void DietyKrajZMapowaniaAPominieciaLogowane()
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session, pakietMobilnosci: true);
            NowyPracownik(session, "K2");
            KrajDelegacji de = Kraj(session, "DE");
            KrajDelegacji at = Kraj(session, "AT");
            MapowanieKrajEnova2.ZapiszGrupyConfig(new List<MapowanieKrajEnova> { new MapowanieKrajEnova(session) { KrajSymbolZrodl = "A", KrajSymbolDoc = "AT" } }, session);
            var istniejace = new ZestDietPakietMobil(prac) { Miesiac = new YearMonth(2024, 3), KrajOddelegowania = de, Diety = 1 };
            KalendModule.GetInstance(session).ZestDietPaMob.AddRow(istniejace);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, diety: Diety(Dieta("K1", "A", "50"), Dieta("K1", "XX", "10"), Dieta("K2", "DE", "30"), Dieta("K1", "DE", "5")));

            Assert.Equal(new[] { "K1 DE 2024/03 1", "K1 AT 2024/03 50" },
                Zestawienia(session).Select(z => $"{z.Pracownik.Kod} {z.KrajOddelegowania} {z.Miesiac} {z.Diety}"));
            List<string> log = Wpisy(filtr);
            Assert.Contains("Kraj o kodzie XX nieznaleziony", log);
            Assert.Contains("Pakiet mobilności jest wyłączony dla pracownika o kodzie K2. Nie da się zaimportować zestawień diet", log);
            Assert.Contains("Pracownik Kowalski Jan już ma przypisaną dietę: DE miesiąc 2024/03", log);
        }

        #endregion

        #region [Sanitariaty]

        /// <summary>
        /// An element named Sanitariaty exists in both cases. With Uzywaj false, the mapping is
        /// skipped as disabled. With Uzywaj true but no element, the mapping counts as missing. No
        /// allowance is created either way.
        /// </summary>
        [Theory]
        [InlineData(false, "Dodatek Sanitariaty wyłączony w ustawieniach (Używaj false) - pominięty.")]
        [InlineData(true, "Brak Mapowania Sanitariaty w ustawieniach mapowania Dodatku.")]
        public void SanitariatyBezUzywanegoMapowaniaLogowane(bool uzywaj, string komunikat)
        {
            Session session = Gospodarz.NowaBaza();
            Pracownik prac = NowyPracownik(session);
            Element(session, "Sanitariaty");
            MapujSanitariaty(session, uzywaj ? null : KadryModule.GetInstance(session).Place.DefElementow.WgNazwy["Sanitariaty"], uzywaj);
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            Importuj(filtr, sanitariaty: Sanitariaty(Sanitariat("K1", "2024-03-05", "8,60")));

            Assert.Empty(KadryModule.GetInstance(session).Dodatki);
            Assert.Contains(komunikat, Wpisy(filtr));
        }

        #endregion

        #region [Okno]

        /// <summary>
        /// The extension option is set to csv beforehand, yet once the parameters object is built
        /// the file list offers only XML files.
        /// </summary>
        [Fact]
        public void PoCreateReader10OknoOferujePlikiXml()
        {
            Session session = Gospodarz.NowaBaza();
            Tools.rozszerzeniePlik = Tools.RozszerzeniePlik.csv;
            var prms = new ImpCPKierParams(Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session).Context);

            Assert.Equal("Pliki xml (*.xml)|*.xml", ((FileDialogInfo)prms.GetListPlik()).Filter);
        }

        /// <summary>
        /// Each option flag shows only its own extra file field; the other two fields stay hidden.
        /// </summary>
        [Theory]
        [InlineData(configEKCP.nazwaWczytajDodatki)]
        [InlineData(configEKCP.nazwaWczytajDiety)]
        [InlineData(configEKCP.nazwaWczytajSanitariaty)]
        public void WidocznoscDodatkowychPlikowWgUstawien(string wlaczone)
        {
            Session session = Gospodarz.NowaBaza();
            configEKCP.SetValue(session, wlaczone, true);
            var prms = new ImpCPKierParams(Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session).Context);

            // Okno szuka metody widoczności po nazwie pola z przyrostkiem Visibility.
            var widoczne = new[] { nameof(prms.PlikNalZagr), nameof(prms.PlikDiety), nameof(prms.PlikSanitariaty) }
                .Select(pole => (bool)typeof(ImpCPKierParams).GetMethod(pole + "Visibility").Invoke(prms, null));
            Assert.Equal(new[] { configEKCP.nazwaWczytajDodatki, configEKCP.nazwaWczytajDiety, configEKCP.nazwaWczytajSanitariaty }.Select(n => n == wlaczone), widoczne);
        }

        /// <summary>
        /// With no timesheet file, the import returns a message box, logs the same text and saves
        /// nothing.
        /// </summary>
        [Fact]
        public void BezPlikuKomunikatINicNieZapisane()
        {
            Session session = Gospodarz.NowaBaza();
            var filtr = Gospodarz.Filtr<ImportCzasPracyKierowcyXML>(session);

            var wynik = Assert.IsType<MessageBoxInformation>(Importuj(filtr));

            Assert.Equal("Brak wybranego pliku!", wynik.Text);
            Assert.Contains("Brak wybranego pliku!", Wpisy(filtr));
            Assert.Equal(0, filtr.Session.Saved);
        }

        #endregion

        #region [Okresy nieobecności]

        /// <summary>
        /// The filter is constructed directly and the private method is called on a hand-built day
        /// list. A run of "U" days closes on a different known type, such as P or W, and at the
        /// month's last day. An unknown type such as Q, or days missing from the list, do not break
        /// a run, so days 4 to 11 give two periods. A run that stops before month end without a
        /// closing day gives no period.
        /// </summary>
        [Fact]
        public void OkresyNieobecnosciZamykaInnyTypLubKoniecMiesiaca()
        {
            var filtr = new ImportCzasPracyKierowcyXML();
            List<KalendarzDzien> Dni(params (int dzien, string typ)[] dni) =>
                dni.Select(d => new KalendarzDzien { Data = D(d.dzien), TypDnia = d.typ }).ToList();
            string Okresy(List<KalendarzDzien> dni) =>
                string.Join("; ", ((List<KalDzienUrlop>)Gospodarz.Wywolaj(filtr, "WyszukajOkresuDniaDef", dni, "U")).Select(o => o.Definicja + " " + o.Start.Day + "-" + o.Stop.Day));

            Assert.Equal("Urlop wypoczynkowy 4-5; Urlop wypoczynkowy 7-11; Urlop wypoczynkowy 29-31",
                Okresy(Dni((4, "U"), (5, "U"), (6, "P"), (7, "U"), (8, "Q"), (11, "U"), (12, "W"), (29, "U"), (30, "U"), (31, "U"))));
            Assert.Equal("", Okresy(Dni((4, "U"), (5, "U"))));
        }

        #endregion

        #region [Pomocnicze]

        /// <summary>
        /// Declaration shared by the three XML file builders.
        /// </summary>
        private const string NaglowekXml = "<?xml version=\"1.0\" encoding=\"windows-1250\"?>";

        /// <summary>
        /// All day assertions use the month that the generated sheet covers, so D(4) is the fourth
        /// day of that month.
        /// </summary>
        private static Date D(int dzien) => new Date(2024, 3, dzien);

        /// <summary>
        /// Sets only the file fields given, so a null argument leaves that file unselected. The
        /// return value is the import's result, such as "OK" or a message box.
        /// </summary>
        private static object Importuj(ImportCzasPracyKierowcyXML filtr, string plik = null, string nalZagr = null, string diety = null, string sanitariaty = null) =>
            Gospodarz.Wywolaj(filtr, "ImportTest", new ImpCPKierParams(filtr.Context) { Plik = plik, PlikNalZagr = nalZagr, PlikDiety = diety, PlikSanitariaty = sanitariaty });

        /// <summary>
        /// Reads the importer's private log field, so tests can check messages without any dialog.
        /// </summary>
        private static List<string> Wpisy(ImportCzasPracyKierowcyXML filtr) => Gospodarz.Pole<Log>(filtr, "log").Lines;

        /// <summary>
        /// Defaults to code K1, the driverId that every generated file uses, so the import can find
        /// this employee. The mobility package flag goes on the latest employment record, and the
        /// per-diem import checks it.
        /// </summary>
        private static Pracownik NowyPracownik(Session session, string kod = "K1", bool pakietMobilnosci = false)
        {
            var p = new Pracownik { Kod = kod, Nazwisko = "Kowalski", Imię = "Jan" };
            KadryModule.GetInstance(session).Pracownicy.AddRow(p);
            p.Last.Etat.PakietMobilnosci = pakietMobilnosci;
            return p;
        }

        /// <summary>
        /// Gets or creates a zone definition by name, so repeated calls and MapujStrefy share one
        /// definition instead of adding duplicates.
        /// </summary>
        private static DefinicjaStrefy DefStrefy(Session session, string nazwa)
        {
            var tabela = KalendModule.GetInstance(session).DefinicjeStref;
            DefinicjaStrefy d = tabela.WgNazwy[nazwa];
            if (d == null) tabela.AddRow(d = new DefinicjaStrefy { Nazwa = nazwa });
            return d;
        }

        /// <summary>
        /// Maps timesheet component names to zone definitions. A null definition stores the row
        /// without one, which the import then logs.
        /// </summary>
        private static void MapujStrefy(Session session, params (string plik, string definicja)[] wiersze) =>
            StrefaPlikEnova2.ZapiszGrupyConfig(wiersze.Select(w => new StrefaPlikEnova(session) {
                Nazwa = w.plik, DefinicjaStrefy = w.definicja == null ? null : DefStrefy(session, w.definicja) }).ToList(), session);

        /// <summary>
        /// Always adds a new element, so two calls with one name give two elements.
        /// </summary>
        private static DefinicjaElementu Element(Session session, string nazwa)
        {
            var d = new DefinicjaElementu { Nazwa = nazwa };
            KadryModule.GetInstance(session).Place.DefElementow.AddRow(d);
            return d;
        }

        private static void MapujDodatki(Session session, params DodatekPlikEnova[] wiersze) =>
            DodatekPlikEnova2.ZapiszGrupyConfig(wiersze.ToList(), session);

        /// <summary>
        /// Sanitary rows are matched through the fixed name Sanitariaty. A null element with Uzywaj
        /// true gives a mapping that the import treats as missing.
        /// </summary>
        private static void MapujSanitariaty(Session session, DefinicjaElementu element, bool uzywaj) =>
            DodatekPlikEnovaMapping2.ZapiszGrupyConfig(new List<DodatekPlikEnovaMapping> {
                new DodatekPlikEnovaMapping(session) { Supertacho = "Sanitariaty", DefinicjaElementu = element, Uzywaj = uzywaj } }, session);

        /// <summary>
        /// Adds a delegation country whose code is what the per-diem file's KodKraju and the
        /// country mapping refer to.
        /// </summary>
        private static KrajDelegacji Kraj(Session session, string kod)
        {
            var k = new KrajDelegacji { Kod = kod, Nazwa = kod };
            DelegacjeModule.GetInstance(session).KrajeDelegacji.AddRow(k);
            return k;
        }

        /// <summary>
        /// Wraps the given days into one month-long timesheet for driver K1.
        /// </summary>
        private static string Arkusz(string dni) => Gospodarz.Plik("cp.xml", NaglowekXml
            + "<timesheets><timesheet startDate=\"2024-03-01\" endDate=\"2024-03-31\"><company companyName=\"Firma\"/>"
            + "<driver driverSurname=\"Kowalski\" driverName=\"Jan\" driverId=\"K1\"/><daysOfMonth>" + dni + "</daysOfMonth></timesheet></timesheets>");

        /// <summary>Składniki "nazwa=wartość", po "|" opcjonalnie wnętrze elementu.</summary>
        private static string Dzien(string data, string typ, params string[] skladniki) =>
            $"<day date=\"{data}\"><components><component name=\"Typ dnia\" value=\"{typ}\"/>"
            + string.Concat(skladniki.Select(s =>
            {
                // Splits on the first "=" and the first "|" only. For example, "Nadgodziny
                // oddane=3:00|<x/>" gives that name, value 3:00 and inner XML <x/>. Without "|",
                // the element is left empty.
                string[] p = s.Split('=', 2), w = p[1].Split('|', 2);
                return $"<component name=\"{p[0]}\" value=\"{w[0]}\">{(w.Length > 1 ? w[1] : "")}</component>";
            }))
            + "</components></day>";

        /// <summary>
        /// Writes the same time as both returned overtime and free time, and the flag in lowercase
        /// so it reads as an XML boolean.
        /// </summary>
        private static string Oddane(string data, string czas, bool naWniosek) =>
            $"<returnedOvertimeDetails freeTimeDate=\"{data}\" returnedOvertime=\"{czas}\" freeTimeForOvertime=\"{czas}\" returnedAtRequest=\"{naWniosek.ToString().ToLower()}\"/>";

        /// <summary>
        /// The date attribute is passed in month-year form and sets the month for every amount in
        /// the file.
        /// </summary>
        private static string Naleznosci(string miesiac, params string[] kierowcy) =>
            Gospodarz.Plik("nz.xml", NaglowekXml + $"<foreignAmounts date=\"{miesiac}\">" + string.Concat(kierowcy) + "</foreignAmounts>");

        /// <summary>
        /// Each "country=amount" pair becomes one amount element under the driver.
        /// </summary>
        private static string Kierowca(string kod, params string[] krajKwota) =>
            $"<driver driverId=\"{kod}\" driverSurname=\"Kowalski\" driverName=\"Jan\">"
            + string.Concat(krajKwota.Select(k => $"<foreignCountryAmount country=\"{k.Split('=')[0]}\" amount=\"{k.Split('=')[1]}\"/>")) + "</driver>";

        private static string Diety(params string[] wpisy) =>
            Gospodarz.Plik("diety.xml", NaglowekXml + "<Zestawienia>" + string.Concat(wpisy) + "</Zestawienia>");

        /// <summary>
        /// Every row has the same month and duration; only code, country and amount vary.
        /// </summary>
        private static string Dieta(string kod, string kraj, string kwota) =>
            $"<ZestDietPakietMobil><Pracownik>{kod}</Pracownik><Pola><Pole Name=\"KodKraju\" Value=\"{kraj}\"/>"
            + $"<Pole Name=\"Miesiac\" Value=\"2024/03\"/><Pole Name=\"Diety\" Value=\"{kwota}\"/><Pole Name=\"Czas\" Value=\"10:30\"/></Pola></ZestDietPakietMobil>";

        /// <summary>
        /// Rows follow the header, joined by CRLF with no trailing line break; columns are
        /// separated by semicolons.
        /// </summary>
        private static string Sanitariaty(params string[] wiersze) => Gospodarz.Plik("san.csv",
            "Identyfikator zewnętrzny;Kierowca;Numer delegacji;Kraj docelowy;Data;Nazwa;Kwota;Waluta;Kurs;Data kursu;Tabela;Kwota PLN\r\n" + string.Join("\r\n", wiersze));

        /// <summary>
        /// The PLN amount is the last column and uses a decimal comma. Only code, date and that
        /// amount vary between rows.
        /// </summary>
        private static string Sanitariat(string kod, string data, string kwotaPln) =>
            $"{kod};Kowalski Jan;D/1/2024;DE;{data};Toaleta;2,00;EUR;4,30;{data};A/1;{kwotaPln}";

        /// <summary>
        /// Formats a zone as "name start+length", or "name length" when no start hour is set, for
        /// example "Praca 6:00+8:00" versus "Nocne 1:30".
        /// </summary>
        private static string Opis(DefinicjaStrefy definicja, CzasStrefy czas) =>
            definicja.Nazwa + " " + (czas.OdGodziny == Time.Empty ? "" : czas.OdGodziny + "+") + czas.Czas;

        private static string Plan(Pracownik p, Date data)
        {
            // Returns null when no plan day exists for the date, which tests use to prove that
            // none was created.
            DzienPlanu d = p.DniPlanu[data];
            return d == null ? null : d.Definicja.Nazwa + ": " + string.Join(", ", d.Strefy.Select(s => Opis(s.Definicja, s.Praca)));
        }

        private static string Praca(Pracownik p, Date data)
        {
            DzienPracy d = p.DniPracy[data];
            // Zones are joined in their stored order, so the assertions also fix the zone order.
            return d == null ? null : string.Join(", ", d.Strefy.Select(s => Opis(s.Definicja, s.Praca)));
        }

        private static string HistoriaDodatku(Pracownik p, string element) =>
            string.Join("; ", KadryModule.GetInstance(p.Session).Dodatki.WgNazwy(p, element).Historia.Select(h => h.Okres + " " + h.Podstawa));

        private static List<ZestDietPakietMobil> Zestawienia(Session session) =>
            KalendModule.GetInstance(session).ZestDietPaMob.Cast<ZestDietPakietMobil>().ToList();

        #endregion
    }
}
