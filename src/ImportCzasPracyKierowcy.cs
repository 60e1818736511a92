/*
 * Imports drivers' monthly working time from a CSV file into the kadry and kalendarz modules.
 * CreateReader10 opens its own session and context, sets the file extension to CSV, loads the
 * add-on settings, checks the licence and returns a parameter query whose callback is ImportTest.
 * The file is decoded as Windows-1250 and split into drivers. For each driver matched to exactly
 * one employee, the code adds missing plan days, missing work days with their zones, and holiday
 * absences, each in its own transaction. Session.Save then writes everything, and the distinct
 * zone-mapping messages go to the log.
 */
using enova365.pridarex.Kierowcy._dodatek._config.model;
using Soneta.Business;
using Soneta.Business.ImpExp;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using enova365.pridarex.Kierowcy._dodatek.model;
using enova365.pridarex.Kierowcy._dodatek.model.other;

namespace enova365.pridarex.Kierowcy._dodatek
{
    public class ImportCzasPracyKierowcy : ImportFilter, ISessionable
    {
        /// <summary>
        /// Created in CreateReader10 and written by every later step, so CreateReader10 must run
        /// before ImportTest.
        /// </summary>
        private Log log;

        [Context]
        public Soneta.Business.Session Session { get; set; }
        [Context]
        public Soneta.Business.Context Context { get; set; }

        /// <summary>
        /// Loaded in CreateReader10. GetPracownik reads it for the driver-feature filter, and
        /// DodajWpisyKalendarza reads it for the zone mappings.
        /// </summary>
        public _dodatek._config.UstawieniaEnova ustawieniaEnova { get; set; }

        public override object CreateReader10()
        {
            log = new Log("Szczegóły Import CP Kierowcy", true);

            // Replaces any injected Session and Context with a fresh session. Every row added
            // below is written only when ImportFromNamedStream calls Save on this session.
            Session = Login.CreateSession(false, true, "Szczegóły Import CP Kierowcy");
            Context = Soneta.Business.Context.Empty.Clone(Session);

            // Set before the parameter object is created, so that ImpCPKierParams.GetListPlik
            // offers the CSV filter.
            Tools.rozszerzeniePlik = Tools.RozszerzeniePlik.csv;
            ustawieniaEnova = new _dodatek._config.UstawieniaEnova(Session);

            // obsługa licencji
            PriveTec.Kierowcy._dodatek._licence.LicenceAddons.CheckLicence(Context);
            // When the user confirms the dialog, ImportTest runs with the filled parameters.
            return QueryContextInformation.Create<ImpCPKierParams>(ImportTest);
        }

        /// <summary>
        /// Reads only prms.Plik, and the three extra file paths are not read here. An empty path
        /// logs the problem and returns an error message box without importing anything.
        /// </summary>
        private object ImportTest(ImpCPKierParams prms)
        {
            byte[] FileContents = null;

            log.WriteLine("--------------------------------------------------------------------------------------------");
            log.WriteLine("Rozpoczęcie przetwarzania pliku: " + DateTime.Now.ToString());

            if (!string.IsNullOrEmpty(prms.Plik))
            {
                log.WriteLine(prms.Plik);
                log.WriteLine("--------------------------------------------------------------------------------------------");

                // The whole file is read into memory at once. A path that cannot be read throws
                // from ReadAllBytes and produces no message box.
                FileContents = System.IO.File.ReadAllBytes(prms.Plik);
                NamedStream ns = new NamedStream(prms.Plik, FileContents);
                return ImportFromNamedStream(ns, prms);
            }
            else
            {
                log.WriteLine("Brak wybranego pliku!");


                return MsgBox.Show("Brak wybranego pliku!", MessageBoxInformationType.Error);
            }
        }

