/*
 * Lets the user either export master data for the data service to a zip file or manually import
 * one, checking an import against the database before anything is written. In import mode, every
 * path change goes through SetStatus, which validates the path and runs CheckFile once per
 * distinct path. CheckFile parses the file first as a substance/supplier import and otherwise as a
 * stolen-label import, compares it with the database and the DatendienstInfo history, and sets
 * mode, _bNoChanges and the OK button. btnOK_Click then reads the state CheckFile left in _dir,
 * _dirGestohlen and the compared lists to apply the import, or it runs the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using BelveDex;
using Ribbon;
using BLL;
using DAL;
using System.Windows.Forms;
using System.Windows.Media;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für DatendienstUpdateInfoDialog.xaml
    /// </summary>
    public partial class DatendienstUpdateInfoDialog : TDialogWindow
    {
        /// <summary>
        /// Fixed by the constructor. It switches the window text, the file dialog type and the
        /// behaviour of SetStatus and btnOK_Click between export and import.
        /// </summary>
        bool isExport;

        /// <summary>
        /// Comparison results from CheckFile. _lstSMCompared is reset to null at the start of each
        /// check and is set again only when a substance file gets through the history checks;
        /// btnOK_Click and DoSMUpdates read these lists.
        /// </summary>
        List<DDSuchtmittel> _lstSMCompared;
        List<DDLieferant> _lstLiefCompared;
        /// <summary>
        /// True when there is nothing to apply: the file is already imported, an identical or newer
        /// version exists, or parsing failed. btnOK_Click then just closes the dialog.
        /// </summary>
        bool _bNoChanges = false;
        /// <summary>
        /// Parse result of the substance/supplier file. DoSMUpdates and btnOK_Click also use its
        /// version and date for the DatendienstInfo records they write.
        /// </summary>
        DatendienstManager.DatendienstImportResult _dir;
        DatendienstManager.DatendienstImportResult _dirGestohlen;
        /// <summary>
        /// Stays MODE_NIX until a file parses; CheckFile sets MODE_SM or MODE_GEST only on a
        /// successful parse. SetStatus uses it to choose which DatendienstInfo types to show, and
        /// btnOK_Click uses it to choose which import to run.
        /// </summary>
        int mode;
        const int MODE_NIX = 0;
        const int MODE_SM = 1;
        const int MODE_GEST = 2;
        /// <summary>
        /// Last path handed to CheckFile. It starts empty, so the first existing file always gets
        /// checked, and a path that has already been checked is not parsed again.
        /// </summary>
        string sPath = "";

        public DatendienstUpdateInfoDialog(bool isExport)
        {
            InitializeComponent();
            this.isExport = isExport;

            if (isExport)
            {
                this.Height = 190;
                topImage.Fill = (System.Windows.Media.Brush)FindResource("imgExport");
                this.Title = "Datendienst exportieren";
                topDescription.Text = "Mit Hilfe dieses Dialoges können Sie Stammdaten für den Datendienst exportieren!";
            }
            else
            {
                topImage.Fill = (System.Windows.Media.Brush)FindResource("imgImport");
                this.Title = "Datendienst importieren";
                topDescription.Text = "Mit Hilfe dieses Dialoges können Sie einen manuellen Datenimport durchführen. Diese " +
                    "Funktion ist nur für Sonderfälle gedacht, üblicherweise wird der Suchtmittelstamm automatisch " +
                    "via Internet aktualisiert.";
            }
            // In import mode with an empty path, this disables OK and shows the newest database
            // entry; in export mode SetStatus changes nothing.
            SetStatus();
            txtDateiPfad.Focus();
            DoInit();
        }

        private void DoInit()
        {
            // Copies any scaling transform set on the window to the root grid, so the dialog
            // content is laid out with the same scale.
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        public string FilePath
        {
            get 
            {
                // Strips double quotes from both ends only, so a pasted "C:\d\SM1.zip" in quotes
                // becomes C:\d\SM1.zip; whitespace and inner quotes stay.
                return txtDateiPfad.Text.Trim('"');
            }
        }

        /// <summary>
        /// Runs after every key release, focus loss and file selection. The order matters:
        /// CheckFile runs before the database lookup, so the lookup already sees the mode of the
        /// file just checked.
        /// </summary>
        public void SetStatus()
        {
            if (!isExport)
            {
                // An empty path only prompts (in green) and keeps OK disabled; no parse is
                // attempted.
                if (FilePath == "")
                {
                    txtStatus.Text = "Bitte wählen Sie die Datei für den Datendienst aus!";
                    txtStatus.Foreground = System.Windows.Media.Brushes.Green;
                    btnOK.IsEnabled = false;
                }
                else
                {
                    if (!File.Exists(FilePath))
                    {
                        txtStatus.Text = "Die gewählte Datei existiert nicht!";
                        txtStatus.Foreground = System.Windows.Media.Brushes.Red;
                        btnOK.IsEnabled = false;
                    }
                    else
                    {
                        // einmaliger Check
                        if (sPath != FilePath)
                        {
                            // Status and colour are cleared only when a new path is checked;
                            // re-entering the same path keeps the previous result, mode and OK
                            // state.
                            txtStatus.Foreground = System.Windows.Media.Brushes.Black;
                            txtStatus.Text = "";
                            CheckFile();
                        }
                    }
                }
                // Shows the newest DatendienstInfo entry whatever its Success flag. Before any
                // file is recognised and in substance mode it looks at supplier and substance
                // entries; in stolen-label mode it looks at stolen-label entries only. It runs
                // even when the path is empty or missing.
                using (TORVANOREntities aent = DT.GetNewEntities())
                {
                    DatendienstInfo inf =
                        mode == MODE_NIX || mode == MODE_SM
                        ? aent.DatendienstInfo
                            .Where(n => n.Typ == DatendienstManager.TYP_XML_LIEF || n.Typ == DatendienstManager.TYP_XML_SM)
                                .OrderByDescending(n => n.Datum)
                                .FirstOrDefault()
                        : aent.DatendienstInfo
                            .Where(n => n.Typ == DatendienstManager.TYP_XML_GEST)
                                .OrderByDescending(n => n.Datum)
                                .FirstOrDefault();
                    // With no matching entry in the table, both fields read "(keine)".
                    if (inf != null)
                    {
                        txtDBDateiDatum.Text = inf.Datum.ToDateTimeString();
                        txtDBVersion.Text = inf.Dateiversion + " (Dateiformat)";
                    }
                    else
                    {
                        txtDBDateiDatum.Text = "(keine)";
                        txtDBVersion.Text = "(keine)";
                    }
                }
            }
        }

        private void CheckFile()
        {
            // Repeats the caller's check so CheckFile can be called on its own without parsing the
            // same path twice.
            if (sPath == FilePath) return;
            // The path is recorded before parsing, so a file that fails is not parsed again on
            // every keystroke until the path changes.
            sPath = FilePath;

            // Shows the busy cursor while parsing and comparing; the cursor manager is disposed on
            // every early return as well.
            using (new BelveDex.CursorManager(this, true))
            {
                // OK is disabled up front, so every early return below leaves it off unless a
                // branch enables it again.
                btnOK.IsEnabled = false;
                _lstSMCompared = null;
                _dir = DatendienstManager.Import(FilePath);
                // Only the exact string "OK" counts as a successful substance parse; any other
                // result falls through to the stolen-label attempt.
                if (_dir.Result == "OK")
                {
                    // Suchtmittel-Art
                    mode = MODE_SM;
                    txtDateiDatum.Text = _dir.DateiDatum;
                    txtDateiVersion.Text = _dir.DateiVersion + " (Dateiformat)";
                    using (TORVANOREntities aent = DT.GetNewEntities())
                    {
                        // Only successful supplier or substance imports count. If one has a date
                        // later than the file's date, the file is older and is refused (red); one
                        // with the same date means it is already applied (green). For example, a
                        // file dated the 1st is refused when a successful entry dated the 5th
                        // exists, but a failed entry dated the 5th does not block it.
                        if (aent.DatendienstInfo.Any(n => 
                            n.Datum > _dir.DateiDatum_Date && n.Success && 
                            (n.Typ == DatendienstManager.TYP_XML_LIEF || n.Typ == DatendienstManager.TYP_XML_SM)))
                        {
                            txtStatus.Text = "Neuere Version bereits eingespielt!";
                            txtStatus.Foreground = System.Windows.Media.Brushes.Red;
                            _bNoChanges = true;
                            btnOK.IsEnabled = false;
                            return;
                        }
                        else if (aent.DatendienstInfo.Any(n =>
                           n.Datum == _dir.DateiDatum_Date && n.Success &&
                           (n.Typ == DatendienstManager.TYP_XML_LIEF || n.Typ == DatendienstManager.TYP_XML_SM)))
                        {
                            txtStatus.Text = "Version bereits eingespielt!";
                            txtStatus.Foreground = System.Windows.Media.Brushes.Green;
                            _bNoChanges = true;
                            btnOK.IsEnabled = false;
                            return;
                        }
                    }
                    // Raw counts of the file content. Package sizes and substance packagings are
                    // summed over the nested lists of every substance.
                    txtDateiinhalt.Text = "Suchtmittel: " + _dir.lstSM.Count.ToString() + "\r\n" +
                        "Packungsgrößen: " + _dir.lstSM.Sum(n => n.StaerkenListe.Count).ToString() + "\r\n" +
                        "Substanz-Abpackungen: " + _dir.lstSM.Sum(n => n.SubstanzUmrechnungListe.Count).ToString() + "\r\n" +
                        "Lieferanten: " + _dir.lstLief.Count.ToString() + "\r\n" +
                        "EAN: " + _dir.lstPZNEAN.Count.ToString() + "\r\n";

                    // Durchgehen und vergleichen:
                    List<DDSuchtmittel> list = DatendienstManager.GetComparedSuchtmittelList(_dir);
                    // Suppliers are compared the same way as the substances, each item getting a
                    // SyncStatus of Ident, Neu or Geandert.
                    List<DDLieferant> listLief = DatendienstManager.GetComparedLieferantenList(_dir);
                    string sPZNEANDB = DatendienstManager.BuildPZNHash(DatendienstManager.GetPZNEANListe());

                    // Formulieren
                    int smidentical = list.Count(n => n.SyncStatus == SyncState.Ident);
                    int smnew = list.Count(n => n.SyncStatus == SyncState.Neu);
                    int smchanged = list.Count(n => n.SyncStatus == SyncState.Geandert);

                    // Nested counts cover every package size under every substance, not just the
                    // sizes of changed substances.
                    int psidentical = list.Sum(n => n.StaerkenListe.Count(sl => sl.SyncStatus == SyncState.Ident));
                    int psnew = list.Sum(n => n.StaerkenListe.Count(sl => sl.SyncStatus == SyncState.Neu));
                    int pschanged = list.Sum(n => n.StaerkenListe.Count(sl => sl.SyncStatus == SyncState.Geandert));

                    int supidentical = list.Sum(n => n.SubstanzUmrechnungListe.Count(su => su.SyncStatus == SyncState.Ident));
                    int supnew = list.Sum(n => n.SubstanzUmrechnungListe.Count(su => su.SyncStatus == SyncState.Neu));
                    int supchanged = list.Sum(n => n.SubstanzUmrechnungListe.Count(su => su.SyncStatus == SyncState.Geandert));

                    int lfidentical = listLief.Count(n => n.SyncStatus == SyncState.Ident);
                    int lfnew = listLief.Count(n => n.SyncStatus == SyncState.Neu);
                    int lfchanged = listLief.Count(n => n.SyncStatus == SyncState.Geandert);

                    // Stored on _dir so that btnOK_Click later knows whether to replace the whole
                    // PZN/EAN list.
                    _dir.PZNHashDifferent = (sPZNEANDB != _dir.PZNHash);

                    txtZusammenfassung.Text =
                        "Suchtmittel - ident: " + smidentical.ToString() + ", neu: " + smnew.ToString() + ", geändert: " + smchanged.ToString() + "\r\n" +
                        "Packungsgrößen - ident: " + psidentical.ToString() + ", neu: " + psnew.ToString() + ", geändert: " + pschanged.ToString() + "\r\n" +
                        "Substanz-Abpackungen - ident: " + supidentical.ToString() + ", neu: " + supnew.ToString() + ", geändert: " + supchanged.ToString() + "\r\n" +
                        "Lieferanten - ident: " + lfidentical.ToString() + ", neu: " + lfnew.ToString() + ", geändert: " + lfchanged.ToString() + "\r\n" +
                        "EAN: " + (_dir.PZNHashDifferent ? "neu zu übernehmen" : "keine Änderungen");

                    _lstSMCompared = list;
                    _lstLiefCompared = listLief;

                    // ergebnis
                    int iSuchtmittelbetroffen = smnew + pschanged + supchanged + smchanged + psnew + supnew + lfnew + lfchanged + (_dir.PZNHashDifferent ? 1 : 0);
                    // Adds new and changed items of all four kinds, plus one if the EAN hash
                    // differs; identical items are not counted. For example, 2 new substances, 3
                    // changed package sizes and a differing hash give 6, shown as "6
                    // Aktualisierungen möglich!", while a total of 1 drops the "en".
                    if (iSuchtmittelbetroffen == 0)
                    {
                        txtStatus.Text = "Die Daten sind bereits auf aktuellem Stand!";
                        txtStatus.Foreground = System.Windows.Media.Brushes.Green;
                        _bNoChanges = true;
                    }
                    else
                    {
                        txtStatus.Text = iSuchtmittelbetroffen.ToString() + " Aktualisierung" + (iSuchtmittelbetroffen > 1 ? "en" : "") + " möglich!";
                        txtStatus.Foreground = System.Windows.Media.Brushes.Orange;
                        _bNoChanges = false;
                    }
                    // OK is enabled even when nothing changed; clicking it then only closes the
                    // dialog, because _bNoChanges is true.
                    btnOK.IsEnabled = true;
                }
                else
                {
                    // Gestohlen-Art
                    _dirGestohlen = DatendienstManager.ImportGestohlen(FilePath);
                    // Fallback: the file is read as a stolen-label list. The same "OK" result
                    // check applies.
                    if (_dirGestohlen.Result == "OK")
                    {
                        mode = MODE_GEST;
                        txtDateiDatum.Text = _dirGestohlen.DateiDatum;
                        txtDateiVersion.Text = _dirGestohlen.DateiVersion + " (Dateiformat)";
                        using (TORVANOREntities aent = DT.GetNewEntities())
                        {
                            // Same date rules as for substances, but only successful stolen-label
                            // entries count. For example, a successful entry with the same date
                            // blocks the file as already applied.
                            if (aent.DatendienstInfo.Any(n => n.Datum > _dirGestohlen.DateiDatum_Date && n.Success && n.Typ == DatendienstManager.TYP_XML_GEST))
                            {
                                txtDateiinhalt.Text = "Registrierte SG-Vignetten: " + _dirGestohlen.lstGestohlen.Count.ToString();
                                txtStatus.Text = "Neuere Version bereits eingespielt!";
                                txtStatus.Foreground = System.Windows.Media.Brushes.Red;
                                txtZusammenfassung.Text = "";
                                _bNoChanges = true;
                                btnOK.IsEnabled = false;
                            }
                            else if (aent.DatendienstInfo.Any(n => 
                                n.Datum == _dirGestohlen.DateiDatum_Date && n.Success && n.Typ == DatendienstManager.TYP_XML_GEST))
                            {
                                txtDateiinhalt.Text = "Registrierte SG-Vignetten: " + _dirGestohlen.lstGestohlen.Count.ToString();
                                txtStatus.Text = "Version bereits eingespielt!";
                                txtStatus.Foreground = System.Windows.Media.Brushes.Green;
                                _bNoChanges = true;
                                btnOK.IsEnabled = false;
                            }
                            else
                            {
                                txtDateiinhalt.Text = "Registrierte SG-Vignetten: " + _dirGestohlen.lstGestohlen.Count.ToString();
                                txtStatus.Text = "Aktualisierung möglich!";
                                txtStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                txtZusammenfassung.Text = "";
                                _bNoChanges = false;
                                btnOK.IsEnabled = true;
                            }
                        }
                    }
                    else
                    {
                        // Beide gehen nicht
                        if (_dir.FileTypeOk)
                        {
                            // If one parser recognised the file type, only that parser's error is
                            // shown; when neither did, both messages are joined with " & ".
                            txtStatus.Text = _dir.Exception;
                        }
                        else if (_dirGestohlen.FileTypeOk)
                        {
                            txtStatus.Text = _dirGestohlen.Exception;
                        }
                        else
                        {
                            txtStatus.Text = _dir.Exception + " & " + _dirGestohlen.Exception;
                        }
                        txtStatus.Foreground = System.Windows.Media.Brushes.Red;
                        txtZusammenfassung.Text = "";
                        // A file that neither parser accepts leaves OK disabled and marks that
                        // there is nothing to apply.
                        _bNoChanges = true;
                        btnOK.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Import offers an open dialog that requires an existing file; export offers a save
        /// dialog, where the target may not exist yet. Both filter on SM*.zip.
        /// </summary>
        private void btnDateiWaehlen_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FileDialog fd = null;
            if (!isExport)
            {
                fd = new System.Windows.Forms.OpenFileDialog();
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
            }
            else
            {
                fd = new System.Windows.Forms.SaveFileDialog();
            }
            fd.Filter = "Suchtmittel XML-Datei (SM.zip)|SM*.zip";
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtDateiPfad.Text = fd.FileName;
            }
            // Runs even when the file dialog is cancelled, so the status always matches the
            // current text.
            SetStatus();
        }

        /// <summary>
        /// Set only by the export branch of btnOK_Click.
        /// </summary>
        public DatendienstManager.DatendienstResult Result { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only import requires an existing file; an export target is created by
                // DatendienstManager.Export.
                if (!isExport && !File.Exists(FilePath))
                {
                    TMessageBox.Show("Am angegebenen Pfad wurde keine gültige Datei gefunden!",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.OK,
                        MessageBoxImage.Warning, MessageBoxResult.OK, false);
                    return;
                }
                // An empty path makes the FileInfo constructor throw; the catch below reports that
                // as an error.
                FileInfo fi = new FileInfo(FilePath);
                // The case-insensitive .zip check applies to import and export alike, so an export
                // target must also end in .zip.
                if (fi.Extension.ToLower() != ".zip")
                {
                    TMessageBox.Show("Die angegebene Datei ist keine gültige Suchtmittel-Importdatei!",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.OK,
                        MessageBoxImage.Warning, MessageBoxResult.OK, false);
                    return;
                }
                using (BelveDex.CursorManager lds = new BelveDex.CursorManager(this, true))
                {
                    if (isExport)
                    {
                        using (TORVANOREntities aent = DT.GetNewEntities())
                        {
                            Result = DatendienstManager.Export(aent, FilePath);
                        }
                        lds.ShowDefault();
                    }
                    else
                    {
                        // Closes without setting DialogResult, so the caller can tell this apart
                        // from an applied import.
                        if (_bNoChanges)
                        {
                            this.Close();
                            return;
                        }
                        if (mode == MODE_SM)
                        {
                            DoSMUpdates();

                            // Lieferanten mgmt
                            _lstSMCompared = DatendienstManager.GetComparedSuchtmittelList(_dir);
                            DoSMUpdates();

                            // Only new or changed suppliers are merged through the update dialog.
                            // The LIEF record written afterwards stores whether every merge
                            // succeeded; a record with Success false does not count in CheckFile's
                            // history check, so the same file can be applied again later.
                            List<DDLieferant> res = _lstLiefCompared.Where(n => n.SyncStatus == SyncState.Geandert || n.SyncStatus == SyncState.Neu).ToList();
                            if (res.Count > 0)
                            {
                                SuchtmittelUpdateStatus sus = new SuchtmittelUpdateStatus();
                                sus.Owner = this;
                                sus.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                sus.SetRelevantList(res);
                                sus.ShowDialog();

                                // Eintrag erzeugen
                                using (TORVANOREntities aent = DT.GetNewEntities())
                                {
                                    DatendienstInfo di = new DatendienstInfo();
                                    di.Dateiversion = _dir.DateiVersion;
                                    di.Datum = _dir.DateiDatum_Date;
                                    di.Einspieldatum = DateTime.Now;
                                    di.Quelle = DatendienstManager.QUELLE_DIALOG;
                                    di.Typ = DatendienstManager.TYP_XML_LIEF;
                                    di.Success = sus.AllSuccessfulZusammenfuehrung;
                                    di.Status = sus.Status;
                                    aent.AddToDatendienstInfo(di);
                                    aent.SaveChanges();
                                }
                            }

                            // PZNEAN-Hash ggf aktualisieren
                            if (_dir.PZNHashDifferent)
                            {
                                // The PZN/EAN list is replaced as a whole rather than merged,
                                // driven by the hash difference found in CheckFile.
                                DatendienstManager.ClearAndInsertPZNEAN(_dir.lstPZNEAN);
                            }
                        }
                        else if (mode == MODE_GEST)
                        {
                            // Stolen-label imports write no DatendienstInfo entry here. Messages
                            // from the insert go to the exception log under "JALVORA.GsVig".
                            DatendienstManager.GestohlenMgmt.InsertGestohlen(_dirGestohlen, (string sMessage) => { DAL.Logging.WriteMessage("JALVORA.GsVig", sMessage); });
                        }
                    }

                    // close
                    this.DialogResult = true;
                    // DialogResult is set to true before closing only when export or import
                    // finished without an exception.
                    this.Close();
                }
            }
            catch (Exception x)
            {
                // Any exception from file access, the database or the manager calls is shown to
                // the user, and the dialog stays open with its current state.
                TMessageBox.ShowError(x, "JALVORA Suchtmittelnachweis");
            }
        }

        /// <summary>
        /// Selects substances that differ themselves or in their package sizes or substance
        /// conversions, merges them through the update dialog, and records one SM-type
        /// DatendienstInfo entry dated with the file's date. If that entry is marked successful,
        /// CheckFile will later report the same file as already applied. With nothing to update, no
        /// entry is written.
        /// </summary>
        void DoSMUpdates()
        {
            // hier haben wir die SMs, die zu aktualisieren sind
            List<DDSuchtmittel> res = _lstSMCompared.Where(n => n.SyncStatus != SyncState.Ident || n.SyncStatusStaerkeStueck != SyncState.Ident || n.SyncStatusSubstanzUmrechnungen != SyncState.Ident).ToList();
            if (res.Count > 0)
            {
                SuchtmittelUpdateStatus sus = new SuchtmittelUpdateStatus();
                sus.Owner = this;
                sus.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                sus.SetRelevantList(res);
                sus.ShowDialog();

                // Eintrag erzeugen
                using (TORVANOREntities aent = DT.GetNewEntities())
                {
                    DatendienstInfo di = new DatendienstInfo();
                    di.Dateiversion = _dir.DateiVersion;
                    di.Datum = _dir.DateiDatum_Date;
                    di.Einspieldatum = DateTime.Now;
                    di.Quelle = DatendienstManager.QUELLE_DIALOG;
                    di.Typ = DatendienstManager.TYP_XML_SM;
                    di.Success = sus.AllSuccessfulZusammenfuehrung;
                    di.Status = sus.Status;
                    aent.AddToDatendienstInfo(di);
                    aent.SaveChanges();
                }
            }
        }

        private void txtDateiPfad_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every key release re-runs SetStatus, which queries the database each time; the file
            // itself is parsed again only when the trimmed path has changed.
            SetStatus();
        }

        private void txtDateiPfad_LostFocus(object sender, RoutedEventArgs e)
        {
            SetStatus();
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, the same as the no-changes case in btnOK_Click.
            this.Close();
        }

        internal void SetPath(string p)
        {
            // Only sets the text; the status and OK button are not refreshed until SetStatus runs
            // on the next key, focus or file-dialog event.
            txtDateiPfad.Text = p;
        }
    }
}
