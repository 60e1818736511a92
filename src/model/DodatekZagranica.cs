/*
 * Holds one driver's foreign allowance data for a month: identity, a date string and amounts per
 * country.
 */
using System.Collections.Generic;

namespace enova365.pridarex.Kierowcy._dodatek.model
{
    public class DodatekZagranica
    {
        public string Data { get; set; }
        public string Kierowca_Imie { get; set; }
        public string Kierowca_Nazwisko { get; set; }
        public string Kierowca_IdEnova { get; set; }
        public Soneta.Types.YearMonth Miesiac { get; set; }

        public List<ForeignCountryAmount> ListaKraj { get; set; }
    }

    public class ForeignCountryAmount
    {
        public string Country { get; set; }
        public double  Amount { get; set; }
        /// <summary>
        /// The currency code is always PLN; Country plays no part.
        /// </summary>
        public Soneta.Types.Currency GetCurrency()
        {
            Soneta.Types.Currency money = new Soneta.Types.Currency(Amount, "PLN");
            return money;
        }
    }
}
