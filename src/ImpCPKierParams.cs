/*
 * Holds the choices made in the driver working-time import dialog: a required main file path and
 * three optional extra file paths. Each path setter tells the session that the object changed. The
 * three Visibility methods share one UstawieniaEnova, which is built from the session on the first
 * call, and each returns one flag from it. The GetList methods return file-dialog settings, and
 * the filter for the main file depends on the static Tools.rozszerzeniePlik, which the import sets
 * before this object is created.
 */
using Soneta.Business;
using Soneta.Business.UI;

namespace enova365.pridarex.Kierowcy._dodatek
{
    public class ImpCPKierParams : ContextBase
    {
        private string _plik;
        private string _plikNalZagr;
        private string _plikDiety;
        private string _plikSanitariaty;
        /// <summary>
        /// Stays null until a Visibility method first runs, then the other two reuse it, so the
        /// settings are read once per parameter instance.
        /// </summary>
        private _dodatek._config.UstawieniaEnova _ustawieniaEnova = null;

        public Tools.Kodowanie KodowaniePliku { get; private set; } = Tools.Kodowanie.windows1250;

        public ImpCPKierParams(Context context)
                        : base(context)
        {

        }

        #region [Plik diet]
        [Caption("Import diet")]
        public string PlikDiety
        {
            get { return _plikDiety; }
            set
            {
                _plikDiety = value;
                Context.Session.InvokeChanged();
            }
        }

        /// <summary>
        /// Tells whether the diet file can be chosen, taken from the WczytajDiety setting.
        /// </summary>
        public bool PlikDietyVisibility()
        {
            if (_ustawieniaEnova == null)
            {
                _ustawieniaEnova = new _dodatek._config.UstawieniaEnova(this.Session);
            }
            return _ustawieniaEnova.WczytajDiety;
        }

        public NamedStream ns_PlikDiety { set; get; }
        /// <summary>
        /// Gives the same filter as the main file, so it follows whatever Tools.rozszerzeniePlik
        /// holds at the time.
        /// </summary>
        public object GetListPlikDiety() => GetListPlik();
        #endregion

        #region [Plik należności zagranicznych]
        [Caption("Należność Zagraniczna")]
        public string PlikNalZagr
        {
            get { return _plikNalZagr; }
            set
            {
                _plikNalZagr = value;
                Context.Session.InvokeChanged();
            }
        }

        public bool PlikNalZagrVisibility()
        {
            if (_ustawieniaEnova == null)
            {
                _ustawieniaEnova = new _dodatek._config.UstawieniaEnova(this.Session);
            }
            return _ustawieniaEnova.WczytajDodatki;
        }

        public NamedStream ns_PlikNalZagr { set; get; }
        public object GetListPlikNalZagr() => GetListPlik();
        #endregion

        #region [Plik sanitariatow]
        [Caption("Sanitariaty")]
        public string PlikSanitariaty
        {
            get { return _plikSanitariaty; }
            set
            {
                _plikSanitariaty = value;
                Context.Session.InvokeChanged();
            }
        }

        public bool PlikSanitariatyVisibility()
        {
            if (_ustawieniaEnova == null)
            {
                _ustawieniaEnova = new _dodatek._config.UstawieniaEnova(this.Session);
            }
            return _ustawieniaEnova.WczytajSanitariaty;
        }

        public NamedStream ns_PlikSanitariaty { set; get; }
        /// <summary>
        /// Unlike the other two extra files, this one always offers the CSV filter, whatever
        /// Tools.rozszerzeniePlik holds.
        /// </summary>
        public object GetListPlikSanitariaty() => new FileDialogInfo { Title = "Wybierz plik", Filter = "Pliki csv (*.csv)|*.csv" };
        #endregion

        [Caption("Plik"), Required]
        public string Plik
        {
            get { return _plik; }
            set
            {
                _plik = value;
                Context.Session.InvokeChanged();
            }
        }

        public NamedStream ns_Plik { set; get; }
        public object GetListPlik()
        {
            // Any value other than csv falls through to the XML filter.
            if (Tools.rozszerzeniePlik == Tools.RozszerzeniePlik.csv)
            {
                return new FileDialogInfo { Title = "Wybierz plik", Filter = "Pliki csv (*.csv)|*.csv" };
            }
            else
            {
                return new FileDialogInfo { Title = "Wybierz plik", Filter = "Pliki xml (*.xml)|*.xml" };
            }
        }
    }
}
