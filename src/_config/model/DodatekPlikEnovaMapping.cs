/*
 * Holds one editable mapping row together with the record form in which it is stored. Rows live in
 * an ArrayDodatekPlikEnovaMapping that the settings page puts in the context. Committing any row
 * saves the whole list through configEKCP, which calls ZapiszGrupyConfig to turn the rows into
 * name-based records and write them as JSON. PobierzGrupyConfig does the reverse, looking each
 * element definition up by name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Soneta.Business;
using Soneta.Business.UI;
using enova365.pridarex.Kierowcy._dodatek._config;

namespace PriveTec.Kierowcy._dodatek._config.model
{
    /// <summary>
    /// Edytowany wiersz mapowania dodatku z pliku (np. "Sanitariaty") na definicję elementu płacowego.
    /// </summary>
    public class DodatekPlikEnovaMapping : ISessionable, ICommittable
    {
        private Session session;
        /// <summary>
        /// A new row starts with an empty Supertacho, no element and Uzywaj set to true.
        /// </summary>
        private Soneta.Place.DefinicjaElementu LDefinicjaElementu;
        private string LSupertacho = "";
        private bool LUzywaj = true;

        public DodatekPlikEnovaMapping(Session session)
        {
            this.session = session;
        }

        public Session Session
        {
            get { return session; }
        }

        public string Supertacho
        {
            get { return LSupertacho; }
            // Each setter signals the session so the edit counts as a change. Loading rows through
            // the object initializer in PobierzGrupyConfig calls these setters too.
            set { LSupertacho = value; session.InvokeChanged(); }
        }

        public Soneta.Place.DefinicjaElementu DefinicjaElementu
        {
            get { return LDefinicjaElementu; }
            set { LDefinicjaElementu = value; session.InvokeChanged(); }
        }

        public bool Uzywaj
        {
            get { return LUzywaj; }
            set { LUzywaj = value; session.InvokeChanged(); }
        }

        /// <summary>
        /// Po zatwierdzeniu zapisuje całą listę strony ustawień pobraną z kontekstu.
        /// </summary>
        public object OnCommitted(Context cx)
        {
            // The whole list is taken from the context, not just this row, so committing one row
            // writes every row. If the list is absent, the save returns "Błąd zapisu".
            string zap = configEKCP.ZapiszListeDoXMLDodatekMapping(configEKCP.getlistfromcxDodatekMapping(cx) as ArrayDodatekPlikEnovaMapping, cx.Session);
            // Only the exact text "Zapisano" counts as success and shows nothing. Any other text,
            // such as "Błąd zapisu", is shown in an error box titled "Ustawienia kierowców".
            return zap == "Zapisano" ? null : new MessageBoxInformation("Ustawienia kierowców") { Text = zap, Type = MessageBoxInformationType.Error };
        }

        /// <summary>
        /// Nothing is checked before commit, so every commit proceeds to OnCommitted.
        /// </summary>
        public object OnCommitting(Context cx)
        {
            return null;
        }
    }

    /// <summary>
    /// A distinct type, so the context can hold this table apart from the other mapping lists.
    /// </summary>
    public class ArrayDodatekPlikEnovaMapping : System.Collections.ArrayList
    {
        public ArrayDodatekPlikEnovaMapping()
        {
        }
    }

    /// <summary>
    /// Postać zapisywana: definicja elementu po nazwie, jak w DodatekPlikEnova2.
    /// </summary>
    [DataContract]
    public class DodatekPlikEnovaMapping2
    {
        /// <summary>
        /// A separate file from the settings list, under the same prefix and product name.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapDodatekMapping_JSON";

        [DataMember(Name = "Supertacho")]
        public string Supertacho { get; set; }

        [DataMember(Name = "DefinicjaElementuNazwa")]
        public string DefinicjaElementuNazwa { get; set; }

        [DataMember(Name = "Uzywaj")]
        public bool Uzywaj { get; set; }

        public static List<DodatekPlikEnovaMapping> PobierzGrupyConfig(Session session)
        {
            List<DodatekPlikEnovaMapping> res = new List<DodatekPlikEnovaMapping>();
            foreach (DodatekPlikEnovaMapping2 t in configEKCP.DeserializerJSON<DodatekPlikEnovaMapping2>(configEKCP.PobierzJSON(session, sciezkaDoPlikuMapowania)))
            {
                Soneta.Place.DefinicjaElementu def = null;
                // An empty or missing name leaves the element null, so a row saved without an
                // element loads back without one.
                if (!string.IsNullOrEmpty(t.DefinicjaElementuNazwa))
                {
                    // The definition is looked up by its name in the payroll element definitions
                    // each time the table is loaded.
                    def = Soneta.Kadry.KadryModule.GetInstance(session).Place.DefElementow.WgNazwy[t.DefinicjaElementuNazwa];
                }
                res.Add(new DodatekPlikEnovaMapping(session) { Supertacho = t.Supertacho, DefinicjaElementu = def, Uzywaj = t.Uzywaj });
            }
            return res;
        }

        public static string ZapiszGrupyConfig(List<DodatekPlikEnovaMapping> list, Session session)
        {
            List<DodatekPlikEnovaMapping2> list2 = new List<DodatekPlikEnovaMapping2>();
            foreach (DodatekPlikEnovaMapping t in list)
            {
                // The ?. operator stores a null name for a row with no element instead of
                // throwing.
                list2.Add(new DodatekPlikEnovaMapping2() { Supertacho = t.Supertacho, DefinicjaElementuNazwa = t.DefinicjaElementu?.Nazwa, Uzywaj = t.Uzywaj });
            }
            bool zap = configEKCP.ZapiszJSON(session, sciezkaDoPlikuMapowania, configEKCP.SerializeJSON(list2));
            // These two exact strings are what OnCommitted compares against, so changing
            // "Zapisano" would make every save show as an error.
            return zap ? "Zapisano" : "Błąd zapisu";
        }
    }
}
