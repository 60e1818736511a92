/*
 * Holds the absence-definition mapping in three forms. NieobecnoscPlikEnova is the editable,
 * session-bound row. ArrayNieobecnoscPlikEnova is the list type the commit handler takes from the
 * context. NieobecnoscPlikEnova2 is the JSON form kept in the login's storage provider. Each row
 * pairs a display name with a DefinicjaNieobecnosci plus the NaZadanie and Uzywaj flags. Loading
 * reads and deserializes the file, then resolves each saved Guid into a definition to build rows;
 * saving maps rows back, serializes them and writes the file. After a commit, OnCommitted hands
 * the list to configEKCP and shows any status other than "Zapisano" as an error box.
 */
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kalend;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace enova365.pridarex.Kierowcy._dodatek._config.model
{
    /// <summary>
    /// Every setter calls session.InvokeChanged, so the session passed to the constructor must not
    /// be null before any property is assigned.
    /// </summary>
    public class NieobecnoscPlikEnova : ISessionable, ICommittable
    {
        private Soneta.Business.Session session;
        private Soneta.Kalend.DefinicjaNieobecnosci _DefinicjaNieobecnosci = null;


        public NieobecnoscPlikEnova(Soneta.Business.Session session) { this.session = session; }

        public Soneta.Business.Session Session
        {
            get
            {
                return this.session;
            }
        }
        /// <summary>
        /// Holds the definition object itself. The Guid used for saving is read from it only when
        /// castFromConfig builds a NieobecnoscPlikEnova2.
        /// </summary>
        public Soneta.Kalend.DefinicjaNieobecnosci DefinicjaNieobecnosci
        {
            get
            {
                return this._DefinicjaNieobecnosci;
            }
            set
            {
                this._DefinicjaNieobecnosci = value;
                // Every setter signals a change on the session. The object initializer in
                // castToConfig goes through these setters, so loading one row signals
                // four changes.
                this.session.InvokeChanged();
            }
        }
        /// <summary>
        /// Display name of the row; in the JSON file it is saved under the key NazwaNieobecnosci.
        /// </summary>
        private string _DefinicjaNieobecnosciST = "";
        public string DefinicjaNieobecnosciST
        {
            get
            {
                return this._DefinicjaNieobecnosciST;
            }
            set
            {
                this._DefinicjaNieobecnosciST = value;
                this.session.InvokeChanged();
            }
        }

        /// <summary>
        /// Defaults for a new row are NaZadanie false and Uzywaj true. castToConfig overwrites both
        /// with the values read from the file.
        /// </summary>
        private bool _naZadanie = false;
        public bool NaZadanie
        {
            get
            {
                return this._naZadanie;
            }
            set
            {
                this._naZadanie = value;
                this.session.InvokeChanged();
            }
        }

        private bool _uzywaj = true;
        public bool Uzywaj
        {
            get
            {
                return this._uzywaj;
            }
            set
            {
                this._uzywaj = value;
                this.session.InvokeChanged();
            }
        }
        /// <summary>
        /// Runs after the context commits. The list is fetched with an as-cast, so anything other
        /// than an ArrayNieobecnoscPlikEnova arrives as null. A "Zapisano" status returns null. Any
        /// other status returns an error box titled "Ustawienia kierowców" that shows the status
        /// text.
        /// </summary>
        public object OnCommitted(Context cx)
        {
            ArrayNieobecnoscPlikEnova list = configEKCP.getlistfromcxNieobecnosc(cx) as ArrayNieobecnoscPlikEnova;
            string zap = configEKCP.ZapiszListeDoXMLNieobecnosc(list, cx.Session);
            if (zap == "Zapisano")
                return null;
            else
                return new MessageBoxInformation("Ustawienia kierowców") { Text = zap, Type = MessageBoxInformationType.Error };
        }
        /// <summary>
        /// Does no work before the commit; saving happens only in OnCommitted.
        /// </summary>
        public object OnCommitting(Context cx)
        {       
          
            return null;
        }

    }

    /// <summary>
    /// Untyped ArrayList subclass. Here its only role is to be the exact type OnCommitted expects
    /// to find in the context.
    /// </summary>
    public class ArrayNieobecnoscPlikEnova : System.Collections.ArrayList
    {
        public ArrayNieobecnoscPlikEnova() { }
    }

    /// <summary>
    /// Only the four DataMember properties are written. DefinicjaNieobecnosci is rebuilt from
    /// NieobecnoscGuid when loading.
    /// </summary>
    [DataContract]
    public class NieobecnoscPlikEnova2
    {

        /// <summary>
        /// Computed once, on first use, from configEKCP.sProductName with the MapNieobecnosc_JSON
        /// suffix, so absences get their own file per product name.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapNieobecnosc_JSON";

        #region [Props]		



        /// <summary>
        /// The JSON key NazwaNieobecnosci differs from the property name; saved files depend on the
        /// key.
        /// </summary>
        [DataMember(Name = "NazwaNieobecnosci")]
        public string NazwaNieobecnosc { get; set; }

        [DataMember(Name = "NieobecnoscGuid")]
        public string NieobecnoscGuid { get; set; }

        [DataMember(Name = "NaZadanie")]
        public bool NaZadanie { get; set; } = false;

        /// <summary>
        /// A file without the Uzywaj key loads it as false. That differs from the true default of
        /// NieobecnoscPlikEnova, and castToConfig passes that false on to the row.
        /// </summary>
        [DataMember(Name = "Uzywaj")]
        public bool Uzywaj { get; set; }
        private Soneta.Kalend.DefinicjaNieobecnosci _DefinicjaNieobecnosci;
        public Soneta.Kalend.DefinicjaNieobecnosci DefinicjaNieobecnosci
        {
            get
            {
                return _DefinicjaNieobecnosci;
            }
            // Copies the definition's Guid into NieobecnoscGuid, the value actually saved.
            // Assigning null leaves NieobecnoscGuid unchanged.
            set
            {
                this._DefinicjaNieobecnosci = value;
                if (this._DefinicjaNieobecnosci != null)
                {
                    this.NieobecnoscGuid = this._DefinicjaNieobecnosci.Guid.ToString();
                }
            }
        }       
        #endregion

        #region ZPJ w JSON - ustawienia dodatku EKCP2


        /// <summary>
        /// Empty list when the file is missing or empty; a JSON parse error propagates to the
        /// caller.
        /// </summary>
        public static List<NieobecnoscPlikEnova2> PobierzGrupy(Session session)
        {
            List<NieobecnoscPlikEnova2> res = new List<NieobecnoscPlikEnova2>();
            
            string JSON = PobierzJSON(session);   
            res = DeserializerJSON(JSON);
            
            return res;
        }


        public static List<NieobecnoscPlikEnova> PobierzGrupyConfig(Session session)
        {


            List<NieobecnoscPlikEnova2> res = PobierzGrupy(session);
            return castToConfig(res, session);

        }

        /// <summary>
        /// Returns "Zapisano" on a successful write and "Błąd zapisu" otherwise, rather than
        /// throwing.
        /// </summary>
        public static string ZapiszGrupyConfig(List<NieobecnoscPlikEnova> list, Session session)
        {
            string res = "";            
            List<NieobecnoscPlikEnova2> list2 = castFromConfig(list);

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

        private static  List<NieobecnoscPlikEnova> castToConfig(List<NieobecnoscPlikEnova2> lista, Soneta.Business.Session session)
        {
            List<NieobecnoscPlikEnova> res = new List<NieobecnoscPlikEnova>();
            foreach (NieobecnoscPlikEnova2 t in lista)
            {


                DefinicjaNieobecnosci zl = null;
                // A missing Guid, one that does not parse, or a lookup that throws each leave the
                // definition null. The row is kept with its name and flags, so no entry is
                // dropped.
                if (!string.IsNullOrEmpty(t.NieobecnoscGuid))
                {
                    try
                    {
                        Guid gs = new Guid(t.NieobecnoscGuid);
                        zl = KalendModule.GetInstance(session).DefNieobecnosci[gs];
                    }
                    catch
                    {

                    }
                }
                res.Add(new NieobecnoscPlikEnova(session) { DefinicjaNieobecnosciST = t.NazwaNieobecnosc, DefinicjaNieobecnosci = zl, NaZadanie = t.NaZadanie, Uzywaj = t.Uzywaj }); 
            }

            return res;
        }

        private static List<NieobecnoscPlikEnova2> castFromConfig(List<NieobecnoscPlikEnova> list)
        {
            List<NieobecnoscPlikEnova2> res = new List<NieobecnoscPlikEnova2>();
            foreach (NieobecnoscPlikEnova t in list)
            {
                
                // DefinicjaNieobecnosci goes through its setter, which fills NieobecnoscGuid from
                // the definition's Guid.
                res.Add(new NieobecnoscPlikEnova2() {DefinicjaNieobecnosci = t.DefinicjaNieobecnosci, NazwaNieobecnosc = t.DefinicjaNieobecnosciST, NaZadanie = t.NaZadanie, Uzywaj = t.Uzywaj});
                
            }

            return res;
        }


        #region [Serialize Deserialize] 
        private static List<NieobecnoscPlikEnova2> DeserializerJSON(string JSON)
        {
            List<NieobecnoscPlikEnova2> res = new List<NieobecnoscPlikEnova2>();
            if (string.IsNullOrEmpty(JSON)) return res;
            // Encodes the JSON as UTF-16 bytes before the serializer reads the stream.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<NieobecnoscPlikEnova2>));
                res = (List<NieobecnoscPlikEnova2>)serializer.ReadObject(ms);
            }
            return res;
        }
        private static string SerializeJSON(List<NieobecnoscPlikEnova2> lista)
        {

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<NieobecnoscPlikEnova2>));
            MemoryStream memoryStream = new MemoryStream();
            ser.WriteObject(memoryStream, lista);
            // Rewinds the stream so the reader starts at the first byte written.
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
                    // Saves into the storage context named "Wszyscy operatorzy". When none
                    // matches, context stays null and is passed as is.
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
                // Any failure while writing becomes false, which ZapiszGrupyConfig reports as
                // "Błąd zapisu".
                return false;
            }
            return true;
        }
        #endregion
    }
}
