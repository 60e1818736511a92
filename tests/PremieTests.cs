/*
 * Exercises, with xUnit facts, the bonus actions on a March 2024 payroll list: the
 * diet-compensating "Premiuj" bonus, run from the list menu and from the pay slip, and the two
 * spreadsheet imports that raise pay up to an amount from the sheet. Each test builds pay slips
 * with Pasek and writes settings with Ustaw. It then runs an action either directly or through
 * Importuj, which fills and accepts the parameter window with a sheet written by Arkusz. Results
 * are read back with Element for element values, Tekst for the returned message and Log for the
 * worker's log lines. xUnit creates a new instance for every test, so the session, list and
 * definitions built in the constructor are never shared between tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using enova365.pridarex.Kierowcy._dodatek._config;
using enova365.pridarex.Kierowcy._dodatek.Workers;
using PriveTec.Kierowcy._dodatek.ExtPremiujNetto;
using Xunit;
using static enova365.pridarex.Kierowcy._dodatek._config.ToolsConfig;

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// Premie na liście płac: "Premiuj Pracownika" (element premii wyrównujący pomniejszenie podstawy
    /// o diety), "Import Premiuj" i premiowanie do netto z arkusza. Kwoty wg wzorów z nagłówka stubs/Place.cs:
    /// netto elementu = 76% wartości dodatniej, potrącenie w całości; brutto = suma wartości dodatnich.
    /// </summary>
    public class PremieTests
    {
        private readonly Session session = Gospodarz.NowaBaza();
        private readonly PlaceModule place;
        /// <summary>
        /// The list covers March 2024, which is the month of the diet records Pasek adds.
        /// </summary>
        private readonly ListaPlac lista = new ListaPlac { Okres = new FromTo(new Date(2024, 3, 1), new Date(2024, 3, 31)) };

        public PremieTests()
        {
            place = PlaceModule.GetInstance(session);
            // These are the element definitions that Pasek and the configured bonus names look up
            // by name through WgNazwy.
            foreach (string n in new[] { "Płaca zasadnicza", "Premia", "Premia netto", "Wynagr.chorobowe", "Zas.chorobowy" })
                place.DefElementow.AddRow(new DefinicjaElementu { Nazwa = n });
            place.ListyPlac.AddRow(lista);
        }

        private void Ustaw(params (string nazwa, object wartosc)[] ustawienia)
        {
            // Each pair writes one setting under its configEKCP name, and the settings persist in
            // the session until they are written again.
            foreach (var u in ustawienia) configEKCP.SetValue(session, u.nazwa, u.wartosc);
            // Settings are fetched again with true after the writes. Later code in these tests,
            // including a plain GetInstance call, sees the new values.
            UstawieniaEnova.GetInstance(session, true);
        }

        /// <summary>
        /// Builds an employee with the given code and mobility-package flag. A March diet record is
        /// added only when diety is nonzero. An employment pay slip is then added with basic pay
        /// followed by the extra elements in order.
        /// </summary>
        private Wyplata Pasek(string kod, decimal placa, double diety = 0, bool pakiet = true, params (string nazwa, decimal wartosc)[] inne)
        {
            var p = new Pracownik { Kod = kod, Nazwisko = "Nazwisko" + kod, Imię = "Imię" };
            KadryModule.GetInstance(session).Pracownicy.AddRow(p);
            p.Last.Etat.PakietMobilnosci = pakiet;
            if (diety != 0)
                KalendModule.GetInstance(session).ZestDietPaMob.AddRow(new ZestDietPakietMobil(p) { Miesiac = new YearMonth(2024, 3), Diety = diety });
            var w = new WyplataEtat(lista, p);
            place.Wyplaty.AddRow(w);
            // Prepend puts basic pay first, so every slip holds at least one element.
            // Assert.Single(w.Elementy) in the tests therefore means nothing was added.
            foreach (var e in inne.Prepend(("Płaca zasadnicza", placa)))
                place.WypElementy.AddRow(new WypElement(w, place.DefElementow.WgNazwy[e.Item1]) { Wartosc = e.Item2 });
            return w;
        }

        /// <summary>
        /// Returns null when the slip has no element of that name. SingleOrDefault throws when the
        /// name occurs twice, so a doubled bonus fails the test instead of passing.
        /// </summary>
        private static decimal? Element(Wyplata w, string nazwa) =>
            w.Elementy.Where(e => e.Nazwa == nazwa).Select(e => (decimal?)e.Wartosc).SingleOrDefault();

        /// <summary>
        /// The cast fails if the action returned something other than a message box.
        /// </summary>
        private static string Tekst(object wynik) => ((MessageBoxInformation)wynik).Text;

        /// <summary>
        /// The lines of the worker's LogEnova log are joined with "\n" to match the multi-line
        /// expectations below.
        /// </summary>
        private static string Log(object worker) => string.Join("\n", Gospodarz.Pole<Log>(worker, "LogEnova").Lines);

        /// <summary>
        /// The given slips become the navigator selection that the actions treat as the checked
        /// rows.
        /// </summary>
        private Context Kontekst(params Wyplata[] zaznaczone) =>
            Gospodarz.Kontekst(session, lista, new NavigatorContext(zaznaczone));

        /// <summary>Arkusz: nagłówek, potem wiersze (imię i nazwisko, kod, kwota); null to pusty wiersz.</summary>
        private static string Arkusz(string rozszerzenie, params (string imie, string kod, double kwota)?[] wiersze)
        {
            // The extension picks the format: ".xls" writes the older binary workbook, and any
            // other extension writes the XML-based one.
            IWorkbook wb = rozszerzenie == ".xls" ? new HSSFWorkbook() : new XSSFWorkbook();
            ISheet arkusz = wb.CreateSheet("Premie");
            IRow naglowek = arkusz.CreateRow(0);
            naglowek.CreateCell(0).SetCellValue("Pracownik");
            naglowek.CreateCell(1).SetCellValue("Kod");
            naglowek.CreateCell(2).SetCellValue("Kwota");
            for (int i = 0; i < wiersze.Length; i++)
            {
                IRow row = arkusz.CreateRow(i + 1);
                // A null entry yields a row holding only one blank cell. The tests expect reading
                // to stop there, so rows after it are never imported.
                if (wiersze[i] == null) { row.CreateCell(0); continue; }
                row.CreateCell(0).SetCellValue(wiersze[i].Value.imie);
                row.CreateCell(1).SetCellValue(wiersze[i].Value.kod);
                row.CreateCell(2).SetCellValue(wiersze[i].Value.kwota);
            }
            // A random file name in the temp directory keeps files from different tests and runs
            // apart.
            string sciezka = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + rozszerzenie);
            using (var fs = new FileStream(sciezka, FileMode.Create, FileAccess.Write)) wb.Write(fs);
            return sciezka;
        }

        /// <summary>Akcja importu, a potem OK okna parametrów z plikiem i rodzajem premii.</summary>
        private static object Importuj(Func<Context, object> akcja, Context cx, string plik, RodzajPremiowania rodzaj = RodzajPremiowania.odNetto)
        {
            // The action must return a parameter window here. Refusals that come before the
            // window, such as an approved list, return a message box instead, so the tests call
            // the action directly for them.
            var okno = (QueryContextInformation)akcja(cx);
            var prms = (PremiujListaPlacPrms)okno.CreateParams(cx);
            prms.Plik = plik;
            prms.RodzajPrem = rodzaj;
            return okno.Accept(prms);
        }

        private void UstawPremieNetto() =>
            Ustaw((configEKCP.nazwaDefinicjaElementuPremiaNetto, "Premia netto"), (configEKCP.nazwaWorkerPremiujNetto, true));

        [Fact]
        public void AkcjeWidoczneWgPrzelacznikow()
        {
            // With no pairs, Ustaw only reloads the settings, and all four actions start hidden.
            Ustaw();
            var cx = Gospodarz.Kontekst(session);
            Func<Context, bool>[] premiuj = { WorkerListaPlac_e.IsVisibleActionPremiuj, WorkerNaliczanieWyplat_e.IsVisibleActionPremiuj };
            Func<Context, bool>[] netto = { WorkerPremiujPracownika.IsVisibleActionPremiujNetto, WorkersPremiujPracownikaDoNetto.IsVisibleActionPremiuj };
            Assert.All(premiuj.Concat(netto), f => Assert.False(f(cx)));

            // The Premiuj switch shows both Premiuj actions and leaves the net actions hidden.
            Ustaw((configEKCP.nazwaWorkerPremiuj, true));
            Assert.All(premiuj, f => Assert.True(f(cx)));
            Assert.All(netto, f => Assert.False(f(cx)));

            // Premiuj must be switched off explicitly, because the earlier value persists in the
            // session.
            Ustaw((configEKCP.nazwaWorkerPremiuj, false), (configEKCP.nazwaWorkerPremiujNetto, true));
            Assert.All(premiuj, f => Assert.False(f(cx)));
            Assert.All(netto, f => Assert.True(f(cx)));
        }

        [Fact]
        public void PremiujPracownika_Odmowy()
        {
            // This slip has 6000 basic pay and 1500 in diets, so it would qualify for a bonus once
            // a definition is configured.
            Wyplata w = Pasek("P1", 6000m, 1500);
            var menu = new WorkerListaPlac_e(Kontekst(w));
            // With no bonus definition name configured, both entry points refuse and add nothing.
            Assert.Equal("Błędna konfiguracja - Brak definicji Premii w konfiguracji", Tekst(menu.ActionPremiuj(Kontekst(w))));
            Assert.Equal("Błędna konfiguracja - Brak definicji Premii w konfiguracji", Tekst(new WorkerNaliczanieWyplat_e(Kontekst(w)).ActionPremiuj(Kontekst(w))));
            Assert.Null(Element(w, "Premia"));

            Ustaw((configEKCP.nazwaDefinicjaElementuPremia, "Premia"));
            // The list context here has no selected slips.
            var bezZaznaczenia = Gospodarz.Kontekst(session, lista);
            Assert.Equal("Brak zaznaczonych pozycji", Tekst(menu.ActionPremiuj(bezZaznaczenia)));
            Assert.Equal("Brak zaznaczonych pozycji", Tekst(new WorkerNaliczanieWyplat_e(bezZaznaczenia).ActionPremiuj(bezZaznaczenia)));

            // Approval stays on for the rest of this test, and the refusal still leaves the slip
            // without a bonus.
            lista.Zatwierdzona = true;
            Assert.Equal("Lista Płac jest już zatwierdzona.", Tekst(menu.ActionPremiuj(Kontekst(w))));
            Assert.Null(Element(w, "Premia"));
        }

        [Fact]
        public void PremiujPracownika_MenuLokalne_PremiaDopelniaPodstaweDoDiet()
        {
            // Podstawa do premiowania ponad podstawą chorobową: premia rośnie o (diety - pomniejszenie ZUS),
            // aż pomniejszenie ZUS = diety, czyli brutto = 7000 + diety.
            Ustaw((configEKCP.nazwaDefinicjaElementuPremia, "Premia"), (configEKCP.nazwaNazwyElementowDoPrzeliczenia, "Premia;Płaca zasadnicza"),
                (configEKCP.nazwaPodstawaDoPremiowania, 8000m));
            // The four slips cover the qualifying case, no mobility package, an existing Premia
            // element, and no diet record.
            Wyplata dopelniana = Pasek("P1", 6000m, 1500);
            Wyplata bezPakietu = Pasek("P2", 6000m, 1500, pakiet: false);
            Wyplata zPremia = Pasek("P3", 6000m, 1500, true, ("Premia", 123m));
            Wyplata bezDiet = Pasek("P4", 6000m);
            var cx = Kontekst(dopelniana, bezPakietu, zPremia, bezDiet);
            var menu = new WorkerListaPlac_e(cx);

            Assert.Equal("Operacja premiowania wykonana - szczegóły w logu.", Tekst(menu.ActionPremiuj(cx)));

            // 1500 (ZUS 0), potem +1000 (ZUS min(1500, 7500 - 7000) = 500): 2500, brutto 8500, ZUS 1500.
            Assert.Equal(2500m, Element(dopelniana, "Premia"));
            // A slip without a mobility package is skipped and logged.
            Assert.Null(Element(bezPakietu, "Premia"));
            Assert.Equal(123m, Element(zPremia, "Premia"));
            // A slip without diets gets no bonus and no log line, because the expected log names
            // only P2 and P3.
            Assert.Null(Element(bezDiet, "Premia"));
            Assert.Equal(
                "Pracownik: NazwiskoP2Imię [P2] nie ma pakietu mobilności - pominięto.\n" +
                "Pracownik: NazwiskoP3Imię [P3] posiada już element Premia - pominięto.", Log(menu));
        }

        [Fact]
        public void PremiujPracownika_Pasek_PremiaObcietaDoPodstawyDoPremiowania()
        {
            // The cap of 6800 is below the 7000 the filled-up base would otherwise reach.
            Ustaw((configEKCP.nazwaDefinicjaElementuPremia, "Premia"), (configEKCP.nazwaPodstawaDoPremiowania, 6800m));
            Wyplata w = Pasek("P1", 6000m, 1500);
            var cx = Kontekst(w);

            Assert.Equal("Operacja premiowania wykonana - szczegóły w logu.", Tekst(new WorkerNaliczanieWyplat_e(cx).ActionPremiuj(cx)));

            // Premia 1500 daje podstawę 7500 - min(1500, 500) = 7000, o 200 ponad 6800: zostaje 1300.
            Assert.Equal(1300m, Element(w, "Premia"));
        }

        [Fact]
        public void ImportPremiuj_OdmowyObuImportow()
        {
            UstawPremieNetto();
            Wyplata w = Pasek("P1", 5000m);
            Func<Context, object>[] akcje =
            {
                cx => new WorkerPremiujPracownika(cx).ActionPremiujNetto(cx),
                cx => new WorkersPremiujPracownikaDoNetto(cx).ActionPremiuj(cx),
            };
            // The empty first data row ends reading, so the P1 row behind it is never read and
            // nothing is loaded.
            string pusty = Arkusz(".xlsx", null, ("Nazwisko Imię", "P1", 9000));
            foreach (var akcja in akcje)
            {
                // A fresh list context is built for each action, with no selection, because the
                // import reads the rows from the sheet.
                var cx = Gospodarz.Kontekst(session, lista);
                Assert.Equal("Brak wybranego Pliku", Tekst(Importuj(akcja, cx, null)));
                // A random path in the temp directory does not exist.
                Assert.Equal("Plik nie istnieje", Tekst(Importuj(akcja, cx, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls"))));
                Assert.Equal("Nie wczytano żadnych pozycji", Tekst(Importuj(akcja, cx, pusty)));
                lista.Zatwierdzona = true;
                // On an approved list the action refuses at once, before any parameter window.
                Assert.Equal("Lista Płac jest już zatwierdzona.", Tekst(akcja(cx)));
                // The list is reopened so that the next action in the loop passes this check.
                lista.Zatwierdzona = false;
            }
            // After all these refusals the slip still holds only its basic pay.
            Assert.Single(w.Elementy);

            // Bez definicji premii netto żaden import niczego nie zmienia i mówi o tym.
            Ustaw((configEKCP.nazwaDefinicjaElementuPremiaNetto, ""));
            foreach (var akcja in akcje)
                Assert.Equal("Błędna konfiguracja - Brak definicji Premii w konfiguracji",
                    Tekst(Importuj(akcja, Gospodarz.Kontekst(session, lista), Arkusz(".xlsx", ("Nazwisko P1", "P1", 9000)))));
            Assert.Single(w.Elementy);
        }

        [Fact]
        public void ImportPremiuj_XlsOdNettoIXlsxOdBrutto()
        {
            UstawPremieNetto();
            Wyplata netto = Pasek("P1", 5000m);
            Wyplata powyzej = Pasek("P2", 7000m);
            Wyplata brutto = Pasek("P3", 5000m);
            Wyplata zaPustymWierszem = Pasek("P4", 1000m);
            var cx = Gospodarz.Kontekst(session, lista);
            var worker = new WorkerPremiujPracownika(cx);

            // X9 has no slip on the list and is logged as an error. The null row stops reading, so
            // the P4 row after it is ignored.
            string xls = Arkusz(".xls", ("Nazwisko P1", "P1", 5000), ("Nazwisko P2", "P2", 5000), ("Obcy", "X9", 5000), null, ("Nazwisko P4", "P4", 5000));
            Assert.Equal("Koniec importu. Więcej szczegołów w logu", Tekst(Importuj(worker.ActionPremiujNetto, cx, xls)));

            // Netto 3800 + 0,76 x >= 5000: najmniejsze całe x = 1579 (netto 1200,04).
            Assert.Equal(1579m, Element(netto, "Premia netto"));
            // Basic net 3800 (0.76 × 5000) plus the bonus net 1200.04 gives 5000.04.
            Assert.Equal(5000.04m, netto.Wartosc.Value);
            // P2 already nets 5320 (0.76 × 7000), above 5000, so it is skipped and logged.
            Assert.Equal(5320m, powyzej.Wartosc.Value);
            Assert.Single(zaPustymWierszem.Elementy);
            Assert.Equal(
                "Pracownik: NazwiskoP2 Imię [P2]: Kwota enova wyższa niż plik - pominięto.\n" +
                "BŁĄD Pracownik: Obcy [X9]: Nie znaleziony na Liście Wypłat - pominięto.", Log(worker));

            // Od brutto: 5000 + x >= 6000,5; premia 1000,5 zaokrąglona do 1000, potem +1.
            // Kwotę z komórki czyta się tak samo w kulturze z kropką dziesiętną.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // The culture is switched only around the import.
            try { Importuj(worker.ActionPremiujNetto, cx, Arkusz(".xlsx", ("Nazwisko P3", "P3", 6000.5)), RodzajPremiowania.odBrutto); }
            finally { CultureInfo.CurrentCulture = new CultureInfo("pl-PL"); }
            Assert.Equal(1001m, Element(brutto, "Premia netto"));
        }

        [Fact]
        public void PremiujDoNetto_PodnosiWyplateNettoDoKwoty()
        {
            UstawPremieNetto();
            Wyplata w = Pasek("P1", 5000m);
            Wyplata powyzej = Pasek("P2", 8000m);
            // A contract employee is added by hand because Pasek only builds employment slips.
            var zleceniobiorca = new Pracownik { Kod = "U1", Nazwisko = "NazwiskoU1", Imię = "Imię" };
            KadryModule.GetInstance(session).Pracownicy.AddRow(zleceniobiorca);
            Wyplata umowa = new WyplataUmowa(lista, zleceniobiorca);
            place.Wyplaty.AddRow(umowa);
            place.WypElementy.AddRow(new WypElement(umowa, place.DefElementow.WgNazwy["Płaca zasadnicza"]) { Wartosc = 5000m });
            var cx = Gospodarz.Kontekst(session, lista);
            var worker = new WorkersPremiujPracownikaDoNetto(cx);

            // U1 is matched by its code even though the name in the sheet differs.
            string xlsx = Arkusz(".xlsx", ("Nazwisko P1", "P1", 5000), ("Nazwisko P2", "P2", 5000), ("Obcy", "X9", 5000), ("Umowa", "U1", 5000));
            Assert.Equal("Koniec importu. Więcej szczegołów w logu", Tekst(Importuj(worker.ActionPremiuj, cx, xlsx)));

            Assert.Equal(1579m, Element(w, "Premia netto"));
            Assert.Equal(5000.04m, w.Wartosc.Value);
            // Wypłata z umowy jest premiowana tak samo jak z etatu.
            Assert.Equal(1579m, Element(umowa, "Premia netto"));
            // Wypłata netto ponad kwotą (6080) nie jest obniżana.
            Assert.Null(Element(powyzej, "Premia netto"));
            // 0.76 × 8000 = 6080 stays unchanged.
            Assert.Equal(6080m, powyzej.Wartosc.Value);
            // Unlike the import, the slip above the amount is skipped without a log line, and only
            // the unknown code is logged.
            Assert.Equal("BŁĄD Pracownik: Obcy [X9]: Nie znaleziony na Liście Wypłat - pominięto.", Log(worker));
        }

        [Fact]
        public void KwotaBezL4_ChorobowePomijaneWKwocieWyplaty()
        {
            // Netto: płaca 3800 + chorobowe 380 + 380 = 4560; do 5000 brakuje 440 (x = 579),
            // a bez chorobowego 1200 (x = 1579). Import i premiowanie do netto odliczają chorobowe przy
            // włączonym KwotaBezL4.
            // Netto 4560 ponad kwotą 4500, ale bez chorobowego (3800) poniżej niej: 3800 + 0,76 x >= 4500.
            var przypadki = new (bool kwotaBezL4, bool import, double kwota, decimal premia)[]
            {
                (false, true, 5000, 579m), (true, true, 5000, 1579m), (false, false, 5000, 579m), (true, false, 5000, 1579m),
                (true, true, 4500, 922m),
            };
            // The counter gives each case its own employee code, P1 to P5, so no case sees an
            // earlier case's slip.
            int i = 0;
            foreach (var p in przypadki)
            {
                string kod = "P" + ++i;
                // Both settings are rewritten in every case, so each case runs with its own
                // KwotaBezL4 value.
                Ustaw((configEKCP.nazwaDefinicjaElementuPremiaNetto, "Premia netto"), (configEKCP.nazwaWorkerPremiujNetto_KwotaBezL4, p.kwotaBezL4));
                // Each slip has 500 of sickness pay and 500 of sickness allowance next to 5000 of
                // basic pay.
                Wyplata w = Pasek(kod, 5000m, 0, true, ("Wynagr.chorobowe", 500m), ("Zas.chorobowy", 500m));
                var cx = Gospodarz.Kontekst(session, lista);
                // Each case runs either the sheet import or the net top-up, so both must produce
                // the same bonus.
                Func<Context, object> akcja = p.import
                    ? new WorkerPremiujPracownika(cx).ActionPremiujNetto
                    : new WorkersPremiujPracownikaDoNetto(cx).ActionPremiuj;
                Importuj(akcja, cx, Arkusz(".xlsx", ("Nazwisko", kod, p.kwota)));
                Assert.Equal(p.premia, Element(w, "Premia netto"));
            }

            // Ostatnie dopełnianie o 1 trwa, aż netto bez chorobowego dojdzie do kwoty: 2394 + 0,76 x >= 5684,25.
            Wyplata l4 = Pasek("L4", 3150m, 0, true, ("Wynagr.chorobowe", 1210m));
            var cxL4 = Gospodarz.Kontekst(session, lista);
            Importuj(new WorkersPremiujPracownikaDoNetto(cxL4).ActionPremiuj, cxL4, Arkusz(".xlsx", ("Nazwisko", "L4", 5684.25)));
            Assert.Equal(4330m, Element(l4, "Premia netto"));
        }

        [Fact]
        public void AlimentyIZajecia_PomijaneWgUstawienChybaZeCechaERP_IgnorujZajecia()
        {
            UstawPremieNetto();
            // With the alimony switch on, a slip with an Alimenty element gets no bonus.
            Ustaw((configEKCP.nazwaWorkerPremiujNetto_Alimenty, true));
            Wyplata alimenty = Pasek("A1", 5000m, 0, true, ("Alimenty", -500m));
            Wyplata zajecie = Pasek("Z1", 5000m, 0, true, ("Zajęcie komornicze", -500m));
            Wyplata zCecha = Pasek("A2", 5000m, 0, true, ("Alimenty", -500m));
            // The feature is set on the employee, but no feature definition exists in the database
            // yet.
            zCecha.Pracownik.Features["ERP_IgnorujZajecia"] = true;
            var cx = Gospodarz.Kontekst(session, lista);
            string xls = Arkusz(".xls", ("Alimenty", "A1", 5000), ("Zajęcie", "Z1", 5000), ("Cecha", "A2", 5000));

            // Cecha pracownika bez jej definicji w bazie nie zwalnia z pominięcia.
            var worker = new WorkerPremiujPracownika(cx);
            Importuj(worker.ActionPremiujNetto, cx, xls);
            // Netto 3800 - 500 + 0,76 x >= 5000: x = 2237.
            Assert.Equal(2237m, Element(zajecie, "Premia netto"));
            Assert.Null(Element(alimenty, "Premia netto"));
            Assert.Null(Element(zCecha, "Premia netto"));
            Assert.Equal(
                "BŁĄD Pracownik: Alimenty [A1]: Pominięto pracownik posiada: Alimenty\n" +
                "BŁĄD Pracownik: Cecha [A2]: Pominięto pracownik posiada: Alimenty", Log(worker));

            // Once the feature is defined, ERP_IgnorujZajecia takes effect, and the garnishment
            // switch is turned on.
            BusinessModule.GetInstance(session).FeatureDefs.AddRow(new FeatureDefinition { TableName = "Pracownicy", Name = "ERP_IgnorujZajecia" });
            Ustaw((configEKCP.nazwaWorkerPremiujNetto_ZajeciaK, true));
            // A new worker is created so that the log holds only this run's lines.
            worker = new WorkerPremiujPracownika(cx);
            Importuj(worker.ActionPremiujNetto, cx, xls);
            // A2 now gets the same 2237 as Z1 did earlier, since both net 3300 before the bonus.
            Assert.Equal(2237m, Element(zCecha, "Premia netto"));
            Assert.Null(Element(alimenty, "Premia netto"));
            Assert.Equal(
                "BŁĄD Pracownik: Alimenty [A1]: Pominięto pracownik posiada: Alimenty\n" +
                "BŁĄD Pracownik: Zajęcie [Z1]: Pominięto pracownik posiada: Zajęcie komornicze", Log(worker));

            // Premiowanie do netto stosuje tę samą regułę.
            var doNetto = new WorkersPremiujPracownikaDoNetto(cx);
            Importuj(doNetto.ActionPremiuj, cx, Arkusz(".xlsx", ("Alimenty", "A1", 5000)));
            Assert.Null(Element(alimenty, "Premia netto"));
            // This log names the employee as stored, "NazwiskoA1Imię", rather than as written in
            // the sheet.
            Assert.Equal("BŁĄD Pracownik: NazwiskoA1Imię [A1]: Pominięto pracownik posiada: Alimenty", Log(doNetto));
        }

        [Fact]
        public void NazwyElementowDoPrzeliczenia_IPremiaNettoJakPremia()
        {
            Ustaw((configEKCP.nazwaDefinicjaElementuPremia, "Premia"), (configEKCP.nazwaNazwyElementowDoPrzeliczenia, " A; B,,C "),
                (configEKCP.nazwaNazwyElementowDoPrzeliczeniaNetto, "X ,Y"));
            var workers = UstawieniaEnova.GetInstance(session).Workers;
            // The list is split on both ";" and ",", each item is trimmed, and two commas in a row
            // leave an empty item.
            Assert.Equal(new[] { "A", "B", "", "C" }, workers.NazwyElementowDoPrzeliczeniaArray);
            // The net list is trimmed the same way, "X " becoming "X".
            Assert.Equal(new[] { "X", "Y" }, workers.WorkerPremiujNetto.NazwyElementowDoPrzeliczeniaArray);

            // Bez własnej definicji premii netto import niczego nie dodaje; z NettoCopySet bierze premię "Premia".
            Wyplata w = Pasek("P1", 5000m);
            var cx = Gospodarz.Kontekst(session, lista);
            string xls = Arkusz(".xls", ("Nazwisko P1", "P1", 5000));
            Importuj(new WorkerPremiujPracownika(cx).ActionPremiujNetto, cx, xls);
            // Without its own net definition and without NettoCopySet, the import adds nothing.
            Assert.Single(w.Elementy);

            Ustaw((configEKCP.nazwaPremiujNettoCopySet, true));
            // With NettoCopySet the net settings take the Premia settings, including the gross
            // element list.
            Assert.Equal(new[] { "A", "B", "", "C" }, UstawieniaEnova.GetInstance(session).Workers.WorkerPremiujNetto.NazwyElementowDoPrzeliczeniaArray);
            Importuj(new WorkerPremiujPracownika(cx).ActionPremiujNetto, cx, xls);
            // The import then writes 1579 into the Premia element, the same amount as a net bonus
            // of its own.
            Assert.Equal(1579m, Element(w, "Premia"));
        }
    }
}
