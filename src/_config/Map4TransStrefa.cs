/*
 * Builds the default links between the calendar module's working-time zone definitions and the
 * zone names used in a file. Each static method takes an open Session and resolves KalendModule
 * from it. The two GetDefault…Strefy methods look a zone up by exact name. The two mapping methods
 * walk a hard-coded table in order, resolve each zone by GUID, and create one StrefaPlikEnova per
 * row, bound to the same session. Rows whose lookup throws are logged and skipped.
 * GetDefaultMappingNowe differs from GetDefaultMapping only in the file names of its four overtime
 * rows and in one extra row.
 */
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business;
using Soneta.Kalend;
using System;
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class Map4TransStrefa
    {
        /// <summary>
        /// Zwraca domyslną strefę czasu pracy firmowego
        /// </summary>
        /// <param name="session"></param>
        /// <returns>Kalend.DefinicjaStrefy</returns>
        public static DefinicjaStrefy GetDefaultDefinicjaStrefyFirma(Session session)
        {
            // The zone is matched by its exact name string, not by GUID, so the definition must
            // keep this name for the lookup to find it.
            return KalendModule.GetInstance(session).DefinicjeStref.WgNazwy["Rozliczenie nadgodzin (firma)"];
        }
        /// <summary>
        /// Zwraca domyslną strefę czasu pracy pracownika
        /// </summary>
        /// <param name="session"></param>
        /// <returns>Kalend.DefinicjaStrefy</returns>
        public static DefinicjaStrefy GetDefaultDefinicjaStrefyPracownik(Session session)
        {
            // Same name-based lookup as the company variant, with the employee zone name.
            return KalendModule.GetInstance(session).DefinicjeStref.WgNazwy["Rozliczenie nadgodzin (prac)"];
        }

        /// <summary>
        /// One table row: the zone's calendar name (used here only in log messages), its GUID as
        /// text, the zone name in the file, and the zone kind stored as an int.
        /// </summary>
        public class MapStrefString
        {
            public string nazwaEnova { get; set; }
            public string guidEnova { get; set; }
            public string nazwaPlik { get; set; }
            /// <summary>
            /// Holds a StrefaTyp value as an int, which the mapping methods cast back to StrefaTyp
            /// when building entries.
            /// </summary>
            public int EnumStrefaRodzaj { get; set; }

            /// <summary>
            /// strefaInt defaults to Plik (0), so a row passes it only to pick another kind, as the
            /// średniotygodn. row does with Wyliczana.
            /// </summary>
            public MapStrefString(string nazwaEnova, string guidEnova, string nazwaPlik, int strefaInt = (int)StrefaTyp.Plik)
            {
                this.nazwaEnova = nazwaEnova;
                this.guidEnova = guidEnova;
                this.nazwaPlik = nazwaPlik;
                this.EnumStrefaRodzaj = strefaInt;
            }
        }

        public enum StrefaTyp
        {
            Plik = 0,
            Wyliczana = 1
        }

        public static List<StrefaPlikEnova> GetDefaultMapping(Session session) 
        {
            Log log = new Log("Automatyczne przypisywanie stref", true);
            var kalend = KalendModule.GetInstance(session);
            List<StrefaPlikEnova> strefaMapping = new List<StrefaPlikEnova>();

            // Rows are not unique on either side. Each Dyżury GUID appears with two file names,
            // giving two entries that share one zone. The 100% Dodatek and 100% Podstawa rows
            // share one file name while pointing at different zones, and so do the 50% pair.
            List<MapStrefString> strefy4Mapping = new List<MapStrefString>() {
                  new MapStrefString("Praca w niedziele i święta Dod", "8e563afe-0e08-4a1b-a008-f5202771cbd9", "Dodatki N-Ś"),
                  new MapStrefString("Czas Jazdy", "66f7cbcb-03b9-42ae-97ca-08f39a58120f", @"Suma pracy\Jazda"),
                  new MapStrefString("Nocne", "878ac8db-0863-4429-94dd-17fbc0349ecf", "Dodatki nocne"),
                  new MapStrefString("Dyżury 100%", "bee46744-fc4d-4462-a085-6068095936bb", "Dyżur 100%"),
                  new MapStrefString("Dyżury 100%", "bee46744-fc4d-4462-a085-6068095936bb", "Dyżur 100% do CP"),
                  new MapStrefString("Dyżury 50%", "aee25d3e-0027-4951-af6f-67c27fd7db78", "Dyżur 50%"),
                  new MapStrefString("Dyżury 50%", "aee25d3e-0027-4951-af6f-67c27fd7db78", "Dyżur 50% do CP"),
                  new MapStrefString("Nadgodziny 100% Dodatek", "27176e25-687f-4c58-b071-74f50c61bf11", @"Nadgodziny dobowe\Dodatki 100%"),
                  new MapStrefString("Nadgodziny 50% Dodatek", "450bab7b-6bfa-4238-8680-2a65ff183fa0", @"Nadgodziny dobowe\Dodatki 50%"),
                  new MapStrefString("Nadgodziny 100% Podstawa", "4fc8e5a9-aca7-43cc-9444-ae93c82a16a8", @"Nadgodziny dobowe\Dodatki 100%"),
                  new MapStrefString("Nadgodziny 50% Podstawa", "bf6204d1-d923-45dd-ba83-0bf925c14433", @"Nadgodziny dobowe\Dodatki 50%"),
                  new MapStrefString("Nadgodziny średniotygodn.Dod.", "9cb2889d-b8bb-4a60-916f-59e9cf1cf135", "Nadgodz. średniotygodn.", (int)StrefaTyp.Wyliczana)
                };
            
            // The result keeps table order, and a skipped row leaves no entry, so it can hold
            // fewer than the table's 12 rows.
            foreach ( var mapping in strefy4Mapping )
            {
                bool isRequired = false;
                if(isRequired && String.IsNullOrEmpty(mapping.nazwaPlik))
                {
                    log.WriteLine("Brak mapowania strefy: " + mapping.nazwaEnova);
                    continue;
                }

                try
                {
                    // The GUID parse and the DefinicjeStref lookup both run inside the try, so a
                    // malformed GUID string throws here and sends the row to the catch.
                    strefaMapping.Add(new StrefaPlikEnova(session)
                    {
                        Nazwa = mapping.nazwaPlik,
                        DefinicjaStrefy = kalend.DefinicjeStref[new Guid(mapping.guidEnova)],
                        StrefaPlik = (StrefaTyp)mapping.EnumStrefaRodzaj
                    });
                }
                catch (Exception)
                {
                    // Every exception type is caught. The log line names the row's calendar zone
                    // and GUID, and the loop moves on to the next row.
                    log.WriteLine("Nieznaleziono strefy: " + mapping.nazwaEnova + ", Guid: " + mapping.guidEnova);
                    continue;
                }
            }
            return strefaMapping;
        }

        public static List<StrefaPlikEnova> GetDefaultMappingNowe(Session session)
        {
            Log log = new Log("Automatyczne przypisywanie stref", true);
            var kalend = KalendModule.GetInstance(session);
            List<StrefaPlikEnova> strefaMapping = new List<StrefaPlikEnova>();

            // The first seven rows match GetDefaultMapping. Here the four overtime rows get
            // distinct file names, so no two rows share a file name, and a "Praca ponad Plan" row
            // is added, giving 13 rows.
            List<MapStrefString> strefy4Mapping = new List<MapStrefString>() {
                  new MapStrefString("Praca w niedziele i święta Dod", "8e563afe-0e08-4a1b-a008-f5202771cbd9", "Dodatki N-Ś"),
                  new MapStrefString("Czas Jazdy", "66f7cbcb-03b9-42ae-97ca-08f39a58120f", @"Suma pracy\Jazda"),
                  new MapStrefString("Nocne", "878ac8db-0863-4429-94dd-17fbc0349ecf", "Dodatki nocne"),
                  new MapStrefString("Dyżury 100%", "bee46744-fc4d-4462-a085-6068095936bb", "Dyżur 100%"),
                  new MapStrefString("Dyżury 100%", "bee46744-fc4d-4462-a085-6068095936bb", "Dyżur 100% do CP"),
                  new MapStrefString("Dyżury 50%", "aee25d3e-0027-4951-af6f-67c27fd7db78", "Dyżur 50%"),
                  new MapStrefString("Dyżury 50%", "aee25d3e-0027-4951-af6f-67c27fd7db78", "Dyżur 50% do CP"),
                  new MapStrefString("Nadgodziny 100% Dodatek", "27176e25-687f-4c58-b071-74f50c61bf11", "Dodatek za nadgodziny 100%"),
                  new MapStrefString("Nadgodziny 50% Dodatek", "450bab7b-6bfa-4238-8680-2a65ff183fa0", "Dodatek za nadgodziny 50%"),
                  new MapStrefString("Nadgodziny 100% Podstawa", "4fc8e5a9-aca7-43cc-9444-ae93c82a16a8", "Nadgodziny dobowe 100%"),
                  new MapStrefString("Nadgodziny 50% Podstawa", "bf6204d1-d923-45dd-ba83-0bf925c14433", "Nadgodziny dobowe 50%"),
                  new MapStrefString("Nadgodziny średniotygodn.Dod.", "9cb2889d-b8bb-4a60-916f-59e9cf1cf135", "Nadgodz. średniotygodn.", (int)StrefaTyp.Wyliczana),
                  new MapStrefString("Praca ponad Plan", "bfc39c7c-ead8-4145-b721-26ad5af17de6", "Praca ponad plan")
                };
             
            // Processing matches GetDefaultMapping: rows keep table order, and any row whose entry
            // cannot be built is logged and left out.
            foreach ( var mapping in strefy4Mapping )
            {
                bool isRequired = false;
                if(isRequired && String.IsNullOrEmpty(mapping.nazwaPlik))
                {
                    log.WriteLine("Brak mapowania strefy: " + mapping.nazwaEnova);
                    continue;
                }

                try
                {
                    strefaMapping.Add(new StrefaPlikEnova(session)
                    {
                        Nazwa = mapping.nazwaPlik,
                        DefinicjaStrefy = kalend.DefinicjeStref[new Guid(mapping.guidEnova)],
                        StrefaPlik = (StrefaTyp)mapping.EnumStrefaRodzaj
                    });
                }
                catch (Exception)
                {
                    log.WriteLine("Nieznaleziono strefy: " + mapping.nazwaEnova + ", Guid: " + mapping.guidEnova);
                    continue;
                }
            }
            return strefaMapping;
        }
    }
}
