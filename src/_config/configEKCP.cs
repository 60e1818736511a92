/*
 * Keeps the add-on's settings as one JSON list of name and text-value pairs in the login's
 * StorageProvider, and converts those values to and from typed properties with invariant culture.
 * GetValue and SetValue each read the whole file through PobierzUstawienia. SetValue replaces any
 * entry with the same name and writes the full list back. The settings-page tables reach their
 * model writers through Zapisz, which casts the context list to the row type. Mapping writers such
 * as DodatekPlikEnovaMapping2 use the shared JSON helpers at the end of this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Soneta.Business;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using PriveTec.Kierowcy._dodatek._config.model;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    /// <summary>
    /// Ustawienia dodatku: nazwy i wartości domyślne przełączników, ich odczyt i zapis (plik JSON w
    /// StorageProvider bazy) oraz zapis tabel mapowań edytowanych na stronie ustawień.
    /// </summary>
    public class configEKCP
    {
        /// <summary>
        /// Also forms the mapping file paths in the model classes, such as the
        /// MapDodatekMapping_JSON file. Changing it moves both the settings file and those files,
        /// and values stored under the old paths are no longer found.
        /// </summary>
        public const string sProductName = "enova365erpitKierowcy";

        /// <summary>
        /// A relative path inside the storage; the concatenation gives
        /// "ustawieniaPRIDAREX/enova365erpitKierowcyUstawienia_JSON".
        /// </summary>
        private static string sciezkaDoPlikuUstawien = "ustawieniaPRIDAREX/" + sProductName + "Ustawienia_JSON";

        #region [Nazwy i wartości domyślne]
        /// <summary>
        /// Each nazwa constant is the key written into the JSON file, and each default is what
        /// GetValue returns when that key is absent. Renaming a key hides the stored value, and the
        /// setting falls back to its default.
        /// </summary>
        public const string nazwaBoolcbOddaneDoboweDodatki = "BoolcbOddaneDoboweDodatki";
        public const bool defaultBoolcbOddaneDoboweDodatki = false;
        public const string nazwaBoolcbPominDobowe = "BoolcbPominDobowe";
        public const bool defaultBoolcbPominDobowe = false;
        public const string nazwaBoolcbOdejmijPrzestojUzup = "BoolcbOdejmijPrzestojUzup";
        public const bool defaultBoolcbOdejmijPrzestojUzup = false;
        public const string nazwaUzyjKierowca = "UzyjKierowca";
        public const bool defaultUzyjKierowca = false;
        public const string nazwaNadpiszDP = "NadpiszDP";
        public const bool defaultNadpiszDP = false;
        public const string nazwaNadpiszNormaDP = "NadpiszNormaDP";
        public const bool defaultNadpiszNormaDP = false;
        public const string nazwaWczytajDodatki = "WczytajDodatki";
        public const bool defaultWczytajDodatki = false;
        public const string nazwaWczytajDiety = "WczytajDiety";
        public const bool defaultWczytajDiety = false;
        public const string nazwaWczytajSanitariaty = "WczytajSanitariaty";
        public const bool defaultWczytajSanitariaty = false;

        public const string nazwaWorkerPremiuj = "WorkerPremiuj";
        public const bool defaultWorkerPremiuj = false;
        public const string nazwaDefinicjaElementuPremia = "DefinicjaElementuPremia";
        public const string defaultDefinicjaElementuPremia = "";
        public const string nazwaNazwyElementowDoPrzeliczenia = "NazwyElementowDoPrzeliczenia";
        public const string defaultNazwyElementowDoPrzeliczenia = "";
        public const string nazwaPodstawaDoPremiowania = "PodstawaDoPremiowania";
        public const decimal defaultPodstawaDoPremiowania = 0m;

        public const string nazwaWorkerPremiujNetto = "WorkerPremiujNetto";
        public const bool defaultWorkerPremiujNetto = false;
        public const string nazwaWorkerPremiujNettoAPI = "WorkerPremiujNettoAPI";
        public const bool defaultWorkerPremiujNettoAPI = false;
        public const string nazwaWorkerPremiujNetto_Alimenty = "WorkerPremiujNetto_Alimenty";
        public const bool defaultWorkerPremiujNetto_Alimenty = false;
        public const string nazwaWorkerPremiujNetto_ZajeciaK = "WorkerPremiujNetto_ZajeciaK";
        public const bool defaultWorkerPremiujNetto_ZajeciaK = false;
        public const string nazwaWorkerPremiujNetto_KwotaBezL4 = "WorkerPremiujNetto_KwotaBezL4";
        public const bool defaultWorkerPremiujNetto_KwotaBezL4 = false;
        public const string nazwaPremiujNettoCopySet = "PremiujNettoCopySet";
        public const bool defaultPremiujNettoCopySet = false;
        public const string nazwaDefinicjaElementuPremiaNetto = "DefinicjaElementuPremiaNetto";
        public const string defaultDefinicjaElementuPremiaNetto = "";
        public const string nazwaNazwyElementowDoPrzeliczeniaNetto = "NazwyElementowDoPrzeliczeniaNetto";
        public const string defaultNazwyElementowDoPrzeliczeniaNetto = "";

        public const string nazwaUzyjOddaniaDyzur = "UzyjOddaniaDyzur";
        public const bool defaultUzyjOddaniaDyzur = false;
        public const string nazwaUzyjOddaniaNadgodzin = "UzyjOddaniaNadgodzin";
        public const bool defaultUzyjOddaniaNadgodzin = false;
        public const string nazwaDSNOrozdziel = "DSNOrozdziel";
        public const bool defaultDSNOrozdziel = false;
        public const string nazwaDefinicjaStrefyFirma = "DefinicjaStrefyFirma";
        /// <summary>
        /// String defaults are returned verbatim when nothing is stored under their key.
        /// </summary>
        public const string defaultDefinicjaStrefyFirma = "Rozliczenie nadgodzin (firma)";
        public const string nazwaDefinicjaStrefyPracownik = "DefinicjaStrefyPracownik";
        public const string defaultDefinicjaStrefyPracownik = "Rozliczenie nadgodzin (prac)";
        public const string nazwaDefinicjaStrefyCzasWolnyZaNadgodziny = "DefinicjaStrefyCzasWolnyZaNadgodziny";
        public const string defaultDefinicjaStrefyCzasWolnyZaNadgodziny = "Czas wolny za nadgodziny";
        public const string nazwaDefinicjaStrefyUzupNadgodzBezWniosku = "DefinicjaStrefyUzupNadgodzBezWniosku";
        public const string defaultDefinicjaStrefyUzupNadgodzBezWniosku = "Uzupełnienie nadgodzin bez wniosku";
        public const string nazwaDefinicjaStrefyNadgodzinyOddane = "DefinicjaStrefyNadgodzinyOddane";
        public const string defaultDefinicjaStrefyNadgodzinyOddane = "Nadgodziny oddane";
        public const string nazwaDefinicjaStrefyNadgodzinyOddane100 = "DefinicjaStrefyNadgodzinyOddane100";
        public const string defaultDefinicjaStrefyNadgodzinyOddane100 = "Nadgodziny oddane 100%";
        public const string nazwaDefinicjaStrefyNadgodzinyOddane50 = "DefinicjaStrefyNadgodzinyOddane50";
        public const string defaultDefinicjaStrefyNadgodzinyOddane50 = "Nadgodziny oddane 50%";

        public const string nazwaAP_UżywajPremia = "AP_UżywajPremia";
        public const bool defaultAP_UżywajPremia = false;
        public const string nazwaAP_DefinicjaElementuPremia = "AP_DefinicjaElementuPremia";
        public const string defaultAP_DefinicjaElementuPremia = "";
        #endregion

        /// <summary>
        /// Wartość zapisana pod nazwą, a gdy jej nie ma (lub brak pliku ustawień) - wartość domyślna.
        /// </summary>
        public static T GetValue<T>(Session session, string name, T defaultValue)
        {
            // FirstOrDefault takes the first match. SetValue keeps at most one entry per name, so
            // files it wrote have no ambiguity.
            Ustawienie u = PobierzUstawienia(session).FirstOrDefault(x => x.Nazwa == name);
            if (u == null) return defaultValue;
            // Invariant culture mirrors SetValue: "True" becomes true and "12.5" becomes 12.5m.
            // Text that does not fit T, such as "" for a bool, throws from Convert.ChangeType and
            // is not caught here.
            return (T)Convert.ChangeType(u.Wartosc, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void SetValue<T>(Session session, string name, T value)
        {
            List<Ustawienie> lista = PobierzUstawienia(session);
            // RemoveAll drops every earlier entry with this name, duplicates included, so the list
            // ends up holding exactly one.
            lista.RemoveAll(x => x.Nazwa == name);
            // Values are kept as text. Convert.ToString with invariant culture gives "False" for
            // false, "1234.5" for 1234.5m and "" for a null string.
            lista.Add(new Ustawienie() { Nazwa = name, Wartosc = Convert.ToString(value, CultureInfo.InvariantCulture) });
            // The whole list, including the other settings read above, is serialized and written
            // back in one go.
            ZapiszJSON(session, sciezkaDoPlikuUstawien, SerializeJSON(lista));
        }

        private static List<Ustawienie> PobierzUstawienia(Session session)
        {
            // Reads the file again on every call, so no settings are cached between GetValue and
            // SetValue calls.
            return DeserializerJSON<Ustawienie>(PobierzJSON(session, sciezkaDoPlikuUstawien));
        }

        /// <summary>
        /// The DataMember names fix the JSON keys, so renaming the properties leaves existing files
        /// readable.
        /// </summary>
        [DataContract]
        private class Ustawienie
        {
            [DataMember(Name = "Nazwa")]
            public string Nazwa { get; set; }

            [DataMember(Name = "Wartosc")]
            public string Wartosc { get; set; }
        }

        #region [Listy strony ustawień w kontekście]
        /// <summary>
        /// Return the table lists the settings page registered in the context, looked up by each
        /// list's own type. The callers cast the result with as, so anything not of the expected
        /// type reaches Zapisz as null.
        /// </summary>
        public static object getlistfromcx(Context cx) { return cx[typeof(ArrayStrefaPlikEnova)]; }
        public static object getlistfromcxDzien(Context cx) { return cx[typeof(ArrayDzienPlikEnova)]; }
        public static object getlistfromcxNieobecnosc(Context cx) { return cx[typeof(ArrayNieobecnoscPlikEnova)]; }
        public static object getlistfromcxDodatek(Context cx) { return cx[typeof(ArrayDodatekPlikEnova)]; }
        public static object getlistfromcxDodatekMapping(Context cx) { return cx[typeof(ArrayDodatekPlikEnovaMapping)]; }
        public static object getlistfromcxKraj(Context cx) { return cx[typeof(ArrayMapowanieKrajEnova)]; }
        #endregion

        #region [Zapis list]
        /// <summary>
        /// Each writer casts the page list to its row type through Zapisz, hands it to the matching
        /// model class, and returns that class's message.
        /// </summary>
        public static string ZapiszListeDoXML(ArrayStrefaPlikEnova list, Session session)
        {
            return Zapisz<StrefaPlikEnova>(list, l => StrefaPlikEnova2.ZapiszGrupyConfig(l, session));
        }
        public static string ZapiszListeDoXMLDzien(ArrayDzienPlikEnova list, Session session)
        {
            return Zapisz<DzienPlikEnova>(list, l => DzienPlikEnova2.ZapiszGrupyConfig(l, session));
        }
        public static string ZapiszListeDoXMLNieobecnosc(ArrayNieobecnoscPlikEnova list, Session session)
        {
            return Zapisz<NieobecnoscPlikEnova>(list, l => NieobecnoscPlikEnova2.ZapiszGrupyConfig(l, session));
        }
        public static string ZapiszListeDoXMLDodatek(ArrayDodatekPlikEnova list, Session session)
        {
            return Zapisz<DodatekPlikEnova>(list, l => DodatekPlikEnova2.ZapiszGrupyConfig(l, session));
        }
        public static string ZapiszListeDoXMLDodatekMapping(ArrayDodatekPlikEnovaMapping list, Session session)
        {
            return Zapisz<DodatekPlikEnovaMapping>(list, l => DodatekPlikEnovaMapping2.ZapiszGrupyConfig(l, session));
        }
        public static string ZapiszListeDoXMLKraj(ArrayMapowanieKrajEnova list, Session session)
        {
            return Zapisz<MapowanieKrajEnova>(list, l => MapowanieKrajEnova2.ZapiszGrupyConfig(l, session));
        }

        /// <summary>
        /// Brak listy w kontekście (null) daje "Błąd zapisu".
        /// </summary>
        private static string Zapisz<T>(ArrayList list, Func<List<T>, string> zapisz)
        {
            // Cast is checked for each element when ToList runs, so a row of another type throws
            // InvalidCastException rather than being skipped. For example, a list of three
            // DodatekPlikEnovaMapping rows becomes a List of three.
            if (list == null) return "Błąd zapisu";
            return zapisz(list.Cast<T>().ToList());
        }
        #endregion

        #region [JSON w StorageProvider - wspólne dla ustawień i nowych tabel]
        internal static List<T> DeserializerJSON<T>(string JSON)
        {
            // Null or empty text, which PobierzJSON returns for a missing file, gives an empty
            // list without touching the serializer.
            if (string.IsNullOrEmpty(JSON)) return new List<T>();
            // The string is turned back into UTF-16 bytes because the serializer reads from a
            // stream. Malformed JSON throws from ReadObject and is not caught here.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<T>));
                return (List<T>)ser.ReadObject(ms);
            }
        }

        internal static string SerializeJSON<T>(List<T> lista)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Writes to memory and returns the bytes decoded as UTF-8 text, ready for
                // ZapiszJSON.
                new DataContractJsonSerializer(typeof(List<T>)).WriteObject(ms, lista);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Brak pliku lub błąd odczytu daje "".
        /// </summary>
        internal static string PobierzJSON(Session session, string sciezka)
        {
            // Every failure, whether a missing file or a storage error, returns "".
            // DeserializerJSON treats that as an empty list, so settings fall back to their
            // defaults.
            try
            {
                using (StreamReader reader = new StreamReader(session.Login.StorageProvider.GetStreamReader(sciezka)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Zapis w kontekście "Wszyscy operatorzy", jak w DzienPlikEnova2.
        /// </summary>
        internal static bool ZapiszJSON(Session session, string sciezka, string JSON)
        {
            try
            {
                IStorageProvider storage = session.Login.StorageProvider;
                // Picks the first storage context whose Name is exactly "Wszyscy operatorzy" and
                // writes the file under it.
                IStorageContext context = storage.GetContexts(false).FirstOrDefault(c => c.Name == "Wszyscy operatorzy");
                using (StreamWriter sw = new StreamWriter(storage.GetStreamWriter(sciezka, context)))
                {
                    sw.Write(JSON);
                }
            }
            catch (Exception)
            {
                // Any exception while opening or writing is swallowed and reported only through
                // this false. Disposing the writer at the end of the using block has already
                // flushed the text on success.
                return false;
            }
            return true;
        }
        #endregion
    }
}
