/*
 * Builds the default link between element definitions, reached through kalend.Place.DefElementow,
 * and their names in a file, as DodatekPlikEnovaMapping entries carrying a use flag.
 * GetDefaultMapping walks a fixed table and resolves each row by GUID. It creates one entry per
 * row bound to the caller's session, and logs and skips rows whose lookup throws.
 */
using PriveTec.Kierowcy._dodatek._config.model;
using Soneta.Business;
using Soneta.Kalend;
using System;
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class MapSuperTachoDodatkiMapping
    {
        /// <summary>
        /// Table row: the calendar-side name (used only in log messages), the GUID as text, the
        /// name in the file, and the flag copied to Uzywaj.
        /// </summary>
        public class MapStrefString
        {
            public string nazwaEnova { get; set; }
            public string guidEnova { get; set; }
            public string nazwaPlik { get; set; }
            public bool uzywaj { get; set; }
            

            public MapStrefString(string nazwaEnova, string guidEnova, string nazwaPlik, bool use)
            {
                this.nazwaEnova = nazwaEnova;
                this.guidEnova = guidEnova;
                this.nazwaPlik = nazwaPlik;
                this.uzywaj = use;
            }
        }


        public static List<DodatekPlikEnovaMapping> GetDefaultMapping(Session session) 
        {
            Log log = new Log("Automatyczne przypisywanie stref", true);
            var kalend = KalendModule.GetInstance(session);
            List<DodatekPlikEnovaMapping> strefaMapping = new List<DodatekPlikEnovaMapping>();

            // There is a single row, so the result holds one entry, or none if its lookup throws.
            List<MapStrefString> strefy4Mapping = new List<MapStrefString>() {
                  new MapStrefString("Sanitariaty WE", "09f55bfa-f613-4cf7-b417-8642a847c945", "Sanitariaty", true)
                };
            
            foreach ( var mapping in strefy4Mapping )
            {
                bool isRequired = false;
                if(isRequired && String.IsNullOrEmpty(mapping.nazwaPlik))
                {
                    log.WriteLine("Brak mapowania Dodatku: " + mapping.nazwaEnova);
                    continue;
                }

                try
                {
                    // The file-side name goes into Supertacho. The GUID parse and the element
                    // lookup both run inside the try, so either failure skips the row.
                    strefaMapping.Add(new DodatekPlikEnovaMapping(session)
                    {
                        Supertacho = mapping.nazwaPlik,
                        DefinicjaElementu = kalend.Place.DefElementow[new Guid(mapping.guidEnova)],
                        Uzywaj = mapping.uzywaj
                    });
                }
                catch (Exception)
                {
                    log.WriteLine("Nieznaleziono Dodatku: " + mapping.nazwaEnova + ", Guid: " + mapping.guidEnova);
                    continue;
                }
            }
            return strefaMapping;
        }
    }
}