        /// <summary>
        /// Returns "OK" after a full import and save, or an error message box when the extension
        /// check fails.
        /// </summary>
        private object ImportFromNamedStream(NamedStream namedStream, ImpCPKierParams prms)
        {
            // Null means the name ends in .csv in any letter case, so DATA.CSV passes. Any other
            // name gives a message that names the file.
            string error = SprawdzCzyJestRozszerzenie(namedStream.FileName);
            if (string.IsNullOrEmpty(error))
            {
                // Lines are decoded as Windows-1250 and then grouped into one KierowcaCP per
                // driver.
                List<string> lines = _dodatek.Tools.WczytajPlikDoZmiennej(namedStream, Tools.Kodowanie.windows1250);
                List<model.KierowcaCP> listaKierowcow = Tools.PodzielPlikNaKierowcow(lines);

                DodajWpisyKalendarza(prms, listaKierowcow);
                // One save for all drivers, made after every per-day transaction has been
                // committed.
                Session.Save();

                return "OK";
            }
            else
            {
                return MsgBox.Show(error, MessageBoxInformationType.Error);
            }
        }

        private string SprawdzCzyJestRozszerzenie(string fileName)
        {
            if (!fileName.ToLower().EndsWith(".csv"))
            {
                return "Błędne rozszerzenie pliku" + Environment.NewLine + fileName;
            }

            return null;
        }

        /// <summary>
        /// Walks each driver's month day by day, adding plan days, work days and zones, then
        /// holiday absences. It returns null in every case, and its effects are the added rows and
        /// the log lines.
        /// </summary>
        private object DodajWpisyKalendarza(ImpCPKierParams prms, List<KierowcaCP> listaKierowcow)
        {
            // Gathers distinct zone messages across all drivers, and they are logged only after
            // the loop.
            List<string> NotFoundZone = new List<string>();

            KadryModule km = KadryModule.GetInstance(Session);
            KalendModule kalendarz = KalendModule.GetInstance(Session);

