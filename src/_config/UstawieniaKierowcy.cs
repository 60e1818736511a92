/*
 * Backs the add-on's settings page. Each captioned property is a live view of one named value in
 * the settings store, and six mapping tables are loaded once per page. Getters go through Pobierz
 * to configEKCP.GetValue, which reads the stored JSON again on every call. Setters go through
 * Ustaw, which writes the value and then signals the session. The constructor must run Wczytaj for
 * every table, because rows committed later can find their list only in the page context, and the
 * default-mapping actions refill a table in place and save it with the matching configEKCP writer.
 */
using System;
using System.Collections;
using Soneta.Business;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using PriveTec.Kierowcy._dodatek._config.model;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    /// <summary>
    /// Strona ustawień dodatku (UstawieniaKierowcy.pageform.xml). Przełączniki są czytane i zapisywane
    /// przez configEKCP. Tabele mapowań są wczytywane do kontekstu strony, skąd OnCommitted wierszy
    /// zapisuje całą listę.
    /// </summary>
    public class UstawieniaKierowcy : ContextBase
    {
        /// <summary>
        /// Runs the loaders one after another, each reading its own stored file. For
        /// DodatkiMapowanie a missing or unreadable file gives an empty table rather than an error:
        /// PobierzJSON returns "" and DeserializerJSON turns that into an empty list.
        /// </summary>
        public UstawieniaKierowcy(Context cx) : base(cx)
        {
            Strefy = Wczytaj(new ArrayStrefaPlikEnova(), StrefaPlikEnova2.PobierzGrupyConfig(Session));
            Dni = Wczytaj(new ArrayDzienPlikEnova(), DzienPlikEnova2.PobierzGrupyConfig(Session));
            Nieobecnosci = Wczytaj(new ArrayNieobecnoscPlikEnova(), NieobecnoscPlikEnova2.PobierzGrupyConfig(Session));
            // DodatkiKraje and DodatkiMapowanie are separate tables with separate list types and
            // separate files, so they are loaded and kept in the context independently.
            DodatkiKraje = Wczytaj(new ArrayDodatekPlikEnova(), DodatekPlikEnova2.PobierzGrupyConfig(Session));
            DodatkiMapowanie = Wczytaj(new ArrayDodatekPlikEnovaMapping(), DodatekPlikEnovaMapping2.PobierzGrupyConfig(Session));
            Kraje = Wczytaj(new ArrayMapowanieKrajEnova(), MapowanieKrajEnova2.PobierzGrupyConfig(Session));
        }

        /// <summary>
        /// Copies the loaded rows into a fresh list of the table's own type and registers that same
        /// instance in the context before returning it. The property and the context therefore
        /// share one object, and a row edit is seen through both. For example, three stored mapping
        /// rows give a list with Count 3, kept under the table's type.
        /// </summary>
        private T Wczytaj<T>(T lista, ICollection wiersze) where T : ArrayList
        {
            lista.AddRange(wiersze);
            // Without this registration the rows' OnCommitted finds no list of its type, and
            // configEKCP.Zapisz answers "Błąd zapisu" instead of saving.
            Context.Set(lista);
            return lista;
        }

        /// <summary>
        /// The type of the default picks the conversion for the stored text. A name with no entry
        /// in the store gives back domyslna unchanged.
        /// </summary>
        private T Pobierz<T>(string nazwa, T domyslna)
        {
            return configEKCP.GetValue<T>(Session, nazwa, domyslna);
        }

        /// <summary>
        /// The order is fixed: the value is written to the store first, then UstawieniaEnova is
        /// obtained again, then the session is marked as changed.
        /// </summary>
        private void Ustaw<T>(string nazwa, T wartosc)
        {
            configEKCP.SetValue<T>(Session, nazwa, wartosc);
            // Runs after the write, so anything GetInstance reads with przeladuj set already
            // includes the new value.
            UstawieniaEnova.GetInstance(Session, przeladuj: true);
            // Marks the session as changed, the same call the mapping rows make in their own
            // setters.
            Session.InvokeChanged();
        }

        public string Aktualizacja => new InfoCompilation().Aktualizacja;

        public string Copyright => new InfoCompilation().Copyright;

        [Caption("Nadpisuj dni pracy")]
        public bool NadpiszDP
        {
            // With no settings file, or no entry named NadpiszDP, this reads false from
            // defaultNadpiszDP. After the user sets it to true, the store holds Nazwa "NadpiszDP"
            // with Wartosc "True", and the next read converts that text back to true.
            get { return Pobierz(configEKCP.nazwaNadpiszDP, configEKCP.defaultNadpiszDP); }
            set { Ustaw(configEKCP.nazwaNadpiszDP, value); }
        }

        [Caption("Nadpisuj dni planu (normę)")]
        public bool NadpiszNormaDP
        {
            get { return Pobierz(configEKCP.nazwaNadpiszNormaDP, configEKCP.defaultNadpiszNormaDP); }
            set { Ustaw(configEKCP.nazwaNadpiszNormaDP, value); }
        }

        [Caption("Tylko pracownicy z cechą Kierowca")]
        public bool UzyjKierowca
        {
            get { return Pobierz(configEKCP.nazwaUzyjKierowca, configEKCP.defaultUzyjKierowca); }
            set { Ustaw(configEKCP.nazwaUzyjKierowca, value); }
        }

        [Caption("Pomiń nadgodziny dobowe")]
        public bool BoolcbPominDobowe
        {
            get { return Pobierz(configEKCP.nazwaBoolcbPominDobowe, configEKCP.defaultBoolcbPominDobowe); }
            set { Ustaw(configEKCP.nazwaBoolcbPominDobowe, value); }
        }

        [Caption("Oddane nadgodziny dobowe bez uzupełnienia dodatków")]
        public bool BoolcbOddaneDoboweDodatki
        {
            get { return Pobierz(configEKCP.nazwaBoolcbOddaneDoboweDodatki, configEKCP.defaultBoolcbOddaneDoboweDodatki); }
            set { Ustaw(configEKCP.nazwaBoolcbOddaneDoboweDodatki, value); }
        }

        [Caption("Odejmij przestój od uzupełnienia")]
        public bool BoolcbOdejmijPrzestojUzup
        {
            get { return Pobierz(configEKCP.nazwaBoolcbOdejmijPrzestojUzup, configEKCP.defaultBoolcbOdejmijPrzestojUzup); }
            set { Ustaw(configEKCP.nazwaBoolcbOdejmijPrzestojUzup, value); }
        }

        [Caption("Wczytuj należności zagraniczne")]
        public bool WczytajDodatki
        {
            get { return Pobierz(configEKCP.nazwaWczytajDodatki, configEKCP.defaultWczytajDodatki); }
            set { Ustaw(configEKCP.nazwaWczytajDodatki, value); }
        }

        [Caption("Wczytuj diety")]
        public bool WczytajDiety
        {
            get { return Pobierz(configEKCP.nazwaWczytajDiety, configEKCP.defaultWczytajDiety); }
            set { Ustaw(configEKCP.nazwaWczytajDiety, value); }
        }

        [Caption("Wczytuj sanitariaty")]
        public bool WczytajSanitariaty
        {
            get { return Pobierz(configEKCP.nazwaWczytajSanitariaty, configEKCP.defaultWczytajSanitariaty); }
            set { Ustaw(configEKCP.nazwaWczytajSanitariaty, value); }
        }

        [Caption("Rozliczaj oddanie nadgodzin")]
        public bool UzyjOddaniaNadgodzin
        {
            get { return Pobierz(configEKCP.nazwaUzyjOddaniaNadgodzin, configEKCP.defaultUzyjOddaniaNadgodzin); }
            set { Ustaw(configEKCP.nazwaUzyjOddaniaNadgodzin, value); }
        }

        [Caption("Rozliczaj oddanie dyżurów")]
        public bool UzyjOddaniaDyzur
        {
            get { return Pobierz(configEKCP.nazwaUzyjOddaniaDyzur, configEKCP.defaultUzyjOddaniaDyzur); }
            set { Ustaw(configEKCP.nazwaUzyjOddaniaDyzur, value); }
        }

        [Caption("Rozdziel nadgodziny oddane na 50% i 100%")]
        public bool DSNOrozdziel
        {
            get { return Pobierz(configEKCP.nazwaDSNOrozdziel, configEKCP.defaultDSNOrozdziel); }
            set { Ustaw(configEKCP.nazwaDSNOrozdziel, value); }
        }

        [Caption("Strefa rozliczenia nadgodzin (firma)")]
        public string DefinicjaStrefyFirma
        {
            // On a fresh store this returns "Rozliczenie nadgodzin (firma)". Setting null stores
            // "", because Convert.ToString of a null object gives an empty string. A later read
            // then returns "" rather than the default, since an entry now exists.
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyFirma, configEKCP.defaultDefinicjaStrefyFirma); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyFirma, value); }
        }

        [Caption("Strefa rozliczenia nadgodzin (pracownik)")]
        public string DefinicjaStrefyPracownik
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyPracownik, configEKCP.defaultDefinicjaStrefyPracownik); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyPracownik, value); }
        }

        [Caption("Strefa czasu wolnego za nadgodziny")]
        public string DefinicjaStrefyCzasWolnyZaNadgodziny
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyCzasWolnyZaNadgodziny, configEKCP.defaultDefinicjaStrefyCzasWolnyZaNadgodziny); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyCzasWolnyZaNadgodziny, value); }
        }

        [Caption("Strefa uzupełnienia nadgodzin bez wniosku")]
        public string DefinicjaStrefyUzupNadgodzBezWniosku
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyUzupNadgodzBezWniosku, configEKCP.defaultDefinicjaStrefyUzupNadgodzBezWniosku); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyUzupNadgodzBezWniosku, value); }
        }

        [Caption("Strefa nadgodzin oddanych")]
        public string DefinicjaStrefyNadgodzinyOddane
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane, value); }
        }

        [Caption("Strefa nadgodzin oddanych 100%")]
        public string DefinicjaStrefyNadgodzinyOddane100
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane100, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane100); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane100, value); }
        }

        [Caption("Strefa nadgodzin oddanych 50%")]
        public string DefinicjaStrefyNadgodzinyOddane50
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane50, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane50); }
            set { Ustaw(configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane50, value); }
        }

        [Caption("Akcja Premiuj Pracownika")]
        public bool WorkerPremiuj
        {
            get { return Pobierz(configEKCP.nazwaWorkerPremiuj, configEKCP.defaultWorkerPremiuj); }
            set { Ustaw(configEKCP.nazwaWorkerPremiuj, value); }
        }

        [Caption("Element premii")]
        public string DefinicjaElementuPremia
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaElementuPremia, configEKCP.defaultDefinicjaElementuPremia); }
            set { Ustaw(configEKCP.nazwaDefinicjaElementuPremia, value); }
        }

        [Caption("Elementy do przeliczenia (rozdzielone ; lub ,)")]
        public string NazwyElementowDoPrzeliczenia
        {
            // The value is stored as one string exactly as typed; the separators named in the
            // caption are not split or checked here.
            get { return Pobierz(configEKCP.nazwaNazwyElementowDoPrzeliczenia, configEKCP.defaultNazwyElementowDoPrzeliczenia); }
            set { Ustaw(configEKCP.nazwaNazwyElementowDoPrzeliczenia, value); }
        }

        [Caption("Podstawa do premiowania")]
        public decimal PodstawaDoPremiowania
        {
            // Setting 1234.5 stores "1234.5" with invariant culture, and the read turns it back
            // into 1234.5m whatever the thread culture is. With no entry the value is 0m.
            get { return Pobierz(configEKCP.nazwaPodstawaDoPremiowania, configEKCP.defaultPodstawaDoPremiowania); }
            set { Ustaw(configEKCP.nazwaPodstawaDoPremiowania, value); }
        }

        [Caption("Akcja Import Premiuj")]
        public bool WorkerPremiujNetto
        {
            get { return Pobierz(configEKCP.nazwaWorkerPremiujNetto, configEKCP.defaultWorkerPremiujNetto); }
            set { Ustaw(configEKCP.nazwaWorkerPremiujNetto, value); }
        }

        [Caption("Import Premiuj przez API")]
        public bool WorkerPremiujNettoAPI
        {
            get { return Pobierz(configEKCP.nazwaWorkerPremiujNettoAPI, configEKCP.defaultWorkerPremiujNettoAPI); }
            set { Ustaw(configEKCP.nazwaWorkerPremiujNettoAPI, value); }
        }

        [Caption("Pomiń pracowników z alimentami")]
        public bool WorkerPremiujNetto_Alimenty
        {
            // The four WorkerPremiujNetto_ and API flags are separate keys in the store, each
            // falling back to false independently.
            get { return Pobierz(configEKCP.nazwaWorkerPremiujNetto_Alimenty, configEKCP.defaultWorkerPremiujNetto_Alimenty); }
            set { Ustaw(configEKCP.nazwaWorkerPremiujNetto_Alimenty, value); }
        }

        [Caption("Pomiń pracowników z zajęciem komorniczym")]
        public bool WorkerPremiujNetto_ZajeciaK
        {
            get { return Pobierz(configEKCP.nazwaWorkerPremiujNetto_ZajeciaK, configEKCP.defaultWorkerPremiujNetto_ZajeciaK); }
            set { Ustaw(configEKCP.nazwaWorkerPremiujNetto_ZajeciaK, value); }
        }

        [Caption("Kwota bez wynagrodzenia chorobowego")]
        public bool WorkerPremiujNetto_KwotaBezL4
        {
            get { return Pobierz(configEKCP.nazwaWorkerPremiujNetto_KwotaBezL4, configEKCP.defaultWorkerPremiujNetto_KwotaBezL4); }
            set { Ustaw(configEKCP.nazwaWorkerPremiujNetto_KwotaBezL4, value); }
        }

        [Caption("Premia netto jak premia")]
        public bool PremiujNettoCopySet
        {
            get { return Pobierz(configEKCP.nazwaPremiujNettoCopySet, configEKCP.defaultPremiujNettoCopySet); }
            set { Ustaw(configEKCP.nazwaPremiujNettoCopySet, value); }
        }

        [Caption("Element premii netto")]
        public string DefinicjaElementuPremiaNetto
        {
            get { return Pobierz(configEKCP.nazwaDefinicjaElementuPremiaNetto, configEKCP.defaultDefinicjaElementuPremiaNetto); }
            set { Ustaw(configEKCP.nazwaDefinicjaElementuPremiaNetto, value); }
        }

        [Caption("Elementy do przeliczenia dla premii netto")]
        public string NazwyElementowDoPrzeliczeniaNetto
        {
            get { return Pobierz(configEKCP.nazwaNazwyElementowDoPrzeliczeniaNetto, configEKCP.defaultNazwyElementowDoPrzeliczeniaNetto); }
            set { Ustaw(configEKCP.nazwaNazwyElementowDoPrzeliczeniaNetto, value); }
        }

        [Caption("Przeliczaj elementy w każdym kroku premii")]
        public bool AP_UżywajPremia
        {
            get { return Pobierz(configEKCP.nazwaAP_UżywajPremia, configEKCP.defaultAP_UżywajPremia); }
            set { Ustaw(configEKCP.nazwaAP_UżywajPremia, value); }
        }

        [Caption("Element premii algorytmu płacowego")]
        public string AP_DefinicjaElementuPremia
        {
            get { return Pobierz(configEKCP.nazwaAP_DefinicjaElementuPremia, configEKCP.defaultAP_DefinicjaElementuPremia); }
            set { Ustaw(configEKCP.nazwaAP_DefinicjaElementuPremia, value); }
        }

        #region [Tabele mapowań]
        /// <summary>
        /// These are get-only and assigned once in the constructor. The default-mapping actions
        /// change their contents in place, so the instance held in the context stays the one the
        /// page shows.
        /// </summary>
        public ArrayStrefaPlikEnova Strefy { get; }
        public ArrayDzienPlikEnova Dni { get; }
        public ArrayNieobecnoscPlikEnova Nieobecnosci { get; }
        public ArrayDodatekPlikEnova DodatkiKraje { get; }
        public ArrayDodatekPlikEnovaMapping DodatkiMapowanie { get; }
        public ArrayMapowanieKrajEnova Kraje { get; }

        /// <summary>
        /// Zastępuje wiersze tabeli mapowaniem domyślnym i zapisuje ją jak po edycji.
        /// </summary>
        private string Wypelnij(ArrayList lista, ICollection domyslne, Func<string> zapisz)
        {
            // The existing list is cleared and refilled rather than replaced, because rows and
            // OnCommitted find it in the context by type; a new list object would leave the
            // context holding the old rows.
            lista.Clear();
            lista.AddRange(domyslne);
            // Returns the saver's message as the action's result; for DodatkiMapowanie that text
            // is "Zapisano" or "Błąd zapisu".
            return zapisz();
        }

        [Action("Domyślne mapowanie stref", Target = ActionTarget.ToolbarWithText)]
        public object DomyslneStrefy()
        {
            // This action and DomyslneStrefyNowe both refill Strefy and save it with the same
            // writer. They differ only in which of Map4TransStrefa's default sets they take, and
            // either one replaces every row, including rows the user added.
            return Wypelnij(Strefy, Map4TransStrefa.GetDefaultMapping(Session), () => configEKCP.ZapiszListeDoXML(Strefy, Session));
        }

        [Action("Domyślne mapowanie stref (nowe)", Target = ActionTarget.ToolbarWithText)]
        public object DomyslneStrefyNowe()
        {
            // Uses the second default set from Map4TransStrefa; the stored file afterwards holds
            // only those rows.
            return Wypelnij(Strefy, Map4TransStrefa.GetDefaultMappingNowe(Session), () => configEKCP.ZapiszListeDoXML(Strefy, Session));
        }

        [Action("Domyślne mapowanie dni", Target = ActionTarget.ToolbarWithText)]
        public object DomyslneDni()
        {
            return Wypelnij(Dni, MapSuperTachoDzien.GetDefaultMapping(Session), () => configEKCP.ZapiszListeDoXMLDzien(Dni, Session));
        }

        [Action("Domyślne mapowanie nieobecności", Target = ActionTarget.ToolbarWithText)]
        public object DomyslneNieobecnosci()
        {
            return Wypelnij(Nieobecnosci, MapSuperTachoNieobecnosc.GetDefaultMapping(Session), () => configEKCP.ZapiszListeDoXMLNieobecnosc(Nieobecnosci, Session));
        }

        [Action("Domyślne mapowanie dodatków", Target = ActionTarget.ToolbarWithText)]
        public object DomyslneDodatki()
        {
            // Acts on DodatkiMapowanie only and leaves DodatkiKraje as it is. The saved file keeps
            // each row's element by its Nazwa, as DodatekPlikEnovaMapping2.ZapiszGrupyConfig
            // shows.
            return Wypelnij(DodatkiMapowanie, MapSuperTachoDodatkiMapping.GetDefaultMapping(Session), () => configEKCP.ZapiszListeDoXMLDodatekMapping(DodatkiMapowanie, Session));
        }
        #endregion
    }
}
