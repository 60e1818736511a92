/*
 * Builds the default links between calendar day definitions and the day codes used in a file.
 * GetDefaultMapping walks a fixed table and resolves each day definition by GUID from
 * KalendModule.DefinicjeDni. It creates one DzienPlikEnova per row, bound to the caller's session.
 * Rows whose lookup throws are logged and left out, and the rest keep table order.
 */
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business;
using Soneta.Kalend;
using System;
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class MapSuperTachoDzien
    {
        /// <summary>
        /// Table row: the calendar day name (used only in the log message), the GUID as text, and
        /// the day code from the file.
        /// </summary>
        public class MapStrefString
        {
            public string nazwaEnova { get; set; }
            public string guidEnova { get; set; }
            public string nazwaPlik { get; set; }

            public MapStrefString(string nazwaEnova, string guidEnova, string nazwaPlik)
            {
                this.nazwaEnova = nazwaEnova;
                this.guidEnova = guidEnova;
                this.nazwaPlik = nazwaPlik;
            }
        }

        /// <summary>
        /// Zwraca domyślne mapowanie dni ST pracownika
        /// </summary>
        /// <param name="session"></param>
        /// <returns>Lista mapowań dni</returns>
        public static List<DzienPlikEnova> GetDefaultMapping(Session session)
        {
            Log log = new Log("Automatyczne przypisywanie stref", true);
            var kalend = KalendModule.GetInstance(session);
            List<DzienPlikEnova> strefaMapping = new List<DzienPlikEnova>();

            // Three file codes (Wo, Wx, Wn) share one GUID, so up to three entries can point to
            // the same day definition. "W*" is stored as written, asterisk included.
            List<MapStrefString> strefy4Mapping = new List<MapStrefString>() {
                  new MapStrefString("Wolny", "00000000-0006-0002-0002-000000000000", "W*"),
                  new MapStrefString("Pracy", "00000000-0006-0002-0001-000000000000", "P"),
                  new MapStrefString("Wolny za święto", "00000000-0006-0002-0007-000000000000", "Wo"),
                  new MapStrefString("Wolny za święto", "00000000-0006-0002-0007-000000000000", "Wx"),
                  new MapStrefString("Wolny za święto", "00000000-0006-0002-0007-000000000000", "Wn")
                };

            foreach (var mapping in strefy4Mapping)
            {
                bool isRequired = false;
                if (isRequired && String.IsNullOrEmpty(mapping.nazwaPlik))
                {
                    log.WriteLine("Brak mapowania strefy: " + mapping.nazwaEnova);
                    continue;
                }

                try
                {
                    // The code goes into NazwaDniaST. A malformed GUID string or a failing
                    // DefinicjeDni lookup throws inside the try and skips the row.
                    strefaMapping.Add(new DzienPlikEnova(session)
                    {
                        NazwaDniaST = mapping.nazwaPlik, 
                        DefinicjaDnia = kalend.DefinicjeDni[new Guid(mapping.guidEnova)]
                    });
                }
                catch (Exception)
                {
                    // Every exception type is caught and logged with the day's calendar name and
                    // GUID, so one bad row does not stop the others.
                    log.WriteLine("Nieznaleziono Dnia: " + mapping.nazwaEnova + ", Guid: " + mapping.guidEnova);
                    continue;
                }
            }
            return strefaMapping;
        }
    }
}