            foreach (KierowcaCP kierowca in listaKierowcow)
            {
                // The lookup key is the surname, one space, then the first name. A driver with no
                // matching employee, or with several, is skipped entirely, holidays included.
                Pracownik pracownik = GetPracownik(km, kierowca.Kierowca_Nazwisko + " " + kierowca.Kierowca_Imie);
                if (pracownik != null)
                {
                    // Records the matched employee's Guid on the driver object.
                    kierowca.guidPracEnova = pracownik.Guid;

                    KalkulatorPracownika kalkulatorPracownika = new KalkulatorPracownika(pracownik, null);

                    // Day i is read through the property named kd plus a two-digit number, so day
                    // 7 reads kd07. A day with no such property is skipped.
                    for (int i = 1; i <= kierowca.KalendarzMiesiac.IleDniMiesiac; i++)
                    {
                        PropertyInfo pi = kierowca.KalendarzMiesiac.GetType().GetProperty("kd" + i.ToString("00"));

                        if (pi != null) // tylko wypełnione pozycje
                        {
                            KalendarzDzien kd = (KalendarzDzien)pi.GetValue(kierowca.KalendarzMiesiac);
                            // A day with no zones in the file adds nothing.
                            if (kd.listaStref.Count == 0)
                            {
                                continue;
                            }

                            // Null when the day's symbol is not in the known list, and such a day
                            // gets neither a plan entry nor a work entry.
                            _dodatek._config.model.TypDniaSuperTacho typDniaSuperTacho = _config.model.TypDniaSuperTacho.GetListTypDniaSuperTacho().Where(t => t.Symbol == kd.TypDnia).FirstOrDefault();

                            // An existing row for the date is left untouched, so importing the
                            // same month again neither overwrites nor duplicates these days.
                            DzienPracy dzienPracy = pracownik.DniPracy[kd.Data];
                            DzienPlanu dzienPlanu = pracownik.DniPlanu[kd.Data] as DzienPlanu;

                            bool dpNotNull = false;
                            bool dpPlNotNull = false;
                            if (dzienPracy != null)
                            {
                                dpNotNull = true;
                            }
                            if (dzienPlanu != null)
                            {
                                dpPlNotNull = true;
                            }

                            // Zones are matched by their exact names from the file, and the first
                            // zone with each name is used.
                            KalDzienStrefa strefaRozpDnia = kd.listaStref.Where(s => s.Strefa == "Rozpoczęcie dnia").FirstOrDefault();
                            KalDzienStrefa strefaSumaPracy = kd.listaStref.Where(s => s.Strefa == "Suma pracy").FirstOrDefault();
                            KalDzienStrefa strefaPlannedHours = kd.listaStref.Where(s => s.Strefa == "Planowany wymiar").FirstOrDefault();
                            KalDzienStrefa strefaPlanPracy = kd.listaStref.Where(s => s.Strefa == "Plan pracy").FirstOrDefault();

                            #region [dodanie stref plan pracy]
                            //dzień planu 
                            if (dpPlNotNull)
                            {
                            }
                            else
                            {
                                // A plan day is created only for a working-type day that has no
                                // plan day yet and has both the start-of-day zone and the
                                // planned-hours zone.
                                if (strefaPlannedHours != null && strefaRozpDnia != null)
                                {
                                    if (typDniaSuperTacho != null && typDniaSuperTacho.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Pracy)
                                    {
                                        using (ITransaction t = Session.Logout(true))
                                        {
                                            DzienPlanu dp = new DzienPlanu(pracownik, kd.Data);
                                            kalendarz.DniKalendarza.AddRow(dp);
                                            dp.Definicja = kalendarz.DefinicjeDni[DefinicjaDnia.Pracy];
                                            // If the new plan day already holds zones, only the
                                            // first one gets the working definition, start and
                                            // length. Otherwise one working zone is added. For
                                            // example, a start of 06:00 with 08:00 planned gives a
                                            // zone from 06:00 that lasts eight hours.
                                            if (dp.Strefy.Count == 0)
                                            {
                                                StrefaKalendarza sk = new StrefaKalendarza(dp);
                                                kalendarz.StrefyKalandarza.AddRow(sk);

                                                sk.Definicja = kalendarz.DefinicjeStref[DefinicjaStrefy.Pracy];

                                                sk.Praca.OdGodziny = strefaRozpDnia.GetValueTime;
                                                sk.Praca.Czas = strefaPlannedHours.GetValueTime;
                                            }
                                            else
                                            {
                                                foreach (StrefaKalendarza sk in dp.Strefy)
                                                {
                                                    sk.Definicja = kalendarz.DefinicjeStref[DefinicjaStrefy.Pracy];

                                                    sk.Praca.OdGodziny = strefaRozpDnia.GetValueTime;
                                                    sk.Praca.Czas = strefaPlannedHours.GetValueTime;
                                                    break;
                                                }
                                            }

                                            t.Commit();
                                        }
                                    }
                                }
                            }

                            //dzień pracy
                            if (typDniaSuperTacho != null && typDniaSuperTacho.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Pracy)
                            {
                                if (dpNotNull)
                                {
                                }
                                else
                                {
                                    // A work day is created for a working-type day with no work
                                    // day yet, even when its base zones are missing.
                                    if (typDniaSuperTacho.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Pracy)
                                    {
                                        using (ITransaction t = Session.Logout(true))
                                        {
                                            DzienPracy dp = new DzienPracy(pracownik, kd.Data);
                                            kalendarz.DniPracy.AddRow(dp);

                                            // The main work zone needs both start-of-day and the
                                            // work sum. If either is missing, only the added zones
                                            // below are attached.
                                            if (strefaRozpDnia != null && strefaSumaPracy != null)
                                            {
                                                StrefaPracy sk = new StrefaPracy(dp);
                                                kalendarz.StrefyPracy.AddRow(sk);

                                                sk.Definicja = kalendarz.DefinicjeStref[DefinicjaStrefy.Pracy];

                                                sk.Praca.OdGodziny = strefaRozpDnia.GetValueTime;
                                                sk.Praca.Czas = strefaSumaPracy.GetValueTime;
                                            }

                                            // Each zone marked dodawana is looked up by name in
                                            // the settings' mapping list. A mapped zone gets its
                                            // definition and a duration but no start time.
                                            foreach (KalDzienStrefa kds in kd.listaStref.Where(s => s.Typ == KalDzienStrefa.RodzajStrefy.dodawana))
                                            {
                                                Time tm = kds.GetValueTime;
                                                StrefaPlikEnova spEnova = ustawieniaEnova.strefaPlikEnovaList.Where(s => s.Nazwa == kds.Strefa).FirstOrDefault();

                                                if (spEnova != null)
                                                {
                                                    if (spEnova.DefinicjaStrefy != null)
                                                    {
                                                        StrefaPracy sk = new StrefaPracy(dp);
                                                        kalendarz.StrefyPracy.AddRow(sk);

                                                        sk.Definicja = kalendarz.DefinicjeStref[spEnova.DefinicjaStrefy.Guid];
                                                        sk.Praca.Czas = tm;
                                                    }
                                                    else
                                                    {
                                                        // A mapping with no zone definition, and a zone with
                                                        // no mapping, each record one message that is listed
                                                        // once however many drivers or days repeat it.
                                                        NotFoundZone = SprawdzDuplikaty(NotFoundZone, $"Dla strefy: {kds.Strefa} nie wybrano definicji strefy.");
                                                    }
                                                }
                                                else
                                                {
                                                    NotFoundZone = SprawdzDuplikaty(NotFoundZone, $"Brak mapowania dla strefy: {kds.Strefa}");
                                                }
                                            }

                                            t.Commit();
                                        }
                                    }
                                }
                            }
                            #endregion dodanie stref plan pracy 
                        }
                    }

                    #region [Urlopy]
                    // Holiday periods are built from the same month's day types, separately from
                    // the per-day loop above.
                    List<KalDzienUrlop> listaUrlopow = WyszukajOkresyUrlopu(kierowca.KalendarzMiesiac);
                    if (listaUrlopow.Count != 0)
                    {
                        foreach (KalDzienUrlop kdau in listaUrlopow)
                        {
                            // Selects this employee's absences that overlap the period, meaning
                            // From <= Stop and To >= Start.
                            SubTable subTable = kalendarz.NieobecnosciIdx.WgPracownik[pracownik];
                            RowCondition warunek = new FieldCondition.LessEqual("Okres.From", kdau.Stop);
                            warunek &= new FieldCondition.GreaterEqual("Okres.To", kdau.Start);
                            subTable = subTable[warunek];

                            bool nieobecnosciWokresieIstnieja = false;
                            // The period is skipped when any such absence exists. With none, a new
                            // absence covering the whole period is added.
                            if (subTable.Count > 0) nieobecnosciWokresieIstnieja = true;
                            if (!nieobecnosciWokresieIstnieja)
                            {
                                using (ITransaction t = Session.Logout(true))
                                {
                                    // The new absence always uses
                                    // DefinicjaNieobecnosci.UrlopWypoczynkowy, and kdau.Definicja
                                    // is not read here.
                                    NieobecnośćPracownika ob = new NieobecnośćPracownika(pracownik);
                                    kalendarz.Nieobecnosci.AddRow(ob);

                                    ob.Definicja = kalendarz.DefNieobecnosci[DefinicjaNieobecnosci.UrlopWypoczynkowy];
                                    // Start and Stop come straight from WyszukajOkresyUrlopu, so a
                                    // period from day 3 to day 5 becomes one absence from the 3rd
                                    // to the 5th.
                                    ob.Okres = new FromTo(kdau.Start, kdau.Stop);

                                    t.Commit();
                                }
                            }
                        }
                    }
                    #endregion Urlopy
                }
            }

