/*
 * Stores a list of day mappings as a JSON file in the login's storage provider and converts it to
 * and from the DzienPlikEnova rows used by the configuration. Each mapping pairs a name with a
 * DefinicjaDnia. Loading runs PobierzJSON, then DeserializerJSON, then castToConfig, which turns
 * each saved Guid back into a definition. Saving runs castFromConfig, then SerializeJSON, then
 * ZapiszJSON. Only the name and the definition's Guid reach the file. A failed read gives an empty
 * list, and a failed write gives the text "Błąd zapisu".
 */
using Soneta.Business;
using Soneta.Kalend;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using static enova365.pridarex.Kierowcy._dodatek._config.model.TypDniaSuperTacho;

namespace enova365.pridarex.Kierowcy._dodatek._config.model
{
    [DataContract]
    public class DzienPlikEnova2
    {
        /// <summary>
        /// Not a DataMember, so a deserialized instance has it null. castToConfig resolves the Guid
        /// into a new DzienPlikEnova instead of filling this field.
        /// </summary>
        private DefinicjaDnia _DefinicjaDnia;
        /// <summary>
        /// Built once, on first use of the type, from configEKCP.sProductName, so each product name
        /// gets its own file under ustawieniaPRIDAREX/. The MapDzien_JSON suffix keeps it apart
        /// from the absence and zone files.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapDzien_JSON";
        #region [Props]		

        [DataMember(Name = "Nazwa")]
        public string Nazwa { get; set; }

        /// <summary>
        /// The JSON key is StrefaGuid, not DzienGuid. Files already saved use that key, so changing
        /// it would load DzienGuid as null and leave the day definition unresolved.
        /// </summary>
        [DataMember(Name = "StrefaGuid")]
        public string DzienGuid { get; set; }

        public DefinicjaDnia DefinicjaDnia
        {
            get
            {
                return _DefinicjaDnia;
            }
            // Copies the definition's Guid into DzienGuid, which is the value that gets saved.
            // Assigning null keeps any earlier Guid. On a fresh instance from castFromConfig the
            // Guid therefore stays null and is written as null.
            set
            {
                this._DefinicjaDnia = value;
                if (this._DefinicjaDnia != null)
                {
                    this.DzienGuid = this._DefinicjaDnia.Guid.ToString();
                }
            }
        }

        #endregion
        /// <summary>
        /// Returns an empty list when the file is missing, unreadable or empty. Malformed JSON is
        /// not caught here, so the serializer's exception reaches the caller.
        /// </summary>
        public static List<DzienPlikEnova2> PobierzGrupy(Session session)
        {
            List<DzienPlikEnova2> res = new List<DzienPlikEnova2>();

            string JSON = PobierzJSON(session);
            res = DeserializerJSON(JSON);
           
            return res;
        }


        public static List<DzienPlikEnova> PobierzGrupyConfig(Session session)
        {


            List<DzienPlikEnova2> res = PobierzGrupy(session);
            return castToConfig(res, session);

        }

        /// <summary>
        /// Reports the outcome as text instead of throwing: "Zapisano" when ZapiszJSON succeeds,
        /// "Błąd zapisu" otherwise.
        /// </summary>
        public static string ZapiszGrupyConfig(List<DzienPlikEnova> list, Session session)
        {
            string res = "";
            List<DzienPlikEnova2> list2 = castFromConfig(list);

            string JSON = SerializeJSON(list2);
            bool zap = ZapiszJSON(session, JSON);
            if (zap)
            {
                res = "Zapisano";
            }
            else
            {
                res = "Błąd zapisu";
            }

            return res;

        }

        private static List<DzienPlikEnova> castToConfig(List<DzienPlikEnova2> lista, Soneta.Business.Session session)
        {
            List<DzienPlikEnova> res = new List<DzienPlikEnova>();
            foreach (DzienPlikEnova2 t in lista)
            {


                DefinicjaDnia zl = null;
                // An empty Guid skips the lookup. A Guid that fails to parse, or a lookup that
                // throws, is swallowed. In every case the row is still added with its name and a
                // null DefinicjaDnia, so the output has one entry per input entry.
                if (!string.IsNullOrEmpty(t.DzienGuid))
                {
                    try
                    {
                        Guid gs = new Guid(t.DzienGuid);
                        zl = KalendModule.GetInstance(session).DefinicjeDni[gs];
                    }
                    catch
                    {

                    }
                }
                res.Add(new DzienPlikEnova(session) { NazwaDniaST = t.Nazwa, DefinicjaDnia = zl });
            }

            return res;
        }

        private static List<DzienPlikEnova2> castFromConfig(List<DzienPlikEnova> list)
        {
            List<DzienPlikEnova2> res = new List<DzienPlikEnova2>();
            foreach (DzienPlikEnova t in list)
            {
                res.Add(new DzienPlikEnova2() { Nazwa = t.NazwaDniaST, DefinicjaDnia = t.DefinicjaDnia });
            }

            return res;
        }


        #region [Serialize Deserialize] 
        private static List<DzienPlikEnova2> DeserializerJSON(string JSON)
        {
            List<DzienPlikEnova2> res = new List<DzienPlikEnova2>();
            if (string.IsNullOrEmpty(JSON)) return res;
            // The text becomes UTF-16 bytes (Encoding.Unicode) before the serializer reads it from
            // the stream.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<DzienPlikEnova2>));
                res = (List<DzienPlikEnova2>)serializer.ReadObject(ms);
            }
            return res;
        }
        private static string SerializeJSON(List<DzienPlikEnova2> lista)
        {

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<DzienPlikEnova2>));
            MemoryStream memoryStream = new MemoryStream();
            ser.WriteObject(memoryStream, lista);
            // Rewinds after writing; without it the reader would start at the end and return an
            // empty string.
            memoryStream.Position = 0;
            StreamReader sr = new StreamReader(memoryStream);
            String JSON = sr.ReadToEnd();
            sr.Close();
            memoryStream.Close();
            return JSON;
        }
        #endregion
        private static string PobierzJSON(Session session)
        {
            string res = "";
            string sciezkaDoPlikuS = sciezkaDoPlikuMapowania;
            try
            {
                var storage = session.Login.StorageProvider;

                Stream file = storage.GetStreamReader(sciezkaDoPlikuS);
                using (StreamReader reader = new StreamReader(file))
                {
                    res = reader.ReadToEnd();
                }
            }
            catch
            {
                //nie udało się wyciągnąć informacji z pliku 
            }
            return res;
        }

        private static bool ZapiszJSON(Session session, string JSON)
        {
            string sciezkaDoPlikuS = sciezkaDoPlikuMapowania;
            try
            {
                var storage = session.Login.StorageProvider;

                var contexts = storage.GetContexts(false);
                IStorageContext context = null;
                foreach (IStorageContext c in contexts)
                {
                    // Writes into the storage context named "Wszyscy operatorzy". If no context
                    // has that name, null is passed to GetStreamWriter.
                    if (c.Name == "Wszyscy operatorzy")
                    {
                        context = c;
                        break;
                    }
                }
                Stream file = storage.GetStreamWriter(sciezkaDoPlikuS, context);
                using (StreamWriter sr = new StreamWriter(file))
                {
                    sr.Write(JSON);
                }
            }
            catch (Exception)
            {
                // Any exception while finding the context, opening or writing ends here, and
                // ZapiszGrupyConfig reports it as "Błąd zapisu".
                return false;
            }
            return true;
        }

    }
}
