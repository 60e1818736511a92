/*
 * Holds the zone mapping for the driver settings in three forms. StrefaPlikEnova is the editable,
 * session-bound row with a name, a DefinicjaStrefy and a Map4TransStrefa.StrefaTyp.
 * ArrayStrefaPlikEnova is the list type OnCommitted fetches from the context. StrefaPlikEnova2 is
 * the JSON form kept in the login's storage provider. Loading reads and deserializes the file,
 * then rebuilds rows by resolving each Guid through DefinicjeStref and casting the saved integer
 * back to StrefaTyp. Saving maps rows back, serializes them and writes the file under a
 * product-specific path.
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
    /// Each setter calls session.InvokeChanged, so the constructor's session must be non-null.
    /// Building one row in castToConfig raises three change notifications, one per initialized
    /// property.
    /// </summary>
    public class StrefaPlikEnova : ISessionable, ICommittable
    {
        private Soneta.Business.Session session;
        private Soneta.Kalend.DefinicjaStrefy LdefinicjaStrefy;
        private string Lnazwa = "";
        /// <summary>
        /// A new row starts with kind Plik and an empty name until castToConfig assigns the saved
        /// values.
        /// </summary>
        private Map4TransStrefa.StrefaTyp LstrefaTyp = Map4TransStrefa.StrefaTyp.Plik;

        public StrefaPlikEnova(Soneta.Business.Session session) { this.session = session; }

        public Soneta.Business.Session Session
        {
            get
            {
                return this.session;
            }
        }
        public Soneta.Kalend.DefinicjaStrefy DefinicjaStrefy
        {
            get
            {
                return this.LdefinicjaStrefy;
            }
            set
            {
                this.LdefinicjaStrefy = value;
                this.session.InvokeChanged();
            }
        }
        public string Nazwa
        {
            get
            {
                return this.Lnazwa;
            }
            set
            {
                this.Lnazwa = value;
                this.session.InvokeChanged();
            }
        }
        public Map4TransStrefa.StrefaTyp StrefaPlik
        {
            get
            {
                return this.LstrefaTyp;
            }
            set
            {
                this.LstrefaTyp = value;
                this.session.InvokeChanged();
            }
        }

        /// <summary>
        /// Runs after commit. It takes the list from the context with an as-cast, so a different
        /// type arrives as null. The list is saved through configEKCP. A status other than
        /// "Zapisano" is returned as an error box titled "Ustawienia kierowców".
        /// </summary>
        public object OnCommitted(Context cx)
        {
            ArrayStrefaPlikEnova list = configEKCP.getlistfromcx(cx) as ArrayStrefaPlikEnova;
            string zap = configEKCP.ZapiszListeDoXML(list, cx.Session);
            if (zap == "Zapisano")
                return null;
            else
                return new MessageBoxInformation("Ustawienia kierowców") { Text = zap, Type = MessageBoxInformationType.Error };
        }
        /// <summary>
        /// Nothing happens before commit; the save is done in OnCommitted.
        /// </summary>
        public object OnCommitting(Context cx)
        {       
          
            return null;
        }
    }

    /// <summary>
    /// Plain ArrayList subclass; OnCommitted needs the context's list to be this exact type.
    /// </summary>
    public class ArrayStrefaPlikEnova : System.Collections.ArrayList
    {
        public ArrayStrefaPlikEnova() { }
    }

    /// <summary>
    /// Only Nazwa, StrefaGuid and EnumStrefaRodzaj are written. StrefaRodzaj and DefinicjaStrefy
    /// are rebuilt from them.
    /// </summary>
    [DataContract]
    public class StrefaPlikEnova2
    {

        /// <summary>
        /// Fixed at first use from configEKCP.sProductName with the MapStref_JSON suffix, giving
        /// zones a separate file per product name.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapStref_JSON";

        #region [Props]		



        [DataMember(Name = "Nazwa")]
        public string Nazwa { get; set; }

        [DataMember(Name = "StrefaGuid")]
        public string StrefaGuid { get; set; }

        /// <summary>
        /// The zone kind is persisted as the enum's underlying integer, so changing the numeric
        /// values of StrefaTyp members changes what saved files mean. A file without this key loads
        /// it as 0.
        /// </summary>
        [DataMember(Name = "EnumStrefaRodzaj")]
        public int EnumStrefaRodzaj { get; set; } = 0;

        /// <summary>
        /// Not serialized; only its integer copy reaches the file, which is why castToConfig reads
        /// EnumStrefaRodzaj and not this property.
        /// </summary>
        private Map4TransStrefa.StrefaTyp _StrefaRodzaj = Map4TransStrefa.StrefaTyp.Plik;
        public Map4TransStrefa.StrefaTyp StrefaRodzaj {
            get
            {
                return _StrefaRodzaj;
            }
            // Keeps EnumStrefaRodzaj in step with the enum. Assigning EnumStrefaRodzaj directly
            // does not update this property.
            set
            {
                this._StrefaRodzaj = value;
                this.EnumStrefaRodzaj = (int)_StrefaRodzaj;
            }
        }

        private DefinicjaStrefy _DefinicjaStrefy;
        public DefinicjaStrefy DefinicjaStrefy
        {
            get
            {
                return _DefinicjaStrefy;
            }
            // Copies the definition's Guid into StrefaGuid for saving. Assigning null leaves
            // StrefaGuid as it was.
            set
            {
                this._DefinicjaStrefy = value;
                if (this._DefinicjaStrefy != null)
                {
                    this.StrefaGuid = this._DefinicjaStrefy.Guid.ToString();
                }
            }
        }

        #endregion

        #region ZPJ w JSON - ustawienia dodatku EKCP2


        /// <summary>
        /// Returns an empty list when the file cannot be read or is empty; invalid JSON is not
        /// caught here.
        /// </summary>
        public static List<StrefaPlikEnova2> PobierzGrupy(Session session)
        {
            List<StrefaPlikEnova2> res = new List<StrefaPlikEnova2>();
            
            string JSON = PobierzJSON(session);   
            res = DeserializerJSON(JSON);
            
            return res;
        }


        public static List<StrefaPlikEnova> PobierzGrupyConfig(Session session)
        {


            List<StrefaPlikEnova2> res = PobierzGrupy(session);
            return castToConfig(res, session);

        }

        /// <summary>
        /// Status text is "Zapisano" after a successful write and "Błąd zapisu" after a failed one.
        /// </summary>
        public static string ZapiszGrupyConfig(List<StrefaPlikEnova> list, Session session)
        {
            string res = "";            
            List<StrefaPlikEnova2> list2 = castFromConfig(list);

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

        private static  List<StrefaPlikEnova> castToConfig(List<StrefaPlikEnova2> lista, Soneta.Business.Session session)
        {
            List<StrefaPlikEnova> res = new List<StrefaPlikEnova>();
            foreach (StrefaPlikEnova2 t in lista)
            {


                DefinicjaStrefy zl = null;
                // Without a usable Guid, or when parsing or the lookup throws, the zone definition
                // stays null. The row is still added with its name and kind.
                if (!string.IsNullOrEmpty(t.StrefaGuid))
                {
                    try
                    {
                        Guid gs = new Guid(t.StrefaGuid);
                        zl = KalendModule.GetInstance(session).DefinicjeStref[gs];
                    }
                    catch
                    {

                    }
                }
                Map4TransStrefa.StrefaTyp stTyp = Map4TransStrefa.StrefaTyp.Plik;
                try
                {
                    // Restores the kind from the persisted integer, for example a stored 0 becomes
                    // the StrefaTyp member whose value is 0.
                    stTyp = (Map4TransStrefa.StrefaTyp)t.EnumStrefaRodzaj;
                }
                catch
                {
                    
                }
                res.Add(new StrefaPlikEnova(session) { Nazwa = t.Nazwa, DefinicjaStrefy = zl, StrefaPlik = stTyp }); 
            }

            return res;
        }

        private static List<StrefaPlikEnova2> castFromConfig(List<StrefaPlikEnova> list)
        {
            List<StrefaPlikEnova2> res = new List<StrefaPlikEnova2>();
            foreach (StrefaPlikEnova t in list)
            {
                
                // StrefaRodzaj goes through its setter so EnumStrefaRodzaj holds the value that is
                // serialized. DefinicjaStrefy's setter fills StrefaGuid the same way.
                res.Add(new StrefaPlikEnova2() {Nazwa=t.Nazwa, DefinicjaStrefy = t.DefinicjaStrefy, StrefaRodzaj = t.StrefaPlik});
                
            }

            return res;
        }


        #region [Serialize Deserialize] 
        private static List<StrefaPlikEnova2> DeserializerJSON(string JSON)
        {
            List<StrefaPlikEnova2> res = new List<StrefaPlikEnova2>();
            if (string.IsNullOrEmpty(JSON)) return res;
            // Converts the JSON to UTF-16 bytes before the serializer reads it.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<StrefaPlikEnova2>));
                res = (List<StrefaPlikEnova2>)serializer.ReadObject(ms);
            }
            return res;
        }
        private static string SerializeJSON(List<StrefaPlikEnova2> lista)
        {

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<StrefaPlikEnova2>));
            MemoryStream memoryStream = new MemoryStream();
            ser.WriteObject(memoryStream, lista);
            // Rewind is needed; otherwise ReadToEnd starts at the end of the written data and
            // returns an empty string.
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
                    // Target context is the one named "Wszyscy operatorzy"; if none has that name,
                    // null is passed to GetStreamWriter.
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
                // Any exception here becomes false, reported by ZapiszGrupyConfig as "Błąd
                // zapisu".
                return false;
            }
            return true;
        }
        #endregion
    }
}
