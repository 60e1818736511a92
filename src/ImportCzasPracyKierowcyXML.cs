/*
 * Imports drivers' monthly time-sheet data into enova from up to four chosen files: an XML time
 * sheet, an XML of foreign-country amounts, an XML of diet summaries and a semicolon-separated CSV
 * of sanitary costs. CreateReader10 opens a new session, a log and the settings, then hands the
 * accepted parameters to ImportTest, which loads each given path into a NamedStream.
 * ImportFromNamedStream parses each present file into model lists and passes them to
 * DodajWpisyKalendarza, DodajDodatkiZagranica, DodajDiety and DodajSanitariaty. These write rows
 * in their own transactions and gather messages through SprawdzDuplikaty for the shared log, and
 * one Session.Save at the end stores the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.ImpExp;
using enova365.pridarex.Kierowcy._dodatek.model;
using Soneta.Types;
using System.Xml;
using Soneta.Kalend;
using Soneta.Kadry;
using enova365.pridarex.Kierowcy._dodatek._config;
using enova365.pridarex.Kierowcy._dodatek;
using Soneta.Delegacje;
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business.UI;
using other = enova365.pridarex.Kierowcy._dodatek.model.other;

namespace enova365.pridarex.Kierowcy._dodatek
{
    /// <summary>
    /// Import filter whose properties hold the state shared by all import steps. CreateReader10
    /// must run first, because it sets log, Session, Context and ustawieniaEnova, which every later
    /// method reads without checking for null.
    /// </summary>
    public class ImportCzasPracyKierowcyXML : ImportFilter, ISessionable
    {
        //log główny
        private Log log;

        /// <summary>
        /// Overwritten in CreateReader10 with a freshly created session, so every row this import
        /// adds or deletes lives in that session until the final Session.Save.
        /// </summary>
        [Context]
        public Session Session { get; set; }

        /// <summary>
        /// Settings read from the new session in CreateReader10. They supply the zone, day,
        /// absence, allowance and country mappings and the flags that decide which branches the
        /// writer methods take.
        /// </summary>
        public UstawieniaEnova ustawieniaEnova { get; set; }

        /// <summary>
        /// Cloned in CreateReader10 from the empty context onto the new session, so it refers to
        /// the same session the import writes into.
        /// </summary>
        [Context]
        public Context Context { get; set; }

        /// <summary>
        /// Parsed time-sheet document. It is assigned in ImportFromNamedStream when a time-sheet
        /// path is given and is read only there.
        /// </summary>
        public XmlDocument xmlDocument { get; set; }

        /// <summary>
        /// Parsed foreign-amount document, set in the foreign-amount block of
        /// ImportFromNamedStream.
        /// </summary>
        public XmlDocument xmlDocumentZ { get; set; }
        /// <summary>
        /// Parsed diet document, set in the diet block of ImportFromNamedStream.
        /// </summary>
        public XmlDocument xmlDocumentD { get; set; }

        /// <summary>
        /// Entry point of the filter. It prepares the shared state and returns a query-context
        /// information object for ImpCPKierParams, so the parameters are shown first and ImportTest
        /// runs only after the user accepts them. The licence check runs before that object is
        /// returned.
        /// </summary>
        public override object CreateReader10()
        {
            // A new log is created on each call, so messages from one run are collected under this
            // name.
            this.log = new Log("Szczegóły Import CP Kierowcy", true);
            // The import writes through this newly created session rather than one taken from the
            // caller's context.
            this.Session = Login.CreateSession(false, true, "Szczegóły Import CP Kierowcy");
            Context = Soneta.Business.Context.Empty.Clone(Session);
            // Sets a static setting on Tools before any file is read, so helpers that read it
            // during this run see the xml value.
            Tools.rozszerzeniePlik = Tools.RozszerzeniePlik.xml;

            //odczyt ustawień
            ustawieniaEnova = new UstawieniaEnova(Session);
            PriveTec.Kierowcy._dodatek._licence.LicenceAddons.CheckLicence(Context);
            // ImportTest is passed as the callback that receives the filled parameters.
            return Soneta.Business.QueryContextInformation.Create<ImpCPKierParams>(ImportTest); // Metoda po kliknięciu przycisku Akceptuj
        }

        /// <summary>
        /// Turns the chosen paths into in-memory streams. Each non-empty path is read fully with
        /// File.ReadAllBytes and wrapped in a NamedStream stored back on prms, so
        /// ImportFromNamedStream works only with those streams and the original paths. One file is
        /// enough to start the import. With no path set it logs the same text it shows in a warning
        /// box and returns that box. A missing or locked file makes ReadAllBytes throw before any
        /// import step runs.
        /// </summary>
        private object ImportTest(ImpCPKierParams prms)
        {
            // Buffers that live only long enough to build the NamedStreams below.
            byte[] bPlik = null;
            byte[] bPlikNZ = null;
            byte[] bPlikDiety = null;
            byte[] bPlikSanitariaty = null;
            // Opens the run in the log with a separator and the start time, before any file is
            // touched.
            log.WriteLine("--------------------------------------------------------------------------------------------");
            log.WriteLine("Rozpoczęcie przetwarzania pliku: " + DateTime.Now.ToString());

            // Set by any non-empty path. The four checks are independent: for example, a diet file
            // and a CSV alone give two streams, and the time-sheet and foreign-amount blocks are
            // skipped later.
            bool wykonajImport = false;
            if (!string.IsNullOrEmpty(prms.Plik))
            {
                log.WriteLine(prms.Plik);
                // Reading the whole file here means a read failure stops the run before anything
                // is written.
                bPlik = System.IO.File.ReadAllBytes(prms.Plik);
                // The NamedStream keeps the full path as its name, which is later checked for the
                // file extension.
                prms.ns_Plik = new NamedStream(prms.Plik, bPlik);
                wykonajImport = true;
            }
            if (!string.IsNullOrEmpty(prms.PlikNalZagr))
            {
                log.WriteLine(prms.PlikNalZagr);
                bPlikNZ = System.IO.File.ReadAllBytes(prms.PlikNalZagr);
                prms.ns_PlikNalZagr = new NamedStream(prms.PlikNalZagr, bPlikNZ);
                wykonajImport = true;
            }
            if (!string.IsNullOrEmpty(prms.PlikDiety))
            {
                log.WriteLine(prms.PlikDiety);
                bPlikDiety = System.IO.File.ReadAllBytes(prms.PlikDiety);
                prms.ns_PlikDiety = new NamedStream(prms.PlikDiety, bPlikDiety);
                wykonajImport = true;
            }
            if (!string.IsNullOrEmpty(prms.PlikSanitariaty))
            {
                log.WriteLine(prms.PlikSanitariaty);
                bPlikSanitariaty = System.IO.File.ReadAllBytes(prms.PlikSanitariaty);
                prms.ns_PlikSanitariaty = new NamedStream(prms.PlikSanitariaty, bPlikSanitariaty);
                wykonajImport = true;
            }



            // Continues to the import only when at least one stream was built above.
            if (wykonajImport)
            {
                log.WriteLine("--------------------------------------------------------------------------------------------");
                // The result of ImportFromNamedStream, the text OK when it finishes, is returned
                // to the caller.
                return ImportFromNamedStream(prms);
            }
            else
            {
                log.WriteLine("Brak wybranego pliku!");
                // Without a file nothing is imported and nothing is saved.
                return MsgBox.Show("Brak wybranego pliku!", MessageBoxInformationType.Exclamation);
            }
        }

        /// <summary>
        /// Handles the four files in a fixed order: time sheet, foreign amounts, diets and sanitary
        /// CSV. Each block runs only when its path was given and its extension check passes. A
        /// wrong extension logs the message and skips just that block. The writer methods commit
        /// their own transactions, Session.Save then stores the session's changes, and the method
        /// returns OK even when messages were logged. An exception thrown in any block leaves this
        /// method before the save.
        /// </summary>
        private object ImportFromNamedStream(ImpCPKierParams prms)
        {


            //Kadry, kalendarz
            if (!string.IsNullOrEmpty(prms.Plik))
            {

                // A null or empty result means the name ends with .xml, ignoring case; any other
                // result is the error text that is logged instead of importing.
                string bladRozszerzenia = SprawdzCzyJestRozszerzenie(prms.ns_Plik.FileName, ".xml");
                if (string.IsNullOrEmpty(bladRozszerzenia))
                {
                    //wczytanie pliku
                    xmlDocument = Tools.WczytajPlikDoXml(prms.ns_Plik);
                    // All drivers are parsed into this list first and are written together by
                    // DodajWpisyKalendarza after the loop.
                    List<KierowcaCP> listaKierowcow = new List<KierowcaCP>();
                    // Only timesheet elements directly under the root element are read. Each one
                    // becomes one KierowcaCP holding its days.
                    XmlNodeList xmlTimesheetList = xmlDocument.DocumentElement.SelectNodes("timesheet");

                    foreach (XmlNode xmlTimesheetNode in xmlTimesheetList)
                    {
                        KierowcaCP kierowca = new KierowcaCP();
                        // Every attribute in this parser is optional. A missing one leaves the
                        // model's default value unchanged and raises no error.
                        if (xmlTimesheetNode.Attributes["startDate"] != null)
                        {
                            kierowca.DataStart = Tools.Konwersja.GetDateWithString(xmlTimesheetNode.Attributes["startDate"].Value);
                        }
                        if (xmlTimesheetNode.Attributes["endDate"] != null)
                        {
                            kierowca.DataKoniec = Tools.Konwersja.GetDateWithString(xmlTimesheetNode.Attributes["endDate"].Value);
                        }
                        // Company and driver come from child elements with their values in
                        // attributes. driverId is stored as Kierowca_IdEnova and, together with
                        // the names, reaches GetPracownik later through the KierowcaCP object.
                        XmlNode nodeFirma = xmlTimesheetNode.SelectSingleNode("company");
                        if (nodeFirma != null)
                        {
                            if (nodeFirma.Attributes["companyName"] != null)
                            {
                                kierowca.Firma = nodeFirma.Attributes["companyName"].Value;
                            }

                        }

                        XmlNode nodePracownik = xmlTimesheetNode.SelectSingleNode("driver");
                        if (nodePracownik != null)
                        {
                            if (nodePracownik.Attributes["driverSurname"] != null)
                            {
                                kierowca.Kierowca_Nazwisko = nodePracownik.Attributes["driverSurname"].Value;
                            }

                            if (nodePracownik.Attributes["driverName"] != null)
                            {
                                kierowca.Kierowca_Imie = nodePracownik.Attributes["driverName"].Value;
                            }

                            if (nodePracownik.Attributes["driverId"] != null)
                            {
                                kierowca.Kierowca_IdEnova = nodePracownik.Attributes["driverId"].Value;
                            }

                        }

                        // The day list is created even for a timesheet with no days, so the
                        // writer's loop over it runs zero times instead of failing.
                        kierowca.ListaDniKalendarza = new List<other.KalendarzDzien>();
                        // Days come from daysOfMonth/day elements. Each day's values are not fixed
                        // elements but components/component entries with name and value
                        // attributes, which the branch chain below interprets.
                        XmlNodeList lista = xmlTimesheetNode.SelectNodes("daysOfMonth/day");
                        foreach (XmlNode xDay in lista)
                        {
                            other.KalendarzDzien kalend = new other.KalendarzDzien();
                            if (xDay.Attributes["date"] != null)
                            {
                                kalend.Data = Tools.Konwersja.GetDateWithString(xDay.Attributes["date"].Value);
                            }
                            // Collects the components of this day that later become extra zones or
                            // adjust zones. Which names are added is decided in the branch chain
                            // after the overtime details.
                            kalend.listaStrefXml = new List<other.ListaStrefXml>();
                            XmlNodeList listaKomponentow = xDay.SelectNodes("components/component");
                            foreach (XmlNode xComponents in listaKomponentow)
                            {
                                other.ListaStrefXml strefaXml = new other.ListaStrefXml();
                                if (xComponents.Attributes["name"] != null)
                                {
                                    strefaXml.Name = xComponents.Attributes["name"].Value;
                                }
                                if (xComponents.Attributes["value"] != null)
                                {
                                    strefaXml.Value = xComponents.Attributes["value"].Value;
                                }
                                // Each component gets its own list of overtime return details,
                                // even when it has none.
                                strefaXml.OddaneNadgodziny = new List<other.ReturnedOvertimeDetails>();
                                // returnedOvertimeDetails elements describe when overtime was
                                // returned. Each becomes a ReturnedOvertimeDetails with a
                                // free-time date, two times and a request flag.
                                XmlNodeList listaOddanychNadgodzin = xComponents.SelectNodes("returnedOvertimeDetails");
                                if (listaOddanychNadgodzin.Count > 0)
                                {
                                    foreach (XmlNode oddnadg in listaOddanychNadgodzin)
                                    {
                                        other.ReturnedOvertimeDetails rod = new other.ReturnedOvertimeDetails();
                                        if (oddnadg.Attributes["freeTimeDate"] != null)
                                        {
                                            rod.freeTimeDate = Tools.Konwersja.GetDateWithString(oddnadg.Attributes["freeTimeDate"].Value);
                                        }
                                        if (oddnadg.Attributes["returnedOvertime"] != null)
                                        {
                                            // Times go through GetTimeString and the flag through
                                            // GetBoolString, the same helpers used for the other
                                            // values in this file.
                                            rod.returnedOvertime = Tools.Konwersja.GetTimeString(oddnadg.Attributes["returnedOvertime"].Value);
                                        }
                                        if (oddnadg.Attributes["freeTimeForOvertime"] != null)
                                        {
                                            rod.freeTimeForOvertime = Tools.Konwersja.GetTimeString(oddnadg.Attributes["freeTimeForOvertime"].Value);
                                        }
                                        if (oddnadg.Attributes["returnedAtRequest"] != null)
                                        {
                                            rod.returnedAtRequest = Tools.Konwersja.GetBoolString(oddnadg.Attributes["returnedAtRequest"].Value);
                                        }

                                        // The rate is taken from the component name: a name
                                        // containing 50% gives S50, otherwise a name containing
                                        // 100% gives S100, and any other name gives brak. For
                                        // example Nadgodziny oddane\Dodatki 100% yields S100.
                                        if (strefaXml.Name.Contains("50%"))
                                        {
                                            rod.stawka = other.EnumStawkaProcent.S50;
                                        }
                                        else if (strefaXml.Name.Contains("100%"))
                                        {
                                            rod.stawka = other.EnumStawkaProcent.S100;
                                        }
                                        else
                                        {
                                            rod.stawka = other.EnumStawkaProcent.brak;
                                        }

                                        // With overtime return enabled in the settings, the
                                        // details of a Nadgodziny oddane component are also stored
                                        // per driver in RozliczaneNadgodziny, which
                                        // NadgodzinyOddaneV2 later filters by free-time date.
                                        // Details of an Oddany dyżur component go to
                                        // RozliczaneDyzury in the same way.
                                        if (ustawieniaEnova.RozliczanieNadgodzin.UzyjOddaniaNadgodzin && strefaXml.Name.Contains("Nadgodziny oddane"))
                                        {
                                            other.OddNadgodzKiedy oddanie = new other.OddNadgodzKiedy(rod, strefaXml.Name);
                                            kierowca.RozliczaneNadgodziny.Add(oddanie);
                                        }

                                        if (ustawieniaEnova.RozliczanieNadgodzin.UzyjOddaniaNadgodzin && strefaXml.Name.Contains("Oddany dyżur"))
                                        {
                                            other.OddNadgodzKiedy oddanie = new other.OddNadgodzKiedy(rod, strefaXml.Name);
                                            kierowca.RozliczaneDyzury.Add(oddanie);
                                        }

                                        // Regardless of the settings, the detail is also kept on
                                        // the component itself, chosen by the same name test.
                                        if (strefaXml.Name.Contains("Nadgodziny oddane"))
                                        {
                                            strefaXml.OddaneNadgodziny.Add(rod);
                                        }
                                        else if (strefaXml.Name.Contains("Oddany dyżur"))
                                        {
                                            strefaXml.OddaneDyzury.Add(rod);
                                        }


                                    }

                                }


                                //sumowanie 
                                if (strefaXml.Name == "Typ dnia")
                                {
                                    // Exact component names fill the day's fields and add to the
                                    // driver's monthly totals, and only non-empty times are
                                    // summed. Typ dnia, Planowany wymiar, Plan pracy, Suma pracy
                                    // and the downtime entry are not put in listaStrefXml, so they
                                    // never become extra zones. Every other name, whether
                                    // recognised below or unknown, is added and later turned into
                                    // zones by mapping.
                                    kalend.TypDnia = strefaXml.Value;
                                }
                                else if (strefaXml.Name == "Planowany wymiar")
                                {
                                    // Example: 08:00 planned on each of 20 days adds up to 160:00
                                    // in RazemWymiar. An empty value leaves the day's
                                    // PlanowanyWymiar empty, which later decides whether a plan
                                    // day is created.
                                    kalend.PlanowanyWymiar = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    if (kalend.PlanowanyWymiar != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemWymiar += kalend.PlanowanyWymiar;
                                    }
                                }
                                else if (strefaXml.Name == "Plan pracy")
                                {
                                    // Plan pracy is the fallback used for the plan zone's time
                                    // when Planowany wymiar is empty.
                                    kalend.PlanPracy = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    if (kalend.PlanPracy != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemSumaPlanu += kalend.PlanPracy;
                                    }
                                }
                                else if (strefaXml.Name == "Suma pracy")
                                {
                                    // Suma pracy later becomes the main work zone's time. When it
                                    // is empty, the day may be skipped or get a zero work day, as
                                    // decided in DodajWpisyKalendarza.
                                    kalend.SumaPracy = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    if (kalend.SumaPracy != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemSumaPracy += kalend.SumaPracy;
                                    }
                                }
                                else if (strefaXml.Name == "Praca ponad plan")
                                {
                                    // Overtime over plan is both summed and kept as an extra
                                    // component, so it can become a mapped zone as well.
                                    kalend.PracaPonadPlan = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                    if (kalend.PracaPonadPlan != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemPracaPonadPlan += kalend.PracaPonadPlan;
                                    }
                                }
                                else if (strefaXml.Name == "Suma pracy\\Przestój")
                                {
                                    // Downtime also counts towards RazemPrzestojWn when the day
                                    // type is Wn. The type is read from a Typ dnia component that
                                    // comes earlier in the same day; if Typ dnia comes after this
                                    // component, the type is still empty here and RazemPrzestojWn
                                    // is not increased.
                                    kalend.Przestoj = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    if (kalend.Przestoj != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemPrzestoj += kalend.Przestoj;
                                        if (!string.IsNullOrEmpty(kalend.TypDnia))
                                        {
                                            if (kalend.TypDnia == "Wn")
                                            {
                                                kierowca.RazemPrzestojWn += kalend.Przestoj;
                                            }
                                        }
                                    }
                                }
                                else if (strefaXml.Name == "Nadgodziny oddane")
                                {
                                    // The total returned time is kept on the day and the component
                                    // stays in the list, so the overtime branch of the writer sees
                                    // it.
                                    kalend.NadgodzinyOddane = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                }
                                else if (strefaXml.Name == "Oddany dyżur 100%")
                                {
                                    // Only the exact name Oddany dyżur 100% is summed into
                                    // RazemOddaneDyzury.
                                    kalend.DyzuryOddane = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                    if (kalend.DyzuryOddane != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemOddaneDyzury += kalend.DyzuryOddane;
                                    }
                                }
                                else if (strefaXml.Name.StartsWith("Nadgodziny dobowe"))
                                {
                                    kalend.NadgodzinyDobowe = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                    if (kalend.NadgodzinyDobowe != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemNadliczbowe += kalend.NadgodzinyDobowe;
                                    }
                                }
                                else if (strefaXml.Name == "Rozpoczęcie dnia")
                                {
                                    // The start hour becomes the start of the plan zone and of the
                                    // main work zone when it is given.
                                    kalend.RozpoczecieDnia = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                }
                                else if (strefaXml.Name == "Czas wolny za nadgodziny")
                                {
                                    // This value is also what NadgodzinyOddaneV2 splits into zones
                                    // when overtime return is enabled.
                                    kalend.CzasWolnyZaNadgodziny = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                    if (kalend.CzasWolnyZaNadgodziny != Soneta.Types.Time.Empty)
                                    {
                                        kierowca.RazemCzasWolnyZaNadgodziny += kalend.CzasWolnyZaNadgodziny;
                                    }
                                }
                                else if (strefaXml.Name == "Czas wolny za dyżur")
                                {
                                    // When duty return is enabled, this value is subtracted from
                                    // the work zones of a newly created plan day.
                                    kalend.CzasWolnyZaDyzur = Tools.Konwersja.GetTimeString(strefaXml.Value);
                                    kalend.listaStrefXml.Add(strefaXml);
                                }
                                else
                                {
                                    // Unknown names are kept, so any component with a Plik mapping
                                    // in the settings can still become a zone.
                                    kalend.listaStrefXml.Add(strefaXml);
                                }
                            }

                            kierowca.ListaDniKalendarza.Add(kalend);
                        }

                        listaKierowcow.Add(kierowca);
                    }
                    // Calendar rows are written for all parsed drivers in one call. Errors are
                    // caught per driver inside DodajWpisyKalendarza.
                    DodajWpisyKalendarza(prms, listaKierowcow);
                }
                else
                {
                    log.WriteLine(bladRozszerzenia);
                }
            }


            //Nalezności zagraniczne
            if (!string.IsNullOrEmpty(prms.PlikNalZagr))
            {

                // The same extension rule as the time sheet: anything not ending in .xml, ignoring
                // case, is logged and skipped.
                string bladRozszerzenia = SprawdzCzyJestRozszerzenie(prms.ns_PlikNalZagr.FileName, ".xml");
                if (string.IsNullOrEmpty(bladRozszerzenia))
                {
                    List<DodatekZagranica> listaDod = new List<DodatekZagranica>();
                    xmlDocumentZ = Tools.WczytajPlikDoXml(prms.ns_PlikNalZagr);
                    // The root element's date attribute gives the month for every driver in the
                    // file. Each entry gets both the raw text and the month returned by
                    // GetYearMonthString for it.
                    string Data = "";

                    if (xmlDocumentZ.DocumentElement.Attributes["date"] != null)
                    {
                        Data = xmlDocumentZ.DocumentElement.Attributes["date"].Value;
                    }


                    // Every child node of the root is taken as a driver entry, whatever its
                    // element name. Driver data is read from that node's own attributes, not from
                    // child elements.
                    foreach (XmlNode nTimesheet in xmlDocumentZ.DocumentElement)
                    {
                        DodatekZagranica dodZ = new DodatekZagranica();
                        dodZ.Data = Data;
                        dodZ.Miesiac = Tools.Konwersja.GetYearMonthString(Data);
                        if (nTimesheet.Attributes["driverSurname"] != null)
                        {
                            dodZ.Kierowca_Nazwisko = nTimesheet.Attributes["driverSurname"].Value;
                        }

                        if (nTimesheet.Attributes["driverName"] != null)
                        {
                            dodZ.Kierowca_Imie = nTimesheet.Attributes["driverName"].Value;
                        }

                        if (nTimesheet.Attributes["driverId"] != null)
                        {
                            dodZ.Kierowca_IdEnova = nTimesheet.Attributes["driverId"].Value;
                        }

                        // Country amounts come from foreignCountryAmount children, each with a
                        // country code and an amount.
                        XmlNodeList lista = nTimesheet.SelectNodes("foreignCountryAmount");
                        dodZ.ListaKraj = new List<ForeignCountryAmount>();
                        if (lista.Count > 0)
                        {
                            foreach (XmlNode nFCA in lista)
                            {
                                ForeignCountryAmount krajIKwota = new ForeignCountryAmount();

                                if (nFCA.Attributes["country"] != null)
                                {
                                    krajIKwota.Country = nFCA.Attributes["country"].Value;
                                }
                                if (nFCA.Attributes["amount"] != null)
                                {
                                    krajIKwota.Amount = Tools.Konwersja.ParseToDouble(nFCA.Attributes["amount"].Value);
                                }

                                // Only positive amounts are kept. A zero, negative or missing
                                // amount drops that country; for example amount 0.00 adds no
                                // allowance.
                                if (krajIKwota.Amount > 0)
                                {
                                    dodZ.ListaKraj.Add(krajIKwota);
                                }

                            }
                        }
                        // A driver entry is added even when none of its amounts was kept. It then
                        // reaches the writer with an empty country list and writes nothing.
                        listaDod.Add(dodZ);
                    }
                    // Allowance rows are written only after the whole file is parsed.
                    DodajDodatkiZagranica(prms, listaDod);
                }
                else
                {
                    log.WriteLine(bladRozszerzenia);
                }

            }


            //Diety
            if (!string.IsNullOrEmpty(prms.PlikDiety))
            {

                // The diet file must also be XML.
                string bladRozszerzenia = SprawdzCzyJestRozszerzenie(prms.ns_PlikDiety.FileName, ".xml");
                if (string.IsNullOrEmpty(bladRozszerzenia))
                {
                    List<ZestDietPakietMobilModel> listaDiet = new List<ZestDietPakietMobilModel>();
                    xmlDocumentD = Tools.WczytajPlikDoXml(prms.ns_PlikDiety);
                    // GetElementsByTagName searches the whole tree, so ZestDietPakietMobil
                    // elements at any depth become diet rows, not only direct children of the
                    // root.
                    var nodeListZestDiet = xmlDocumentD.DocumentElement.GetElementsByTagName("ZestDietPakietMobil");

                    foreach (XmlNode nZestDiet in nodeListZestDiet)
                    {
                        ZestDietPakietMobilModel dietaKierowca = new ZestDietPakietMobilModel();
                        foreach (XmlNode node in nZestDiet.ChildNodes)
                        {
                            // Each child node is passed to the model's two GetTagNameValue
                            // overloads, first with the node and its inner text, then with its
                            // name and child nodes. Which fields they fill is decided inside the
                            // model.
                            dietaKierowca.GetTagNameValue(node, node.InnerText);

                            dietaKierowca.GetTagNameValue(node.Name, node.ChildNodes);

                        }
                        // One model per ZestDietPakietMobil element. Rows for the same employee,
                        // country and month are merged later in DodajDiety.
                        listaDiet.Add(dietaKierowca);
                    }
                    DodajDiety(prms, listaDiet);
                }
                else
                {
                    log.WriteLine(bladRozszerzenia);
                }

            }


            //Sanitariaty
            if (!string.IsNullOrEmpty(prms.PlikSanitariaty))
            {

                // Unlike the other three files, this one must end in .csv.
                string bladRozszerzenia = SprawdzCzyJestRozszerzenie(prms.ns_PlikSanitariaty.FileName, ".csv");
                if (string.IsNullOrEmpty(bladRozszerzenia))
                {
                    List<PriveTec.Kierowcy._dodatek.model.ZestSanitariaty> listaSanitariatow = new List<PriveTec.Kierowcy._dodatek.model.ZestSanitariaty>();

                    // The CSV is read as Windows-1250 text into a sequence of lines, so Polish
                    // characters in names are decoded with that code page.
                    var listaCsv = Tools.WczytajPlikDoZmiennej(prms.ns_PlikSanitariaty, Tools.Kodowanie.windows1250);
                    foreach (var l in listaCsv)
                    {
                        // The header is found by its lower-cased text containing identyfikator
                        // zewnętrzny followed by a semicolon, and it is skipped wherever it
                        // appears in the file.
                        if (l.ToLower().Contains("identyfikator zewnętrzny;"))
                            continue;
                        // Columns are positional, twelve in total, from the identifier in column 0
                        // to the PLN amount in column 11. A line with fewer fields throws
                        // IndexOutOfRangeException, which ends the import before Session.Save.
                        var tab = l.Split(';');

                        PriveTec.Kierowcy._dodatek.model.ZestSanitariaty sanitariat = new PriveTec.Kierowcy._dodatek.model.ZestSanitariaty();
                        sanitariat.Identyfikator = tab[0];
                        sanitariat.Kierowca = tab[1];
                        sanitariat.NumerDelegacji = tab[2];
                        sanitariat.KrajDocelowy = tab[3];
                        // Dates and amounts use the same conversion helpers as the XML files, so
                        // the CSV must use the formats those helpers accept.
                        sanitariat.Data = Tools.Konwersja.GetDateWithString(tab[4]);
                        sanitariat.Nazwa = tab[5];
                        sanitariat.Kwota = Tools.Konwersja.ParseToDouble(tab[6]);
                        sanitariat.Waluta = tab[7];
                        sanitariat.KursWaluty = Tools.Konwersja.ParseToDouble(tab[8]);
                        sanitariat.DataKursu = Tools.Konwersja.GetDateWithString(tab[9]);
                        sanitariat.Tabela = tab[10];
                        sanitariat.KwotaPLN = Tools.Konwersja.ParseToDouble(tab[11]);

                        listaSanitariatow.Add(sanitariat);
                    }
                    // Rows are grouped by driver and month inside DodajSanitariaty before anything
                    // is written.
                    DodajSanitariaty(prms, listaSanitariatow);
                }
                else
                {
                    log.WriteLine(bladRozszerzenia);
                }
            }




            // Stores every change committed in this session. Because each block runs in turn, a
            // failure in an earlier block means this line is never reached.
            Session.Save();
            return "OK";
        }

        /// <summary>
        /// Returns null when the lower-cased file name ends with the given extension, and otherwise
        /// an error text with the file name on a new line. Only the name is lower-cased, so the
        /// extension must be passed in lower case; .XML passed here would never match.
        /// </summary>
        private string SprawdzCzyJestRozszerzenie(string fileName, string rozszerzenie)
        {
            if (fileName.ToLower().EndsWith(rozszerzenie))
            {
                return null;
            }
            return "Błędne rozszerzenie pliku" + Environment.NewLine + fileName;
        }

        /// <summary>
        /// Writes the calendar for each parsed driver. For every day it handles the plan day (the
        /// norm) and the work day with its zones. After the days it adds absences from runs of
        /// matching day types, the weekly-average overtime zone, and a zone for a Dodatki N-Ś
        /// component of a leave or absence day. Each change runs in its own transaction on the
        /// shared session. An exception for a driver is caught, recorded with the surname, and
        /// stops only that driver. Messages are de-duplicated, written to the log at the end, and
        /// null is returned.
        /// </summary>
        private object DodajWpisyKalendarza(ImpCPKierParams prms, List<KierowcaCP> listaKierowcow)
        {
            // Collects messages for all drivers. SprawdzDuplikaty keeps each text once, so a
            // problem repeated on many days appears once in the log.
            List<string> ListaBledow = new List<string>();
            KadryModule kadry = KadryModule.GetInstance(Session);
            KalendModule kalMod = KalendModule.GetInstance(Session);

            // Drivers are handled one at a time. Work committed for earlier drivers stays in the
            // session even if a later one fails.
            foreach (KierowcaCP kierowca in listaKierowcow)
            {


                try
                {
                    //uzyskania Pracownika i obecnego kalendarza
                    Soneta.Kadry.Pracownik pracownik = Tools.Enova.GetPracownik(ref log, kadry, kierowca);
                    if (pracownik != null)
                    {
                        // The employee's Guid is stored back on the parsed model.
                        kierowca.guidPracEnova = pracownik.Guid;
                        // The calculator is used to read the employee's computed plan day for a
                        // date when choosing free-day norms.
                        Soneta.Kalend.KalkulatorPracownika kalk = new Soneta.Kalend.KalkulatorPracownika(pracownik);

                        // Work day most recently created for this driver, reset for each driver.
                        // Mapped and returned-overtime zones attach to it right after it is
                        // created, so they land on their own day. The weekly-average and Dodatki
                        // N-Ś zones are added after the loop and so land on the last work day
                        // created in this run.
                        DzienPracy dzienPracyOstatni = null;
                        // Holds the Dodatki N-Ś component of a leave or absence day. A later such
                        // day replaces an earlier one, and only the value held when the day loop
                        // ends is written.
                        other.ListaStrefXml strefaPracaWniedzieleIswieta = null;
                        foreach (var day in kierowca.ListaDniKalendarza)
                        {
                            //Ustaw definicjaDnia wg ST / dla urlopu wyszukaj wolnego


                            var stDzien = _config.model.TypDniaSuperTacho.GetListTypDniaSuperTacho().Where(t => t.Symbol == day.TypDnia).FirstOrDefault();
                            // The day's symbol is looked up in the TypDniaSuperTacho list. An
                            // unknown symbol only records a message and leaves this date untouched
                            // in the calendar.
                            if (stDzien == null)
                            {
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla dnia typu: " + day.TypDnia + " brak domyślnej akcji.");
                            }
                            else
                            {
                                //jak usuwamy dzień pracy i/lub dzień planu to musimy to zrobić w nowej transakcji - inaczej nowo utworzony się usunie razemz 2 transakcji


                                //Tworzenie lub usunięcie dnia planu
                                var dp = pracownik.DniPracy[day.Data];
                                // Existing rows for this date: dp is the stored work day and dpl
                                // the stored plan day. Whether each exists decides whether the
                                // import deletes and replaces it or leaves it alone.
                                var dpl = pracownik.DniPlanu[day.Data] as Soneta.Kalend.DzienPlanu;
                                DzienPlanu dzPlanNowy = null;

                                bool parentDPOdnaleziony = false;
                                bool parentDPlOdnaleziony = false;
                                if (dp != null)
                                {
                                    parentDPOdnaleziony = true;
                                }
                                if (dpl != null)
                                {
                                    parentDPlOdnaleziony = true;
                                }


                                // Plan-day rule: with no stored plan day the day is always
                                // imported. With a stored one, it is deleted and replaced only
                                // when NadpisujNormaDP is set; otherwise the stored plan day stays
                                // and no new one is added.
                                bool importDPl = false;
                                if (parentDPlOdnaleziony)
                                {
                                    //parent dla Dnia pracy odnaelziony - usuwanie
                                    if (ustawieniaEnova.NadpisujNormaDP)
                                    {
                                        // The deletion is committed in its own transaction before
                                        // the new plan day is added in a separate one.
                                        using (ITransaction t = Session.Logout(true))
                                        {
                                            dpl.Delete();
                                            t.Commit();
                                        }
                                        importDPl = true;
                                    }

                                }
                                else
                                {
                                    importDPl = true;
                                }
                                if (importDPl)
                                {
                                    //parent dnia pracy nie istnieje - dodawanie
                                    if (day.PlanowanyWymiar != Time.Empty || day.PlanPracy != Time.Empty)
                                    {
                                        //potrzebny dzień planu albo pracy do wpisania np czasu pracy - normalny dzień
                                        using (ITransaction t = Session.Logout(true))
                                        {
                                            // A plan day is created when the file gives a planned
                                            // norm or a work plan. Its definition comes from
                                            // OdczytajDefinicjeNormy: Pracy for working types, and
                                            // for free types a Sunday, holiday, mapped or Wolny
                                            // definition.
                                            dzPlanNowy = new DzienPlanu(pracownik, day.Data);
                                            kalMod.DniKalendarza.AddRow(dzPlanNowy);

                                            dzPlanNowy.Definicja = OdczytajDefinicjeNormy(stDzien, kalk, day, kalMod);

                                            // If the new definition brought no zones, one work
                                            // zone is added; otherwise the first zone is changed
                                            // into a work zone. Either way the zone time is the
                                            // planned norm, or the work plan when the norm is
                                            // empty. For example, an empty norm, a plan of 06:00
                                            // and a start of 07:00 give a 06:00 zone from 07:00.
                                            if (dzPlanNowy.Strefy.Count == 0)
                                            {
                                                //jak nie ma to dodaj strefę
                                                var s = new Soneta.Kalend.StrefaKalendarza(dzPlanNowy);
                                                kalMod.StrefyKalandarza.AddRow(s);
                                                s.Definicja = kalMod.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.Pracy];
                                                if (day.RozpoczecieDnia != Soneta.Types.Time.Empty)
                                                    s.Praca.OdGodziny = day.RozpoczecieDnia;
                                                s.Praca.Czas = day.PlanowanyWymiar != Soneta.Types.Time.Empty ? day.PlanowanyWymiar : day.PlanPracy;
                                            }
                                            else
                                            {
                                                var s = dzPlanNowy.Strefy.FirstOrDefault();
                                                if (s != null)
                                                {
                                                    s.Definicja = kalMod.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.Pracy];
                                                    if (day.RozpoczecieDnia != Soneta.Types.Time.Empty)
                                                        s.Praca.OdGodziny = day.RozpoczecieDnia;
                                                    s.Praca.Czas = day.PlanowanyWymiar != Soneta.Types.Time.Empty ? day.PlanowanyWymiar : day.PlanPracy;
                                                }
                                            }

                                            // The plan day is committed before the work day is
                                            // handled, so dzPlanNowy and its zones exist when
                                            // later steps read or adjust them.
                                            t.Commit();
                                        }
                                    }
                                    else
                                    {
                                        //Brak czasu pracy - dzień wolny - tylko dla do niedzieli/niedziela/święto
                                        if (stDzien.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Wolne)
                                        {
                                            // A free-type day with no time in the file: the
                                            // employee's computed plan for the date is checked,
                                            // and a plan day is written only when that plan is
                                            // neither Sunday nor holiday. This keeps Sundays and
                                            // holidays coming from the employee's calendar.
                                            var dzi = kalk.KalkPlanu[day.Data];//wirtualny dzień planu otrzymany z kalkulatora z licznika
                                            //dzień planu nie zdefiniowanego nie usstalamy w regule jako domyślny dzień żeby prac wyszukał i zastosował domyślny z jego kalendarzu pracowniczego
                                            bool usunac = true;
                                            if (dzi.Definicja.Guid == Soneta.Kalend.DefinicjaDnia.Niedziela || dzi.Definicja.Guid == Soneta.Kalend.DefinicjaDnia.Swieto)
                                            { usunac = false; }

                                            if (usunac)
                                            {
                                                //wymuszam dzień pracy i wrócenie do jego calendarza
                                                using (ITransaction t = Session.Logout(true))
                                                {
                                                    DzienPlanu dzPlanWolny = new DzienPlanu(pracownik, day.Data);
                                                    kalMod.DniKalendarza.AddRow(dzPlanWolny);
                                                    // The same definition rule as for days with time.
                                                    // Since this branch only runs for free-type days,
                                                    // the result is the mapped definition or Wolny.
                                                    dzPlanWolny.Definicja = OdczytajDefinicjeNormy(stDzien, kalk, day, kalMod);


                                                    t.Commit();
                                                }
                                            }

                                        }
                                    }
                                }




                                //dzień pracy
                                bool importDP = false;
                                // Work-day rule: a day with no extra components and no Suma pracy
                                // is skipped, unless the plan day just created has a zone with a
                                // positive time. In that case Suma pracy is set to zero, so an
                                // empty work day is still written. A day with any extra component
                                // is always considered.
                                bool importujDzienPracy = true;
                                bool ustawSumaPracyNaZero = false;
                                if (day.listaStrefXml.Count == 0)
                                {
                                    if (day.SumaPracy == Time.Empty)
                                        importujDzienPracy = false;
                                    if (dzPlanNowy != null)
                                    {
                                        var stref = dzPlanNowy.Strefy.FirstOrDefault();
                                        if (stref != null)
                                        {
                                            // Example: a new plan day with an 08:00 zone and no
                                            // Suma pracy in the file sets ustawSumaPracyNaZero,
                                            // which produces an empty work day instead of none.
                                            if (stref.Czas > Time.Zero && day.SumaPracy == Time.Empty)
                                            {
                                                //powinien być wpis z SumaPracy ale go nie ma
                                                ustawSumaPracyNaZero = true;
                                            }
                                        }
                                    }
                                }
                                if (importujDzienPracy || ustawSumaPracyNaZero)
                                {
                                    // A stored work day is deleted and replaced only when
                                    // NadpisujDP is set. Without it, importDP stays false and none
                                    // of the file's data for this day is written, including its
                                    // zones.
                                    if (parentDPOdnaleziony)
                                    {
                                        //parent dla Dnia pracy odnaelziony - usuwanie
                                        if (ustawieniaEnova.NadpisujDP)
                                        {
                                            using (ITransaction t = Session.Logout(true))
                                            {
                                                dp.Delete();
                                                t.Commit();
                                            }
                                            importDP = true;
                                        }

                                    }
                                    else
                                    {
                                        importDP = true;
                                    }


                                    if (ustawSumaPracyNaZero)
                                    {
                                        // Zero, unlike empty, lets the branches below create the
                                        // work day without a main zone.
                                        day.SumaPracy = Time.Zero;
                                    }


                                    if (importDP)
                                    {
                                        // Only non-leave, non-absence day types get a work day.
                                        // Leave and absence types instead pass their Dodatki N-Ś
                                        // component on for later.
                                        if (stDzien.Typ != _config.model.TypDniaSuperTacho.TypDniaST.Urlop && stDzien.Typ != _config.model.TypDniaSuperTacho.TypDniaST.Nieobecnośc)
                                        {
                                            //dodanie dnia pracy odnaelziony - dodawanie
                                            using (ITransaction t = Session.Logout(true))
                                            {
                                                StrefaPracy s = null;
                                                // The new work day becomes dzienPracyOstatni before
                                                // any zones are added, because the zone code below
                                                // attaches to that field.
                                                DzienPracy d = new DzienPracy(pracownik, day.Data);
                                                kalMod.DniPracy.AddRow(d);
                                                dzienPracyOstatni = d;

                                                // Main work zone: with both a start hour and Suma
                                                // pracy, a zone starting at that hour is made. With
                                                // only Suma pracy, a zone without a start hour is
                                                // made unless the time is zero, so a zeroed day gets
                                                // no main zone. In all other cases s stays null and
                                                // is passed that way to NadgodzinyOddaneV2.
                                                if (day.RozpoczecieDnia != Time.Empty && day.SumaPracy != Time.Empty)
                                                {
                                                    s = new Soneta.Kalend.StrefaPracy(d);
                                                    kalMod.StrefyPracy.AddRow(s);
                                                    s.Definicja = kalMod.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.Pracy];


                                                    s.Praca.OdGodziny = day.RozpoczecieDnia;
                                                    s.Praca.Czas = day.SumaPracy;
                                                }
                                                else
                                                if (day.SumaPracy != Time.Empty)
                                                {
                                                    if (day.SumaPracy != Time.Zero)
                                                    {
                                                        s = new Soneta.Kalend.StrefaPracy(d);
                                                        kalMod.StrefyPracy.AddRow(s);
                                                        s.Definicja = kalMod.DefinicjeStref[Soneta.Kalend.DefinicjaStrefy.Pracy];

                                                        s.Praca.Czas = day.SumaPracy;
                                                    }

                                                }

                                                //dodawanie pozostałych stref
                                                foreach (other.ListaStrefXml lsx in day.listaStrefXml)
                                                {
                                                    // Every Plik mapping with the component's name
                                                    // adds its own zone, so two mappings for one name
                                                    // give two zones.
                                                    var mapowaniaStrefy = ustawieniaEnova.strefaPlikEnovaList.Where(s => s.StrefaPlik == Map4TransStrefa.StrefaTyp.Plik && s.Nazwa == lsx.Name).ToList();
                                                    // Each extra component takes one branch. Czas wolny
                                                    // za dyżur, with duty return on, reduces the new
                                                    // plan day's work zones. A name starting with
                                                    // Nadgodziny oddane, with overtime return on, gets
                                                    // its configured zone or is skipped. Czas wolny za
                                                    // nadgodziny, with overtime return on, goes to
                                                    // NadgodzinyOddaneV2. Every other name, and these
                                                    // names when their setting is off, gets zones from
                                                    // its Plik mappings.
                                                    if (ustawieniaEnova.RozliczanieNadgodzin.UzyjOddaniaDyzur && lsx.Name == "Czas wolny za dyżur")
                                                    {
                                                        Time tmp = Tools.Konwersja.GetTimeString(lsx.Value);
                                                        if (dzPlanNowy != null)
                                                        {
                                                            foreach (StrefaKalendarza st in dzPlanNowy.Strefy)
                                                            {
                                                                if (st.Definicja.Guid == Soneta.Kalend.DefinicjaStrefy.Pracy)
                                                                {
                                                                    // Example: a plan zone of 08:00 and Czas wolny za
                                                                    // dyżur of 02:00 leave a 06:00 plan zone. Only a
                                                                    // plan day created in this run is changed, so a
                                                                    // stored plan day kept under NadpisujNormaDP is not
                                                                    // reduced.
                                                                    st.Praca.Czas = st.Praca.Czas - tmp;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (ustawieniaEnova.RozliczanieNadgodzin.UzyjOddaniaNadgodzin && lsx.Name.StartsWith("Nadgodziny oddane"))
                                                    {

                                                        DefinicjaStrefy defStref = null;
                                                        bool znalazlem = false;
                                                        // With UzyjDSNOrozdziel, the 50% and 100% parts are
                                                        // matched by exact name to separate definitions;
                                                        // without it only the plain name Nadgodziny oddane
                                                        // matches. Any other variant leaves znalazlem false
                                                        // and is skipped through continue, with no message.
                                                        if (ustawieniaEnova.RozliczanieNadgodzin.UzyjDSNOrozdziel)
                                                        {
                                                            //znajdz oddane u firmy 50 lub 100
                                                            if (lsx.Name == "Nadgodziny oddane\\Dodatki 50%")
                                                            {
                                                                // Definitions are looked up by the names stored in
                                                                // the settings. A lookup that yields null is
                                                                // reported below instead of creating a zone.
                                                                defStref = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyNadgodzinyOddane50];
                                                                znalazlem = true;
                                                            }
                                                            else if (lsx.Name == "Nadgodziny oddane\\Dodatki 100%")
                                                            {
                                                                defStref = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyNadgodzinyOddane100];
                                                                znalazlem = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //sprawdź czy jest oddane nadgodziny - czasami tak podają czasami nie, xml jest różnie generowany
                                                            //wyszukaj strefę rozliczającą czas oddany
                                                            if (lsx.Name == "Nadgodziny oddane")
                                                            {
                                                                defStref = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyNadgodzinyOddane];
                                                                znalazlem = true;
                                                            }
                                                        }

                                                        if (znalazlem)
                                                        {

                                                            if (defStref != null)
                                                            {

                                                                // The zone goes on the work day created just above
                                                                // for this date, with the component's own time.
                                                                StrefaPracy ostatniaStrefaPracy = new Soneta.Kalend.StrefaPracy(dzienPracyOstatni);
                                                                kalMod.StrefyPracy.AddRow(ostatniaStrefaPracy);
                                                                ostatniaStrefaPracy.Definicja = defStref;

                                                                ostatniaStrefaPracy.Praca.Czas = Tools.Konwersja.GetTimeString(lsx.Value);
                                                            }
                                                            else
                                                            {
                                                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy.");
                                                            }


                                                        }
                                                        else
                                                        {
                                                            //pomiń nadgodziny oddane
                                                            continue;

                                                        }

                                                    }
                                                    else if (ustawieniaEnova.RozliczanieNadgodzin.UzyjOddaniaNadgodzin && lsx.Name == "Czas wolny za nadgodziny")
                                                    {

                                                        //wariant uzyskany na szkoleniu 21.08.2023
                                                        NadgodzinyOddaneV2(kalMod, kierowca, day, lsx, ref ListaBledow, dzienPracyOstatni, s);


                                                    }
                                                    else
                                                    {
                                                        // A name with no mapping makes this loop do nothing
                                                        // and logs no message. A name with several mappings
                                                        // gets one zone per mapping.
                                                        foreach (var mapowanie in mapowaniaStrefy)
                                                        {

                                                            // BoolcbPominDobowe skips mappings whose name is one
                                                            // of the listed daily-overtime names, so those
                                                            // components give no zones. The monthly
                                                            // RazemNadliczbowe total was already summed during
                                                            // parsing and is not affected.
                                                            if (ustawieniaEnova.BoolcbPominDobowe)
                                                            {
                                                                List<string> defStrefyDob = new List<string>()
                                                                    {
                                                                        "Nadgodziny dobowe",
                                                                        "Nadgodziny dobowe\\Dodatki 100%",
                                                                        "Nadgodziny dobowe\\Dodatki 50%",
                                                                        "Nadgodziny dobowe 100%",
                                                                        "Nadgodziny dobowe 50%"
                                                                    };
                                                                if (defStrefyDob.Contains(mapowanie.Nazwa))
                                                                {
                                                                    continue;
                                                                }
                                                            }

                                                            if (mapowanie.DefinicjaStrefy != null)
                                                            {
                                                                StrefaPracy s1 = new Soneta.Kalend.StrefaPracy(dzienPracyOstatni);
                                                                kalMod.StrefyPracy.AddRow(s1);
                                                                // The definition is resolved again by the mapping's
                                                                // Guid in this session's zone definitions before it
                                                                // is assigned.
                                                                s1.Definicja = kalMod.DefinicjeStref[mapowanie.DefinicjaStrefy.Guid];

                                                                s1.Praca.Czas = Tools.Konwersja.GetTimeString(lsx.Value);
                                                            }
                                                            else
                                                            {
                                                                //nie wybrano definicji strefy
                                                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy.");
                                                            }

                                                        }
                                                    }
                                                }

                                                t.Commit();
                                            }
                                        }
                                        else if (stDzien.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Urlop || stDzien.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Nieobecnośc)
                                        {
                                            // Only the first Dodatki N-Ś component of this day is
                                            // taken, and it replaces any value stored from an
                                            // earlier leave or absence day.
                                            strefaPracaWniedzieleIswieta = day.listaStrefXml.Where(s => s.Name == "Dodatki N-Ś").FirstOrDefault();
                                        }
                                    }

                                }



                            }

                        }




                        //Nieobecność nie ma w rozliczanych dniach, jak nie zadziała knfiguracja nie ma akcji
                        foreach (NieobecnoscPlikEnova mapowanieNieobecnosci in ustawieniaEnova.nieobecnoscPlikEnovaList)
                        {
                            // Absences are built from the file's day types, not from the day
                            // writes above. Each enabled mapping that has a definition collects
                            // runs of consecutive days whose symbol equals its
                            // DefinicjaNieobecnosciST and adds one absence per run. A mapping
                            // without a definition writes to the log directly rather than to
                            // ListaBledow.
                            if (!mapowanieNieobecnosci.Uzywaj) continue;
                            if (mapowanieNieobecnosci.DefinicjaNieobecnosci == null)
                            {
                                log.WriteLine("Brak definicji obecności dla dnia: " + mapowanieNieobecnosci.DefinicjaNieobecnosciST);
                                continue;
                            }
                            var nieobecnosciDni = WyszukajOkresuDniaDef(kierowca.ListaDniKalendarza, mapowanieNieobecnosci.DefinicjaNieobecnosciST);
                            // Drivers without any day of this symbol go on to the next mapping.
                            if (nieobecnosciDni.Count == 0)
                            {
                                continue;
                            }

                            foreach (other.KalDzienUrlop okresNieobecnosci in nieobecnosciDni)
                            {
                                // Takes the existing absences of this employee that overlap the
                                // run. With any of them no new absence is added.
                                SubTable st = kalMod.NieobecnosciIdx.WgPracownik[pracownik];
                                //nieobecnosci pokrywające okres
                                RowCondition warunek = new FieldCondition.LessEqual("Okres.From", okresNieobecnosci.Stop);
                                // Overlap test: a stored absence whose start is on or before the
                                // run's end and whose end is on or after the run's start blocks
                                // the run. For example, a stored absence ending on the run's first
                                // day counts as overlapping.
                                warunek &= new FieldCondition.GreaterEqual("Okres.To", okresNieobecnosci.Start);
                                st = st[warunek];
                                bool nieobecnosciWokresieIstnieja = false;
                                if (st.Count > 0)
                                    nieobecnosciWokresieIstnieja = true;

                                if (!nieobecnosciWokresieIstnieja)
                                {
                                    using (ITransaction t = Session.Logout(true))
                                    {
                                        Soneta.Kalend.NieobecnośćPracownika ds = new Soneta.Kalend.NieobecnośćPracownika(pracownik);
                                        kalMod.Nieobecnosci.AddRow(ds);
                                        // The absence definition is resolved by Guid in this
                                        // session, and the period covers the run's first and last
                                        // dates, both included.
                                        ds.Definicja = kalMod.DefNieobecnosci[mapowanieNieobecnosci.DefinicjaNieobecnosci.Guid];
                                        ds.Okres = new FromTo(okresNieobecnosci.Start, okresNieobecnosci.Stop);

                                        // Only for the annual leave definition does the
                                        // mapping's NaZadanie flag set the reason to on-demand.
                                        if (mapowanieNieobecnosci.DefinicjaNieobecnosci.Guid == DefinicjaNieobecnosci.UrlopWypoczynkowy)
                                        {
                                            //urlopwypoczynkowy z Tach ST ma przymusowe zadanie
                                            if (mapowanieNieobecnosci.NaZadanie)
                                            {
                                                ds.Urlop.Przyczyna = PrzyczynaUrlopu.NaŻądanie;
                                            }
                                        }

                                        t.Commit();
                                    }

                                }


                            }

                        }

                        //Strefa dla średniotygodniowego czasu pracy
                        Time czasSrednioTygodniowyWawyliczany = kierowca.RazemGodzinySredniotygodniowe;
                        // The weekly-average overtime computed on the driver model is written as
                        // one zone on the last work day created for this driver. It uses the
                        // Wyliczana mapping named Nadgodz. średniotygodn. If no work day was
                        // created in this run, nothing is written and no message is added.
                        if (czasSrednioTygodniowyWawyliczany > Time.Zero)
                        {
                            if (dzienPracyOstatni != null)
                            {
                                // Commit is reached only after the zone is added. On the two
                                // message paths the transaction closes without calling Commit.
                                using (ITransaction t = Session.Logout(true))
                                {

                                    var nadgAWN = ustawieniaEnova.strefaPlikEnovaList.Where(s => s.StrefaPlik == Map4TransStrefa.StrefaTyp.Wyliczana && s.Nazwa == "Nadgodz. średniotygodn.").FirstOrDefault();

                                    if (nadgAWN != null)
                                    {
                                        if (nadgAWN.DefinicjaStrefy != null)
                                        {
                                            // The work day is fetched again by date from the
                                            // employee, so the zone attaches to the row the
                                            // employee holds for that date.
                                            var dp = pracownik.DniPracy[dzienPracyOstatni.Data];
                                            if (dp != null)
                                            {
                                                StrefaPracy s = new Soneta.Kalend.StrefaPracy(dp);
                                                kalMod.StrefyPracy.AddRow(s);
                                                s.Definicja = kalMod.DefinicjeStref[nadgAWN.DefinicjaStrefy.Guid];
                                                s.Praca.Czas = czasSrednioTygodniowyWawyliczany;
                                                t.Commit();
                                            }
                                        }
                                        else
                                        {
                                            //nie wybrano definicji strefy
                                            ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + nadgAWN.Nazwa + " nie wybrano definicji strefy.");
                                        }
                                    }
                                    else
                                    {
                                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Nie ustawiono strefy dla: Nadgodz. średniotygodn.");
                                    }
                                }
                            }
                        }

                        // The captured component is matched to a mapping of type Plik by its
                        // name and goes on the last work day created in this run. Without a
                        // matching mapping, or without its zone definition, only an error is logged.
                        if (strefaPracaWniedzieleIswieta != null)
                        {
                            var mapowanieNS = ustawieniaEnova.strefaPlikEnovaList.Where(s => s.StrefaPlik == Map4TransStrefa.StrefaTyp.Plik && s.Nazwa == strefaPracaWniedzieleIswieta.Name).FirstOrDefault();
                            if (mapowanieNS != null && mapowanieNS.DefinicjaStrefy != null)
                            {
                                using (ITransaction t = Session.Logout(true))
                                {
                                    // With no work day created in this run, dp is null and the
                                    // Dodatki N-Ś zone is not written.
                                    var dp = dzienPracyOstatni != null ? pracownik.DniPracy[dzienPracyOstatni.Data] : null;
                                    if (dp != null)
                                    {
                                        StrefaPracy s = new Soneta.Kalend.StrefaPracy(dp);
                                        kalMod.StrefyPracy.AddRow(s);
                                        s.Definicja = kalMod.DefinicjeStref[mapowanieNS.DefinicjaStrefy.Guid];
                                        // The zone time is the captured component's value,
                                        // converted with the same helper used for the other times.
                                        s.Praca.Czas = Tools.Konwersja.GetTimeString(strefaPracaWniedzieleIswieta.Value);
                                        t.Commit();
                                    }
                                    t.Commit();
                                }
                            }
                            else if (mapowanieNS != null)
                            {
                                //nie wybrano definicji strefy
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + mapowanieNS.Nazwa + " nie wybrano definicji strefy.");
                            }
                            else
                            {
                                // Reached when a Dodatki N-Ś component was captured but no Plik
                                // mapping carries its name.
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Nie ustawiono strefy dla: Praca w niedzielę i święta.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception for this driver adds the surname and the message, then moves
                    // on to the next driver. Transactions committed before the exception stay in
                    // the session.
                    ListaBledow.Add(kierowca.Kierowca_Nazwisko + " błąd: " + ex.Message);
                }
            }

            // Messages are written only after all drivers are done, so the log lists them after
            // GetPracownik's own entries for the run.
            foreach (string ble in ListaBledow)
            {
                log.WriteLine(ble);
            }
            // The return value is not read by ImportFromNamedStream.
            return null;
        }

        /// <summary>
        /// Splits returned overtime for one day into zones on dp, using the driver's
        /// RozliczaneNadgodziny entries whose free-time date equals the day's date. With no such
        /// entry, the whole component time goes to the zone for overtime without request.
        /// Otherwise, entries not at request add up into the company zone, whose unsettled rest
        /// goes to the free-time zone, and entries at request add up into the employee zone. Unless
        /// BoolcbOddaneDoboweDodatki is set, any positive rest of the component time goes to the
        /// without-request zone.
        /// </summary>
        private void NadgodzinyOddaneOld(KalendModule kalMod, KierowcaCP kierowca, other.KalendarzDzien kd, other.ListaStrefXml lsx, ref List<string> ListaBledow, DzienPracy dp)
        {
            // The four zone definitions are looked up by the names stored in the settings. The
            // branches below report a null definition as a message instead of adding a zone.
            var defStrefaFirma = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyFirma];
            var defStrefaCzasWolnyZaNadgodziny = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyCzasWolnyZaNadgodziny];
            var defStrefaPracownik = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyPracownik];
            var defStrefaUzupNadgodz = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyUzupNadgodzBezWniosku];

            // Only entries whose free-time date is this day's date take part, so overtime returned
            // on other days of the month is ignored here.
            var nadgodzinyRozliczane = kierowca.RozliczaneNadgodziny.Where(n => n.freeTimeDate == kd.Data).ToList();

            // returnedAtRequest false feeds the company zone and true feeds the employee zone.
            var nadgodzinyRozliczanePracownik = nadgodzinyRozliczane.Where(n => n.returnedAtRequest == false).ToList();
            var nadgodzinyRozliczaneNaWniosek = nadgodzinyRozliczane.Where(n => n.returnedAtRequest == true).ToList();

            Time StrefaFirma = Time.Zero;
            Time StrefaCzasWolnyZaNadgodziny = Time.Zero;
            Time StrefaPracownik = Time.Zero;
            Time czasOddaneCalosc = Tools.Konwersja.GetTimeString(lsx.Value);
            // Example: no entry dated this day and a component of 03:00 gives a single 03:00 zone
            // without request.
            if (nadgodzinyRozliczane.Count() == 0)
            {
                if (defStrefaUzupNadgodz != null)
                {
                    var UzupNadgodz = new StrefaPracy(dp);
                    kalMod.StrefyPracy.AddRow(UzupNadgodz);
                    UzupNadgodz.Definicja = defStrefaUzupNadgodz;
                    UzupNadgodz.Praca.Czas = Tools.Konwersja.GetTimeString(lsx.Value);
                }
                else
                {
                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");
                }


            }
            else
            {
                foreach (other.OddNadgodzKiedy onk in nadgodzinyRozliczanePracownik)
                {
                    StrefaCzasWolnyZaNadgodziny += onk.freeTimeForOvertime;
                }

                foreach (other.OddNadgodzKiedy onk in nadgodzinyRozliczaneNaWniosek)
                {
                    StrefaPracownik += onk.freeTimeForOvertime;
                }

                if (StrefaCzasWolnyZaNadgodziny > Time.Zero)
                {
                    if (defStrefaFirma != null)
                    {
                        var cwzn = new StrefaPracy(dp);
                        kalMod.StrefyPracy.AddRow(cwzn);
                        cwzn.Definicja = defStrefaFirma;
                        cwzn.Praca.Czas = StrefaCzasWolnyZaNadgodziny;

                        StrefaFirma += StrefaCzasWolnyZaNadgodziny;
                        // difl is the company zone's time minus its CzasRozliczanyWyliczony, read
                        // right after the time is set. A positive difference is added as a
                        // free-time zone.
                        Time difl = cwzn.Czas - cwzn.CzasRozliczanyWyliczony;
                        if (difl > Time.Zero)
                        {
                            if (defStrefaCzasWolnyZaNadgodziny != null)
                            {
                                var cwzn1 = new StrefaPracy(dp);
                                kalMod.StrefyPracy.AddRow(cwzn1);
                                cwzn1.Definicja = defStrefaCzasWolnyZaNadgodziny;
                                cwzn1.Praca.Czas = difl;
                            }
                            else
                            {

                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Brak strefy: " + enova365.pridarex.Kierowcy._dodatek._config.configEKCP.defaultDefinicjaStrefyCzasWolnyZaNadgodziny);
                            }
                        }
                    }
                    else
                    {
                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");

                    }

                }
                // Time returned at request goes into its own zone and also counts in StrefaFirma,
                // which the remainder step below subtracts.
                if (StrefaPracownik > Time.Zero)
                {
                    if (defStrefaPracownik != null)
                    {
                        var cwzn = new StrefaPracy(dp);
                        kalMod.StrefyPracy.AddRow(cwzn);
                        cwzn.Definicja = defStrefaPracownik;
                        cwzn.Praca.Czas = StrefaPracownik;

                        StrefaFirma += StrefaPracownik;
                    }
                    else
                    {

                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");
                    }


                }


                if (!ustawieniaEnova.BoolcbOddaneDoboweDodatki)
                {
                    //dodanie reszty czasu na dodatki nadliczbowe - np kiedy pracownik jest za odbiór 50% ale w oddanym jest 100% - wychodzi 100% ex dłożył do czasu dodatków 50 a powinno by 100
                    if (czasOddaneCalosc != StrefaFirma)
                    {

                        // Example: a 04:00 component with 02:00 not at request and 01:00 at
                        // request gives StrefaFirma 03:00, so a 01:00 zone without request is
                        // added. A negative difference adds nothing.
                        Time dif2 = czasOddaneCalosc - StrefaFirma;

                        if (dif2 > Time.Zero)
                        {

                            if (defStrefaUzupNadgodz != null)
                            {
                                var cwzn = new StrefaPracy(dp);
                                kalMod.StrefyPracy.AddRow(cwzn);
                                cwzn.Definicja = defStrefaUzupNadgodz;
                                cwzn.Praca.Czas = dif2;
                            }
                            else
                            {
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");

                            }
                        }
                    }
                }



            }

        }

        /// <summary>
        /// Handles the Czas wolny za nadgodziny component for one day on work day dp. Matching is
        /// the same as in NadgodzinyOddaneOld: the driver's RozliczaneNadgodziny entries with this
        /// free-time date, split by request flag. With no entry, the whole component time goes to
        /// the zone without request. When entries not at request sum above zero, the company zone
        /// gets the whole component time rather than that sum, and its positive gap to
        /// CzasRozliczanyWyliczony goes to the zone without request. Entries at request form the
        /// employee zone, and no final remainder step follows.
        /// </summary>
        private void NadgodzinyOddaneV2(KalendModule kalMod, KierowcaCP kierowca, other.KalendarzDzien kd, other.ListaStrefXml lsx, ref List<string> ListaBledow, DzienPracy dp, StrefaPracy strefaPracaNorma)
        {
            var defStrefaFirma = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyFirma];
            var defStrefaCzasWolnyZaNadgodziny = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyCzasWolnyZaNadgodziny];
            var defStrefaPracownik = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyPracownik];
            var defStrefaUzupNadgodz = kalMod.DefinicjeStref.WgNazwy[ustawieniaEnova.RozliczanieNadgodzin.DefinicjaStrefyUzupNadgodzBezWniosku];

            // The filter depends on RozliczaneNadgodziny filled during parsing, which only happens
            // when UzyjOddaniaNadgodzin was set at that time.
            var nadgodzinyRozliczane = kierowca.RozliczaneNadgodziny.Where(n => n.freeTimeDate == kd.Data).ToList();

            var nadgodzinyRozliczanePracownik = nadgodzinyRozliczane.Where(n => n.returnedAtRequest == false).ToList();
            var nadgodzinyRozliczaneNaWniosek = nadgodzinyRozliczane.Where(n => n.returnedAtRequest == true).ToList();

            Time StrefaFirma = Time.Zero;
            Time StrefaCzasWolnyZaNadgodziny = Time.Zero;
            Time StrefaPracownik = Time.Zero;
            Time czasOddaneCalosc = Tools.Konwersja.GetTimeString(lsx.Value);
            // Example: a 02:30 component with no entry for this date gives one 02:30 zone without
            // request, or a message when that definition is not set.
            if (nadgodzinyRozliczane.Count() == 0)
            {
                if (defStrefaUzupNadgodz != null)
                {
                    var UzupNadgodz = new StrefaPracy(dp);
                    kalMod.StrefyPracy.AddRow(UzupNadgodz);
                    UzupNadgodz.Definicja = defStrefaUzupNadgodz;
                    UzupNadgodz.Praca.Czas = Tools.Konwersja.GetTimeString(lsx.Value);
                }
                else
                {
                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");
                }


            }
            else
            {
                foreach (other.OddNadgodzKiedy onk in nadgodzinyRozliczanePracownik)
                {
                    StrefaCzasWolnyZaNadgodziny += onk.freeTimeForOvertime;
                }

                foreach (other.OddNadgodzKiedy onk in nadgodzinyRozliczaneNaWniosek)
                {
                    StrefaPracownik += onk.freeTimeForOvertime;
                }

                if (StrefaCzasWolnyZaNadgodziny > Time.Zero)
                {
                    if (defStrefaFirma != null)
                    {
                        var cwzn = new StrefaPracy(dp);
                        kalMod.StrefyPracy.AddRow(cwzn);
                        cwzn.Definicja = defStrefaFirma;
                        // The zone takes the component's full time, while
                        // StrefaCzasWolnyZaNadgodziny only decides that this branch runs.
                        cwzn.Praca.Czas = Tools.Konwersja.GetTimeString(lsx.Value);
                        //cwzn.Czas wymusza przeliczanie sumy czasu dnia pracy z wpisanej strefy pracy

                        StrefaFirma += StrefaCzasWolnyZaNadgodziny;
                        // Example: a 03:00 company zone with a computed settled time of 02:00
                        // leaves 01:00, added as a zone without request.
                        Time difl = cwzn.Czas - cwzn.CzasRozliczanyWyliczony;
                        if (difl > Time.Zero)
                        {
                            if (defStrefaUzupNadgodz != null)
                            {
                                var cwzn1 = new StrefaPracy(dp);
                                kalMod.StrefyPracy.AddRow(cwzn1);
                                cwzn1.Definicja = defStrefaUzupNadgodz;
                                cwzn1.Praca.Czas = difl;
                            }
                            else
                            {

                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Brak strefy: " + enova365.pridarex.Kierowcy._dodatek._config.configEKCP.defaultDefinicjaStrefyUzupNadgodzBezWniosku);
                            }
                        }
                    }
                    else
                    {
                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");

                    }

                }
                // Entries at request add up into one employee zone. For example, two entries of
                // 01:00 and 00:30 give a 01:30 zone.
                if (StrefaPracownik > Time.Zero)
                {
                    if (defStrefaPracownik != null)
                    {
                        var cwzn = new StrefaPracy(dp);
                        kalMod.StrefyPracy.AddRow(cwzn);
                        cwzn.Definicja = defStrefaPracownik;
                        cwzn.Praca.Czas = StrefaPracownik;

                        StrefaFirma += StrefaPracownik;
                    }
                    else
                    {

                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Dla strefy: " + lsx.Name + " nie wybrano definicji strefy Uzupeł...");
                    }


                }



            }

        }

        /// <summary>
        /// Chooses the day definition for a new plan day. Any type other than Wolne gets Pracy. A
        /// Wolne day keeps the calculator's Sunday or holiday definition for that date, otherwise
        /// takes the definition mapped in the settings for the type symbol, otherwise Wolny.
        /// </summary>
        private Soneta.Kalend.DefinicjaDnia OdczytajDefinicjeNormy(_config.model.TypDniaSuperTacho tdst, KalkulatorPracownika kalk, other.KalendarzDzien kd, KalendModule kalMod)
        {
            if (tdst.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Wolne)
            {
                // The calculator gives the plan the employee would have for this date without the
                // imported row.
                var dzi = kalk.KalkPlanu[kd.Data];//wirtualny dzień planu otrzymany z kalkulatora z licznika
                //dzień planu nie zdefiniowanego nie usstalamy w regule jako domyślny dzień żeby prac wyszukał i zastosował domyślny z jego kalendarzu pracowniczego
                if (dzi.Definicja.Guid == Soneta.Kalend.DefinicjaDnia.Niedziela
                    || dzi.Definicja.Guid == Soneta.Kalend.DefinicjaDnia.Swieto
                    )
                {
                    //zdefiniowane niedziele oświęta są jako wolne
                    return dzi.Definicja;
                }
                else
                {
                    //pozostałe wolne normujemy na podstawie konfiguracji

                    var mapowanieDnia = ustawieniaEnova.dzienPlikEnovaList.Where(d => d.NazwaDniaST == tdst.Symbol).FirstOrDefault();
                    // The first mapping whose NazwaDniaST equals the symbol wins, and its
                    // definition is resolved by Guid in this session.
                    if (mapowanieDnia != null)
                    {
                        return kalMod.DefinicjeDni[mapowanieDnia.DefinicjaDnia.Guid];
                    }
                    else
                    {
                        return kalMod.DefinicjeDni[Soneta.Kalend.DefinicjaDnia.Wolny];
                    }



                }

            }
            else
            {
                return kalMod.DefinicjeDni[Soneta.Kalend.DefinicjaDnia.Pracy];
            }
        }

        /// <summary>
        /// Adds the message only when no equal string is already in the list, comparing exactly and
        /// case-sensitively. It returns the same list instance, so the callers' reassignment does
        /// not change the reference.
        /// </summary>
        private List<string> SprawdzDuplikaty(List<string> lista, string komunikat)
        {
            bool jest = false;
            foreach (string zm in lista)
            {
                if (zm == komunikat)
                {
                    jest = true;
                    break;
                }
            }

            if (jest == false)
            {
                lista.Add(komunikat);
            }
            return lista;
        }

        /// <summary>
        /// Groups days into periods for a given category of day type, in list order. A run starts
        /// at the first matching day and extends with each further match. It closes on the first
        /// later day of a known but different type, or at the last day of its month. Days whose
        /// symbol is not in the list neither extend nor close a run. A run still open when the list
        /// ends is not returned. Each period records the name of its first day.
        /// </summary>
        private List<other.KalDzienUrlop> WyszukajOkresuDnia(List<other.KalendarzDzien> kalendarzMiesiac, _config.model.TypDniaSuperTacho.TypDniaST TypDniaDoWyszukania)
        {
            //Urlop wypoczynkowy, Urlop okolicznościowy, Zwolnienie
            List<other.KalDzienUrlop> lt = new List<other.KalDzienUrlop>();

            Date datadodaj = Date.Empty;
            Date dataStop = Date.Empty;
            string DodajDef = "";
            foreach (other.KalendarzDzien kd in kalendarzMiesiac)
            {
                bool Dodaj = false;
                // The symbol is looked up again for each day in the TypDniaSuperTacho list. A
                // symbol not found there makes the day invisible to the grouping.
                var typDniST = _config.model.TypDniaSuperTacho.GetListTypDniaSuperTacho().Where(t => t.Symbol == kd.TypDnia).FirstOrDefault();
                if (typDniST != null)
                {
                    if (typDniST.Typ == TypDniaDoWyszukania)
                    {
                        if (datadodaj == Date.Empty)
                        {
                            datadodaj = kd.Data;
                            dataStop = kd.Data;
                            DodajDef = typDniST.Nazwa;
                        }
                        else
                        {
                            dataStop = kd.Data;
                        }
                        // The month-end check closes a run on the calendar's last day of that
                        // date's month. For example, matching days 29 to 31 give one period ending
                        // on the 31st.
                        if (kd.Data == kd.Data.LastDayMonth())
                        {
                            Dodaj = true;
                        }
                    }
                    else
                    {
                        // A different known type closes an open run, but the closing day itself
                        // does not start a new one.
                        if (dataStop != Date.Empty)
                        {
                            Dodaj = true;
                        }
                    }

                    if (Dodaj)
                    {

                        if (dataStop != Date.Empty)
                        {
                            other.KalDzienUrlop url = new other.KalDzienUrlop();
                            url.Start = datadodaj;
                            url.Stop = dataStop;
                            url.Definicja = DodajDef;
                            lt.Add(url);


                            // Resetting the state lets the next matching day start a fresh period.
                            datadodaj = Date.Empty;
                            dataStop = Date.Empty;
                            DodajDef = "";
                            Dodaj = false;
                        }


                    }
                }


            }
            return lt;
        }

        /// <summary>
        /// Same run grouping as WyszukajOkresuDnia, but a day matches when its symbol equals
        /// SymbolDnia exactly rather than by category. The absence step calls it with each
        /// mapping's DefinicjaNieobecnosciST. For example, symbols U, U, P, U on days 1 to 4 give a
        /// period from day 1 to day 2, while day 4 counts only if it is the month's last day.
        /// </summary>
        private List<other.KalDzienUrlop> WyszukajOkresuDniaDef(List<other.KalendarzDzien> kalendarzMiesiac, string SymbolDnia)
        {
            //Urlop wypoczynkowy, Urlop okolicznościowy, Zwolnienie
            List<other.KalDzienUrlop> lt = new List<other.KalDzienUrlop>();

            Date datadodaj = Date.Empty;
            Date dataStop = Date.Empty;
            string DodajDef = "";
            foreach (other.KalendarzDzien kd in kalendarzMiesiac)
            {
                bool Dodaj = false;
                var typDniST = _config.model.TypDniaSuperTacho.GetListTypDniaSuperTacho().Where(t => t.Symbol == kd.TypDnia).FirstOrDefault();
                if (typDniST != null)
                {
                    if (typDniST.Symbol == SymbolDnia)
                    {
                        if (datadodaj == Date.Empty)
                        {
                            datadodaj = kd.Data;
                            dataStop = kd.Data;
                            DodajDef = typDniST.Nazwa;
                        }
                        else
                        {
                            dataStop = kd.Data;
                        }
                        if (kd.Data == kd.Data.LastDayMonth())
                        {
                            Dodaj = true;
                        }
                    }
                    else
                    {
                        if (dataStop != Date.Empty)
                        {
                            Dodaj = true;
                        }
                    }

                    if (Dodaj)
                    {

                        if (dataStop != Date.Empty)
                        {
                            other.KalDzienUrlop url = new other.KalDzienUrlop();
                            url.Start = datadodaj;
                            url.Stop = dataStop;
                            url.Definicja = DodajDef;
                            lt.Add(url);


                            datadodaj = Date.Empty;
                            dataStop = Date.Empty;
                            DodajDef = "";
                            Dodaj = false;
                        }


                    }
                }


            }
            return lt;
        }

        /// <summary>
        /// For each driver entry whose employee is found, matches every country amount to a
        /// settings entry by country, ignoring case. An enabled entry with an element definition
        /// writes the amount as the base of the employee's allowance history for the entry's month,
        /// finding or creating the allowance and the history row. A missing employee, an unknown
        /// country, a disabled entry or a missing definition each give one de-duplicated message.
        /// Returns null.
        /// </summary>
        private object DodajDodatkiZagranica(ImpCPKierParams prms, List<DodatekZagranica> listaDod)
        {
            List<string> ListaBledow = new List<string>();
            KadryModule kadry = KadryModule.GetInstance(Session);

            foreach (DodatekZagranica dodK in listaDod)
            {
                // Employees here are found by the driverId text alone, unlike the time sheet,
                // which passes the whole driver model.
                Soneta.Kadry.Pracownik pracownik = Tools.Enova.GetPracownik(ref log, kadry, dodK.Kierowca_IdEnova);
                if (pracownik != null)
                {
                    // The entry's month converted to a date period, used for both Okres and
                    // Aktualnosc of the history row.
                    var FromTo = dodK.Miesiac.ToFromTo();
                    foreach (ForeignCountryAmount ForeignCountryAmount in dodK.ListaKraj)
                    {
                        //Dodatek enova wymagany do mapowania

                        var dodNaEnove = ustawieniaEnova.dodatekPLikEnovaList.Where(d => d.KrajDodatekST.ToUpper() == ForeignCountryAmount.Country.ToUpper()).FirstOrDefault();
                        // Lookup order: country present in the settings, then Uzywaj, then
                        // DefinicjaElementu; each failing step has its own message.
                        if (dodNaEnove != null)
                        {
                            if (dodNaEnove.Uzywaj)
                            {
                                if (dodNaEnove.DefinicjaElementu != null)
                                {
                                    using (ITransaction t = Session.Logout(true))
                                    {
                                        // The allowance is found by employee and element name.
                                        // Each country is written in its own transaction.
                                        var dod = kadry.Dodatki.WgNazwy(pracownik, dodNaEnove.DefinicjaElementu.Nazwa);
                                        //wyszkiwnie po index wymaga kadry/elementy/dodatki

                                        DodHistoria history = null;
                                        // An open-ended period from the month's first day, used to
                                        // also match a history row that starts on that day and has
                                        // no end.
                                        var ToRowy = new FromTo(FromTo.From, Date.MaxValue);
                                        if (dod != null)
                                        {
                                            // History search: first a row whose Okres is the
                                            // month, or open-ended from the month's start; then
                                            // the same test on Aktualnosc. The first match in each
                                            // pass wins.
                                            foreach (DodHistoria dh in dod.Historia)
                                            {
                                                if (dh.Okres.From == FromTo.From
                                                    && dh.Okres.To == FromTo.To)
                                                {
                                                    history = dh;
                                                    break;
                                                }
                                                else if (dh.Okres.From == FromTo.From
                                                    && dh.Okres.To == ToRowy.To)
                                                {
                                                    history = dh;
                                                    break;
                                                }
                                            }

                                            if (history == null)
                                            {
                                                foreach (DodHistoria dh in dod.Historia)
                                                {
                                                    if (dh.Aktualnosc.From == FromTo.From
                                                        && dh.Aktualnosc.To == FromTo.To)
                                                    {
                                                        history = dh;
                                                        break;
                                                    }
                                                    else if (dh.Aktualnosc.From == FromTo.From
                                                    && dh.Aktualnosc.To == ToRowy.To)
                                                    {
                                                        history = dh;
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // With no allowance of that name, a new one is added
                                            // and its first history row is reused for this month.
                                            Dodatek nowyDod = new Dodatek(pracownik);
                                            kadry.Dodatki.AddRow(nowyDod);
                                            history = nowyDod.Historia.First();
                                        }

                                        // No matching row means a new history row is added with
                                        // the month as its validity.
                                        if (history == null)
                                        {
                                            history = new DodHistoria(dod);
                                            history.Aktualnosc = FromTo;
                                            kadry.DodHistorie.AddRow(history);
                                        }
                                        else
                                        {
                                            history.Aktualnosc = FromTo;
                                        }

                                        // Element is set only when empty, by looking up the mapped
                                        // definition's name.
                                        if (history.Element == null)
                                        {
                                            history.Element = kadry.Place.DefElementow.WgNazwy[dodNaEnove.DefinicjaElementu.Nazwa];

                                        }

                                        // Okres and Aktualnosc both end up as the month, so a
                                        // later import for the same month finds this row in the
                                        // first pass and overwrites its base instead of adding
                                        // another row.
                                        history.Okres = FromTo;
                                        history.Podstawa = ForeignCountryAmount.GetCurrency();
                                        t.Commit();

                                    }


                                }
                                else
                                {
                                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Kraj: " + ForeignCountryAmount.Country + " w ustawieniach brak mapowania Dodatku.");
                                }


                            }
                            else
                            {
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Kraj: " + ForeignCountryAmount.Country + " - pominięty.");

                            }

                        }
                        else
                        {
                            ListaBledow = SprawdzDuplikaty(ListaBledow, "Brak kraju: " + ForeignCountryAmount.Country + " w ustawieniach mapowania Dodatku.");
                        }

                    }
                }
                else
                {
                    // The message uses the surname and first name from the file, since no employee
                    // was found to name.
                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Pracownik: " + dodK.Kierowca_Nazwisko + " " + dodK.Kierowca_Imie + " - brak kodu enova.");
                }
            }

            foreach (string ble in ListaBledow)
            {
                log.WriteLine(ble);
            }
            return null;
        }

        /// <summary>
        /// Groups diet rows by employee code, country code and month, summing Diety and the times
        /// in minutes. Each group whose employee is found and whose last record's Etat has the
        /// mobility package gets its country resolved. One ZestDietPakietMobil row is then added
        /// unless the employee already has one for that country and month. Every skipped group
        /// leaves a de-duplicated message. Returns null.
        /// </summary>
        private object DodajDiety(ImpCPKierParams prms, List<ZestDietPakietMobilModel> listaDiet)
        {
            List<string> ListaBledow = new List<string>();
            KadryModule kadry = KadryModule.GetInstance(Session);
            DelegacjeModule dele = DelegacjeModule.GetInstance(Session);
            Soneta.Kalend.KalendModule kalend = Soneta.Kalend.KalendModule.GetInstance(Session);

            //Diety mogą być podzielone na kilka wpisów na te same kraje, grupowanie
            List<ZestDietPakietMobilModel> dietyGrupowane = listaDiet
                .GroupBy(z => new { z.KodPracownika, z.KodKraju, z.Miesiac })
                .Select(zd => new ZestDietPakietMobilModel()
                {
                    KodPracownika = zd.Key.KodPracownika,
                    KodKraju = zd.Key.KodKraju,
                    Miesiac = zd.Key.Miesiac,
                    Diety = zd.Sum(c => c.Diety),
                    Czas = new Soneta.Types.Time(zd.Sum(cz => cz.Czas.TotalMinutes))
                }).ToList();


            // Each group is one employee, country code and month. For example, two rows for one
            // driver with country DE in the same month, with diets 10 and 5.5, give one group with
            // 15.5.
            foreach (ZestDietPakietMobilModel dietaKierowca in dietyGrupowane)
            {
                Soneta.Kadry.Pracownik pracownik = Tools.Enova.GetPracownik(ref log, kadry, dietaKierowca.KodPracownika);
                // A null employee gives the missing-code message. A found employee must have the
                // mobility package on the Etat of its last record; otherwise a message says the
                // summaries cannot be imported.
                if (pracownik != null)
                {
                    //import tylko do pracownika z mobilnością - wymaganie enova
                    if (pracownik.Last.Etat.PakietMobilnosci)
                    {
                        //pobranie kraju
                        Soneta.Delegacje.KrajDelegacji kr = null;
                        //najpierw próba z kodami krajów z enova
                        kr = dele.KrajeDelegacji.WgKodu[dietaKierowca.KodKraju];
                        // Country lookup order: the file's code directly, then the code mapped in
                        // the settings from KrajSymbolZrodl to KrajSymbolDoc. If neither is found,
                        // a message is logged and the group is skipped.
                        if (kr == null)
                        {

                            //mapowanie kodu kraju z ustawień
                            if (ustawieniaEnova.mapowanieKraje.Count > 0)
                            {
                                var znajdzPozycjeMapowania = ustawieniaEnova.mapowanieKraje.Where(k => k.KrajSymbolZrodl == dietaKierowca.KodKraju).FirstOrDefault();
                                if (znajdzPozycjeMapowania != null)
                                {
                                    kr = dele.KrajeDelegacji.WgKodu[znajdzPozycjeMapowania.KrajSymbolDoc];
                                }
                            }


                            if (kr == null)
                            {
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Kraj o kodzie " + dietaKierowca.KodKraju + " nieznaleziony");
                                continue;
                            }

                        }

                        // The month text is converted by Tools.KonwertujData to the value stored
                        // in the row's Miesiac and used in the duplicate check below.
                        var miesiacYM = Tools.KonwertujData(dietaKierowca.Miesiac);

                        // Stored rows are filtered by employee, country and converted month. Any
                        // match leaves the stored row as it is and logs a message, so importing
                        // the same file again adds nothing.
                        Soneta.Business.View v = kalend.ZestDietPaMob.WgHost[pracownik][new FieldCondition.Equal("KrajOddelegowania", kr)].CreateView();
                        v.Condition = new FieldCondition.Equal("Miesiac", miesiacYM);

                        if (v.Count > 0)
                        {
                            ListaBledow = SprawdzDuplikaty(ListaBledow, $"Pracownik {pracownik.Nazwa} już ma przypisaną dietę: {dietaKierowca.KodKraju} miesiąc {miesiacYM.ToString()}");
                            continue;
                        }

                        // Each new row is committed in its own transaction.
                        using (ITransaction t = Session.Logout(true))
                        {
                            // Only the month, the country and the summed diets are set on the new
                            // row; the summed Czas is not stored.
                            Soneta.Kalend.ZestDietPakietMobil zdpm = new Soneta.Kalend.ZestDietPakietMobil(pracownik);
                            zdpm.Miesiac = miesiacYM;
                            zdpm.KrajOddelegowania = kr;
                            zdpm.Diety = dietaKierowca.Diety;
                            kalend.ZestDietPaMob.AddRow(zdpm);

                            t.Commit();
                        }
                    }
                    else
                    {
                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Pakiet mobilności jest wyłączony dla pracownika o kodzie " + dietaKierowca.KodPracownika +". Nie da się zaimportować zestawień diet");
                    }
                }
                else
                {
                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Pracownik o kodzie: " + dietaKierowca.KodPracownika + " - brak kodu enova.");
                }
            }

            foreach (string ble in ListaBledow)
            {
                log.WriteLine(ble);
            }
            return null;
        }

        /// <summary>
        /// Groups the CSV rows by identifier, driver text and month. For each group whose employee
        /// is found, writes the group's KwotaPLNCur as the base of the allowance mapped under the
        /// settings entry named sanitariaty. The history search and update are the same as in
        /// DodajDodatkiZagranica, so a repeat for the same month overwrites the base. Returns null.
        /// </summary>
        private object DodajSanitariaty(ImpCPKierParams prms, List<PriveTec.Kierowcy._dodatek.model.ZestSanitariaty> listaSanitariatow)
        {
            List<string> ListaBledow = new List<string>();
            // Grouping keeps the original rows in Pozycje, from which the group model provides
            // KwotaPLNCur.
            List<PriveTec.Kierowcy._dodatek.model.ZestSanitariatyGrupuj> daneGrupowane = listaSanitariatow
                .GroupBy(z => new { z.Identyfikator, z.Kierowca, z.Miesiac })
                .Select(zd => new PriveTec.Kierowcy._dodatek.model.ZestSanitariatyGrupuj()
                {
                    Identyfikator = zd.Key.Identyfikator,
                    Kierowca = zd.Key.Kierowca,
                    Miesiac = zd.Key.Miesiac,
                    Pozycje = zd.ToList()
                }).ToList();

            KadryModule kadry = KadryModule.GetInstance(Session);

            foreach (PriveTec.Kierowcy._dodatek.model.ZestSanitariatyGrupuj dodK in daneGrupowane)
            {
                // Employees are found by the CSV's identifier column, the first field of each
                // line.
                Soneta.Kadry.Pracownik pracownik = Tools.Enova.GetPracownik(ref log, kadry, dodK.Identyfikator);
                if (pracownik != null)
                {
                    // The group's month as a date period, written to the history row's Okres and
                    // Aktualnosc.
                    var FromTo = dodK.Miesiac.ToFromTo();


                    // The settings entry is the one whose Supertacho text equals sanitariaty,
                    // ignoring case. It is looked up for each group, so a missing entry repeats
                    // the same message, which is kept only once.
                    var dodNaEnove = ustawieniaEnova.dodatekPLikEnovaMappingList.Where(d => d.Supertacho.ToLower() == "sanitariaty").FirstOrDefault();
                    if (dodNaEnove != null)
                    {
                        if (dodNaEnove.Uzywaj)
                        {
                            if (dodNaEnove.DefinicjaElementu != null)
                            {
                                using (ITransaction t = Session.Logout(true))
                                {
                                    // The allowance is looked up by employee and the mapped
                                    // element's name inside the transaction that writes it.
                                    var dod = kadry.Dodatki.WgNazwy(pracownik, dodNaEnove.DefinicjaElementu.Nazwa);
                                    //wyszkiwnie po index wymaga kadry/elementy/dodatki

                                    DodHistoria history = null;
                                    var ToRowy = new FromTo(FromTo.From, Date.MaxValue);

                                    if (dod != null)
                                    {
                                        foreach (DodHistoria dh in dod.Historia)
                                        {
                                            if (dh.Okres.From == FromTo.From
                                                && dh.Okres.To == FromTo.To)
                                            {
                                                history = dh;
                                                break;
                                            }
                                            else if (dh.Okres.From == FromTo.From
                                                && dh.Okres.To == ToRowy.To)
                                            {
                                                history = dh;
                                                break;
                                            }
                                        }

                                        if (history == null)
                                        {
                                            foreach (DodHistoria dh in dod.Historia)
                                            {
                                                if (dh.Aktualnosc.From == FromTo.From
                                                    && dh.Aktualnosc.To == FromTo.To)
                                                {
                                                    history = dh;
                                                    break;
                                                }
                                                else if (dh.Aktualnosc.From == FromTo.From
                                                && dh.Aktualnosc.To == ToRowy.To)
                                                {
                                                    history = dh;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        Dodatek nowyDod = new Dodatek(pracownik);
                                        kadry.Dodatki.AddRow(nowyDod);
                                        // A newly added allowance supplies its first history row,
                                        // which then gets this month's period and base.
                                        history = nowyDod.Historia.First();
                                    }

                                    if (history == null)
                                    {
                                        history = new DodHistoria(dod);
                                        history.Aktualnosc = FromTo;
                                        kadry.DodHistorie.AddRow(history);
                                    }
                                    else
                                    {
                                        history.Aktualnosc = FromTo;
                                    }

                                    if (history.Element == null)
                                    {
                                        history.Element = kadry.Place.DefElementow.WgNazwy[dodNaEnove.DefinicjaElementu.Nazwa];

                                    }

                                    history.Okres = FromTo;
                                    // The base is the group's PLN total, not any single CSV line.
                                    history.Podstawa = dodK.KwotaPLNCur;
                                    t.Commit();

                                }


                            }
                            else
                            {
                                ListaBledow = SprawdzDuplikaty(ListaBledow, "Brak Mapowania Sanitariaty w ustawieniach mapowania Dodatku.");
                            }


                        }
                        else
                        {
                            ListaBledow = SprawdzDuplikaty(ListaBledow, "Dodatek Sanitariaty wyłączony w ustawieniach (Używaj false) - pominięty.");

                        }

                    }
                    else
                    {
                        ListaBledow = SprawdzDuplikaty(ListaBledow, "Brak Mapowania Sanitariaty w ustawieniach mapowania Dodatku.");
                    }

                }
                else
                {
                    // The message uses the driver text from the CSV's second column.
                    ListaBledow = SprawdzDuplikaty(ListaBledow, "Pracownik: " + dodK.Kierowca + " - brak kodu enova.");
                }
            }

            // Messages are logged once per text after all groups are processed.
            foreach (string ble in ListaBledow)
            {
                log.WriteLine(ble);
            }
            return null;
        }
    }
}