            // Each distinct message is written once, after all drivers have been handled.
            foreach (string results in NotFoundZone)
            {
                log.WriteLine(results);
            }

            return null;
        }

        /// <summary>
        /// Adds komunikat only when no equal string is already present. It changes the given list
        /// and returns that same instance, so a caller's reassignment keeps pointing at one shared
        /// list.
        /// </summary>
        private List<string> SprawdzDuplikaty(List<string> lista, string komunikat)
        {
            bool jest = false;
            foreach (string str in lista)
            {
                if (str == komunikat)
                {
                    jest = true;
                    break;
                }
            }
            if (!jest)
            {
                lista.Add(komunikat);
            }

            return lista;
        }

        /// <summary>
        /// Groups consecutive holiday days into periods. A period is closed by a day with a
        /// recognised non-holiday type, or by the month's end; absent day properties and unknown
        /// symbols do not break it.
        /// Example: days 3–5 holiday, day 6 unknown symbol, day 7 working gives one period, 3–5.
        /// </summary>
        private List<KalDzienUrlop> WyszukajOkresyUrlopu(KalendarzMiesiac kalendarzMiesiac)
        {
            List<KalDzienUrlop> listaUrlopow = new List<KalDzienUrlop>();

            // Date.Empty marks that no period is open. stopUrlopu stays empty for a one-day period
            // and is then replaced by the start date.
            Date startUrlop = Date.Empty;
            Date stopUrlopu = Date.Empty;

            for (int i = 1; i <= kalendarzMiesiac.IleDniMiesiac; i++)
            {
                PropertyInfo pi = kalendarzMiesiac.GetType().GetProperty("kd" + i.ToString("00"));

                if (pi != null) // tylko wypełnione pozycje
                {
                    KalendarzDzien kd = (KalendarzDzien)pi.GetValue(kalendarzMiesiac);
                    _dodatek._config.model.TypDniaSuperTacho typDniaSuperTacho = _config.model.TypDniaSuperTacho.GetListTypDniaSuperTacho().Where(t => t.Symbol == kd.TypDnia).FirstOrDefault();

                    if (typDniaSuperTacho != null)
                    {
                        if (typDniaSuperTacho.Typ == _config.model.TypDniaSuperTacho.TypDniaST.Urlop)
                        {
                            if (startUrlop == Date.Empty)
                            {
                                startUrlop = kd.Data;
                            }
                            else
                            {
                                // Each further holiday day moves the end forward. Holidays on days
                                // 3 and 6, with days 4 and 5 unknown, give one period from 3 to 6.
                                stopUrlopu = kd.Data;
                            }
                        }
                        else
                        {
                            if (startUrlop != Date.Empty)
                            {
                                KalDzienUrlop kalDzienUrlop = new KalDzienUrlop();
                                kalDzienUrlop.Start = startUrlop;
                                kalDzienUrlop.Stop = stopUrlopu == Date.Empty ? startUrlop : stopUrlopu;
                                // Definicja takes the name of the day type that ended the period,
                                // not the name of the holiday type.
                                kalDzienUrlop.Definicja = typDniaSuperTacho.Nazwa;
                                listaUrlopow.Add(kalDzienUrlop);

                                startUrlop = Date.Empty;
                                stopUrlopu = Date.Empty;
                            }
                        }
                    }
                }
            }
            if (startUrlop != Date.Empty)
            {
                // A period still open at the month's end is closed here, and Definicja is not set
                // on it.
                listaUrlopow.Add(new KalDzienUrlop() { Start = startUrlop, Stop = stopUrlopu == Date.Empty ? startUrlop : stopUrlopu });
            }

            return listaUrlopow;
        }

        /// <summary>
        /// Finds the employee for a driver name, or returns null after logging why no single
        /// employee was found.
        /// </summary>
        private Pracownik GetPracownik(KadryModule km, string ImieNazwisko)
        {
            Pracownik prac = null;

            View kadryView = km.Pracownicy.CreateView();
            // Needs an exact match on the combined surname-and-first-name field.
            kadryView.Condition &= new FieldCondition.Equal("NazwiskoImię", ImieNazwisko);
            if (ustawieniaEnova.UzyjKierowca)
            {
                // When the UzyjKierowca setting is on, only employees whose boolean feature
                // Kierowca is set can match.
                kadryView.Condition &= new FieldCondition.FieldBool("Features.Kierowca");
            }

            // Only a single match is returned. Zero matches or several matches each write their
            // own log line and give null.
            if (kadryView.Count == 1)
            {
                prac = (Pracownik)kadryView.First();
            }
            else if (kadryView.Count == 0)
            {
                log.WriteLine("Brak pracownika w Enova: {0}", ImieNazwisko);
            }
            else
            {
                log.WriteLine("Kilku pracowników w Enova: {0}", ImieNazwisko);
            }

            return prac;
        }
    }
}
