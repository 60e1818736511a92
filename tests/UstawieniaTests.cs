/*
 * Drives the UstawieniaKierowcy settings page against a fresh database and checks that every value
 * it sets reaches UstawieniaEnova. Each test builds a page over a host context and changes
 * switches or table rows. It then reads the stored state back through a new UstawieniaEnova or a
 * second page. Mapping tables are saved only when a row's OnCommitted runs with the page's
 * context, and then the whole list is written at once. The default-mapping actions run under
 * Konsola, so their console log of definitions not found in the database can be asserted.
 */
using System;
using System.IO;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using enova365.pridarex.Kierowcy._dodatek._config;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using enova365.pridarex.Kierowcy._dodatek.Workers;
using PriveTec.Kierowcy._dodatek._config.model;
using Xunit;

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// Strona ustawień prowadzona jak przez gospodarza: przełączniki, edycja tabel mapowań z OnCommitted
    /// po zatwierdzeniu, akcje mapowań domyślnych i odczyt wszystkiego przez UstawieniaEnova.
    /// </summary>
    public class UstawieniaTests
    {
        /// <summary>
        /// Each call builds a new page over a new host context, so a second page shows only what
        /// was persisted and not another page's in-memory rows.
        /// </summary>
        private static UstawieniaKierowcy Strona(Session session)
        {
            return new UstawieniaKierowcy(Gospodarz.Kontekst(session));
        }

        /// <summary>
        /// Runs the action with Console.Out redirected into a buffer and returns everything it
        /// printed. The finally block restores the original writer even when the action throws; the
        /// exception then propagates and no log is returned.
        /// </summary>
        private static string Konsola(Func<object> akcja, out object wynik)
        {
            TextWriter konsola = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                wynik = akcja();
            }
            finally
            {
                Console.SetOut(konsola);
            }
            return log.ToString();
        }

        /// <summary>
        /// With nothing saved, the page and UstawieniaEnova report the same default zone names,
        /// false switches, a zero base, no premium element and empty mapping lists.
        /// </summary>
        [Fact]
        public void BrakUstawienDajeDomyslneIPusteListy()
        {
            Session session = Gospodarz.NowaBaza();
            UstawieniaKierowcy strona = Strona(session);
            UstawieniaEnova u = new UstawieniaEnova(session);

            Assert.Equal("Rozliczenie nadgodzin (firma)", strona.DefinicjaStrefyFirma);
            Assert.Equal("Rozliczenie nadgodzin (firma)", u.RozliczanieNadgodzin.DefinicjaStrefyFirma);
            Assert.Equal("Nadgodziny oddane 50%", u.RozliczanieNadgodzin.DefinicjaStrefyNadgodzinyOddane50);
            Assert.False(strona.NadpiszDP);
            Assert.False(u.NadpisujDP || u.WczytajDiety || u.Workers.WorkerPremiuj || u.RozliczanieNadgodzin.UzyjOddaniaNadgodzin);
            Assert.Equal(0m, u.Workers.PodstawaDoPremiowania);
            Assert.Empty(u.Workers.NazwyElementowDoPrzeliczeniaArray);
            Assert.Null(u.Workers.DefinicjaElementuPremia);
            Assert.Empty(strona.Strefy);
            Assert.Empty(strona.Kraje);
            Assert.Empty(u.strefaPlikEnovaList);
            Assert.Empty(u.dzienPlikEnovaList);
            Assert.Empty(u.nieobecnoscPlikEnovaList);
            Assert.Empty(u.dodatekPLikEnovaList);
            Assert.Empty(u.dodatekPLikEnovaMappingList);
            Assert.Empty(u.mapowanieKraje);
        }

        [Fact]
        public void WartosciUstawioneNaStronieWidziUstawieniaEnova()
        {
            Session session = Gospodarz.NowaBaza();
            UstawieniaKierowcy strona = Strona(session);
            var cx = Gospodarz.Kontekst(session);
            UstawieniaEnova.GetInstance(session, true);
            // The premium action stays hidden while WorkerPremiuj is still false.
            Assert.False(WorkerListaPlac_e.IsVisibleActionPremiuj(cx));

            // Przełączniki akcji działają od razu, bez ponownego uruchomienia programu.
            strona.WorkerPremiuj = true;
            strona.WorkerPremiujNetto = true;
            Assert.True(WorkerListaPlac_e.IsVisibleActionPremiuj(cx));
            Assert.True(WorkerPremiujPracownika.IsVisibleActionPremiujNetto(cx));

            strona.NadpiszDP = true;
            strona.PodstawaDoPremiowania = 1m;
            // The base is written twice to check that the later value, 1234.56, is the one stored.
            strona.PodstawaDoPremiowania = 1234.56m;
            strona.DefinicjaElementuPremia = "Alimenty";
            // The semicolon-separated names are split and trimmed on read, so this string yields
            // the two names asserted below without the leading space.
            strona.NazwyElementowDoPrzeliczenia = "Alimenty; Zajęcie komornicze";
            strona.DefinicjaStrefyFirma = "Nadgodziny firmy";
            strona.UzyjOddaniaNadgodzin = true;
            // Switching the flag on and back off must leave the stored value false.
            strona.UzyjOddaniaNadgodzin = false;

            UstawieniaEnova u = UstawieniaEnova.GetInstance(session, true);
            Assert.True(u.NadpisujDP);
            // NadpisujNormaDP is a separate setting and stays false even though NadpiszDP was set.
            Assert.False(u.NadpisujNormaDP);
            Assert.Equal(1234.56m, u.Workers.PodstawaDoPremiowania);
            // The element name resolves to the very DefElementow row, as Assert.Same requires.
            Assert.Same(KadryModule.GetInstance(session).Place.DefElementow.WgNazwy["Alimenty"], u.Workers.DefinicjaElementuPremia);
            Assert.Equal(new[] { "Alimenty", "Zajęcie komornicze" }, u.Workers.NazwyElementowDoPrzeliczeniaArray);
            Assert.Equal("Nadgodziny firmy", u.RozliczanieNadgodzin.DefinicjaStrefyFirma);
            Assert.False(u.RozliczanieNadgodzin.UzyjOddaniaNadgodzin);
            // A fresh page reads the same base back, so the value outlives the page that set it.
            Assert.Equal(1234.56m, Strona(session).PodstawaDoPremiowania);
        }

        [Fact]
        public void ZatwierdzenieWierszaZapisujeCalaListeStrony()
        {
            Session session = Gospodarz.NowaBaza();
            KalendModule kalend = KalendModule.GetInstance(session);
            DefinicjaStrefy praca = kalend.DefinicjeStref[DefinicjaStrefy.Pracy];
            // New definitions are added to the session first so the mapping rows below can point
            // at them.
            DefinicjaStrefy jazda = new DefinicjaStrefy { Nazwa = "Czas Jazdy" };
            kalend.DefinicjeStref.AddRow(jazda);
            DefinicjaElementu sanitariaty = new DefinicjaElementu { Nazwa = "Sanitariaty WE" };
            KadryModule.GetInstance(session).Place.DefElementow.AddRow(sanitariaty);
            // Alimenty is looked up by name and is expected to exist in a fresh database.
            DefinicjaElementu alimenty = KadryModule.GetInstance(session).Place.DefElementow.WgNazwy["Alimenty"];

            UstawieniaKierowcy strona = Strona(session);
            strona.Strefy.Add(new StrefaPlikEnova(session) { Nazwa = "Praca", DefinicjaStrefy = praca });
            strona.Strefy.Add(new StrefaPlikEnova(session) { Nazwa = "Jazda", DefinicjaStrefy = jazda, StrefaPlik = Map4TransStrefa.StrefaTyp.Wyliczana });
            strona.Dni.Add(new DzienPlikEnova(session) { NazwaDniaST = "W*", DefinicjaDnia = kalend.DefinicjeDni[DefinicjaDnia.Wolny] });
            strona.Nieobecnosci.Add(new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = "Uz", DefinicjaNieobecnosci = kalend.DefNieobecnosci[DefinicjaNieobecnosci.UrlopWypoczynkowy], NaZadanie = true });
            strona.DodatkiKraje.Add(new DodatekPlikEnova(session) { KrajDodatekST = "DE", DefinicjaElementu = alimenty, Uzywaj = false });
            strona.DodatkiMapowanie.Add(new DodatekPlikEnovaMapping(session) { Supertacho = "Sanitariaty", DefinicjaElementu = sanitariaty });
            strona.Kraje.Add(new MapowanieKrajEnova(session) { KrajSymbolZrodl = "D", KrajSymbolDoc = "DE" });
            // Only the first row of each of the six lists is committed. Each commit must return
            // null, meaning no error message, and save that entire list.
            foreach (System.Collections.IList lista in new System.Collections.IList[] { strona.Strefy, strona.Dni, strona.Nieobecnosci, strona.DodatkiKraje, strona.DodatkiMapowanie, strona.Kraje })
                Assert.Null(((ICommittable)lista[0]).OnCommitted(strona.Context));

            // Druga strona wczytuje zapisane tabele; zmieniony wiersz zapisuje je ponownie w całości.
            UstawieniaKierowcy druga = Strona(session);
            // Both zone rows come back, although only the first was committed.
            Assert.Equal(2, druga.Strefy.Count);
            ((MapowanieKrajEnova)druga.Kraje[0]).KrajSymbolDoc = "AT";
            druga.Kraje.Add(new MapowanieKrajEnova(session) { KrajSymbolZrodl = "F", KrajSymbolDoc = "FR" });
            ((ICommittable)druga.Kraje[0]).OnCommitted(druga.Context);
            ((DodatekPlikEnovaMapping)druga.DodatkiMapowanie[0]).Uzywaj = false;
            ((ICommittable)druga.DodatkiMapowanie[0]).OnCommitted(druga.Context);

            UstawieniaEnova u = new UstawieniaEnova(session);
            // Rows are read back in the order in which they were added.
            Assert.Equal(new[] { "Praca", "Jazda" }, u.strefaPlikEnovaList.Select(s => s.Nazwa));
            Assert.Equal(new[] { praca, jazda }, u.strefaPlikEnovaList.Select(s => s.DefinicjaStrefy));
            Assert.Equal(Map4TransStrefa.StrefaTyp.Wyliczana, u.strefaPlikEnovaList[1].StrefaPlik);
            Assert.Same(kalend.DefinicjeDni[DefinicjaDnia.Wolny], Assert.Single(u.dzienPlikEnovaList).DefinicjaDnia);
            NieobecnoscPlikEnova nieobecnosc = Assert.Single(u.nieobecnoscPlikEnovaList);
            Assert.Equal(DefinicjaNieobecnosci.UrlopWypoczynkowy, nieobecnosc.DefinicjaNieobecnosci.Guid);
            // Uzywaj was never set on this row, so it is true by default, while the dodatek row
            // keeps the false that was set on it.
            Assert.True(nieobecnosc.NaZadanie && nieobecnosc.Uzywaj);
            DodatekPlikEnova dodatek = Assert.Single(u.dodatekPLikEnovaList);
            Assert.Same(alimenty, dodatek.DefinicjaElementu);
            Assert.False(dodatek.Uzywaj);
            DodatekPlikEnovaMapping mapowanie = Assert.Single(u.dodatekPLikEnovaMappingList);
            Assert.Equal("Sanitariaty", mapowanie.Supertacho);
            Assert.Same(sanitariaty, mapowanie.DefinicjaElementu);
            Assert.False(mapowanie.Uzywaj);
            Assert.Equal(new[] { "D>AT", "F>FR" }, u.mapowanieKraje.Select(k => k.KrajSymbolZrodl + ">" + k.KrajSymbolDoc));

            // Wiersz zatwierdzony poza stroną (bez listy w kontekście) nie zapisuje się i zgłasza to.
            Context bezListy = Gospodarz.Kontekst(session);
            // Each of the six row types gets a fresh row, and each must return a message box whose
            // text is Błąd zapisu.
            foreach (ICommittable wiersz in new ICommittable[] { new StrefaPlikEnova(session), new DzienPlikEnova(session), new NieobecnoscPlikEnova(session),
                new DodatekPlikEnova(session), new DodatekPlikEnovaMapping(session), new MapowanieKrajEnova(session) })
                Assert.Equal("Błąd zapisu", Assert.IsType<Soneta.Business.UI.MessageBoxInformation>(wiersz.OnCommitted(bezListy)).Text);
        }

        /// <summary>
        /// DomyslneStrefy replaces the page's zone rows with defaults. It keeps only those whose
        /// definition Guid exists in the database and logs each missing one.
        /// </summary>
        [Fact]
        public void DomyslneStrefyTylkoZDefinicjiZnalezionychWBazie()
        {
            Session session = Gospodarz.NowaBaza();
            KalendModule kalend = KalendModule.GetInstance(session);
            // Fixed Guids let the default action find these two definitions, while the other
            // defaults stay unmatched.
            DefinicjaStrefy dodatek100 = new DefinicjaStrefy { Guid = new Guid("27176e25-687f-4c58-b071-74f50c61bf11"), Nazwa = "Nadgodziny 100% Dodatek" };
            DefinicjaStrefy sredniotyg = new DefinicjaStrefy { Guid = new Guid("9cb2889d-b8bb-4a60-916f-59e9cf1cf135"), Nazwa = "Nadgodziny średniotygodn.Dod." };
            kalend.DefinicjeStref.AddRow(dodatek100);
            kalend.DefinicjeStref.AddRow(sredniotyg);
            UstawieniaKierowcy strona = Strona(session);
            // This row must disappear, which shows that the defaults replace the existing rows
            // rather than append to them.
            strona.Strefy.Add(new StrefaPlikEnova(session) { Nazwa = "stara" });

            string log = Konsola(strona.DomyslneStrefy, out object wynik);

            // The action returns the string Zapisano after saving.
            Assert.Equal("Zapisano", wynik);
            Assert.Contains("Nieznaleziono strefy: Nocne, Guid: 878ac8db-0863-4429-94dd-17fbc0349ecf", log);
            // A definition that was found in the database is not logged.
            Assert.DoesNotContain("Nadgodziny 100% Dodatek", log);
            Assert.Equal(new[] { @"Nadgodziny dobowe\Dodatki 100%", "Nadgodz. średniotygodn." }, strona.Strefy.Cast<StrefaPlikEnova>().Select(s => s.Nazwa));
            var zapisane = new UstawieniaEnova(session).strefaPlikEnovaList;
            Assert.Equal(new[] { dodatek100, sredniotyg }, zapisane.Select(s => s.DefinicjaStrefy));
            // The two defaults differ in StrefaPlik: the first is Plik and the second is
            // Wyliczana.
            Assert.Equal(new[] { Map4TransStrefa.StrefaTyp.Plik, Map4TransStrefa.StrefaTyp.Wyliczana }, zapisane.Select(s => s.StrefaPlik));

            // DomyslneStrefyNowe saves another default set, which renames the first zone and keeps
            // the second.
            strona.DomyslneStrefyNowe();
            Assert.Equal(new[] { "Dodatek za nadgodziny 100%", "Nadgodz. średniotygodn." }, new UstawieniaEnova(session).strefaPlikEnovaList.Select(s => s.Nazwa));
        }

        /// <summary>
        /// Day, absence and allowance defaults are resolved against definitions in the database.
        /// The allowance defaults are run again after the missing element is added.
        /// </summary>
        [Fact]
        public void DomyslneDniNieobecnosciIDodatkiZDefinicjiBazy()
        {
            Session session = Gospodarz.NowaBaza();
            KalendModule kalend = KalendModule.GetInstance(session);
            UstawieniaKierowcy strona = Strona(session);

            // With no Sanitariaty WE element, the allowance default is logged as missing and no
            // mapping row is created.
            string log = Konsola(() => strona.DomyslneDodatki(), out object wynik);
            Assert.Contains("Nieznaleziono Dodatku: Sanitariaty WE", log);
            Assert.Empty(strona.DodatkiMapowanie);
            // The element gets the Guid that the defaults look for, so the second run maps it.
            DefinicjaElementu sanitariaty = new DefinicjaElementu { Guid = new Guid("09f55bfa-f613-4cf7-b417-8642a847c945"), Nazwa = "Sanitariaty WE" };
            kalend.Place.DefElementow.AddRow(sanitariaty);

            // All three actions run inside one capture, and only the last action's result is
            // returned as wynik.
            log = Konsola(() => { strona.DomyslneDni(); strona.DomyslneNieobecnosci(); return strona.DomyslneDodatki(); }, out wynik);

            Assert.Equal("Zapisano", wynik);
            Assert.DoesNotContain("Nieznaleziono", log);
            UstawieniaEnova u = new UstawieniaEnova(session);
            // Five day codes are expected, and three of them map to the same day definition.
            Assert.Equal(new[] { "W*", "P", "Wo", "Wx", "Wn" }, u.dzienPlikEnovaList.Select(d => d.NazwaDniaST));
            Assert.Equal(new[] { "Wolny", "Pracy", "Wolny za święto", "Wolny za święto", "Wolny za święto" }, u.dzienPlikEnovaList.Select(d => d.DefinicjaDnia.Nazwa));
            Assert.Equal(16, u.nieobecnoscPlikEnovaList.Count);
            Assert.All(u.nieobecnoscPlikEnovaList, n => Assert.True(n.Uzywaj && n.DefinicjaNieobecnosci != null));
            // Of the 16 absence mappings, only Uz is marked NaZadanie.
            Assert.Equal(new[] { "Uz" }, u.nieobecnoscPlikEnovaList.Where(n => n.NaZadanie).Select(n => n.DefinicjaNieobecnosciST));
            Assert.Equal("Zwolnienie chorobowe", u.nieobecnoscPlikEnovaList.Single(n => n.DefinicjaNieobecnosciST == "Zw").DefinicjaNieobecnosci.Nazwa);
            DodatekPlikEnovaMapping dodatek = Assert.Single(u.dodatekPLikEnovaMappingList);
            Assert.Same(sanitariaty, dodatek.DefinicjaElementu);
            Assert.True(dodatek.Uzywaj);
        }
    }
}
