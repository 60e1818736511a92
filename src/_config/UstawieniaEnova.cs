/*
 * Loads this add-on's settings for a Soneta session into one cached object. GetInstance builds an
 * UstawieniaEnova on the first call, or whenever przeladuj is true. The constructor reads every
 * flag through configEKCP.GetValue, using a paired nazwa… key and default… constant. It then loads
 * six lists through the PobierzGrupyConfig methods of the …2 types and builds three nested groups:
 * KierowcyWorkers (which builds its own PremiujPrac for the netto variant), OddanieNadgodzin and
 * AlgorytmyPlacoweC. Values are read only once, at construction. Later changes in storage are not
 * seen until the instance is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using PriveTec.Kierowcy._dodatek._config.model;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class UstawieniaEnova
    {
        /// <summary>
        /// Single cached instance shared by every caller in the process; it keeps whatever values
        /// were read from the session that built it.
        /// </summary>
        private static UstawieniaEnova m_oInstance;
        /// <summary>
        /// Returns the cached instance, building it on the first call; przeladuj=true always
        /// replaces it with one built from the given session. When an instance already exists and
        /// przeladuj is false, the session argument is not used, so callers get values read through
        /// the earlier session.
        /// </summary>
        public static UstawieniaEnova GetInstance(Session Session, bool przeladuj = false)
        {
            if (przeladuj)
            {
                m_oInstance = new UstawieniaEnova(Session);
            }
            if (m_oInstance == null)
            {
                m_oInstance = new UstawieniaEnova(Session);
            }
            return m_oInstance;
        }

        public bool BoolcbPominDobowe { get; private set; }

        public bool BoolcbOddaneDoboweDodatki { get; private set; }

        public bool BoolcbOdejmijPrzestojUzup { get; private set; }

        public bool UzyjKierowca { get; private set; }

        public bool NadpisujDP { get; private set; }

        public bool NadpisujNormaDP { get; private set; }

        public bool WczytajDodatki { get; private set; }

        public bool WczytajDiety { get; private set; }

        public bool WczytajSanitariaty { get; private set; }

        public List<enova365.pridarex.Kierowcy._dodatek._config.model.StrefaPlikEnova> strefaPlikEnovaList { get; private set; }

        public List<MapowanieKrajEnova> mapowanieKraje { get; private set; }

        public List<enova365.pridarex.Kierowcy._dodatek._config.model.DzienPlikEnova> dzienPlikEnovaList { get; private set; }

        public List<enova365.pridarex.Kierowcy._dodatek._config.model.NieobecnoscPlikEnova> nieobecnoscPlikEnovaList { get; private set; }

        public List<enova365.pridarex.Kierowcy._dodatek._config.model.DodatekPlikEnova> dodatekPLikEnovaList { get; private set; }

        public List<DodatekPlikEnovaMapping> dodatekPLikEnovaMappingList { get; private set; }

        public OddanieNadgodzin RozliczanieNadgodzin { get; private set; }

        public KierowcyWorkers Workers { get; private set; }

        public AlgorytmyPlacoweC AlgorytmyPlacowe { get; private set; }
        
        
        /// <summary>
        /// The constructor is public, so new UstawieniaEnova(session) gives a separate, uncached
        /// copy. Building one costs one GetValue call per flag, one PobierzGrupyConfig call per
        /// list, and the reads done by each nested group's constructor from the same session.
        /// </summary>
        public UstawieniaEnova(Session session)
        {
            BoolcbOddaneDoboweDodatki = configEKCP.GetValue<bool>(session, configEKCP.nazwaBoolcbOddaneDoboweDodatki, configEKCP.defaultBoolcbOddaneDoboweDodatki);
            BoolcbPominDobowe = configEKCP.GetValue<bool>(session, configEKCP.nazwaBoolcbPominDobowe, configEKCP.defaultBoolcbPominDobowe);
            BoolcbOdejmijPrzestojUzup = configEKCP.GetValue<bool>(session, configEKCP.nazwaBoolcbOdejmijPrzestojUzup, configEKCP.defaultBoolcbOdejmijPrzestojUzup);
            UzyjKierowca = configEKCP.GetValue<bool>(session, configEKCP.nazwaUzyjKierowca, configEKCP.defaultUzyjKierowca);
            NadpisujDP = configEKCP.GetValue<bool>(session, configEKCP.nazwaNadpiszDP, configEKCP.defaultNadpiszDP);
            NadpisujNormaDP = configEKCP.GetValue<bool>(session, configEKCP.nazwaNadpiszNormaDP, configEKCP.defaultNadpiszNormaDP);

            WczytajDodatki = configEKCP.GetValue<bool>(session, configEKCP.nazwaWczytajDodatki, configEKCP.defaultWczytajDodatki);
            WczytajDiety = configEKCP.GetValue<bool>(session, configEKCP.nazwaWczytajDiety, configEKCP.defaultWczytajDiety);
            WczytajSanitariaty = configEKCP.GetValue<bool>(session, configEKCP.nazwaWczytajSanitariaty, configEKCP.defaultWczytajSanitariaty);
            // Each list comes from the matching …2 type, which turns its stored entries into the
            // session-bound entry types. For DodatekPlikEnova2, an absent or unreadable file gives
            // an empty list rather than null.
            strefaPlikEnovaList = enova365.pridarex.Kierowcy._dodatek._config.model.StrefaPlikEnova2.PobierzGrupyConfig(session);
            dzienPlikEnovaList = enova365.pridarex.Kierowcy._dodatek._config.model.DzienPlikEnova2.PobierzGrupyConfig(session);
            nieobecnoscPlikEnovaList = enova365.pridarex.Kierowcy._dodatek._config.model.NieobecnoscPlikEnova2.PobierzGrupyConfig(session);
            dodatekPLikEnovaList = enova365.pridarex.Kierowcy._dodatek._config.model.DodatekPlikEnova2.PobierzGrupyConfig(session);
            dodatekPLikEnovaMappingList = DodatekPlikEnovaMapping2.PobierzGrupyConfig(session);
            mapowanieKraje = MapowanieKrajEnova2.PobierzGrupyConfig(session);
            RozliczanieNadgodzin = new OddanieNadgodzin(session);
            Workers = new KierowcyWorkers(session);
            AlgorytmyPlacowe = new AlgorytmyPlacoweC(session);
        }

        /// <summary>
        /// Groups the worker premium settings: a switch, an element definition read by name, a
        /// separator-delimited list of element names with its parsed array, a decimal base amount,
        /// and a netto sub-group built with RodzajPremiowania.odNetto.
        /// </summary>
        public class KierowcyWorkers
        {
            public KierowcyWorkers(Session session)
            {
                WorkerPremiuj = configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiuj, configEKCP.defaultWorkerPremiuj);
                C_DefinicjaElementuPremia = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaElementuPremia, configEKCP.defaultDefinicjaElementuPremia);
                try
                {
                    // The definition is looked up by the configured name in the payroll element
                    // definitions. Any exception from the lookup leaves DefinicjaElementuPremia
                    // null while C_DefinicjaElementuPremia still holds the name, so users of the
                    // definition must handle null.
                    DefinicjaElementuPremia = Soneta.Kadry.KadryModule.GetInstance(session).Place.DefElementow.WgNazwy[C_DefinicjaElementuPremia];
                }
                catch { DefinicjaElementuPremia = null; }
                NazwyElementowDoPrzeliczenia = configEKCP.GetValue<string>(session, configEKCP.nazwaNazwyElementowDoPrzeliczenia, configEKCP.defaultNazwyElementowDoPrzeliczenia);
                // Must stay after the assignment above, because GetArrayElements splits the
                // current value of the NazwyElementowDoPrzeliczenia property.
                NazwyElementowDoPrzeliczeniaArray = GetArrayElements(NazwyElementowDoPrzeliczenia);
                WorkerPremiujNetto = new PremiujPrac(
                    session,
                    ToolsConfig.RodzajPremiowania.odNetto
                    );

                PodstawaDoPremiowania = configEKCP.GetValue<decimal>(session, configEKCP.nazwaPodstawaDoPremiowania, configEKCP.defaultPodstawaDoPremiowania);
            }

            public PremiujPrac WorkerPremiujNetto { get; private set; }


            /// <summary>
            /// Splits the NazwyElementowDoPrzeliczenia property on ';' and ',' and trims spaces
            /// from both ends of each part; for example "A; B,C " gives ["A","B","C"]. Empty parts
            /// are kept, so "A;;B" gives ["A","","B"]. A null or empty setting gives an empty
            /// array, never null. Only the space character is trimmed, not tabs or line breaks.
            /// </summary>
            private string[] GetArrayElements(string value)
            {
                List<string> arrayResult = new List<string>();
                if (!String.IsNullOrEmpty(NazwyElementowDoPrzeliczenia))
                {
                    string[] array = NazwyElementowDoPrzeliczenia.Split(new char[] { ';', ',' });
                    foreach (var item in array)
                    {
                        var row = item.TrimStart(' ').TrimEnd(' ');
                        arrayResult.Add(row);
                    }
                }
                return arrayResult.ToArray();
            }

            public bool WorkerPremiuj { get; private set; }
            public decimal PodstawaDoPremiowania { get; private set; }
           

            public string C_DefinicjaElementuPremia { get; private set; }

            public Soneta.Place.DefinicjaElementu DefinicjaElementuPremia { get; private set; }

            public string NazwyElementowDoPrzeliczenia { get; private set; }

            public string[] NazwyElementowDoPrzeliczeniaArray { get; private set; }

            /// <summary>
            /// Netto premium settings; in this code only KierowcyWorkers constructs it, always with
            /// RodzajPremiowania.odNetto.
            /// </summary>
            public class PremiujPrac
            {
                public PremiujPrac(Session session, ToolsConfig.RodzajPremiowania premiujOd)
                {
                    WorkerPremiujNetto =
                        configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiujNetto, configEKCP.defaultWorkerPremiujNetto);

                    WorkerPremiujNettoAPI =
                        configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiujNettoAPI, configEKCP.defaultWorkerPremiujNettoAPI);

                    PominAlimenty =
                        configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiujNetto_Alimenty, configEKCP.defaultWorkerPremiujNetto_Alimenty);

                    PominZajecieKomornicze =
                        configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiujNetto_ZajeciaK, configEKCP.defaultWorkerPremiujNetto_ZajeciaK);

                    KwotaBezL4 = configEKCP.GetValue<bool>(session, configEKCP.nazwaWorkerPremiujNetto_KwotaBezL4, configEKCP.defaultWorkerPremiujNetto_KwotaBezL4);
                    // When this flag is true, the netto definition name and element names are read
                    // from the same keys and defaults as the non-netto settings in
                    // KierowcyWorkers, so both groups end up with identical values. When it is
                    // false, the separate netto keys are used.
                    bool NettoCopySet = configEKCP.GetValue<bool>(session, configEKCP.nazwaPremiujNettoCopySet, configEKCP.defaultPremiujNettoCopySet);
                    string nazwaDefinicjaElementuPremiaNetto = configEKCP.nazwaDefinicjaElementuPremiaNetto;
                    string defaultDefinicjaElementuPremiaNetto = configEKCP.defaultDefinicjaElementuPremiaNetto;
                    string cnazwaNazwyElementowDoPrzeliczeniaNetto = configEKCP.nazwaNazwyElementowDoPrzeliczeniaNetto;
                    string cdefaultNazwyElementowDoPrzeliczeniaNetto = configEKCP.defaultNazwyElementowDoPrzeliczeniaNetto;
                    if (NettoCopySet)
                    {
                        nazwaDefinicjaElementuPremiaNetto = configEKCP.nazwaDefinicjaElementuPremia;
                        defaultDefinicjaElementuPremiaNetto = configEKCP.defaultDefinicjaElementuPremia;
                        cnazwaNazwyElementowDoPrzeliczeniaNetto = configEKCP.nazwaNazwyElementowDoPrzeliczenia;
                        cdefaultNazwyElementowDoPrzeliczeniaNetto = configEKCP.defaultNazwyElementowDoPrzeliczenia;
                    }
                    C_DefinicjaElementuPremiaNetto = configEKCP.GetValue<string>(session, nazwaDefinicjaElementuPremiaNetto, defaultDefinicjaElementuPremiaNetto);
                    try
                    {
                        // Same rule as for the non-netto definition: any exception from the lookup
                        // leaves the definition null but keeps the configured name.
                        DefinicjaElementuPremiaNetto = Soneta.Kadry.KadryModule.GetInstance(session).Place.DefElementow.WgNazwy[C_DefinicjaElementuPremiaNetto];
                    }
                    catch { DefinicjaElementuPremiaNetto = null; }

                    NazwyElementowDoPrzeliczenia = configEKCP.GetValue<string>(session, cnazwaNazwyElementowDoPrzeliczeniaNetto, cdefaultNazwyElementowDoPrzeliczeniaNetto);
                    // Depends on NazwyElementowDoPrzeliczenia being set on the line above, since
                    // this class's GetArrayElements splits that property.
                    NazwyElementowDoPrzeliczeniaArray = GetArrayElements(NazwyElementowDoPrzeliczenia);
                }
                public bool KwotaBezL4 { get; private set; }
                public bool PominAlimenty { get; private set; }
                public bool PominZajecieKomornicze { get; private set; }
                public bool WorkerPremiujNetto { get; private set; }
                public bool WorkerPremiujNettoAPI { get; private set; }
                public string C_DefinicjaElementuPremiaNetto { get; private set; }

                public Soneta.Place.DefinicjaElementu DefinicjaElementuPremiaNetto { get; private set; }

                public string NazwyElementowDoPrzeliczenia { get; private set; }

                public string[] NazwyElementowDoPrzeliczeniaArray { get; private set; }


                /// <summary>
                /// Same splitting rules as KierowcyWorkers.GetArrayElements, applied to this
                /// class's own NazwyElementowDoPrzeliczenia: split on ';' and ',', spaces trimmed,
                /// empty parts kept, and an empty array for a null or empty value.
                /// </summary>
                private string[] GetArrayElements(string value)
                {
                    List<string> arrayResult = new List<string>();
                    if (!String.IsNullOrEmpty(NazwyElementowDoPrzeliczenia))
                    {
                        string[] array = NazwyElementowDoPrzeliczenia.Split(new char[] { ';', ',' });
                        foreach (var item in array)
                        {
                            var row = item.TrimStart(' ').TrimEnd(' ');
                            arrayResult.Add(row);
                        }
                    }
                    return arrayResult.ToArray();
                }
            }

        }

        /// <summary>
        /// Ustawienia oddawania nadgodzin
        /// </summary>
        public class OddanieNadgodzin
        {
            /// <summary>
            /// Reads two usage flags, the DSNO split flag and seven zone definition names, all kept
            /// as plain strings. Unlike the other groups, no name is resolved to an object here,
            /// and the properties have public setters, so a later assignment changes only this
            /// in-memory copy.
            /// </summary>
            public OddanieNadgodzin(Session session)
            {
                UzyjOddaniaDyzur = configEKCP.GetValue<bool>(session, configEKCP.nazwaUzyjOddaniaDyzur, configEKCP.defaultUzyjOddaniaDyzur);
                UzyjOddaniaNadgodzin = configEKCP.GetValue<bool>(session, configEKCP.nazwaUzyjOddaniaNadgodzin, configEKCP.defaultUzyjOddaniaNadgodzin);
                DefinicjaStrefyFirma = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyFirma, configEKCP.defaultDefinicjaStrefyFirma);
                DefinicjaStrefyPracownik = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyPracownik, configEKCP.defaultDefinicjaStrefyPracownik);
                DefinicjaStrefyCzasWolnyZaNadgodziny = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyCzasWolnyZaNadgodziny, configEKCP.defaultDefinicjaStrefyCzasWolnyZaNadgodziny);
                DefinicjaStrefyNadgodzinyOddane = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane);
                DefinicjaStrefyNadgodzinyOddane100 = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane100, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane100);
                DefinicjaStrefyNadgodzinyOddane50 = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyNadgodzinyOddane50, configEKCP.defaultDefinicjaStrefyNadgodzinyOddane50);
                DefinicjaStrefyUzupNadgodzBezWniosku = configEKCP.GetValue<string>(session, configEKCP.nazwaDefinicjaStrefyUzupNadgodzBezWniosku, configEKCP.defaultDefinicjaStrefyUzupNadgodzBezWniosku);
                UzyjDSNOrozdziel = configEKCP.GetValue<bool>(session, configEKCP.nazwaDSNOrozdziel, configEKCP.defaultDSNOrozdziel);
            }
            public bool UzyjOddaniaDyzur { get; set; }
            public bool UzyjOddaniaNadgodzin { get; set; }
            public bool UzyjDSNOrozdziel { get; set; }
            public string DefinicjaStrefyFirma { get; set; }
            public string DefinicjaStrefyPracownik { get; set; }
            public string DefinicjaStrefyCzasWolnyZaNadgodziny { get; set; }
            public string DefinicjaStrefyNadgodzinyOddane { get; set; }
            public string DefinicjaStrefyNadgodzinyOddane100 { get; set; }
            public string DefinicjaStrefyNadgodzinyOddane50 { get; set; }
            public string DefinicjaStrefyUzupNadgodzBezWniosku { get; set; }
        }
        /// <summary>
        /// Payroll algorithm premium settings: a usage flag plus an element definition resolved by
        /// its configured name, which is null when the lookup throws.
        /// </summary>
        public class AlgorytmyPlacoweC
        {
            public AlgorytmyPlacoweC(Session session)
            {
                AP_UżywajPremia = configEKCP.GetValue<bool>(session, configEKCP.nazwaAP_UżywajPremia, configEKCP.defaultAP_UżywajPremia);

                C_DefinicjaElementuPremia = configEKCP.GetValue<string>(session, configEKCP.nazwaAP_DefinicjaElementuPremia, configEKCP.defaultAP_DefinicjaElementuPremia);
                try
                {
                    DefinicjaElementuPremia = Soneta.Kadry.KadryModule.GetInstance(session).Place.DefElementow.WgNazwy[C_DefinicjaElementuPremia];
                }
                catch { DefinicjaElementuPremia = null; }
            }

            public bool AP_UżywajPremia { get; private set; }

            public string C_DefinicjaElementuPremia { get; private set; }

            public Soneta.Place.DefinicjaElementu DefinicjaElementuPremia { get; private set; }
        }
    }
}
