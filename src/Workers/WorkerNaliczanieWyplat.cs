/*
 * Adds bonus actions to payroll. One applies a bonus to the payment slips selected in a list. Two
 * others import a spreadsheet of employee amounts and pass them to WorkerListaPlac_e for the
 * payroll list in context. The import classes first read ListaPlac from the context and refuse an
 * approved list, keeping the list in a property, then ask for a PremiujListaPlacPrms. Their
 * callback checks the file, opens it from uploaded data or from disk, reads the active sheet row
 * by row into PremiujPracData, and hands the list on. Any failure becomes a warning box with the
 * exception text, and each action is shown only while its switch in UstawieniaEnova is on.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Place;
using Soneta.Business.App;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using enova365.pridarex.Kierowcy._dodatek._config;
using PriveTec.Kierowcy._dodatek.ExtPremiujNetto;

namespace enova365.pridarex.Kierowcy._dodatek.Workers
{
    /// <summary>
    /// Applies the bonus to the Wyplata rows selected in the navigator;
    /// WorkerListaPlac_e.PremiujPracownikaWyplaty does the work.
    /// </summary>
    public class WorkerNaliczanieWyplat_e : ContextBase
    {
        Log LogEnova = new Log("WorkerNaliczanieWyplat_e", true);

        public WorkerNaliczanieWyplat_e(Context cx) : base(cx)
        {
        }
        [Action("Premiuj Pracownika",
          Mode = ActionMode.SingleSession,
          Target = ActionTarget.ToolbarWithText,
          Icon = ActionIcon.TASK,
          Priority = 1
          )]
        public object ActionPremiuj(Context cx)
        {
            // If the context has no INavigatorContext, row is null and the access below throws,
            // which ends in the same warning as a missing selection.
            INavigatorContext row = cx[typeof(INavigatorContext)] as INavigatorContext;

            Wyplata[] lst = null;

            try
            {
                // The cast throws InvalidCastException when SelectedRows is not a Wyplata array,
                // so rows of another type also end in the warning below.
                lst = (Wyplata[])row.SelectedRows;
            }
            catch
            {
                return new MessageBoxInformation(null)
                {
                    Caption = "Premiuj Pracownika",
                    Text = $"Brak zaznaczonych pozycji",
                    Type = MessageBoxInformationType.Warning,
                };
            }

            // Per-employee results go to LogEnova, so the answer does not report which slips got a
            // bonus; a wrong configuration is answered with its message.
            return WorkerListaPlac_e.PremiujPracownikaWyplaty(cx.Session, LogEnova, lst);
        }

        public static bool IsVisibleActionPremiuj(Context cx)
        {
            // The action is hidden when the WorkerPremiuj switch is off.
            if (UstawieniaEnova.GetInstance(cx.Session, false).Workers.WorkerPremiuj == false)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Imports a spreadsheet of bonus amounts for the payroll list in context; RodzajPrem from the
    /// dialog is passed on as the bonus kind.
    /// </summary>
    public class WorkerPremiujPracownika : ContextBase
    {
        Log LogEnova = new Log("WorkerPremiujPracownika", true);

        public WorkerPremiujPracownika(Context cx) : base(cx)
        {
        }

        /// <summary>
        /// Set by SprawdzListePlac and read later by the import callback, so the check must run
        /// first on the same instance.
        /// </summary>
        public ListaPlac ListaPlac { get; set; }
        [Action("Import Premiuj",
         Priority = 1,
         Icon = ActionIcon.TASK,
         Target = ActionTarget.ToolbarWithText,
         Mode = ActionMode.SingleSession | ActionMode.Progress)]
        public object ActionPremiujNetto(Context cx)
        {
            // A non-null result is the warning about an approved list; it is returned instead of
            // the dialog.
            object r = SprawdzListePlac(cx);
            if (r != null)
                return r;


            // Opens a parameter form for PremiujListaPlacPrms and runs ImportDanychAction with the
            // filled parameters.
            return QueryContextInformation.Create<PremiujListaPlacPrms>((prms) =>
                ImportDanychAction(prms));
        }

        public static bool IsVisibleActionPremiujNetto(Context cx)
        {
            // Uses the same WorkerPremiujNetto switch as WorkersPremiujPracownikaDoNetto.
            if (UstawieniaEnova.GetInstance(cx.Session, false).Workers.WorkerPremiujNetto.WorkerPremiujNetto == false)
                return false;
            return true;
        }

        private object SprawdzListePlac(Context cx)
        {
           // Reset first so that a failed lookup leaves it null rather than a list from an earlier
           // call.
           ListaPlac = null;
            try
            {
                ListaPlac = cx[typeof(ListaPlac)] as ListaPlac;
            }
            catch { }

            // With no list in context nothing is checked, and the import still goes ahead with
            // ListaPlac null.
            if (ListaPlac != null)
            {
                if (ListaPlac.Zatwierdzona == true)
                    return new MessageBoxInformation(null)
                    {
                        Caption = "Import Premiuj Pracownika",
                        Text = "Lista Płac jest już zatwierdzona.",
                        Type = MessageBoxInformationType.Warning,
                    };
            }

            return null;
        }
        /// <summary>
        /// Returns null when the file can be used, otherwise the warning to show. In enova365 mode
        /// only the chosen name is checked, because the content comes from uploaded data.
        /// </summary>
        object WczytajPlik(PremiujListaPlacPrms prms)
        {
            string plik = BusApplication.Instance.Is365 ? prms.PlikMulti : prms.Plik;
            if (string.IsNullOrEmpty(plik))
            {
                return MsgBox.Show("enova365", "Brak wybranego Pliku",
                         MessageBoxInformationType.Warning);
            }

            try
            {
                if (!BusApplication.Instance.Is365)
                {
                    if (!File.Exists(prms.Plik))
                    {
                        return MsgBox.Show("enova365", "Plik nie istnieje",
                                MessageBoxInformationType.Warning);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception during the check becomes a warning that includes the path.
                return MsgBox.Show("enova365", "Błąd pliku. " + string.Format("Błąd: {0} \n Ścieżka: {1}", ex.Message, prms.Plik),
                  MessageBoxInformationType.Warning);
            }
        }
        object ImportDanychAction(PremiujListaPlacPrms prms)
        {
            try
            {
                // Collects one PremiujPracData per data row; nothing is passed on until the whole
                // sheet has been read.
                List<PremiujPracData> tmpLista = new List<PremiujPracData>();

                var info = WczytajPlik(prms);
                if (info != null)
                    return info;

                string fname = prms.GetFileName();

                // In enova365 mode the stream comes from the uploaded data; otherwise the file
                // from GetFileName() is opened read-only. The using block disposes the stream
                // either way.
                using (Stream st = BusApplication.Instance.Is365 ? prms.Data.GetStream() : new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook lp;

                    // The match ignores case, so ".XLS" goes to HSSFWorkbook and ".xlsx" to XSSFWorkbook.
                    if (fname.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                    {
                        lp = new HSSFWorkbook(st);
                    }
                    else
                    {
                        lp = new XSSFWorkbook(st, false);
                    }


                    // Only the sheet that was active when the workbook was saved is read.
                    var arkusz = lp.GetSheetAt(lp.ActiveSheetIndex);

                    //pierwszy wiersz

                    bool first = false;
                    for (int i = arkusz.FirstRowNum; i <= arkusz.LastRowNum; ++i)
                    {
                        var row = arkusz.GetRow(i);

                        // Rows that do not exist in the sheet come back null and are skipped
                        // without ending the loop.
                        if (null == row)
                            continue;

                        // The first existing row is taken as the header, whatever it contains.
                        if (!first)
                        {
                            first = true;
                            continue;
                        }

                        // The first row whose cells are all blank, or which has no cells at all,
                        // ends the import, and later rows are not read.
                        if (row.Cells.All(d => d.CellType == CellType.Blank))
                            break;

                        // Column A holds the name, B the enova code and C the amount; a missing
                        // cell gives an empty string.
                        var imie = GetCellToString(row.GetCell(0));
                        var enovaId = GetCellToString(row.GetCell(1));
                        var kwota = GetCellToString(row.GetCell(2));

                        PremiujPracData data = new PremiujPracData();
                        data.ImieNazwisko = imie;
                        data.KodEnova = enovaId;
                        // An empty or text amount makes double.Parse throw. The outer catch then
                        // aborts the whole file before anything is applied. A numeric cell arrives
                        // as text in the current culture, the one double.Parse reads it with.
                        data.PrzelewKwota = double.Parse(kwota);

                        tmpLista.Add(data);
                    }
                }



                // A sheet with only a header stops here, before WorkerListaPlac_e is called.
                if (tmpLista.Count == 0)
                    return MsgBox.Show("Import Excel", "Nie wczytano żadnych pozycji",
                         MessageBoxInformationType.Information);

                // A return value of another type makes the cast throw, and the outer catch turns
                // that into a warning.
                var wynik = (MessageBoxInformation)WorkerListaPlac_e.PremiujPracownikaListaPlac(prms.Session, LogEnova,ListaPlac, tmpLista, prms.RodzajPrem);
                // A wrong configuration is answered with its message; nothing was applied.
                if (wynik.Text.StartsWith("Błędna konfiguracja"))
                    return wynik;

                return MsgBox.Show("Import Excel", "Koniec importu. Więcej szczegołów w logu",
                         MessageBoxInformationType.Information);
            }
            catch (Exception ex)
            {
                // Failures from opening, parsing and the bonus call all end here, showing only the
                // exception message.
                return MsgBox.Show("Import Excel", ex.Message,
                         MessageBoxInformationType.Warning);
            }
        }

        /// <summary>
        /// Numeric cells give NumericCellValue formatted in the current culture, for example 1500.5
        /// as "1500,5" under a Polish culture. String cells give their text, and formula, boolean,
        /// blank and error cells give "". A formula amount therefore fails the later parse even
        /// when it evaluates to a number. A null cell throws inside the try and also gives "".
        /// </summary>
        string GetCellToString(ICell value)
        {
            string wynik = "";
            try
            {
                wynik = "";
                string typ = value.CellType.ToString();
                if (typ == "Numeric")
                {
                    wynik = value.NumericCellValue.ToString();
                }

                else if (typ == "String")
                {
                    return value.StringCellValue;
                }
                else
                {
                    wynik = "";
                }
                return wynik;
            }
            catch
            { }
            return "";
        }
    }

    /// <summary>
    /// Runs the same import as WorkerPremiujPracownika, but the rows go to
    /// PremiujPracownikaWyplatyDoNetto, no bonus kind is passed, and the approved-list check is
    /// written inline.
    /// </summary>
    public class WorkersPremiujPracownikaDoNetto : ContextBase
    {
        Log LogEnova = new Log("WorkerPremiujPracownikaNetto", true);

        public WorkersPremiujPracownikaDoNetto(Context cx) : base(cx)
        {
        }

        public ListaPlac ListaPlac { get; set; }

        public object ActionPremiuj(Context cx)
        {
            // Set here and read by ImportDanychAction once the dialog returns.
            ListaPlac = null;
            try
            {
                ListaPlac = cx[typeof(ListaPlac)] as ListaPlac;
            }
            catch { }

            if (ListaPlac != null)
            {
                if (ListaPlac.Zatwierdzona == true)
                    return new MessageBoxInformation(null)
                    {
                        Caption = "Premiuj Pracownika Netto",
                        Text = "Lista Płac jest już zatwierdzona.",
                        Type = MessageBoxInformationType.Warning,
                    };
            }

            return QueryContextInformation.Create<PremiujListaPlacPrms>((prms) =>
                ImportDanychAction(prms));
        }
        /// <summary>
        /// Makes the same checks as WczytajPlik in WorkerPremiujPracownika.
        /// </summary>
        public object WczytajPlik(PremiujListaPlacPrms prms)
        {
            string plik = BusApplication.Instance.Is365 ? prms.PlikMulti : prms.Plik;
            if (string.IsNullOrEmpty(plik))
            {
                return MsgBox.Show("enova365", "Brak wybranego Pliku",
                         MessageBoxInformationType.Warning);
            }

            try
            {
                if (!BusApplication.Instance.Is365)
                {
                    if (!File.Exists(prms.Plik))
                    {
                        return MsgBox.Show("enova365", "Plik nie istnieje",
                                MessageBoxInformationType.Warning);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return MsgBox.Show("enova365", "Błąd pliku. " + string.Format("Błąd: {0} \n Ścieżka: {1}", ex.Message, prms.Plik),
                  MessageBoxInformationType.Warning);
            }
        }
        object ImportDanychAction(PremiujListaPlacPrms prms)
        {
            try
            {
                List<PremiujPracData> tmpLista = new List<PremiujPracData>();

                var info = WczytajPlik(prms);
                if (info != null)
                    return info;

                string fname = prms.GetFileName();

                using (Stream st = BusApplication.Instance.Is365 ? prms.Data.GetStream() : new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook lp;

                    if (fname.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                    {
                        lp = new HSSFWorkbook(st);
                    }
                    else
                    {
                        lp = new XSSFWorkbook(st, false);
                    }


                    var arkusz = lp.GetSheetAt(lp.ActiveSheetIndex);

                    //pierwszy wiersz

                    bool first = false;
                    for (int i = arkusz.FirstRowNum; i <= arkusz.LastRowNum; ++i)
                    {
                        var row = arkusz.GetRow(i);

                        if (null == row)
                            continue;

                        if (!first)
                        {
                            first = true;
                            continue;
                        }

                        if (row.Cells.All(d => d.CellType == CellType.Blank))
                            break;

                        var imie = GetCellToString(row.GetCell(0));
                        var enovaId = GetCellToString(row.GetCell(1));
                        var kwota = GetCellToString(row.GetCell(2));

                        PremiujPracData data = new PremiujPracData();
                        data.ImieNazwisko = imie;
                        data.KodEnova = enovaId;
                        // An empty or text amount aborts the whole file here too.
                        data.PrzelewKwota = double.Parse(kwota);

                        tmpLista.Add(data);
                    }
                }



                if (tmpLista.Count == 0)
                    return MsgBox.Show("Import Excel", "Nie wczytano żadnych pozycji",
                         MessageBoxInformationType.Information);

                // The net variant takes no RodzajPrem.
                var wynik = (MessageBoxInformation)WorkerListaPlac_e.PremiujPracownikaWyplatyDoNetto(prms.Session, LogEnova,ListaPlac, tmpLista);
                // A wrong configuration is answered with its message; nothing was applied.
                if (wynik.Text.StartsWith("Błędna konfiguracja"))
                    return wynik;

                return MsgBox.Show("Import Excel", "Koniec importu. Więcej szczegołów w logu",
                           MessageBoxInformationType.Information);
            }
            catch (Exception ex)
            {
                return MsgBox.Show("Import Excel", ex.Message,
                         MessageBoxInformationType.Warning);
            }
        }

        public static bool IsVisibleActionPremiuj(Context cx)
        {
            // Uses the same switch as IsVisibleActionPremiujNetto.
            if (UstawieniaEnova.GetInstance(cx.Session, false).Workers.WorkerPremiujNetto.WorkerPremiujNetto == false)
                return false;
            return true;
        }
        /// <summary>
        /// Converts cells the same way as GetCellToString in WorkerPremiujPracownika.
        /// </summary>
        string GetCellToString(ICell value)
        {
            string wynik = "";
            try
            {
                wynik = "";
                string typ = value.CellType.ToString();
                if (typ == "Numeric")
                {
                    wynik = value.NumericCellValue.ToString();
                }

                else if (typ == "String")
                {
                    return value.StringCellValue;
                }
                else
                {
                    wynik = "";
                }
                return wynik;
            }
            catch
            { }
            return "";
        }

    }
}
