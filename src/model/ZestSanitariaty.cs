/*
 * Holds the rows of a CSV file of sanitary costs, and groups of those rows per employee and month.
 * A group totals its rows' PLN amounts as a Currency in PLN.
 */
using System.Collections.Generic;
using System.Linq;
using Soneta.Types;

namespace PriveTec.Kierowcy._dodatek.model
{
    /// <summary>
    /// Jeden wiersz pliku CSV kosztów sanitariatów.
    /// </summary>
    public class ZestSanitariaty
    {
        public string Identyfikator { get; set; }
        public string Kierowca { get; set; }
        public string NumerDelegacji { get; set; }
        public string KrajDocelowy { get; set; }
        public Date Data { get; set; }
        public string Nazwa { get; set; }
        public double Kwota { get; set; }
        public string Waluta { get; set; }
        public double KursWaluty { get; set; }
        public Date DataKursu { get; set; }
        public string Tabela { get; set; }
        public double KwotaPLN { get; set; }

        /// <summary>
        /// The month is derived from Data on each read, so it always follows the current date.
        /// </summary>
        public YearMonth Miesiac
        {
            get { return new YearMonth(Data); }
        }
    }

    /// <summary>
    /// Wiersze jednego pracownika z jednego miesiąca.
    /// </summary>
    public class ZestSanitariatyGrupuj
    {
        public string Identyfikator { get; set; }
        public string Kierowca { get; set; }
        public YearMonth Miesiac { get; set; }
        /// <summary>
        /// The list starts empty, so rows can be added without a null check.
        /// </summary>
        public List<ZestSanitariaty> Pozycje { get; set; } = new List<ZestSanitariaty>();

        public Currency KwotaPLNCur
        {
            // The total adds up each row's KwotaPLN as stored and does not recompute Kwota times
            // KursWaluty. For example, rows of 10.50 and 4.25 give 14.75 PLN, and an empty group
            // gives 0 PLN.
            get { return new Currency(Pozycje.Sum(p => p.KwotaPLN), "PLN"); }
        }
    }
}
