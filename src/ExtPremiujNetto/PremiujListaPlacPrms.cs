using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using enova365.pridarex.Kierowcy._dodatek._config;

namespace PriveTec.Kierowcy._dodatek.ExtPremiujNetto
{
    /// <summary>
    /// Parametry importu premii z arkusza. Plik to ścieżka lokalna; w enova365 (web) plik przychodzi
    /// jako Data (PlikMulti to jego nazwa).
    /// </summary>
    public class PremiujListaPlacPrms : ContextBase
    {
        private string _plik;

        public PremiujListaPlacPrms(Context context) : base(context)
        {
        }

        [Caption("Plik")]
        public string Plik
        {
            get { return _plik; }
            set
            {
                _plik = value;
                Context.Session.InvokeChanged();
            }
        }

        public object GetListPlik()
        {
            return new FileDialogInfo { Title = "Wybierz plik", Filter = "Pliki Excel (*.xls;*.xlsx)|*.xls;*.xlsx" };
        }

        [Caption("Plik")]
        public string PlikMulti { get; set; }

        public NamedStream Data { get; set; }

        /// <summary>
        /// Premiuj od netto, gdy nie wybrano inaczej.
        /// </summary>
        [Caption("Premiuj od")]
        public ToolsConfig.RodzajPremiowania RodzajPrem { get; set; } = ToolsConfig.RodzajPremiowania.odNetto;

        public string GetFileName()
        {
            if (BusApplication.Instance.Is365)
            {
                return Data != null ? Data.FileName : PlikMulti;
            }
            return Plik;
        }
    }
}
