/*
 * Keeps a list of DodatekPlikEnova entries, each pairing a payroll element definition with a
 * KrajDodatekST text and a Uzywaj flag. The list is stored as a JSON file in the login's storage.
 * DodatekPlikEnova is the session-bound, editable entry, and ArrayDodatekPlikEnova is the list
 * type its commit handler expects from the context. DodatekPlikEnova2 is the serialised form.
 * PobierzGrupyConfig reads the file, deserialises it and resolves each stored definition name back
 * to a definition. ZapiszGrupyConfig does the reverse and reports "Zapisano" or "Błąd zapisu".
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;

using Soneta.Business;
using Soneta.Business.UI;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace enova365.pridarex.Kierowcy._dodatek._config.model
{
    public class DodatekPlikEnova : ISessionable, ICommittable
    {

        private Session session;

        private Soneta.Place.DefinicjaElementu LDefinicjaElementu;

        private string LKrajDodatekST = "";

        /// <summary>
        /// New entries start enabled, and a new text starts empty rather than null.
        /// </summary>
        private bool LUzywaj = true;
        
        public DodatekPlikEnova(Session session)
        {
            this.session = session;
        }

        public Session Session
        {
            get { return session; }
        }

        public Soneta.Place.DefinicjaElementu DefinicjaElementu
        {
            get { return LDefinicjaElementu; }
            // Each setter stores the value and then calls session.InvokeChanged, so an entry built
            // with a null session throws on its first property assignment, including assignments
            // made in object initializers.
            set { LDefinicjaElementu = value; session.InvokeChanged(); }
        }

        public string KrajDodatekST
        {
            get { return LKrajDodatekST; }
            set { LKrajDodatekST = value; session.InvokeChanged(); }
        }

        public bool Uzywaj
        {
            get { return LUzywaj; }
            set { LUzywaj = value; session.InvokeChanged(); }
        }

        #region ICommittable & IPersist Members

        /// <summary>
        /// After commit, the whole list is gathered from the context and written back to storage.
        /// A failed save is returned as an error message.
        /// </summary>
        public object OnCommitted(Context cx)
        {
            // The as cast gives null when the object returned from the context is not an
            // ArrayDodatekPlikEnova.
            ArrayDodatekPlikEnova array = configEKCP.getlistfromcxDodatek(cx) as ArrayDodatekPlikEnova;
            string wynikZapisu = configEKCP.ZapiszListeDoXMLDodatek(array, cx.Session);
            // Only the exact string "Zapisano" counts as success; any other returned text becomes
            // the Text of an error MessageBoxInformation.
            if (wynikZapisu == "Zapisano") { return null; }
            else { return new MessageBoxInformation("Ustawienia kierowców") { Text = wynikZapisu, Type = MessageBoxInformationType.Error }; }
        }

        public object OnCommitting(Context cx)
        {
            return null;
        }

        #endregion

    }
    public class ArrayDodatekPlikEnova : System.Collections.ArrayList
    {

        public ArrayDodatekPlikEnova()
        {
        }
    }

    [DataContract]
    public class DodatekPlikEnova2
    {
        private Soneta.Place.DefinicjaElementu _DefinicjaElementu;

        /// <summary>
        /// These Name values are the JSON keys in the stored file, including the spelling
        /// DefinicjaElemetuNazwa, so changing them stops existing files from mapping onto these
        /// properties.
        /// </summary>
        [DataMember(Name = "KrajDodatekST", EmitDefaultValue = true)]
        public string KrajDodatekST { get; set; }

        [DataMember(Name = "DefinicjaElemetuNazwa", EmitDefaultValue = true)]
        public string DefinicjaElemetuNazwa { get; set; }

        [DataMember(Name = "Uzywaj", EmitDefaultValue = true)]
        public bool Uzywaj { get; set; }

        /// <summary>
        /// Relative storage path, built once from configEKCP.sProductName when the type is first
        /// used; PobierzJSON and ZapiszJSON both use it.
        /// </summary>
        private static string sciezkaDoPlikuMapowania = "ustawieniaPRIDAREX/" + configEKCP.sProductName + "MapDodatek_JSON";

        public Soneta.Place.DefinicjaElementu DefinicjaElementu
        {
            get { return _DefinicjaElementu; }
            set
            {
                _DefinicjaElementu = value;
                // Assigning null leaves the previously stored name in place; only a non-null
                // definition overwrites DefinicjaElemetuNazwa.
                if (_DefinicjaElementu != null) { DefinicjaElemetuNazwa = _DefinicjaElementu.Nazwa; }
            }
        }

        /// <summary>
        /// Metoda pobiera listę mapowań dodatków z pliku wersji 2.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static List<DodatekPlikEnova2> PobierzGrupy(Session session)
        {
            List<DodatekPlikEnova2> lista = new List<DodatekPlikEnova2>();

            string JSONz_Pliku = PobierzJSON(session);
            lista = DeserializerJSON(JSONz_Pliku);

            return lista;
        }

        /// <summary>
        /// [Metoda nowa w obsłudze XML]
        /// Metoda pobiera listę mapowań dodatków z pliku wersji 2. na listę do użytku wersji 1.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static List<DodatekPlikEnova> PobierzGrupyConfig(Session session)
        {
            List<DodatekPlikEnova2> lista = PobierzGrupy(session);
            return castToConfig(lista, session);
        }

        /// <summary>
        /// Zapisuje mapowania dodatków do pliku.
        /// </summary>
        /// <param name="list">Lista mapowań do zapisu</param>
        /// <returns>Przypisuje wartość "Zapisano" lub "Błąd zapisu"</returns>
        /// 
        public static string ZapiszGrupyConfig(List<DodatekPlikEnova> list, Session session)
        {
            string result = "";
            List<DodatekPlikEnova2> lista = castFromConfig(list);
            string JSON = SerializeJSON(lista);
            bool b = ZapiszJSON(session, JSON);
            // These two literals are the only results; OnCommitted-style callers test for the
            // exact text "Zapisano".
            if (b) { result = "Zapisano"; } else { result = "Błąd zapisu"; }
            return result;
        }

        /// <summary>
        /// Konwertuje listę mapowań dodatków wersji 2. na wersję 1.
        /// </summary>
        /// <returns>Lista mapowań wersji 1</returns>
        /// 
        private static List<DodatekPlikEnova> castToConfig(List<DodatekPlikEnova2> lista, Session session)
        {
            List<DodatekPlikEnova> result = new List<DodatekPlikEnova>();
            foreach (DodatekPlikEnova2 gp in lista)
            {
                Soneta.Place.DefinicjaElementu definicja = null;
                // Entries with no stored name, or whose lookup throws, are still added with a null
                // definition, so the list keeps its length and order. On the next save such
                // entries are written without a name, because castFromConfig copies a name only
                // from a non-null definition.
                if (!string.IsNullOrEmpty(gp.DefinicjaElemetuNazwa))
                {
                    try
                    {
                        definicja = Soneta.Kadry.KadryModule.GetInstance(session).Place.DefElementow.WgNazwy[gp.DefinicjaElemetuNazwa];
                    }
                    catch { }
                }

                result.Add(new DodatekPlikEnova(session) { DefinicjaElementu = definicja, KrajDodatekST = gp.KrajDodatekST, Uzywaj = gp.Uzywaj });
            }

            return result;
        }

        private static List<DodatekPlikEnova2> castFromConfig(List<DodatekPlikEnova> list)
        {
            List<DodatekPlikEnova2> result = new List<DodatekPlikEnova2>();
            foreach (DodatekPlikEnova gp in list)
            {
                result.Add(new DodatekPlikEnova2() { DefinicjaElementu = gp.DefinicjaElementu, KrajDodatekST = gp.KrajDodatekST, Uzywaj = gp.Uzywaj });
            }

            return result;
        }

        /// <summary>
        /// Metoda odczytuje listę mapowań dodatków z obiektu JSON. 
        /// </summary>
        /// <param name="JSON">Obiekt JSON</param>
        /// <returns>Zwraca listę mapowań wersji 2</returns>
        /// 
        private static List<DodatekPlikEnova2> DeserializerJSON(string JSON)
        {
            List<DodatekPlikEnova2> lista = new List<DodatekPlikEnova2>();

            // An empty string, which PobierzJSON returns when the file cannot be read, gives an
            // empty list.
            if (string.IsNullOrEmpty(JSON))
                return lista;

            // The text is encoded as UTF-16LE bytes, an encoding DataContractJsonSerializer
            // detects when reading. An exception from ReadObject on malformed content is not
            // caught here and reaches callers of PobierzGrupy.
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<DodatekPlikEnova2>));
                lista = (List<DodatekPlikEnova2>)ser.ReadObject(ms);
            }
            return lista;
        }

        /// <summary>
        /// Serializuje listę mapowań dodatków do obiektu JSON.
        /// </summary>
        /// <param name="lista">Lista mapowań wersji 2 do serializacji</param>
        /// <returns>Zwraca ciąg znaków JSON</returns>
        /// 
        private static string SerializeJSON(List<DodatekPlikEnova2> lista)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<DodatekPlikEnova2>));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, lista);
            // The serializer writes UTF-8 bytes; rewinding makes the reader start at the first
            // byte, so it returns the whole JSON text.
            ms.Position = 0;
            StreamReader sr = new StreamReader(ms);
            string result = sr.ReadToEnd();
            sr.Close();
            ms.Close();
            return result;
        }

        /// <summary>
        /// Pobiera plik JSON z lokalizacji na serwerze.
        /// </summary>
        /// <param name="session">Sesja sonety</param>
        /// <returns>Zwraca jeszco niezdeserializowany ciąg znaków JSON</returns>
        /// 
        private static string PobierzJSON(Session session)
        {
            string JSON = "";
            string nazwaPliku = sciezkaDoPlikuMapowania;

            try
            {
                IStorageProvider provider = session.Login.StorageProvider;

                // Any exception, including a missing file, is swallowed, and the method then
                // returns an empty string.
                Stream stream = provider.GetStreamReader(nazwaPliku);
                using (StreamReader sr = new StreamReader(stream))
                {
                    JSON = sr.ReadToEnd();
                }
            }
            catch
            {

            }
            return JSON;
        }

        /// <summary>
        /// Zapisuje plik JSON do odpowiedniej lokalizacji
        /// </summary>
        /// <param name="session">Sesja sonety</param>
        /// <param name="JSON">Dane zawarte w obiekcie JSON</param>
        /// <returns>Zwraca true lub false jeżeli błąd zapisu.</returns>
        /// 
        private static bool ZapiszJSON(Session session, string JSON)
        {
            string nazwaPliku = sciezkaDoPlikuMapowania;
            try
            {
                IStorageProvider provider = session.Login.StorageProvider;
                IEnumerable<IStorageContext> contexts = provider.GetContexts(false);
                IStorageContext destContext = null;
                foreach (IStorageContext context in contexts)
                {
                    // The file is written to the storage context named "Wszyscy operatorzy"; if no
                    // context has that name, destContext stays null and null is passed to
                    // GetStreamWriter.
                    if (context.Name == "Wszyscy operatorzy")
                    {
                        destContext = context;
                        break;
                    }
                }
                Stream stream = provider.GetStreamWriter(nazwaPliku, destContext);
                using (StreamWriter sr = new StreamWriter(stream))
                {
                    sr.Write(JSON);
                }
            }
            catch (Exception)
            {
                // Any exception while finding the context or writing makes the method return
                // false, which ZapiszGrupyConfig turns into "Błąd zapisu".
                return false;
            }
            return true;
        }


    }
}
