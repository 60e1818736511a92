/*
 * Helpers for importing driver working-time files (CSV or XML) and for showing results. Text lines
 * are read with a chosen encoding, and PodzielPlikNaKierowcow then cuts them into per-driver
 * blocks that each fill their own KierowcaCP. XML files are loaded and, depending on the encoding
 * named in their first node, read again. Konwersja turns field text into Time, Date, YearMonth,
 * bool and double values. OdczytajNazweStrefy carries a zone prefix from one call to the next
 * through a ref string, and Enova looks up employees by code, logging any that are missing.
 */
using enova365.pridarex.Kierowcy._dodatek.model;
using enova365.pridarex.Kierowcy._dodatek.model.other;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace enova365.pridarex.Kierowcy._dodatek
{

	public class MsgBox
	{
		/// <summary>
		/// Uses the fixed window title "Import CP Kierowcy" and passes on to the three-argument
		/// overload.
		/// </summary>
		public static MessageBoxInformation Show(string text, MessageBoxInformationType icon)
		{
			return Show("Import CP Kierowcy", text, icon);
		}

		public static MessageBoxInformation Show(string title, string text, MessageBoxInformationType icon)
		{
			// Builds the message whose OK handler returns null.
			return new MessageBoxInformation(title)
			{
				Text = text,
				Type = icon,
				OKHandler = () => null
			};
		}
	}
	public class Tools
	{
		public const string Separator = "--------------------------------------------------------------------------------------------";

		public const string NazwaImportera = "Import CP Kierowcy Pridarex (CSV)...";
		public const string NazwaImporteraXML = "Import CP Kierowcy Pridarex (XML)...";
		public const string NazwaOkna = "Import CP Kierowcy";
		/// <summary>
		/// Static and settable, so every caller in the process shares it; it starts as csv.
		/// </summary>
		public static RozszerzeniePlik rozszerzeniePlik { get; set; } = RozszerzeniePlik.csv;
		public enum RozszerzeniePlik
		{
			csv, xml
		}
			

		public const string NazwaLogu = "Szczegóły Import CP Kierowcy";

		public static Char SeparatorCSV = ';';

		/// <summary>
		/// Expects "HH:mm", for example "07:30" gives Time(7, 30). Text without a colon throws
		/// IndexOutOfRangeException, and a non-numeric part throws from Convert.ToInt16.
		/// </summary>
		public static Time KonwertujCzas(string czas)
		{
			String[] _c = czas.Split(':');
			Time czasWynik = new Time(Convert.ToInt16(_c[0]), Convert.ToInt16(_c[1]));
			return czasWynik;
		}

		/// <summary>
		/// The first slash-separated part is the year and the second the month, for example
		/// "2024/03" gives year 2024, month 3.
		/// </summary>
		public static YearMonth KonwertujData(string dataMiesiac)
		{
			String[] _c = dataMiesiac.Split('/');
			YearMonth miesiacWynik = new YearMonth(Convert.ToInt16(_c[0]), Convert.ToInt16(_c[1]));
			return miesiacWynik;
		}

		public class Konwersja
		{
			/// <summary>
			/// Reads "MM-yyyy": "03-2024" gives the first day of March 2024. Any other number of
			/// dash-separated parts leaves Date.MinValue as the source of the YearMonth.
			/// </summary>
			public static YearMonth GetYearMonthString(string value)
			{
				Date wynik = Date.MinValue;
				String[] _d = value.Split(new Char[] { '-' });
				if (_d.Count() == 2)
				{
					wynik = new Date(int.Parse(_d[1]), int.Parse(_d[0]), 1);

				}
				return new YearMonth(wynik);
			}
			public static Date GetDateWithString(string value)
			{
				DateTime wynik = DateTime.MinValue;
				bool _bool = DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out wynik);
				Date value2 = Date.Empty;
				// A failed TryParseExact leaves wynik at DateTime.MinValue, so invalid text yields
				// Date.Empty.
				if (wynik != DateTime.MinValue)
				{
					value2 = new Date(wynik.Year, wynik.Month, wynik.Day);
				}
				return value2;
			}

			public static Int32 IleDniMiesiac(Date date)
			{
				YearMonth miesiac = new YearMonth(date.Year, date.Month);
				return miesiac.Days;
			}

			public static Time GetTimeString(string value)
			{
				Int32 hours = 0;
				Int32 mins = 0;
				Int32 seconds = 0;
				// Any dash, for example a "-" placeholder, returns Time.Empty before the text is
				// split.
				if (value.Contains("-"))
				{
					return Time.Empty;
				}
				else
				{
					String[] _t = value.Split(':');
					// "08:15" and "08:15:30" both give Time(8, 15). Any other count of
					// colon-separated parts leaves 0:00.
					if (_t.Count() == 2)
					{
						hours = int.Parse(_t[0]);
						mins = int.Parse(_t[1]);
					}
					else if (_t.Count() == 3)
					{
						hours = int.Parse(_t[0]);
						mins = int.Parse(_t[1]);
						seconds = int.Parse(_t[2]);
					}

					return new Time(hours, mins);
				}

			}

			public static bool GetBoolString(string value)
			{
				if (String.IsNullOrEmpty(value)) return false;
				else
				{
					// Comparison ignores case, so only "true", "TRUE" and similar give true. Null,
					// empty and any other text give false.
					var val = value.ToLower();
					if (val == "true")
					{
						return true;
					}
					else
					{
						return false;

					}
				}
			}

			public static double ParseToDouble(string value)
			{
				try
				{
					System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");

					Double wynik = 0.0;
					// Decimal commas become dots, and then non-breaking spaces become commas that
					// en-US reads as group separators. For example "1\xA0234,5" becomes "1,234.5"
					// and parses to 1234.5.
					var bl = value.Replace(",", ".");
					bl = bl.Replace('\xA0', ',');
					bl = bl.Trim();
					wynik = Double.Parse(bl, provider);
					return wynik;
				}
				catch (Exception ex)
				{
					// Any parse error is wrapped so the message names the bad value and the
					// expected type, and the original exception is kept as the inner exception.
					throw ParseFailed(value, typeof(double), ex);
				}
			}

			static Exception ParseFailed(string value, Type dataType, Exception ex)
			{
				return new ApplicationException($"Wartość ({value}) jest niepoprawna dla spodziewanego typu danych {dataType.FullName}.", ex);
			}
		}
		/// <summary>
		/// Returns the lines with their line breaks removed. The encoding must be a key in
		/// KodowanieDict, otherwise the lookup throws KeyNotFoundException.
		/// </summary>
		public static List<string> WczytajPlikDoZmiennej(NamedStream namedStream, Kodowanie kodowanie)
		{

			var encoding = KodowanieDict[kodowanie];

			var fileContent = new List<string>();
			using (var sr = new System.IO.StreamReader(namedStream.GetStream(), encoding))
			{
				var line = "";
				while ((line = sr.ReadLine()) != null)
				{
					fileContent.Add(line);
				}
			}
			return fileContent;
		}


		public static List<string> WczytajPlikDoZmiennej(string pathFile, Kodowanie kodowanie)
		{

			var encoding = KodowanieDict[kodowanie];

			var fileContent = new List<string>();
			using (var sr = new System.IO.StreamReader(pathFile, encoding))
			{
				var line = "";
				while ((line = sr.ReadLine()) != null)
				{
					fileContent.Add(line);
				}
			}
			return fileContent;
		}

		public static XmlDocument WczytajPlikDoXml(NamedStream ns)
		{
			XmlDocument xmlFile = null;
			try
			{
				xmlFile = new XmlDocument();
				// Nie sprawdzaj dokumentów XML pod kątem połączeń z dokumentem sieciowym (zapobieganie błędom w dokumencie XML)
				xmlFile.XmlResolver = null;

				// The first read uses StreamReader's default encoding and serves only to find the
				// declared encoding in the first node.
				string xmlBezInfo = string.Empty;
				using (var stream = new System.IO.StreamReader(ns.GetStream()))
				{
					xmlBezInfo = stream.ReadToEnd();
				}
				xmlFile.LoadXml(xmlBezInfo);
				// FirstChild is the XML declaration when present, and its InnerText holds the
				// version and encoding attributes.
				var wersjaPliku = xmlFile.FirstChild.InnerText;
				wersjaPliku = wersjaPliku.ToLower().Replace(" ", "");
				if (wersjaPliku.Contains("windows-1250"))
				{
					using (var stream = new System.IO.StreamReader(ns.GetStream(), System.Text.Encoding.GetEncoding("Windows-1250")))
					{
						xmlBezInfo = stream.ReadToEnd();
					}
					xmlFile.LoadXml(xmlBezInfo);
				}
				else if (wersjaPliku.Contains("utf-8"))
				{
					using (var stream = new System.IO.StreamReader(ns.GetStream(), System.Text.Encoding.UTF8))
					{
						xmlBezInfo = stream.ReadToEnd();
					}
					xmlFile.LoadXml(xmlBezInfo);
				}
			}
			catch (Exception)
			{
			}
			return xmlFile;
		}

		public enum Kodowanie
		{
			windows1250
		}

		/// <summary>
		/// Holds the only mapping from Kodowanie to Encoding, so each new enum member needs an
		/// entry here.
		/// </summary>
		private static Dictionary<Kodowanie, Encoding> KodowanieDict = new Dictionary<Kodowanie, Encoding>
		{
		{ Kodowanie.windows1250, Encoding.GetEncoding("windows-1250") }
		};
		/// <summary>
		/// Lines before the first KIEROWCA line are ignored. For [header, KIEROWCA A, x, KIEROWCA
		/// B, y] the result is two blocks, [KIEROWCA A, x] and [KIEROWCA B, y].
		/// </summary>
		public static List<KierowcaCP> PodzielPlikNaKierowcow(List<string> LiniePliku)
		{
			var wynik = new List<KierowcaCP>();
			var ileLinii = LiniePliku.Count();
			for (int i = 0; i < ileLinii; i++)
			{
				if (Tools.CzyLiniaKierowca(LiniePliku[i]))
				{
					KierowcaCP newKierowcaCP = new KierowcaCP();
					newKierowcaCP.LiniePliku = new List<string>();
					for (int j = i; j < ileLinii; j++)
					{
						var dalej = OdczytajKolejnaLiniePliku(j, LiniePliku);
						if (Tools.CzyLiniaKierowca(dalej))
						{
							newKierowcaCP.LiniePliku.Add(LiniePliku[j]);
							// Sets i to the last line of the block, so the outer i++ lands on the
							// next KIEROWCA line.
							i = j;
							break;
						}
						else
						{
							newKierowcaCP.LiniePliku.Add(LiniePliku[j]);
						}
					}
					// Each block is complete here, so KierowcaCP parses its own lines.
					newKierowcaCP.UzupelnijDane();
					wynik.Add(newKierowcaCP);
				}
			}

			return wynik;
		}

		private static bool CzyLiniaKierowca(string linia)
		{
			return CzyLiniaZaczynaSieOd(linia, @"KIEROWCA");
		}

		public static bool CzyLiniaZaczynaSieOd(string linia, string OdCzego)
		{
			// Case-insensitive prefix test. A null line throws.
			if (linia.ToUpper().StartsWith(OdCzego.ToUpper())) return true;
			else return false;
		}

		public static string OdczytajKolejnaLiniePliku(int aktualna, List<string> LiniePlik)
		{
			int ileLinii = LiniePlik.Count - 1;
			if (aktualna + 1 > ileLinii)
			{
				// Past the end an empty string is returned, which never counts as a driver line,
				// so the last block runs to the end of the file.
				return "";
			}
			else
				return LiniePlik[aktualna + 1];
		}

		/// <summary>
		/// Zones that follow an overtime zone get its name as a prefix. After "Nadgodziny dobowe",
		/// "Dodatki 50%" becomes "Nadgodziny dobowe.Dodatki 50%", and a later "Dodatki 100%" keeps
		/// that prefix. Any other zone breaks the chain and is returned as it is.
		/// </summary>
		public static string OdczytajNazweStrefy(ref string PoprzedniaStrefaNazwa, KalDzienStrefa kds)
		{
			var nazwaStrefy = kds.Strefa;
			if (nazwaStrefy == "Nadgodziny dobowe")
			{
				nazwaStrefy = kds.Strefa;
			}
			else if (nazwaStrefy == "Nadgodziny oddane")
			{
				nazwaStrefy = kds.Strefa;
			}
			else if (PoprzedniaStrefaNazwa == "Nadgodziny dobowe")
			{
				nazwaStrefy = $"Nadgodziny dobowe.{kds.Strefa}";
			}
			else if (PoprzedniaStrefaNazwa == "Nadgodziny oddane")
			{
				nazwaStrefy = $"Nadgodziny oddane.{kds.Strefa}";
			}
			else if (PoprzedniaStrefaNazwa.Contains("Nadgodziny dobowe.")
				&& (kds.Strefa == "Dodatki 50%" || kds.Strefa == "Dodatki 100%"))
			{
				nazwaStrefy = $"Nadgodziny dobowe.{kds.Strefa}";
			}
			else if (PoprzedniaStrefaNazwa.Contains("Nadgodziny oddane.")
				&& (kds.Strefa == "Dodatki 50%" || kds.Strefa == "Dodatki 100%"))
			{
				nazwaStrefy = $"Nadgodziny oddane.{kds.Strefa}";
			}
			// Storing the result is what lets the next call see the prefix, so callers must pass
			// the same variable for each zone in order.
			PoprzedniaStrefaNazwa = nazwaStrefy;
			return nazwaStrefy;
		}

		public class Enova
		{


			public static Pracownik GetPracownik(ref Log log, KadryModule km, KierowcaCP kierowcaCP)
			{
				// Looks up the employee by the driver's Enova code. A missing employee is logged
				// and null is returned, so callers must check for null.
				var pracownik = km.Pracownicy.WgKodu[kierowcaCP.Kierowca_IdEnova];
				if (pracownik == null)
				{
					log.WriteLine("Brak pracownika w Enova: {0}", kierowcaCP.ToString());
				}

				return pracownik;
			}
			public static Pracownik GetPracownik(ref Log log, KadryModule km, string kod)
			{
				var pracownik = km.Pracownicy.WgKodu[kod];
				if (pracownik == null)
				{
					log.WriteLine("Brak pracownika w Enova o kodzie: {0}", kod);
				}

				return pracownik;
			}
		}
	}
}
