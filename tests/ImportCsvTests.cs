/*
 * Tests the driver-hours CSV import against the in-memory database, driving it the way the host
 * does. Each test opens a fresh session, adds employees with Pracownik and writes a windows-1250
 * file built from Blok, Strefy and Wiersz. It gets the filter through Gospodarz.Filtr, which
 * leaves the filter's Context set, and then calls the private ImportTest through Importuj. Results
 * are read from the Kalend tables, the employee's plan and work days, the filter's private log and
 * the session's Saved count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using enova365.pridarex.Kierowcy._dodatek;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Xunit;

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// The CSV import as the host runs it: the filter's CreateReader10 (refused by the licence), then the
    /// dialog's OK with a file of driver blocks for March 2024.
    /// </summary>
    public class ImportCsvTests
    {
        /// <summary>
        /// Friday, March 1, 2024, the first day of every block's period; as a weekday it is
        /// expected to become a plan day of the standard Pracy definition.
        /// </summary>
        private static readonly Date Dzien1 = new Date(2024, 3, 1);

        [Fact]
        public void ImportDodajeDniPlanuIPracyZeStrefamiOrazUrlopKazdegoOkresu()
        {
            Session session = Gospodarz.NowaBaza();
            KadryModule km = KadryModule.GetInstance(session);
            KalendModule kalend = KalendModule.GetInstance(session);
            Pracownik kowalski = Pracownik(km, "Kowalski", "Jan");
            Pracownik nowak = Pracownik(km, "Nowak", "Anna");
            DefinicjaStrefy nocna = new DefinicjaStrefy { Nazwa = "Nocna" };
            kalend.DefinicjeStref.AddRow(nocna);
            // Maps the file's row label "Noc" to the zone definition "Nocna", so a filled Noc cell
            // becomes a work zone of that definition.
            StrefaPlikEnova2.ZapiszGrupyConfig(new List<StrefaPlikEnova> { new StrefaPlikEnova(session) { Nazwa = "Noc", DefinicjaStrefy = nocna } }, session);

            // The title line ahead of the first block must be passed over.
            string plik = Gospodarz.Plik("cp.csv", "Eksport czasu pracy\r\n"
                + Blok("Kowalski Jan", new[] { (1, "P") }, Strefy("6:00", "8:00", "9:00", "1:00", 1))
                + Blok("Nowak Anna", new[] { (1, "P"), (4, "U"), (5, "U"), (6, "W"), (8, "U"), (9, "P") }, Strefy("7:00", "8:00", "10:00", "", 1)));

            ImportCzasPracyKierowcy filtr = Gospodarz.Filtr<ImportCzasPracyKierowcy>(session);
            Assert.Equal("OK", Importuj(filtr, plik));
            // The whole import is saved exactly once.
            Assert.Equal(1, filtr.Session.Saved);

            Assert.Equal(2, kalend.DniKalendarza.Count);
            StrefaKalendarza plan = kowalski.DniPlanu[Dzien1].Strefy.Single();
            Assert.Equal(DefinicjaDnia.Pracy, kowalski.DniPlanu[Dzien1].Definicja.Guid);
            // The plan zone takes its start from "Rozpoczęcie dnia" and its length from "Planowany
            // wymiar", under the standard Praca zone.
            Assert.Equal((DefinicjaStrefy.Pracy, new Time(6, 0), new Time(8, 0)), (plan.Definicja.Guid, plan.Praca.OdGodziny, plan.Praca.Czas));
            Assert.Equal(new Time(7, 0), nowak.DniPlanu[Dzien1].Strefy.Single().Praca.OdGodziny);

            Assert.Equal(2, kalend.DniPracy.Count);
            // The work zones come in this order. Praca takes its start and "Suma pracy" (9:00),
            // and Nocna has no start, only the Noc length.
            Assert.Equal(new[] { ("Praca", new Time(6, 0), new Time(9, 0)), ("Nocna", Time.Empty, new Time(1, 0)) },
                kowalski.DniPracy[Dzien1].Strefy.Select(s => (s.Definicja.Nazwa, s.Praca.OdGodziny, s.Praca.Czas)));
            // Nowak's empty Noc cell adds no Nocna zone, so Praca is the only work zone.
            Assert.Equal(new Time(10, 0), nowak.DniPracy[Dzien1].Strefy.Single().Praca.Czas);

            var urlopy = kalend.Nieobecnosci.Cast<NieobecnośćPracownika>().ToList();
            Assert.All(urlopy, u => Assert.Equal((nowak, DefinicjaNieobecnosci.UrlopWypoczynkowy), (u.Pracownik, u.Definicja.Guid)));
            // The U days 4 and 5 (Monday and Tuesday) join into one absence. Day 8 stands alone
            // because day 6 is W and day 7 has no type.
            Assert.Equal(new[] { new FromTo(new Date(2024, 3, 4), new Date(2024, 3, 5)), new FromTo(new Date(2024, 3, 8), new Date(2024, 3, 8)) },
                urlopy.Select(u => u.Okres));
        }

        [Fact]
        public void PracownikaBrakLubKilkuPomijaUIstniejaceDniZostawia()
        {
            Session session = Gospodarz.NowaBaza();
            KadryModule km = KadryModule.GetInstance(session);
            KalendModule kalend = KalendModule.GetInstance(session);
            Pracownik(km, "Duch", "Adam");
            Pracownik(km, "Duch", "Adam");
            Pracownik kowalski = Pracownik(km, "Kowalski", "Jan");
            DzienPlanu plan = new DzienPlanu(kowalski, Dzien1);
            kalend.DniKalendarza.AddRow(plan);
            StrefaKalendarza strefa = new StrefaKalendarza(plan);
            kalend.StrefyKalandarza.AddRow(strefa);
            strefa.Praca.Czas = new Time(4, 0);
            kalend.DniPracy.AddRow(new DzienPracy(kowalski, Dzien1));

            var typy = new[] { (1, "P"), (2, "P") };
            string[] strefy = Strefy("6:00", "8:00", "9:00", "", 1, 2);
            // The upper-case extension passes as well.
            string plik = Gospodarz.Plik("cp.CSV", Blok("Brak Ktoś", typy, strefy) + Blok("Duch Adam", typy, strefy) + Blok("Kowalski Jan", typy, strefy));

            ImportCzasPracyKierowcy filtr = Gospodarz.Filtr<ImportCzasPracyKierowcy>(session);
            Assert.Equal("OK", Importuj(filtr, plik));

            // The log is a private field of the filter, so it is read by reflection.
            var log = Gospodarz.Pole<Log>(filtr, "log").Lines;
            Assert.Contains("Brak pracownika w Enova: Brak Ktoś", log);
            Assert.Contains("Kilku pracowników w Enova: Duch Adam", log);
            Assert.All(kalend.DniPracy.Cast<DzienPracy>(), d => Assert.Same(kowalski, d.Pracownik));
            Assert.All(kalend.DniKalendarza.Cast<DzienPlanu>(), d => Assert.Same(kowalski, d.Pracownik));

            // The plan day that already existed is kept as it was. No second plan day is made, and
            // no zone is added to it.
            Assert.Same(plan, kowalski.DniPlanu[Dzien1]);
            Assert.Equal(new Time(4, 0), plan.Strefy.Single().Praca.Czas);
            // No zones are added to the existing work day either.
            Assert.Empty(kowalski.DniPracy[Dzien1].Strefy);
            Assert.Equal(2, kalend.DniKalendarza.Count);
            Assert.Equal(2, kalend.DniPracy.Count);
            // Day 2 has no earlier rows, so it gets a new work day with one Praca zone. With the
            // kept day 1 rows, that makes the totals of 2.
            Assert.Single(kowalski.DniPracy[new Date(2024, 3, 2)].Strefy);
        }

        [Fact]
        public void OknoProponujeCsvAZlyLubBrakPlikuDajaKomunikat()
        {
            Session session = Gospodarz.NowaBaza();
            KalendModule kalend = KalendModule.GetInstance(session);
            Pracownik(KadryModule.GetInstance(session), "Kowalski", "Jan");
            // The XML filter is built without Gospodarz.Filtr, so only the fact that
            // CreateReader10 throws is checked, not the message.
            Assert.ThrowsAny<Exception>(() => new ImportCzasPracyKierowcyXML { Login = session.Login }.CreateReader10());

            ImportCzasPracyKierowcy filtr = Gospodarz.Filtr<ImportCzasPracyKierowcy>(session);
            Assert.Equal("Pliki csv (*.csv)|*.csv", ((FileDialogInfo)new ImpCPKierParams(filtr.Context).GetListPlik()).Filter);

            string plik = Gospodarz.Plik("cp.txt", Blok("Kowalski Jan", new[] { (1, "P") }, Strefy("6:00", "8:00", "9:00", "", 1)));
            // The .txt extension is refused before anything is read, and the message ends with the
            // file's path.
            var blad = Assert.IsType<MessageBoxInformation>(Importuj(filtr, plik));
            Assert.Equal((MessageBoxInformationType.Error, "Błędne rozszerzenie pliku" + Environment.NewLine + plik), (blad.Type, blad.Text));

            var brak = Assert.IsType<MessageBoxInformation>(Importuj(filtr, null));
            Assert.Equal((MessageBoxInformationType.Error, "Brak wybranego pliku!"), (brak.Type, brak.Text));
            Assert.Contains("Brak wybranego pliku!", Gospodarz.Pole<Log>(filtr, "log").Lines);

            Assert.Empty(kalend.DniPracy);
            // Neither refused run adds work days or saves the session.
            Assert.Equal(0, filtr.Session.Saved);
        }

        private static Pracownik Pracownik(KadryModule km, string nazwisko, string imie)
        {
            // Duplicates are allowed, which is how the test gets two "Duch Adam" employees.
            Pracownik p = new Pracownik { Nazwisko = nazwisko, Imię = imie };
            km.Pracownicy.AddRow(p);
            return p;
        }

        /// <summary>The dialog's OK with the file chosen.</summary>
        private static object Importuj(ImportCzasPracyKierowcy filtr, string plik)
        {
            // The result is "OK" or a MessageBoxInformation. Gospodarz.Wywolaj unwraps
            // TargetInvocationException, so a failure inside the import surfaces as its own
            // exception.
            return Gospodarz.Wywolaj(filtr, "ImportTest", new ImpCPKierParams(filtr.Context) { Plik = plik });
        }

        /// <summary>A row of label, days 1..31 and the total.</summary>
        private static string Wiersz(string etykieta, IEnumerable<(int Dzien, string Wartosc)> dni, string razem = "")
        {
            // Column 0 holds the label, columns 1 to 31 the days and column 32 the total. Unset
            // columns stay null, and string.Join writes them as empty, so each row has 32
            // semicolons. For example, ("Typ dnia", [(1, "P")]) gives "Typ dnia;P" followed by 31
            // semicolons. A day outside 0..32 throws.
            string[] kolumny = new string[33];
            kolumny[0] = etykieta;
            foreach (var (dzien, wartosc) in dni) kolumny[dzien] = wartosc;
            kolumny[32] = razem;
            return string.Join(";", kolumny);
        }

        /// <summary>The zone rows, alike on the days given: start, planned hours, work, and the mapped extra zone "Noc".</summary>
        private static string[] Strefy(string rozpoczecie, string wymiar, string praca, string noc, params int[] dni)
        {
            // The four rows always come in this order. An empty argument, such as noc "", leaves
            // those day cells empty.
            return new[]
            {
                Wiersz("Rozpoczęcie dnia", dni.Select(d => (d, rozpoczecie))),
                Wiersz("Planowany wymiar", dni.Select(d => (d, wymiar))),
                Wiersz("Suma pracy", dni.Select(d => (d, praca))),
                Wiersz("Noc", dni.Select(d => (d, noc))),
            };
        }

        private static string Blok(string nazwa, (int, string)[] typy, string[] strefy)
        {
            // The second field of the Kierowca line carries "surname first name", which the tests
            // pair with the employees' Nazwisko and Imię. The block's period and month are fixed
            // to March 2024.
            var linie = new List<string>
            {
                "Kierowca;" + nazwa + ";12;Firma X",
                "Okres rozliczeniowy;2024-03-01;2024-03-31",
                "Miesiąc;03.2024",
                Wiersz("Dzień", Enumerable.Range(1, 31).Select(d => (d, d.ToString())), "Razem"),
                Wiersz("Typ dnia", typy),
            };
            linie.AddRange(strefy);
            linie.Add("Norma czasu pracy: 168:00");
            // Each block ends with CRLF, so blocks can be concatenated into one file.
            return string.Join("\r\n", linie) + "\r\n";
        }
    }
}
