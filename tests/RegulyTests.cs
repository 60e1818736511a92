/*
 * Pins down helper rules one case at a time against fixed inputs. Parsing and splitting helpers
 * are called directly, and the holiday search is called by name on a fresh importer. A month is
 * built from header, day-type and zone lines, and the same lines are read as an April and as a
 * March month to show the day count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Soneta.Business;
using Soneta.Types;
using enova365.pridarex.Kierowcy._dodatek;
using enova365.pridarex.Kierowcy._dodatek.model;
using enova365.pridarex.Kierowcy._dodatek.model.other;
using Xunit;

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// The rules both imports rest on: text conversions, splitting a file into drivers, zone names, the
    /// month of days, holiday runs of the CSV import and reading an XML file in its declared encoding.
    /// </summary>
    public class RegulyTests
    {
        [Fact]
        public void KonwersjaTekstuNaDateCzasLiczbeIMiesiac()
        {
            // Only zero-padded year-month-day parses, and an unpadded date yields Date.Empty
            // rather than an exception.
            Assert.Equal(new Date(2024, 3, 5), Tools.Konwersja.GetDateWithString("2024-03-05"));
            Assert.Equal(Date.Empty, Tools.Konwersja.GetDateWithString("2024-3-5"));

            // Seconds are dropped, "-" gives Time.Empty, and a value with no colon gives
            // Time.Zero.
            Assert.Equal(new Time(8, 30), Tools.Konwersja.GetTimeString("8:30"));
            Assert.Equal(new Time(8, 30), Tools.Konwersja.GetTimeString("8:30:15"));
            Assert.Equal(Time.Empty, Tools.Konwersja.GetTimeString("-"));
            Assert.Equal(Time.Zero, Tools.Konwersja.GetTimeString("8"));

            // A non-breaking space as thousands separator and a decimal comma are both accepted.
            Assert.Equal(1234.5, Tools.Konwersja.ParseToDouble("1\u00A0234,5"));
            // Text that does not parse throws, and the message holds the input in parentheses.
            Assert.Contains("(1h)", Assert.Throws<ApplicationException>(() => Tools.Konwersja.ParseToDouble("1h")).Message);

            Assert.Equal(new YearMonth(2024, 3), Tools.Konwersja.GetYearMonthString("03-2024"));
            // A format other than month-year gives January 1900 instead of throwing.
            Assert.Equal(new YearMonth(1900, 1), Tools.Konwersja.GetYearMonthString("2024/03"));
        }

        [Fact]
        public void PlikDzieliSieNaKierowcowAStrefyNiosaPrzedrostekPrzezDodatki()
        {
            // A line starting with "Kierowca" in any letter case opens a new driver. Lines before
            // the first such line are dropped. The first word of the name field is the surname and
            // the rest are given names.
            var linie = new List<string> { "Eksport", "Kierowca;Kowalski Jan;12;Firma X", "a", "KIEROWCA;Nowak Anna Maria;13;Firma Y", "b", "c" };
            List<KierowcaCP> kierowcy = Tools.PodzielPlikNaKierowcow(linie);

            Assert.Equal(new[] { new[] { linie[1], "a" }, new[] { linie[3], "b", "c" } }, kierowcy.Select(k => k.LiniePliku.ToArray()));
            Assert.Equal(new[] { ("Kowalski", "Jan", "Firma X"), ("Nowak", "Anna Maria", "Firma Y") },
                kierowcy.Select(k => (k.Kierowca_Nazwisko, k.Kierowca_Imie, k.Firma)));

            string poprzednia = "";
            // poprzednia carries state from one call to the next. A Dodatki zone after a
            // Nadgodziny zone gets that name as a prefix, while Noc clears it.
            var nazwy = new[] { "Nadgodziny dobowe", "Dodatki 50%", "Dodatki 100%", "Noc", "Dodatki 50%", "Nadgodziny oddane", "Dodatki 100%" }
                .Select(n => Tools.OdczytajNazweStrefy(ref poprzednia, new KalDzienStrefa(n, "1:00"))).ToList();
            Assert.Equal(new[] { "Nadgodziny dobowe", "Nadgodziny dobowe.Dodatki 50%", "Nadgodziny dobowe.Dodatki 100%", "Noc", "Dodatki 50%",
                "Nadgodziny oddane", "Nadgodziny oddane.Dodatki 100%" }, nazwy);
        }

        [Fact]
        public void MiesiacCzytaTyleDniIleMaIPomijaPusteStrefy()
        {
            var linie = new List<string>
            {
                "Dzień;" + string.Join(";", Enumerable.Range(1, 31)) + ";Razem",
                "Typ dnia;" + string.Join(";", Enumerable.Repeat("P", 31)) + ";",
                "Suma pracy;-;;" + string.Join(";", Enumerable.Repeat("8:00", 29)) + ";232:00",
            };

            // April has 30 days, so day 31 stays blank: empty date, null type, no zones.
            KalendarzMiesiac kwiecien = new KalendarzMiesiac("2024-04-01", linie);
            Assert.Equal(30, kwiecien.IleDniMiesiac);
            Assert.Equal((new Date(2024, 4, 30), "P", 1), (kwiecien.kd30.Data, kwiecien.kd30.TypDnia, kwiecien.kd30.listaStref.Count));
            Assert.Equal((Date.Empty, null, 0), (kwiecien.kd31.Data, kwiecien.kd31.TypDnia, kwiecien.kd31.listaStref.Count));

            KalendarzMiesiac marzec = new KalendarzMiesiac("2024-03-01", linie);
            Assert.Equal(31, marzec.IleDniMiesiac);
            Assert.Equal((new Date(2024, 3, 31), "31", "8:00"), (marzec.kd31.Data, marzec.kd31.Dzien, marzec.kd31.listaStref.Single().Value));
            Assert.Empty(marzec.kd01.listaStref);
            Assert.Empty(marzec.kd02.listaStref);
            Assert.Equal("232:00", marzec.Razem.listaStref.Single().Value);
        }

        [Fact]
        public void UrlopCsvKonczyInnyZnanyTypDniaLubKoniecMiesiaca()
        {
            string[] typy = new string[31];
            foreach (var (dzien, typ) in new[] { (3, "U"), (4, "U"), (5, "?"), (6, "U"), (7, "P"), (10, "Uz"), (11, "W"), (30, "U"), (31, "U") })
                typy[dzien - 1] = typ;
            // The null entries become empty cells. "?" on day 5 does not break the 3–6 run, P on
            // day 7 ends it, W ends the Uz day, and the month end closes 30–31.
            var linie = new List<string> { "Dzień" + new string(';', 32), "Typ dnia;" + string.Join(";", typy) + ";" };

            var okresy = (List<KalDzienUrlop>)Gospodarz.Wywolaj(new ImportCzasPracyKierowcy(), "WyszukajOkresyUrlopu", new KalendarzMiesiac("2024-03-01", linie));

            Assert.Equal(new[] { (new Date(2024, 3, 3), new Date(2024, 3, 6)), (new Date(2024, 3, 10), new Date(2024, 3, 10)),
                (new Date(2024, 3, 30), new Date(2024, 3, 31)) },
                okresy.Select(o => (o.Start, o.Stop)));
        }

        [Fact]
        public void XmlWindows1250CzytaPolskieLitery()
        {
            // The bytes are encoded in windows-1250, so the Polish letters survive only if the
            // reader uses the declared encoding.
            byte[] bajty = Encoding.GetEncoding("windows-1250").GetBytes(
                "<?xml version=\"1.0\" encoding=\"windows-1250\"?><timesheets><timesheet driverSurname=\"Żółć\">Gęślą jaźń</timesheet></timesheets>");

            XmlDocument xml = Tools.WczytajPlikDoXml(new NamedStream("cp.xml", bajty));

            Assert.Equal("Żółć", xml.DocumentElement.FirstChild.Attributes["driverSurname"].Value);
            Assert.Equal("Gęślą jaźń", xml.DocumentElement.InnerText);
        }
    }
}
