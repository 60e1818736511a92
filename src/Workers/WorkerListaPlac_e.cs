/*
 * Adds a bonus payroll element to employees' payouts and sizes it by repeated recalculation. The
 * context-menu action works on the selected payouts. It sets the bonus so that the PIT diet
 * reduction matches the ZUS reduction, capped by a configured sickness-contribution base. The
 * spreadsheet-driven entry points match rows to payouts by employee code and raise the bonus until
 * the payout, net or gross and optionally minus sick pay, reaches the row's amount. Every entry
 * point checks the configuration first, writes Trace "Progress" lines, logs per-employee failures
 * and keeps going, and ends with a MessageBoxInformation. Each element change runs in its own
 * Session.Logout(true) transaction committed with CommitUI, and fresh payroll workers then read
 * the recalculated values.
 */
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using enova365.pridarex.Kierowcy._dodatek._config;
using PriveTec.Kierowcy._dodatek.ExtPremiujNetto;
using static enova365.pridarex.Kierowcy._dodatek._config.UstawieniaEnova;

namespace enova365.pridarex.Kierowcy._dodatek.Workers
{
    /// <summary>
    /// Context-bound worker that exposes the bonus action; all the calculation lives in static
    /// methods that share settings through UstawieniaEnova.GetInstance.
    /// </summary>
    public class WorkerListaPlac_e : ContextBase
    {
        /// <summary>
        /// Instance log handed to the static methods; each per-employee outcome, skip or error is
        /// written here.
        /// </summary>
        Log LogEnova = new Log("WorkerListaPlac_e", true);
        public WorkerListaPlac_e(Context cx) : base(cx)
        {
        }
        
        /// <summary>
        /// Name of an employee feature on the "Pracownicy" table; when it is defined and set to
        /// true for an employee, the deduction check lets that employee be bonused anyway.
        /// </summary>
        private const string FeatureIgnorujZajeciaName = "ERP_IgnorujZajecia";

        /// <summary>
        /// Shown in the local menu and run in session and progress mode, so the Trace "Progress"
        /// lines from the loop drive the progress display.
        /// </summary>
        [Action("Premiuj Pracownika",
            Target = ActionTarget.LocalMenu,
            Mode = ActionMode.Session | ActionMode.Progress,
            Icon = ActionIcon.Accept,
            Priority = 1)]
        public Object ActionPremiuj(Context cx)
        {
            // A lookup failure is swallowed and leaves null, so the approved-list guard below is
            // skipped rather than blocking the action.
            ListaPlac listaPlac = null;
            try
            {
                listaPlac = (ListaPlac)cx[typeof(ListaPlac)];
            }
            catch { }
            if (listaPlac != null)
            {
                // An approved payroll list must not be changed, so the action stops here with an
                // error box.
                if (listaPlac.Zatwierdzona)
                {
                    return new MessageBoxInformation("Premiuj Pracownika")
                    {
                        Text = "Lista Płac jest już zatwierdzona.",
                        Type = MessageBoxInformationType.Error
                    };
                }
            }
            INavigatorContext ctxo = (INavigatorContext)cx[typeof(INavigatorContext)];
            Wyplata[] WyplatyArray = null;
            try
            {
                // If the selection cannot be cast to Wyplata[] (wrong row type or no navigator),
                // the exception is turned into the "no rows selected" message.
                WyplatyArray = (Wyplata[])ctxo.SelectedRows;
            }
            catch
            {
                return new MessageBoxInformation("Premiuj Pracownika")
                {
                    Text = "Brak zaznaczonych pozycji",
                    Type = MessageBoxInformationType.Error
                };
            }

            // Per-employee failures are logged inside, so this returns the summary box even when
            // some payouts failed.
            return PremiujPracownikaWyplaty(cx.Session, LogEnova, WyplatyArray);
        }

        /// <summary>
        /// Visibility follows a settings flag; przeladuj: false reads the cached settings instead
        /// of reloading them on every menu refresh.
        /// </summary>
        public static bool IsVisibleActionPremiuj(Context cx)
        {
            return UstawieniaEnova.GetInstance(cx.Session, przeladuj: false).Workers.WorkerPremiuj;
        }

        /// <summary>
        /// Runs the gross bonus for each payout in order, after checking that the bonus definition
        /// is configured (mode 0).
        /// </summary>
        public static object PremiujPracownikaWyplaty(Session session, Log LogEnova, Soneta.Place.Wyplata[] WyplatyArray)
        {
            object setCfgResult = WeryfikacjaKonfiguracji(session, 0);
            if (setCfgResult != null)
                return setCfgResult;

