/*
 * Defines the session-bound, editable entry that pairs a Soneta day definition with a NazwaDniaST
 * text, plus the ArrayDzienPlikEnova list type its commit handler expects. Setters store the value
 * and then call session.InvokeChanged. After a commit, OnCommitted fetches the list from the
 * context through configEKCP and saves it. It returns null on "Zapisano" and an error
 * MessageBoxInformation otherwise.
 */
using System.Runtime.Serialization.Json;

using Soneta.Business;
using Soneta.Business.UI;

namespace enova365.pridarex.Kierowcy._dodatek._config.model
{
    public class DzienPlikEnova : ISessionable, ICommittable
    {
        private Session session;

        private Soneta.Kalend.DefinicjaDnia LdefinicjaDnia;

        private string LnazwaDniaST = "";


        public DzienPlikEnova(Session session)
        {
            this.session = session;
        }

        public Session Session
        {
            get { return session; }
        }
        public Soneta.Kalend.DefinicjaDnia DefinicjaDnia
        {
            get { return LdefinicjaDnia; }
            // Setters need a non-null session, because InvokeChanged is called on it after each
            // assignment.
            set { LdefinicjaDnia = value; session.InvokeChanged(); }
        }

        public string NazwaDniaST
        {
            get { return LnazwaDniaST; }
            set { LnazwaDniaST = value; session.InvokeChanged(); }
        }

        #region ICommittable & IPersist Members

        /// <summary>
        /// After commit, the whole day list is gathered from the context and written back to
        /// storage. A failed save is returned as an error message.
        /// </summary>
        public object OnCommitted(Context cx)
        {
            ArrayDzienPlikEnova array = configEKCP.getlistfromcxDzien(cx) as ArrayDzienPlikEnova;
            string wynikZapisu = configEKCP.ZapiszListeDoXMLDzien(array, cx.Session);
            if (wynikZapisu == "Zapisano") { return null; }
            else { return new MessageBoxInformation("Ustawienia kierowców") { Text = wynikZapisu, Type = MessageBoxInformationType.Error }; }
        }

        public object OnCommitting(Context cx)
        {
            return null;
        }

        #endregion
    }
    public class ArrayDzienPlikEnova : System.Collections.ArrayList
    {
        public ArrayDzienPlikEnova()
        {
        }
    }
}
