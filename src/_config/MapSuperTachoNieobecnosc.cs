/*
 * Builds the default links between calendar absence definitions and absence codes from a file.
 * GetDefaultMapping resolves each row of a fixed 16-row table by GUID from
 * KalendModule.DefNieobecnosci. It creates a NieobecnoscPlikEnova bound to the caller's session,
 * copying the row's Uzywaj and NaZadanie flags. Rows whose lookup throws are logged and skipped,
 * and the rest keep table order. Every file code is distinct, but several codes point to one
 * absence definition, so entries are unique by code, not by definition.
 */
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business;
using Soneta.Kalend;
using System;
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class MapSuperTachoNieobecnosc
    {
        /// <summary>
        /// Table row: the calendar absence name (used only in log messages), the GUID as text, the
        /// file code, and the two flags copied to the entry.
        /// </summary>
        public class MapStrefString
        {
            public string nazwaEnova { get; set; }
            public string guidEnova { get; set; }
            public string nazwaPlik { get; set; }
            public bool uzywaj { get; set; }
            /// <summary>
            /// The constructor always assigns naZadanie, so this initializer's false is overwritten
            /// on every construction.
            /// </summary>
            public bool naZadanie { get; set; } = false;

            /// <summary>
            /// use has no default and must be passed. naZadanie defaults to false, so a fifth
            /// argument matters only when it is true.
            /// </summary>
            public MapStrefString(string nazwaEnova, string guidEnova, string nazwaPlik, bool use, bool naZadanie = false)
            {
                this.nazwaEnova = nazwaEnova;
                this.guidEnova = guidEnova;
                this.nazwaPlik = nazwaPlik;
                this.naZadanie = naZadanie;
                this.uzywaj = use;
            }
        }

        /// <summary>
        /// Zwraca domyślne mapowanie nieobecności ST pracownika
        /// </summary>
        /// <param name="session"></param>
        /// <returns>Lista mapowań nieobecności</returns>
        public static List<NieobecnoscPlikEnova> GetDefaultMapping(Session session) 
        {
            Log log = new Log("Automatyczne przypisywanie stref", true);
            var kalend = KalendModule.GetInstance(session);
            List<NieobecnoscPlikEnova> strefaMapping = new List<NieobecnoscPlikEnova>();

            // Eight codes (C, Un, Z, Zb, Zs, Zw, Od, Or) map to the "Zwolnienie chorobowe" GUID,
            // and two (U, Uz) map to "Urlop wypoczynkowy". Uz is the only row with naZadanie true,
            // and every row has uzywaj true.
            List<MapStrefString> strefy4Mapping = new List<MapStrefString>() {
                  new MapStrefString("Urlop wypoczynkowy", "00000000-0006-0005-0028-000000000000", "U", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "C", true, false),
                  new MapStrefString("Urlop ojcowski (art 182.3 kp)", "00000000-0006-0005-0038-000000000000", "Uoj", true, false),
                  new MapStrefString("Urlop okolicznościowy", "00000000-0006-0005-0011-000000000000", "Uo", true, false),
                  new MapStrefString("Nieobec.nieusprawiedliwiona", "00000000-0006-0005-0002-000000000000", "Nn", true, false),
                  new MapStrefString("Urlop bezpłatny (art 174 kp)", "00000000-0006-0005-0018-000000000000", "Bw", true, false),
                  new MapStrefString("Urlop wypoczynkowy", "00000000-0006-0005-0028-000000000000", "Uz", true, true),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Un", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Z", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Zb", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Zs", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Zw", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Od", true, false),
                  new MapStrefString("Zwolnienie chorobowe", "00000000-0006-0005-0003-000000000000", "Or", true, false),
                  new MapStrefString("Nieobec.usprawiedliwiona płatn", "00000000-0006-0005-0017-000000000000", "Np", true, false),
                  new MapStrefString("Nieobec.usprawiedliwiona niepł", "00000000-0006-0005-0008-000000000000", "Nu", true, false),
                };
            
            foreach ( var mapping in strefy4Mapping )
            {
                bool isRequired = false;
                if(isRequired && String.IsNullOrEmpty(mapping.nazwaPlik))
                {
                    log.WriteLine("Brak mapowania Nieobecności: " + mapping.nazwaEnova);
                    continue;
                }

                try
                {
                    // The file code goes into DefinicjaNieobecnosciST. A failed GUID parse or
                    // DefNieobecnosci lookup throws inside the try, and the row is skipped.
                    strefaMapping.Add(new NieobecnoscPlikEnova(session)
                    {
                        DefinicjaNieobecnosciST = mapping.nazwaPlik,
                        DefinicjaNieobecnosci = kalend.DefNieobecnosci[new Guid(mapping.guidEnova)],
                        NaZadanie = mapping.naZadanie,
                        Uzywaj = mapping.uzywaj
                    });
                }
                catch (Exception)
                {
                    // Every exception type is caught. The log line gives the calendar absence name
                    // and GUID, which identify the failing row.
                    log.WriteLine("Nieznaleziono Nieobecności: " + mapping.nazwaEnova + ", Guid: " + mapping.guidEnova);
                    continue;
                }
            }
            return strefaMapping;
        }
    }
}