            // Progress counter starts at 1, so the last payout reports 100%; e.g. payout 3 of 8
            // gives 37.5, printed as "[ 37% ] [ 3 z 8 ]".
            int ii = WyplatyArray.Count();
            int cnt = 1;
            foreach (Wyplata w in WyplatyArray)
            {
                string personEnova = w.PracHistoria.Nazwisko + w.PracHistoria.Imie + " [" + w.Pracownik.Kod + "]";
                double percentage1 = ((double)cnt / (double)ii) * 100;
                Trace.WriteLine("[ " + ((int)percentage1).ToString() + "% ] [ " + cnt.ToString() + " z " + ii.ToString() + " ] : " + personEnova, "Progress");

                // Never throws for one employee: PremiujPracownika logs its own exceptions, so the
                // loop continues.
                PremiujPracownika(LogEnova, w);
                cnt++;
            }

            return new MessageBoxInformation("Premiuj Pracownika")
            {
                Text = "Operacja premiowania wykonana - szczegóły w logu.",
                Type = MessageBoxInformationType.Information
            };
        }

        /// <summary>
        /// Reloads settings (przeladuj: true) and picks the bonus definition by mode: 0 for the
        /// gross bonus, 1 for the net bonus. It returns null when the definition exists; otherwise
        /// it returns a message box, which callers return unchanged without touching any payout.
        /// </summary>
        private static object WeryfikacjaKonfiguracji(Session session, int tryb = 0)
        {
            var comp = UstawieniaEnova.GetInstance(session, przeladuj: true);
            Soneta.Place.DefinicjaElementu defElementPremium = comp.Workers.DefinicjaElementuPremia;
            string ActionName = "Premiuj Pracownika";
            if (tryb == 1)
            {
                defElementPremium = comp.Workers.WorkerPremiujNetto.DefinicjaElementuPremiaNetto;
                ActionName = "Premiuj Pracownika Netto";
            }
            string errMessage = "";
            if (defElementPremium == null)
            {
                errMessage += "Brak definicji Premii w konfiguracji";
            }
            if (!string.IsNullOrEmpty(errMessage))
            {
                return new MessageBoxInformation(ActionName)
                {
                    Text = "Błędna konfiguracja - " + errMessage,
                    Type = MessageBoxInformationType.Information
                };
            }

            return null;
        }

        /// <summary>
        /// Spreadsheet entry point that pays each row up to its net transfer amount. It processes
        /// rows in order, and a row whose code has no payout on the list is only logged.
        /// </summary>
        public static object PremiujPracownikaWyplatyDoNetto(Session session, Log LogEnova, ListaPlac ListaPlac, List<PremiujPracData> excelData)
        {
            object setCfgResult = WeryfikacjaKonfiguracji(session, 1);
            if (setCfgResult != null)
                return setCfgResult;
            int ii = excelData.Count();
            int cnt = 1;

            foreach (PremiujPracData pnd in excelData)
            {
                string personEnova = pnd.ImieNazwisko + " [" + pnd.KodEnova + "]";
                double percentage1 = ((double)cnt / (double)ii) * 100;
                Trace.WriteLine("[ " + ((int)percentage1).ToString() + "% ] [ " + cnt.ToString() + " z " + ii.ToString() + " ] : " + personEnova, "Progress");
                // Linear search over the list's payouts by employee code; the first match wins,
                // and two rows with the same code are both applied to the same payout.
                Wyplata w = (from Wyplata w1 in ListaPlac.Wyplaty where w1.Pracownik.Kod == pnd.KodEnova select w1).FirstOrDefault();
                if (w != null)
                {
                    // The spreadsheet amount is always taken as PLN.
                    PremiujPracownikaDoNetto(LogEnova, w, new DoubleCy(pnd.PrzelewKwota, "PLN"));
                }
                else { LogEnova.WriteLine("BŁĄD Pracownik: " + personEnova + ": Nie znaleziony na Liście Wypłat - pominięto."); }
                cnt++;
            }
            return new MessageBoxInformation("Premiuj Pracownika")
            {
                Text = "Operacja premiowania wykonana - szczegóły w logu.",
                Type = MessageBoxInformationType.Information
            };
        }

