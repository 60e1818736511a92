/*
 * Keeps a table that maps country codes from the allowance file to enova's business-trip country
 * codes, both as rows edited on a settings page and as a JSON file in the database's storage.
 * MapowanieKrajEnova2 turns the stored JSON into editable rows bound to a session, and turns
 * edited rows back into JSON; each way it copies just the two codes. When an edited row is
 * committed, the whole list taken from the context is saved through configEKCP. Any result other
 * than "Zapisano" becomes an error box.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Soneta.Business;
using Soneta.Business.UI;
using enova365.pridarex.Kierowcy._dodatek._config;

namespace PriveTec.Kierowcy._dodatek._config.model
{
    /// <summary>
    /// Edytowany wiersz mapowania kraju: kod kraju z pliku diet (KrajSymbolZrodl) na kod kraju
    /// delegacji w enova (KrajSymbolDoc).
    /// </summary>
    public class MapowanieKrajEnova : ISessionable, ICommittable
    {
        private Session session;
        /// <summary>
        /// Both codes start as empty strings, so a new row shows blanks rather than null.
        /// </summary>
        private string LKrajSymbolZrodl = "";
        private string LKrajSymbolDoc = "";

        public MapowanieKrajEnova(Session session)
        {
            this.session = session;
        }

        public Session Session
        {
            get { return session; }
        }

        public string KrajSymbolZrodl
        {
            get { return LKrajSymbolZrodl; }
            // Every assignment notifies the session of an edit, including the ones made by the
            // object initializer in PobierzGrupyConfig.
            set { LKrajSymbolZrodl = value; session.InvokeChanged(); }
        }

        public string KrajSymbolDoc
        {
            get { return LKrajSymbolDoc; }
            set { LKrajSymbolDoc = value; session.InvokeChanged(); }
        }

        /// <summary>
        /// Po zatwierdzeniu zapisuje całą listę strony ustawień pobraną z kontekstu.
        /// </summary>
        public object OnCommitted(Context cx)
        {
            // The list is cast with "as", so when the context holds no ArrayMapowanieKrajEnova the
            // save call receives null.
            string zap = configEKCP.ZapiszListeDoXMLKraj(configEKCP.getlistfromcxKraj(cx) as ArrayMapowanieKrajEnova, cx.Session);
            // Only the exact text "Zapisano" counts as success and returns null. Any other
            // returned text is shown to the user as the error message.
            return zap == "Zapisano" ? null : new MessageBoxInformation("Ustawienia kierowców") { Text = zap, Type = MessageBoxInformationType.Error };
        }

        public object OnCommitting(Context cx)
        {
            // Returning null lets the commit go ahead without any check.
            return null;
        }
    }

    public class ArrayMapowanieKrajEnova : System.Collections.ArrayList
    {
        public ArrayMapowanieKrajEnova()
        {
        }
    }

    [DataContract]
    public class MapowanieKrajEnova2
    {
        /// <summary>
        /// The path is built once, when the type is first used. Reading and saving share it, so the
        /// list saved last is the one loaded next.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapKraj_JSON";

        [DataMember(Name = "KrajSymbolZrodl")]
        public string KrajSymbolZrodl { get; set; }

        [DataMember(Name = "KrajSymbolDoc")]
        public string KrajSymbolDoc { get; set; }

        public static List<MapowanieKrajEnova> PobierzGrupyConfig(Session session)
        {
            List<MapowanieKrajEnova> res = new List<MapowanieKrajEnova>();
            // Each JSON element becomes one row bound to the given session, in the file's order.
            foreach (MapowanieKrajEnova2 t in configEKCP.DeserializerJSON<MapowanieKrajEnova2>(configEKCP.PobierzJSON(session, sciezkaDoPlikuMapowania)))
            {
                res.Add(new MapowanieKrajEnova(session) { KrajSymbolZrodl = t.KrajSymbolZrodl, KrajSymbolDoc = t.KrajSymbolDoc });
            }
            return res;
        }

        public static string ZapiszGrupyConfig(List<MapowanieKrajEnova> list, Session session)
        {
            List<MapowanieKrajEnova2> list2 = new List<MapowanieKrajEnova2>();
            foreach (MapowanieKrajEnova t in list)
            {
                list2.Add(new MapowanieKrajEnova2() { KrajSymbolZrodl = t.KrajSymbolZrodl, KrajSymbolDoc = t.KrajSymbolDoc });
            }
            // ZapiszJSON's result is turned into "Zapisano" or "Błąd zapisu", the texts that
            // OnCommitted compares against.
            bool zap = configEKCP.ZapiszJSON(session, sciezkaDoPlikuMapowania, configEKCP.SerializeJSON(list2));
            return zap ? "Zapisano" : "Błąd zapisu";
        }
    }
}