        /// <summary>
        /// Gross bonus for one payout. It skips employees without the mobility package and payouts
        /// that already contain the bonus element, so running the action twice does not add a
        /// second element. It then creates and sizes the element and recalculates the configured
        /// components. Any exception is logged under the employee's name instead of being rethrown.
        /// </summary>
        static void PremiujPracownika(Log LogEnova, Wyplata wyplata)
        {
            string personEnova = wyplata.PracHistoria.Nazwisko + wyplata.PracHistoria.Imie + " [" + wyplata.Pracownik.Kod + "]";
            // Elements are matched by definition name, so this configured name must equal the
            // definition's Nazwa exactly.
            string nazwaElementuPremia = UstawieniaEnova.GetInstance(wyplata.Session).Workers.C_DefinicjaElementuPremia;
            try
            {
                KadryModule km = KadryModule.GetInstance(wyplata.Session);

                if (wyplata.PracHistoria.Etat.PakietMobilnosci == false)
                {
                    LogEnova.WriteLine("Pracownik: " + personEnova + " nie ma pakietu mobilności - pominięto.");
                    return;
                }

                var wypElementDodatek1 = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();
                if (wypElementDodatek1 != null)
                {
                    LogEnova.WriteLine("Pracownik: " + personEnova + " posiada już element Premia - pominięto.");
                    return;
                }

                // Passing null makes PremiujElementNowy create the element itself.
                PremiujElementNowy(km, wyplata, null);

                // Configured component names are recalculated after the bonus is set, because
                // their values can depend on it.
                string[] arrayNamePrzelicz = UstawieniaEnova.GetInstance(wyplata.Session).Workers.NazwyElementowDoPrzeliczeniaArray;

                PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
            }
            catch (Exception ex)
            {
                LogEnova.WriteLine("BŁĄD Pracownik: " + personEnova + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Creates the bonus element when none is given, then starts it at PomniejszenieDiety minus
        /// PomniejszenieZUS. It corrects the value for at most nine rounds. If the
        /// sickness-contribution base goes above the configured PodstawaDoPremiowania, it lowers
        /// the bonus by the excess once and stops. Otherwise it adds the remaining reduction gap
        /// until both reductions are equal. A bonus that ends at zero is deleted.
        /// </summary>
        static void PremiujElementNowy(KadryModule km, Wyplata wyplata, WypElement wypElementDodatek)
        {
            var cfg = UstawieniaEnova.GetInstance(wyplata.Session);
            string nazwaElementuPremia = cfg.Workers.C_DefinicjaElementuPremia;
            if (wypElementDodatek == null)
            {
                // The definition is looked up by name through the WgNazwy indexer before the row
                // is added.
                Soneta.Place.DefinicjaElementu defElementPremiaEnova = km.Place.DefElementow.WgNazwy[nazwaElementuPremia];
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    wypElementDodatek = new Soneta.Place.WypElementDodatek(wyplata, defElementPremiaEnova);
                    km.Place.WypElementy.AddRow(wypElementDodatek);
                    tran.CommitUI();
                }
            }

            //pierwsza runda z wartoscia absolutna
            WyplataSkładkiWorker wyplataSkladkiPodstawa = new WyplataSkładkiWorker();
            wyplataSkladkiPodstawa.Wypłata = wyplata;
            decimal podstawaChorobowaEnova = wyplataSkladkiPodstawa.Razem.Chorobowa.Podstawa;

            // PIT info worker bound to the payout; its reduction values are read inside the
            // transaction below, after the element exists.
            var infoWorkerInfo = new Wyplata.PITInfoWorker();
            infoWorkerInfo.Wypłata = wyplata;
            decimal PomniejszenieDiety = 0;
            decimal PomniejszenieZUS = 0;
            decimal roznica = 0;

            using (ITransaction tran = wyplata.Session.Logout(true))
            {

                infoWorkerInfo.Wypłata = wyplata;
                PomniejszenieDiety = infoWorkerInfo.PomniejszenieDiety;
                PomniejszenieZUS = infoWorkerInfo.PomniejszenieZUS;
                // Example: diet reduction 500 and ZUS reduction 300 give an initial bonus of 200.
                roznica = PomniejszenieDiety - PomniejszenieZUS;

                wypElementDodatek.Wartosc = roznica;
                tran.CommitUI();
            }
            {
                // Bounded loop: i runs from 1 to 9, so there are at most nine correction rounds
                // even if the reductions never become equal.
                for (int i = 1; i < 10; i++)
                {
                    // A new contributions worker is created each round, so the base reflects the
                    // value committed in the previous round.
                    WyplataSkładkiWorker wyplataSkladki = new WyplataSkładkiWorker();
                    wyplataSkladki.Wypłata = wyplata;
                    decimal podstawaChorobowa = wyplataSkladki.Razem.Chorobowa.Podstawa;
                    // Example: configured base 5000 and computed base 5120 give an excess of 120,
                    // so a bonus of 200 drops to 80. If the result would be zero or less, the
                    // transaction ends uncommitted, and the loop still stops.
                    if (cfg.Workers.PodstawaDoPremiowania < podstawaChorobowa)
                    {
                        //jezeli podstawa w enova jest większa od zaokraglenia w nule to zejdz o róznice
                        decimal roznicaZero = podstawaChorobowa - cfg.Workers.PodstawaDoPremiowania;
                        using (ITransaction tran = wyplata.Session.Logout(true))
                        {
                            // The element is fetched again by name from the payout instead of
                            // reusing the local reference.
                            var wypElementDodatek2 = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();
                            decimal wartoscC = wypElementDodatek2.Wartosc - roznicaZero;
                            if (wartoscC > decimal.Zero)
                            {
                                wypElementDodatek2.Wartosc = wartoscC;
                                tran.CommitUI();
                            }
                        }
                        break;
                    }

                    using (ITransaction tran = wyplata.Session.Logout(true))
                    {
                        var wypElementDodatek2 = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();

                        // A fresh PIT worker is needed so the reductions are read after the last
                        // committed change.
                        infoWorkerInfo = new Wyplata.PITInfoWorker();
                        infoWorkerInfo.Wypłata = wyplata;
                        PomniejszenieDiety = infoWorkerInfo.PomniejszenieDiety;
                        PomniejszenieZUS = infoWorkerInfo.PomniejszenieZUS;

                        // Converged: the reductions match, so no further change is made.
                        if (PomniejszenieDiety == PomniejszenieZUS)
                        {
                            break;
                        }
                        roznica = PomniejszenieDiety - PomniejszenieZUS;
                        decimal wartoscC = wypElementDodatek2.Wartosc + roznica;
                        // Zero is accepted here, unlike in the base cap above; a bonus that
                        // reaches zero is then removed by the check after the loop.
                        if (wartoscC >= decimal.Zero)
                        {
                            wypElementDodatek2.Wartosc = wypElementDodatek2.Wartosc + roznica;
                            tran.CommitUI();
                        }
                    }
                }
                // A zero-value bonus element is deleted, so the payout does not carry an empty
                // bonus line.
                if (wypElementDodatek != null)
                {
                    if (wypElementDodatek.Wartosc == decimal.Zero)
                    {
                        using (ITransaction tran = wyplata.Session.Logout(true))
                        {
                            wypElementDodatek.Delete();
                            tran.CommitUI();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Variant of the gross sizing without the contribution-base cap, the non-negative guard or
        /// the zero cleanup. It sets the bonus to the reduction gap, then adds the remaining gap
        /// for up to nine rounds until diet and ZUS reductions are equal.
        /// </summary>
        static void PremiujElement(KadryModule km, Wyplata wyplata, WypElement wypElementDodatek)
        {
            string nazwaElementuPremia = UstawieniaEnova.GetInstance(wyplata.Session).Workers.C_DefinicjaElementuPremia;
            if (wypElementDodatek == null)
            {
                DefinicjaElementu defElementPremiaEnova = km.Place.DefElementow.WgNazwy[nazwaElementuPremia];
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    wypElementDodatek = new Soneta.Place.WypElementDodatek(wyplata, defElementPremiaEnova);
                    km.Place.WypElementy.AddRow(wypElementDodatek);
                    tran.CommitUI();
                }
            }

            using (ITransaction tran = wyplata.Session.Logout(true))
            {

                var infoWorkerInfo = new Wyplata.PITInfoWorker();
                infoWorkerInfo.Wypłata = wyplata;
                decimal PomniejszenieDiety = infoWorkerInfo.PomniejszenieDiety;
                decimal PomniejszenieZUS = infoWorkerInfo.PomniejszenieZUS;
                decimal roznica = PomniejszenieDiety - PomniejszenieZUS;
                wypElementDodatek.Wartosc = roznica;

                tran.CommitUI();
            }

            // Example round: diet 500 and ZUS 450 add 50 to the bonus, and the next round rereads
            // both values.
            for (int i = 1; i < 10; i++)
            {
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    var wypElementDodatek2 = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();

                    var infoWorkerInfo = new Wyplata.PITInfoWorker();
                    infoWorkerInfo.Wypłata = wyplata;
                    decimal PomniejszenieDiety = infoWorkerInfo.PomniejszenieDiety;
                    decimal PomniejszenieZUS = infoWorkerInfo.PomniejszenieZUS;

                    if (PomniejszenieDiety == PomniejszenieZUS)
                    {
                        break;
                    }
                    decimal roznica = PomniejszenieDiety - PomniejszenieZUS;
                    wypElementDodatek2.Wartosc += roznica;

                    tran.CommitUI();
                }
            }

        }

        /// <summary>
        /// Sizes the net bonus so the payout's Wartosc, minus net sick pay when KwotaBezL4 is set,
        /// reaches DoWyplaty. It adds the shortfall until it is at most 4, recalculates components,
        /// rounds to whole units and steps up by one until the target is met, then recalculates
        /// again. Nothing changes when the payout already meets the target.
        /// </summary>
        private static void PremiujElementDoNetto(KadryModule km, Wyplata wyplata, WypElement wypElementDodatek, DoubleCy DoWyplaty)
        {
            var cfg = UstawieniaEnova.GetInstance(wyplata.Session);
            var cfgPremiujNetto = cfg.Workers.WorkerPremiujNetto;
            string nazwaElementuPremia = cfgPremiujNetto.C_DefinicjaElementuPremiaNetto;
            string[] arrayNamePrzelicz = cfgPremiujNetto.NazwyElementowDoPrzeliczeniaArray;
            bool premiowac = false;
            var kwotaBezL4 = cfgPremiujNetto.KwotaBezL4;
            decimal chorobowaL4 = default;
            // With KwotaBezL4 the net amounts of sick-pay elements are left out of the comparison;
            // otherwise kwotaL4 stays zero.
            if (kwotaBezL4) chorobowaL4 = GetKwotaL4(wyplata, ToolsConfig.RodzajPremiowania.odNetto);
            var kwotaL4 = new Currency(chorobowaL4, wyplata.Wartosc.Symbol);
            // Example: Wartosc 3000, sick pay 200 and target 3500 give 2800 < 3500, so a bonus is
            // needed.
            if (wyplata.Wartosc - kwotaL4 < DoWyplaty)
            {
                premiowac = true;
            }
            string komunikat = "Pominięto pracownik posiada: ";
            string zajeciaKom = "";
            // The deduction check either returns true or throws with the reason, so a blocked
            // employee leaves through the caller's catch and is logged.
            premiowac &= SprawdzCzyPremiowacZajecia(wyplata);
            if (premiowac == false)
            {
                if (!string.IsNullOrEmpty(zajeciaKom))
                {
                    throw new Exception(komunikat + zajeciaKom);
                }
            }
            else
            {
                if (wypElementDodatek == null)
                {
                    Soneta.Place.DefinicjaElementu defElementPremiaEnova = km.Place.DefElementow.WgNazwy[nazwaElementuPremia];
                    using (ITransaction tran = wyplata.Session.Logout(true))
                    {
                        wypElementDodatek = new Soneta.Place.WypElementDodatek(wyplata, defElementPremiaEnova);
                        km.Place.WypElementy.AddRow(wypElementDodatek);
                        tran.CommitUI();
                    }
                }

                Currency wyplataBrutto = GetWyplataBrutto(wyplata);
                using (ITransaction tran = wyplata.Session.Logout(true))
                {

                    Currency roznicaNetto = Currency.Zero;
                    // Example: target 3500 and current 2800 add 700. If the payout then shows
                    // 3300, another 200 is added, and the loop ends once the shortfall is 4 or
                    // less (or negative).
                    do
                    {
                        //dodaj poprawę premii które zostanie spowodowane zasiłkiem chorobowym
                        roznicaNetto = DoWyplaty - (wyplata.Wartosc - kwotaL4);
                        wypElementDodatek.Wartosc += roznicaNetto.Value;
                    }
                    while (roznicaNetto.Value > 4m);

                    tran.CommitUI();
                }

                // Components are recalculated after the commit, so the rounding step below
                // compares against updated values.
                PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    // Round to whole units, then add 1 at a time until the payout minus sick pay
                    // reaches the target, so the final payout is at or just above it.
                    wypElementDodatek.Wartosc = Math.Round(wypElementDodatek.Wartosc, 0);
                    if (wyplata.Wartosc - kwotaL4 < DoWyplaty)
                    {
                        do
                        {
                            wypElementDodatek.Wartosc += decimal.One;
                        }
                        while (wyplata.Wartosc - kwotaL4 < DoWyplaty);
                    }

                    tran.CommitUI();

                }
                // Second recalculation, so components reflect the rounded and stepped bonus.
                PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
            }
        }

        /// <summary>
        /// Gross amount from the payout-type specific info worker.
        /// </summary>
        private static Currency GetWyplataBrutto(Wyplata wyplata)
        {
            Wyplata.InfoWorker infoWorker = GetWyplataInfoWorker(wyplata);
            return infoWorker.Brutto;
        }

        /// <summary>
        /// Recalculates each named element by flipping Korekta and committing, then flipping it
        /// back in a second commit, so the flag ends unchanged. Names not on the payout are
        /// skipped.
        /// </summary>
        private static void PrzeliczPonownieSkladniki(string[] ArrayName, Wyplata wyplata)
        {
            foreach (var wypElemNazwa in ArrayName)
            {
                WypElement wypElement = wyplata.Elementy.Where(e => e.Definicja.Nazwa == wypElemNazwa).FirstOrDefault();

                if (wypElement != null)
                {

                    // Time is saved before the toggles and written back to the main component, so
                    // the element's time ends as it was before recalculation.
                    Time czasElementuGet = wypElement.Czas;
                    using (ITransaction tran = wyplata.Session.Logout(true))
                    {
                        wypElement.Korekta = !wypElement.Korekta;
                        tran.CommitUI();
                    }
                    using (ITransaction tran = wyplata.Session.Logout(true))
                    {
                        wypElement.Korekta = !wypElement.Korekta;
                        wypElement.SkładnikGłówny.Czas = czasElementuGet;
                        tran.CommitUI();
                    }
                }
            }
        }

        /// <summary>
        /// Net bonus for one payout; it passes the existing bonus element, or null to have one
        /// created. Exceptions, including the deduction-check skip reason, are logged with the
        /// employee's name.
        /// </summary>
        static void PremiujPracownikaDoNetto(Log LogEnova, Wyplata wyplata, DoubleCy DoWyplaty)
        {
            string personEnova = wyplata.PracHistoria.Nazwisko + wyplata.PracHistoria.Imie + " [" + wyplata.Pracownik.Kod + "]";
            string nazwaElementuPremia = UstawieniaEnova.GetInstance(wyplata.Session).Workers.WorkerPremiujNetto.C_DefinicjaElementuPremiaNetto;
            try
            {
                KadryModule km = KadryModule.GetInstance(wyplata.Session);
                var wypElementDodatek1 = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();
                PremiujElementDoNetto(km, wyplata, wypElementDodatek1, DoWyplaty);

            }
            catch (Exception ex)
            {
                LogEnova.WriteLine("BŁĄD Pracownik: " + personEnova + ": " + ex.Message);
            }
        }


        /// <summary>
        /// Picks the comparison amount: gross from the info worker, in the payout's currency
        /// symbol, for odBrutto; the payout's Wartosc for any other basis.
        /// </summary>
        private static DoubleCy GetKwotaWyplaty(Wyplata wyplata, ToolsConfig.RodzajPremiowania premiujOd)
        {
            if (premiujOd == ToolsConfig.RodzajPremiowania.odBrutto)
            {
                var getWyplata = GetWyplataInfoWorker(wyplata);

                return new Currency(getWyplata.Brutto, wyplata.Wartosc.Symbol);
            }
            return wyplata.Wartosc;
        }


        /// <summary>
        /// Spreadsheet entry point with a selectable basis (gross or net). Each matched row is
        /// wrapped in its own try/catch, so one failing employee is logged and the rest still run.
        /// Rows without a payout on the list are logged and skipped.
        /// </summary>
        public static object PremiujPracownikaListaPlac(Session session, Log LogEnova, ListaPlac ListaPlac, List<PremiujPracData> excelData, ToolsConfig.RodzajPremiowania premiujOd)
        {
            object setCfgResult = WeryfikacjaKonfiguracji(session, 1);
            if (setCfgResult != null)
                return setCfgResult;
            int ii = excelData.Count();
            int cnt = 1;

            foreach (PremiujPracData pnd in excelData)
            {
                string personEnova = pnd.ImieNazwisko + " [" + pnd.KodEnova + "]";
                double percentage1 = ((double)cnt / (double)ii) * 100;
                Trace.WriteLine("[ " + ((int)percentage1).ToString() + "% ] [ " + cnt.ToString() + " z " + ii.ToString() + " ] : " + personEnova, "Progress");
                Wyplata w = (from Wyplata w1 in ListaPlac.Wyplaty where w1.Pracownik.Kod == pnd.KodEnova select w1).FirstOrDefault();
                if (w != null)
                {
                    try
                    {
                        // The row's transfer amount becomes the target in PLN for the chosen
                        // basis.
                        PremiujPracownikaWyplata(LogEnova, w, new DoubleCy(pnd.PrzelewKwota, "PLN"), premiujOd);
                    }
                    catch (Exception ex)
                    {
                        LogEnova.WriteLine("BŁĄD Pracownik: " + personEnova + ": " + ex.Message);
                    }
                }
                else { LogEnova.WriteLine("BŁĄD Pracownik: " + personEnova + ": Nie znaleziony na Liście Wypłat - pominięto."); }
                cnt++;
            }
            return new MessageBoxInformation("Premiuj Pracownika")
            {
                Text = "Operacja premiowania wykonana - szczegóły w logu.",
                Type = MessageBoxInformationType.Information
            };
        }

        /// <summary>
        /// Sizes the bonus so the amount on the chosen basis, minus optional sick pay, reaches
        /// PremiujDo. The deduction check runs first and throws for blocked employees. The bonus
        /// element is created before the target comparison, so it stays even when the payout is
        /// skipped as already high enough. Sizing then follows the same shortfall, rounding and
        /// step-up sequence as the net variant.
        /// </summary>
        private static void PremiujPracownikaWyplata(Log LogEnova, Wyplata wyplata, DoubleCy PremiujDo, ToolsConfig.RodzajPremiowania premiujOd)
        {
            var cfg = UstawieniaEnova.GetInstance(wyplata.Session);
            var cfgPremiujNetto = cfg.Workers.WorkerPremiujNetto;
            string nazwaElementuPremia = cfgPremiujNetto.C_DefinicjaElementuPremiaNetto;
            string[] arrayNamePrzelicz = cfgPremiujNetto.NazwyElementowDoPrzeliczeniaArray;

            bool premiowac = SprawdzCzyPremiowacZajecia(wyplata);

            decimal chorobowaL4 = default;
            if (cfgPremiujNetto.KwotaBezL4)
            {
                chorobowaL4 = GetKwotaL4(wyplata, premiujOd);
            }
            // Sick pay uses the currency symbol of DoWypłaty for the comparison.
            var kwotaL4 = new Currency(chorobowaL4, wyplata.DoWypłaty.Symbol);
            var wypElementDodatek = wyplata.Elementy.Where(e => e.Definicja.Nazwa == nazwaElementuPremia).FirstOrDefault();
            if (wypElementDodatek == null)
            {
                DefinicjaElementu defElementPremiaEnova = wyplata.Module.DefElementow.WgNazwy[nazwaElementuPremia];
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    wypElementDodatek = new WypElementDodatek(wyplata, defElementPremiaEnova);
                    wyplata.Module.WypElementy.AddRow(wypElementDodatek);
                    tran.CommitUI();
                }
            }
            var wyplataObecnaWartosc = GetKwotaWyplaty(wyplata, premiujOd);
            // Example: gross basis, Brutto 6000, no sick pay and target 5500 gives 6000 ≥ 5500, so
            // the payout is only logged.
            if (wyplataObecnaWartosc - kwotaL4 >= PremiujDo)
            {
                LogEnova.WriteLine($"Pracownik: {wyplata.Pracownik}: Kwota enova wyższa niż plik - pominięto.");
            }
            else
            {
                Currency roznicaNetto = Currency.Zero;
                do
                {
                    //dodaj poprawę premii które zostanie spowodowane zasiłkiem chorobowym
                    using (ITransaction tran = wyplata.Session.Logout(true))
                    {
                        // The amount is reread in every pass, so each shortfall is measured after
                        // the previous commit.
                        wyplataObecnaWartosc = GetKwotaWyplaty(wyplata, premiujOd);
                        roznicaNetto = PremiujDo - (wyplataObecnaWartosc - kwotaL4);
                        wypElementDodatek.Wartosc += roznicaNetto.Value;
                        tran.CommitUI();
                    }
                    // With AP_UżywajPremia the components are recalculated after every pass, so
                    // the next shortfall already sees them; otherwise they are recalculated once
                    // after the loop.
                    if (cfg.AlgorytmyPlacowe.AP_UżywajPremia)
                    {
                        PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
                    }
                }
                while (roznicaNetto.Value > 4m);
                if (!cfg.AlgorytmyPlacowe.AP_UżywajPremia)
                {
                    PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
                }
                using (ITransaction tran = wyplata.Session.Logout(true))
                {
                    // Math.Round on decimal rounds half to even: 1234.5 becomes 1234, 1235.5
                    // becomes 1236, and 1234.6 becomes 1235.
                    wypElementDodatek.Wartosc = Math.Round(wypElementDodatek.Wartosc, 0);
                    wyplataObecnaWartosc = GetKwotaWyplaty(wyplata, premiujOd);
                    if (wyplataObecnaWartosc - kwotaL4 < PremiujDo)
                    {
                        do
                        {
                            // Adds one unit per pass and rereads the amount, until the amount
                            // minus sick pay is no longer below the target.
                            wypElementDodatek.Wartosc++;
                            wyplataObecnaWartosc = GetKwotaWyplaty(wyplata, premiujOd);
                        }
                        while (wyplataObecnaWartosc - kwotaL4 < PremiujDo);
                    }
                    tran.CommitUI();
                }
                PrzeliczPonownieSkladniki(arrayNamePrzelicz, wyplata);
            }
        }

        /// <summary>
        /// True when the ignore-deductions feature is defined on the "Pracownicy" table, i.e. the
        /// ByName lookup returns a definition.
        /// </summary>
        private static bool SprawdzCzyIstniejeCecha(Session session)
        {
            BusinessModule module = BusinessModule.GetInstance(session);
            var cecha = module.FeatureDefs.ByName["Pracownicy", FeatureIgnorujZajeciaName];
            return cecha != null;
        }

        /// <summary>
        /// Acts only when skipping bailiff seizures or alimony is enabled. An employee with the
        /// ignore feature set passes at once. Otherwise it scans the payout's elements by lowercase
        /// name or fixed definition Guid. Each flag added to the result counts only when its option
        /// is on. It returns true or throws an Exception listing the reasons; it never returns
        /// false.
        /// </summary>
        private static bool SprawdzCzyPremiowacZajecia(Wyplata wyplata)
        {
            string komunikat = "Pominięto pracownik posiada: ";
            string zajeciaKom = "";
            bool premiowac = true;
            var cfgPremiujNetto = UstawieniaEnova.GetInstance(wyplata.Session).Workers.WorkerPremiujNetto;
            if (cfgPremiujNetto.PominZajecieKomornicze || cfgPremiujNetto.PominAlimenty)
            {
                // The feature value is read only when the feature definition exists.
                if (SprawdzCzyIstniejeCecha(wyplata.Session))
                {
                    bool feature = wyplata.Pracownik.Features.GetBool(FeatureIgnorujZajeciaName);
                    if (feature)
                        return true;
                }
                bool zajecieKomornicze = false;
                bool alimenty = false;
                foreach (WypElement wypElemenet in wyplata.Elementy)
                {
                    // Names are lowercased, so substring matches ignore case.
                    string wypElem = wypElemenet.Nazwa.ToLower();
                    // An element counts as a bailiff seizure by either name spelling or by a fixed
                    // definition Guid.
                    if (wypElem.Contains("zajęcie komornicze") ||
                        wypElem.Contains("zajęcia komornicze") ||
                        wypElemenet.Definicja.Guid == new Guid("00000000-0007-0002-0159-000000000000"))
                    {
                        zajecieKomornicze = true;
                    }
                    if (wypElem.Contains("alimenty") ||
                        wypElemenet.Definicja.Guid == new Guid("00000000-0007-0002-0158-000000000000"))
                    {
                        alimenty = true;
                    }
                }

                // Example: alimony on the payout with PominAlimenty off does not block the bonus.
                if (zajecieKomornicze && cfgPremiujNetto.PominZajecieKomornicze)
                {
                    premiowac = false;
                    zajeciaKom += "Zajęcie komornicze";
                }
                if (alimenty && cfgPremiujNetto.PominAlimenty)
                {
                    premiowac = false;
                    // Example reason text with both found: "Zajęcie komornicze,Alimenty".
                    if (!string.IsNullOrEmpty(zajeciaKom))
                        zajeciaKom += ",";
                    zajeciaKom += "Alimenty";
                }
            }
            // Any blocking finding produces non-empty text here, so reaching this point with
            // premiowac false always throws.
            if (premiowac == false)
            {
                if (!string.IsNullOrEmpty(zajeciaKom))
                {
                    throw new Exception(komunikat + zajeciaKom);
                }
            }
            return premiowac;
        }

        /// <summary>
        /// Sums the sick-pay elements, matched by lowercase substrings of their names. It adds
        /// Netto for the net basis and Wartosc otherwise, and returns 0 when none match.
        /// </summary>
        private static decimal GetKwotaL4(Wyplata wyplata, ToolsConfig.RodzajPremiowania premiujOd)
        {
            decimal odBrutto = 0;
            foreach (var wypElement in wyplata.Elementy)
            {
                var nameElementName = wypElement.Nazwa.ToLower();
                if (nameElementName.Contains("wynagr.chorobowe") || nameElementName.Contains("zas.chorobowy"))
                {
                    odBrutto += premiujOd == ToolsConfig.RodzajPremiowania.odNetto ? wypElement.Netto : wypElement.Wartosc;
                }
            }

            return odBrutto;
        }

        /// <summary>
        /// Chooses the info worker by payout type (Etat, Umowa, Inne) and binds the payout through
        /// an as-cast; any other Typ returns null.
        /// </summary>
        private static Wyplata.InfoWorker GetWyplataInfoWorker(Wyplata wyplata)
        {
            Wyplata.InfoWorker extensibleWorker = null;
            if (wyplata.Typ == TypWyplaty.Etat)
            {
                WyplataEtatWorker wyplataEtatWorker = new WyplataEtatWorker();
                wyplataEtatWorker.Wypłata = wyplata as WyplataEtat;
                extensibleWorker = wyplataEtatWorker;
            }
            else if (wyplata.Typ == TypWyplaty.Umowa)
            {
                WyplataUmowaWorker wyplataUmowaWorker = new WyplataUmowaWorker();
                wyplataUmowaWorker.Wypłata = wyplata as WyplataUmowa;
                extensibleWorker = wyplataUmowaWorker;
            }
            else if (wyplata.Typ == TypWyplaty.Inne)
            {
                WyplataInneWorker wyplataInneWorker = new WyplataInneWorker();
                wyplataInneWorker.Wypłata = wyplata as WyplataInne;
                extensibleWorker = wyplataInneWorker;
            }
            return extensibleWorker;
        }
    }
}
