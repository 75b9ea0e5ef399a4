/*
 * Loads one Parameter entity plus the settings held in ConfigStore into the controls of a tabbed
 * settings dialog, lets the user edit them and writes both back when OK is pressed. The
 * constructor refreshes the entity from the database, fills the controls through DisplayData and
 * snapshots the scanner and brightness values so btnAbbrechen_Click can restore them in
 * ConfigStore. On OK, Validate checks the input and, if the backup-route settings changed,
 * temporarily stores them in the database and runs the service executable to test them.
 * UpdateParameter then copies every control into the entity and ConfigStore while building one
 * change-log text, and the business object saves the entity. License checks and the backup-history
 * list run on background threads and hand their results to the UI through the Dispatcher.
 */
using BelveDex;
using DraleRia;
using DAL;
using Ribbon;
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für ParameterPflege.xaml
    /// </summary>
    public partial class ParameterPflege : TDialogWindow
    {
        #region Fields

        /// <summary>
        /// Shared by the customer, supplier and disposal date-proposal combos. Each Key is the int
        /// stored in KundenBelegDatum, LieferantenBelegDatum or EntsorgungsBelegDatum, and each
        /// Value is the text the combo shows. The list is static, so every dialog instance binds to
        /// the same items.
        /// </summary>
        private static List<SimpleKeyValuePair> _DatumAuswahl = new List<SimpleKeyValuePair>()
                                                            {
                                                                new SimpleKeyValuePair(0, "Kein Vorschlag"),
                                                                new SimpleKeyValuePair(1, "Tagesdatum"),
                                                                new SimpleKeyValuePair(2, "Gemäß Vorbeleg"),
                                                            };

        /// <summary>
        /// Keys are the values stored in Parameter.BemerkungAktiv. 0 turns the remark field off, 3
        /// turns it on for both kinds of document, and 1 and 2 limit it to one kind.
        /// </summary>
        private static List<SimpleKeyValuePair> _BemerkungAuswahl = new List<SimpleKeyValuePair>()
                                                            {
                                                                new SimpleKeyValuePair(0, "Nein"),
                                                                new SimpleKeyValuePair(1, "Nur bei Lieferantenbelegen"),
                                                                new SimpleKeyValuePair(2, "Nur bei Kundenbelegen"),
                                                                new SimpleKeyValuePair(3, "Ja"),
                                                            };

        /// <summary>
        /// Keys are stored in Parameter.DisableAutoRotate. 0 straightens every document, 1 skips
        /// prescriptions and 2 turns straightening off, so the field holds a three-way choice and
        /// not a plain flag.
        /// </summary>
        private static List<SimpleKeyValuePair> _DocumentRotateAuswahl = new List<SimpleKeyValuePair>()
                                                            {
                                                                new SimpleKeyValuePair(0,"Alle Dokumente"),
                                                                new SimpleKeyValuePair(1,"Alle Dokumente außer Rezepte"),
                                                                new SimpleKeyValuePair(2,"Keine Geraderichtung"),
                                                            };

        /// <summary>
        /// Keys for ConfigStore.DocumentHandlingSelect. DisplayData shows a null setting as key 0,
        /// and UpdateParameter stores key 0 back as null, so "Auto" and "not set" are the same
        /// thing in both directions.
        /// </summary>
        private static List<SimpleKeyValuePair> _dokumentenEinzug = new List<SimpleKeyValuePair>()
                                                            {
                                                                new SimpleKeyValuePair(0, "Auto"),
                                                                new SimpleKeyValuePair(1, "automatischer Einzug"),
                                                                new SimpleKeyValuePair(2, "Flachbett"),
                                                            };

        /// <summary>
        /// Keys stored in Parameter.LagerstandsAnzeigeAuswahl. They choose whether the stock shown
        /// while booking is taken as of the booking date or as of today.
        /// </summary>
        private static List<SimpleKeyValuePair> _LagerstandsanzeigeAuswahl = new List<SimpleKeyValuePair>()
                                                                {
                                                                    new SimpleKeyValuePair(0, "per Buchungsdatum"),
                                                                    new SimpleKeyValuePair(1, "per heute")
                                                                };

        /// <summary>
        /// Keys stored in Parameter.SuchtmittelauswahlSortierung for the sort order of the
        /// substance picker.
        /// </summary>
        private static List<SimpleKeyValuePair> _SuchtmittelauswahlSortierungAuswahl = new List<SimpleKeyValuePair>()
                                                                {
                                                                    new SimpleKeyValuePair(0, "Nach Farbcodes"),
                                                                    new SimpleKeyValuePair(1, "Alphanumerisch mit Farbcodes"),
                                                                    new SimpleKeyValuePair(2, "Alphanumerisch ohne Farbcodes")
                                                                };

        /// <summary>
        /// Keys stored in Parameter.SuchtmittelauswahlDeaktivierte. 0 shows deactivated entries in
        /// the substance picker and 1 hides them.
        /// </summary>
        private static List<SimpleKeyValuePair> _SuchtmittelauswahlDeaktivierteAuswahl = new List<SimpleKeyValuePair>()
                                                                {
                                                                    new SimpleKeyValuePair(0, "Anzeigen"),
                                                                    new SimpleKeyValuePair(1, "Ausblenden")
                                                                };

        /// <summary>
        /// The entity being edited. DisplayData reads from it, UpdateParameter writes the control
        /// values back into it, and btnOK_Click passes it to _pbo.SetParameter to be saved.
        /// </summary>
        private Parameter _Parameter;

        // für den Test, ob sich der Scanner geändert hat

        private string oldScannerId;
        /// <summary>
        /// Together with oldScannerId, the scanner setting as it was in ConfigStore when the dialog
        /// opened. The constructor captures both after requerying them, and btnAbbrechen_Click
        /// writes them back.
        /// </summary>
        private string oldScannerName;

        // mit den alten Werten kann man beim Abbuch die Änderungen rückgängig machen
        private int oldHelligkeitsOffsetLight = 0;
        /// <summary>
        /// With the Light and Dark fields, the three brightness offsets taken from ConfigStore in
        /// the constructor. Cancel restores them because cmdResetHelligkeitsOffset_Click changes
        /// ConfigStore at once and not only the controls.
        /// </summary>
        private int oldHelligkeitsOffset = 0;
        private int oldHelligkeitsOffsetDark = 0;


        /// <summary>
        /// The business object that supplies the entity context for the refresh, the supplier list
        /// for cboLieferant, and SetParameter for the final save.
        /// </summary>
        private BLL.ParameterBO _pbo;


        /// <summary>
        /// These four values, as loaded by DisplayData, serve three purposes. Validate compares
        /// them with the controls to decide whether the backup route must be tested again, and
        /// writes them back after its temporary database write. SetSicherungsstreckeData compares
        /// the password with its snapshot to tell whether it was edited.
        /// </summary>
        private string strOldSicherungsstreckePfad;
        private string strOldSicherungsstreckeBenutzer;
        private string strOldSicherungsstreckePasswort;
        private string strOldBackupPfad;

        /// <summary>
        /// One-shot debounce timer for license checks, created on first use in QueueLicenseCheck. A
        /// Windows Forms timer raises Tick on the thread that created it, so _timerUpdate_Tick can
        /// touch controls directly.
        /// </summary>
        private System.Windows.Forms.Timer _timerUpdate;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// IsDialogReadOnly disables the four tab panels but still shows the data. pbo must not be
        /// null, because DoInit and DisplayData both use it.
        /// </summary>
        public ParameterPflege(Parameter parameter, bool IsDialogReadOnly, BLL.ParameterBO pbo)
        {
            // The controls must exist before DoInit and DisplayData touch them.
            InitializeComponent();

            _pbo = pbo;

            // DoInit only works with controls and not with _Parameter, which is why it can run
            // before the entity is assigned. Its license check usually meets empty text fields and
            // just hides the license icons.
            DoInit();
            _Parameter = parameter;

            try
            {
                // StoreWins overwrites the entity's in-memory values with the current database
                // row, so the dialog does not show values that another session changed or that
                // were left edited from an earlier use.
                _pbo.GetEntities().Refresh(RefreshMode.StoreWins, parameter);
            }
            catch (Exception ex)
            {
                // A failed refresh is only logged. The dialog then goes on with the values the
                // entity already held.
                DAL.Logging.WriteMessage("Parameteraktualisierung", DAL.Logging.GetExceptionText(ex));
            }
            // DisplayData needs _Parameter, so it has to follow the assignment above.
            DisplayData();

            stkApotheke.IsEnabled = !IsDialogReadOnly;
            stkSystem.IsEnabled = !IsDialogReadOnly;
            stkScannenDrucken.IsEnabled = !IsDialogReadOnly;
            stkDatensicherung.IsEnabled = !IsDialogReadOnly;

            SetSignaturEnabledDisabled();
            // Only now do txtName and txtLizenzschluessel hold the loaded values, so this call is
            // the one that actually sets the license icons from the stored data.
            ValidateLicense();

            //store.old
            ConfigStore.RequeryString("DefaultScanner");
            // The scanner id and name are requeried just before they are saved into the cancel
            // snapshot below.
            ConfigStore.RequeryString("DefaultScannerName");

            oldScannerId = ConfigStore.DefaultScanner;
            oldScannerName = ConfigStore.DefaultScannerName;

            oldHelligkeitsOffsetLight = ConfigStore.HelligkeitOffsetLight;
            oldHelligkeitsOffset = ConfigStore.HelligkeitOffset;
            oldHelligkeitsOffsetDark = ConfigStore.HelligkeitOffsetDark;
            // Fills the summary text from the brightness controls that DisplayData has already
            // set.
            SetHelligkeitsAnpassung();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Puts the scanner and brightness snapshots back into ConfigStore and saves it. Any of
        /// these values changed while the dialog was open, for example by the reset button, is
        /// undone this way, while the database entity is left untouched.
        /// </summary>
        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            ConfigStore.DefaultScanner = oldScannerId;
            ConfigStore.DefaultScannerName = oldScannerName;
            ConfigStore.HelligkeitOffsetDark = oldHelligkeitsOffsetDark;
            ConfigStore.HelligkeitOffset = oldHelligkeitsOffset;
            ConfigStore.HelligkeitOffsetLight = oldHelligkeitsOffsetLight;

            ConfigStore.Save();
        }

        /// <summary>
        /// Order matters here. Validate must pass, the backup folder must be creatable,
        /// UpdateParameter moves the control values into _Parameter and ConfigStore,
        /// ConfigStore.Save stores the local settings and SetParameter stores the entity. Only
        /// after all of that is DialogResult set to true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.Focus(); // damit die Änderungen auch ohne Feldverlassen übernommen werden

            if (!Validate())
                return;

            using (new BelveDex.CursorManager(this, true))
            {
                try
                {
                    // If the backup folder cannot be created, an error is shown and the method
                    // returns before UpdateParameter runs. Nothing is saved in that case and the
                    // dialog stays open.
                    DAL.SPAccess.CreateSubFolder(txtBackupPfad.Text);
                }
                catch (Exception ex)
                {
                    DAL.Logging.WriteError(ex);
                    TMessageBox.Show("Fehler beim Anlegen des Backupverzeichnisses. Stellen Sie sicher, dass Sie ausreichende Berechtigungen zum Zugriff auf den angegeben Ordner besitzen und dass das Laufwerk vorhanden ist!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                UpdateParameter();
                ConfigStore.Save();
                _pbo.SetParameter(_Parameter);
            }

            this.DialogResult = true;
            Close();
        }

        private void chkBuchungenAutomatischSignieren_Checked(object sender, RoutedEventArgs e)
        {
            SetSignaturEnabledDisabled();
        }

        private void chkBuchungenSignieren_Checked(object sender, RoutedEventArgs e)
        {
            SetSignaturEnabledDisabled();
        }

        private void chkDokumentenarchiv_Checked(object sender, RoutedEventArgs e)
        {
            CheckDokumentenArchivEnabled();
        }

        /// <summary>
        /// The "mandatory" box can only be used while the archive box is ticked. Unticking the
        /// archive also clears it, so a stored DokumentenArchivPflicht of true always goes with
        /// DokumentenArchiv being true. A null, indeterminate archive state disables the box but
        /// does not clear it.
        /// </summary>
        private void CheckDokumentenArchivEnabled()
        {
            chkDokumentenarchivVerpflichtend.IsEnabled = chkDokumentenarchiv.IsChecked == true;
            if (chkDokumentenarchiv.IsChecked == false)
                chkDokumentenarchivVerpflichtend.IsChecked = false;
        }

        private void chkDokumentenarchivVerpflichtend_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkSignaturdialogNachJederBuchung_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fills the web-service IDF, user name and password fields from the merchandise-system
        /// master data. This only happens when the connection mode is DALTATRO2Connection; for any
        /// other mode the click does nothing and shows no message.
        /// </summary>
        private void cmdAIT2Fragen_Click(object sender, RoutedEventArgs e)
        {
            using (var cm = new CursorManager(this, true))
            {
                try
                {
                    var mode = BLL.WaWiConnectionManager.GetMode(true, false);
                    if (mode == BLL.WaWiConnectionType.DALTATRO2Connection)
                    {
                        using (var con = BLL.WaWiConnectionManager.GetCurrentWaWiConnection(true))
                        {
                            // Init and DeInit bracket the master-data read. The using block still
                            // disposes the connection if GetStammdaten throws, and in that case
                            // DeInit is skipped.
                            con.Init();
                            var sd = con.GetStammdaten();
                            txtWebserviceIDF.Text = sd.IDF;
                            txtWebserviceUsername.Text = sd.User;
                            txtWebservicePasswort.Password = sd.Password;
                            con.DeInit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    var msg = "Fehler bei der Datenabfrage aus JALVORA.\r\n\r\n" +
                              "Detaillierte Fehlermeldung:\r\n" + ex.ToString();

                    // The cursor is reset before the message box appears, so the error is not
                    // shown under the wait cursor.
                    cm.ShowDefault();
                    TMessageBox.Show(msg, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// The browse dialog starts at the current backup path. The text box only changes when the
        /// user accepts the dialog.
        /// </summary>
        private void cmdBackupPfadAuswahl_Click(object sender, RoutedEventArgs e)
        {
            var f = new SQLFileBrowserDialog();
            f.Owner = this;
            f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            f.txtPath.Text = txtBackupPfad.Text;

            if (f.ShowDialog() == true)
                txtBackupPfad.Text = f.txtPath.Text;
        }

        /// <summary>
        /// ConfigStore.ResetHelligkeitsOffset changes the stored offsets at once; the spin controls
        /// are then refreshed from ConfigStore. Cancel undoes this through the snapshot taken in
        /// the constructor.
        /// </summary>
        private void cmdResetHelligkeitsOffset_Click(object sender, RoutedEventArgs e)
        {
            ConfigStore.ResetHelligkeitsOffset();

            this.txtHelligkeitsOffsetLight.Value = ConfigStore.HelligkeitOffsetLight;
            this.txtHelligkeitsOffset.Value = ConfigStore.HelligkeitOffset;
            this.txtHelligkeitsOffsetDark.Value = ConfigStore.HelligkeitOffsetDark;
        }

        /// <summary>
        /// Starts at the current path, and only an OK result replaces the text.
        /// </summary>
        private void cmdSicherungsstreckePfadAuswahl_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = txtSicherungsstreckePfad.Text;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                txtSicherungsstreckePfad.Text = dlg.SelectedPath;
        }

        /// <summary>
        /// SelectFolder returns the old text on cancel, so the field is never emptied by
        /// cancelling. Focus goes back to the browse button afterwards.
        /// </summary>
        private void cmdSicherungsverzeichnis_Click(object sender, RoutedEventArgs e)
        {
            var alt = txtSicherungsverzeichnis.Text;
            txtSicherungsverzeichnis.Text = SelectFolder(alt);
            cmdSicherungsverzeichnis.Focus();
        }

        /// <summary>
        /// DruckerAuswahl starts with the current printer selected. Its choice is only taken over
        /// if the dialog returns true.
        /// </summary>
        private void cmdStandarddrucker_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DruckerAuswahl();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.SetPrinter(txtStandarddrucker.Text);
            if (dlg.ShowDialog() == true)
                txtStandarddrucker.Text = dlg.Printer;
        }

        private void cmdStandardscanner_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the display text with the result of UIHelper.QueryScannerId. DisplayData,
            // by contrast, shows the stored scanner as "Name (Id)".
            txtStandardscanner.Text = UIHelper.QueryScannerId();
        }

        /// <summary>
        /// Tests the unsaved URL in the text box. A WebException makes URLExists return false,
        /// while other exceptions escape it and land in the catch below. Examples are an unparsable
        /// URL (UriFormatException) or an unknown scheme (NotSupportedException). Both ways end
        /// with the same "not reachable" message.
        /// </summary>
        private void cmdSuchtmittelstammTesten_Click(object sender, RoutedEventArgs e)
        {
            using (var cm = new CursorManager(this, true))
            {
                try
                {
                    var r = URLExists(txtSuchtmittelstammURL.Text);
                    cm.ShowDefault();
                    if (r)
                        TMessageBox.Show("Die für den Suchtmittelstamm angegebene URL ist erreichbar.", MessageBoxImage.Information);
                    else
                        TMessageBox.Show("Achtung! Die für den Suchtmittelstamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Error);
                }
                catch
                {
                    cm.ShowDefault();
                    TMessageBox.Show("Achtung! Die für den Suchtmittelstamm angegebene URL kann zur Zeit nicht erreicht werden.", MessageBoxImage.Error);
                }
            }
        }

        private void cmdVerzeichnis_Click(object sender, RoutedEventArgs e)
        {
            var alt = txtVerzeichnis.Text;
            txtVerzeichnis.Text = SelectFolder(alt);
            cmdVerzeichnis.Focus();
        }

        /// <summary>
        /// Tests the web service with the values currently in the fields, so nothing has to be
        /// saved first. A new substance business object on its own entity context lets the
        /// connection's Test call back into TestPZN for each PZN it checks. Item1 of the result
        /// reports success and Item2 carries the error text shown on failure.
        /// </summary>
        private void cmdWebserviceTesten_Click(object sender, RoutedEventArgs e)
        {
            using (var cm = new CursorManager(this, true))
            {
                try
                {
                    using (var con = new WebDAL.SAPConnection())
                    {
                        con.Init(txtWebserviceIDF.Text, txtWebserviceUsername.Text, txtWebservicePasswort.Password, txtWebserviceURL.Text);
                        var sbo = BLL.BusinessObjectFactory.CreateSuchtmittelBO(BLL.DT.GetNewEntities());
                        var ergebnis = con.Test(pzn => TestPZN(sbo, pzn));

                        cm.ShowDefault();
                        if (ergebnis.Item1)
                            TMessageBox.Show("Die angegebene Herba URL ist erreichbar.", MessageBoxImage.Information);
                        else
                            TMessageBox.ShowError("Fehler beim Testen der Herba URL!\r\n" + ergebnis.Item2, "JALVORA Suchtmittelnachweis");
                    }
                }
                catch
                {
                    // Any exception, from Init, from creating the business object or from Test,
                    // ends up here with one fixed message.
                    cm.ShowDefault();
                    TMessageBox.ShowError("Achtung! Die angegebene Herba URL kann zur Zeit nicht erreicht werden! (Grund = 1) ...", "JALVORA Suchtmittelnachweis");
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request with a 2500 ms timeout, so only the headers are fetched. Timeouts,
        /// name-resolution failures and HTTP error statuses such as 404 all surface from
        /// GetResponse as WebException and give false. Exceptions from WebRequest.Create itself are
        /// not caught here and reach the caller.
        /// </summary>
        public static bool URLExists(string url)
        {
            bool result = true;

            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Timeout = 2500; // miliseconds
            webRequest.Method = "HEAD";

            try
            {
                webRequest.GetResponse();
            }
            catch (WebException)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Moves the entity and ConfigStore values into the controls. It also records the
        /// backup-route snapshots and sets the server-dependent enabled state, so it must run after
        /// _Parameter is assigned and before the user edits anything.
        /// </summary>
        private void DisplayData()
        {
            txtName.Text = _Parameter.Name;
            txtStrasse.Text = _Parameter.Strasse;
            txtOrt.Text = _Parameter.Ort;
            // In practice mode the license field is left blank and ValidateLicense checks
            // Fixwerte.Parameter.Lizenz instead. UpdateParameter then skips the license, so the
            // blank field never overwrites the stored key.
            if (!DALFixwerte.UebungsModus)
            {
                txtLizenzschluessel.Text = _Parameter.Lizenz;
            }
            else
            {
                txtLizenzschluessel.Text = "";
                ValidateLicense();
            }


            if (DALFixwerte.UebungsModus)
            {
                txtName.IsEnabled = false;
                txtStrasse.IsEnabled = false;
                txtOrt.IsEnabled = false;
                txtLizenzschluessel.IsEnabled = false;
            }

            chkBuchungenAutomatischSignieren.IsChecked = _Parameter.SignaturAutomatisch;
            chkSignaturdialogNachJederBuchung.IsChecked = _Parameter.SignaturNachJederBuchung;
            chkDokumentenarchiv.IsChecked = _Parameter.DokumentenArchiv;
            chkTelemetriedaten.IsChecked = _Parameter.SentryEnabled;
            // The checkbox shows the opposite of DisableSGSchein, and UpdateParameter stores
            // IsChecked == false back, so the inversion holds in both directions.
            chkHerbaSGScheine.IsChecked = !_Parameter.DisableSGSchein;
            chkDokumentenarchivVerpflichtend.IsChecked = _Parameter.DokumentenArchivPflicht;

            // If Anbruch matches none of the three enum values, no radio button is checked.
            // UpdateParameter then leaves Anbruch unchanged.
            if (_Parameter.Anbruch == (int)DAL.DALFixwerte.Anbruch.Keine)
                radKeinAnbruch.IsChecked = true;
            else if (_Parameter.Anbruch == (int)DAL.DALFixwerte.Anbruch.EntsorgungStueck)
                radEntsorgungAnbruch.IsChecked = true;
            else if (_Parameter.Anbruch == (int)DAL.DALFixwerte.Anbruch.Verbrauch)
                radVerwendungAnbruch.IsChecked = true;

            // Each combo binds to a key/value list, shows Value and selects by Key. A stored
            // number that is not one of the keys leaves the combo with no selection (SelectedIndex
            // -1), and for these combos Validate reports that as an empty field.
            cboKundenBelegDatum.ItemsSource = _DatumAuswahl;
            cboKundenBelegDatum.DisplayMemberPath = "Value";
            cboKundenBelegDatum.SelectedValuePath = "Key";
            cboKundenBelegDatum.SelectedValue = _Parameter.KundenBelegDatum;

            cboLieferantenBelegDatum.ItemsSource = _DatumAuswahl;
            cboLieferantenBelegDatum.DisplayMemberPath = "Value";
            cboLieferantenBelegDatum.SelectedValuePath = "Key";
            cboLieferantenBelegDatum.SelectedValue = _Parameter.LieferantenBelegDatum;

            cboEntsorgungsBelegDatum.ItemsSource = _DatumAuswahl;
            cboEntsorgungsBelegDatum.DisplayMemberPath = "Value";
            cboEntsorgungsBelegDatum.SelectedValuePath = "Key";
            cboEntsorgungsBelegDatum.SelectedValue = _Parameter.EntsorgungsBelegDatum;

            cboBemerkungAktiv.ItemsSource = _BemerkungAuswahl;
            cboBemerkungAktiv.DisplayMemberPath = "Value";
            cboBemerkungAktiv.SelectedValuePath = "Key";
            cboBemerkungAktiv.SelectedValue = _Parameter.BemerkungAktiv;


            cboAutoRotate.ItemsSource = _DocumentRotateAuswahl;
            cboAutoRotate.DisplayMemberPath = "Value";
            cboAutoRotate.SelectedValuePath = "Key";
            cboAutoRotate.SelectedValue = _Parameter.DisableAutoRotate;

            cboDocumentHandlingSelect.ItemsSource = _dokumentenEinzug;
            cboDocumentHandlingSelect.DisplayMemberPath = "Value";
            cboDocumentHandlingSelect.SelectedValuePath = "Key";
            // A null DocumentHandlingSelect is shown as key 0, "Auto".
            cboDocumentHandlingSelect.SelectedValue = ConfigStore.DocumentHandlingSelect ?? 0;


            cboLagerstandsanzeigeBeimBuchen.ItemsSource = _LagerstandsanzeigeAuswahl;
            cboLagerstandsanzeigeBeimBuchen.DisplayMemberPath = "Value";
            cboLagerstandsanzeigeBeimBuchen.SelectedValuePath = "Key";
            cboLagerstandsanzeigeBeimBuchen.SelectedValue = _Parameter.LagerstandsAnzeigeAuswahl;

            cboSuchtmittelauswahlSortierung.ItemsSource = _SuchtmittelauswahlSortierungAuswahl;
            cboSuchtmittelauswahlSortierung.DisplayMemberPath = "Value";
            cboSuchtmittelauswahlSortierung.SelectedValuePath = "Key";
            cboSuchtmittelauswahlSortierung.SelectedValue = _Parameter.SuchtmittelauswahlSortierung;

            cboSuchtmittelauswahlDeaktivierte.ItemsSource = _SuchtmittelauswahlDeaktivierteAuswahl;
            cboSuchtmittelauswahlDeaktivierte.DisplayMemberPath = "Value";
            cboSuchtmittelauswahlDeaktivierte.SelectedValuePath = "Key";
            cboSuchtmittelauswahlDeaktivierte.SelectedValue = _Parameter.SuchtmittelauswahlDeaktivierte;


            // The two extra entries go in front of the suppliers returned by _pbo. LieferantNr 0
            // means "no proposal" and -1 means "as in the previous document"; any other number
            // selects the supplier with that key.
            var lis = _pbo.GetLieferanten();
            lis.Insert(0, new SimpleKeyValuePair(0, "Kein Vorschlag"));
            lis.Insert(1, new SimpleKeyValuePair(-1, "Gemäß Vorbeleg"));

            cboLieferant.ItemsSource = lis;
            cboLieferant.DisplayMemberPath = "Value";
            cboLieferant.SelectedValuePath = "Key";
            cboLieferant.SelectedValue = _Parameter.LieferantNr;

            // The archive Checked handler does not fire when the box is loaded as unticked, so
            // this call sets the "mandatory" box state for the loaded values directly.
            CheckDokumentenArchivEnabled();

            txtStandarddrucker.Text = ConfigStore.DefaultPrinter;
            txtStandardscanner.Text = ConfigStore.DefaultScannerName + " (" + ConfigStore.DefaultScanner + ")";

            this.txtHelligkeitsOffsetLight.Value = ConfigStore.HelligkeitOffsetLight;
            this.txtHelligkeitsOffset.Value = ConfigStore.HelligkeitOffset;
            this.txtHelligkeitsOffsetDark.Value = ConfigStore.HelligkeitOffsetDark;


            txtVerzeichnis.Text = _Parameter.ImportVerzeichnis;
            txtSicherungsverzeichnis.Text = _Parameter.ImportVerzeichnisBackup;
            txtSuchtmittelstammURL.Text = _Parameter.StammURL;
            txtWebserviceURL.Text = _Parameter.WebserviceURL;
            txtWebserviceIDF.Text = _Parameter.WebserviceIDF;
            txtWebserviceUsername.Text = _Parameter.WebserviceUser;
            txtWebservicePasswort.Password = _Parameter.WebservicePassword;

            txtBackupPfad.Text = _Parameter.BackupPath;

            // A null BackupTime or BackupGenerations falls back to the defaults in Fixwerte. The
            // time is shown as 24-hour "HH:mm", for example "23:15", which is the format Validate
            // parses.
            txtBackupZeit.Text = (_Parameter.BackupTime ?? Fixwerte.DEFAULT_BACKUPTIME).ToString("HH:mm");
            txtBackupGenerationen.Text = (_Parameter.BackupGenerations ?? Fixwerte.DEFAULT_BACKUPGENERATIONS).ToString();
            chkSicherungsstreckeAktiv.IsChecked = _Parameter.SicherungsstreckeAktiv;
            txtSicherungsstreckePfad.Text = _Parameter.SicherungsstreckePfad;
            txtSicherungsstreckeBenutzer.Text = _Parameter.SicherungsstreckeBenutzer;
            txtSicherungsstreckePasswort.Password = _Parameter.SicherungsstreckeKennwort;

            // These snapshots store the password exactly as it is in the database, that is,
            // already encrypted. The same text is put into the password box above, so an untouched
            // box equals the snapshot and is not encrypted a second time.
            strOldSicherungsstreckeBenutzer = _Parameter.SicherungsstreckeBenutzer;
            strOldSicherungsstreckePasswort = _Parameter.SicherungsstreckeKennwort;
            strOldSicherungsstreckePfad = _Parameter.SicherungsstreckePfad;
            strOldBackupPfad = _Parameter.BackupPath;

            // The info label appears and the backup-route checkbox is disabled whenever this
            // machine is not the SQL host, so the route can only be switched on from the server
            // itself.
            lblSicherungsstreckeInfo.Visibility = PermissionManagerUI.GetVB(!IsProgramRunningOnServer());
            chkSicherungsstreckeAktiv.IsEnabled = IsProgramRunningOnServer();

            // Must follow the IsEnabled assignment above, because the field states depend on both
            // the checkbox's checked and enabled states.
            EnableDisableSicherungsstrecke();
        }

        /// <summary>
        /// Compares the SQL host name with the local machine name, ignoring case, so "SRV01" and
        /// "srv01" count as the same machine.
        /// </summary>
        private static bool IsProgramRunningOnServer()
        {
            return string.Compare(SPAccess.GetSQLHostName(), System.Environment.MachineName, true) == 0;
        }

        /// <summary>
        /// Copies the window's LayoutTransform onto the root grid, then starts the license check
        /// and the background load of the backup history.
        /// </summary>
        private void DoInit()
        {
            gridRoot.LayoutTransform = LayoutTransform;

            ValidateLicense();

            CheckDBBackup();
        }

        /// <summary>
        /// The path, user, password and browse controls are only usable when the route checkbox is
        /// both ticked and enabled. On a non-server machine they stay locked even if the stored
        /// flag is true. SetSicherungsstreckeData uses txtSicherungsstreckeBenutzer.IsEnabled as
        /// its gate, so this state decides whether the route values are saved at all.
        /// </summary>
        private void EnableDisableSicherungsstrecke()
        {
            txtSicherungsstreckePfad.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            txtSicherungsstreckeBenutzer.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            txtSicherungsstreckePasswort.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
            cmdSicherungsstreckePfadAuswahl.IsEnabled = chkSicherungsstreckeAktiv.IsChecked == true && chkSicherungsstreckeAktiv.IsEnabled;
        }

        /// <summary>
        /// Keeps the summary text in step with the three brightness spin controls.
        /// </summary>
        private void HelligkeitsOffset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetHelligkeitsAnpassung();
        }

        /// <summary>
        /// Replaces WPF's own Tab navigation for the backup list. Shift+Tab moves to the backup tab
        /// and Tab moves to the backup path. Handled stops the default move.
        /// </summary>
        private void lvSicherungDatenbanken_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                    this.tabDatensicherung.Focus();
                else
                    this.txtBackupPfad.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Debounces license checks. Each call restarts the 150 ms interval, so leaving the name
        /// field and then the license field 50 ms later gives a single check, run 150 ms after the
        /// second call.
        /// </summary>
        private void QueueLicenseCheck()
        {
            if (_timerUpdate == null)
            {
                _timerUpdate = new System.Windows.Forms.Timer();
                _timerUpdate.Interval = 150;
                _timerUpdate.Tick += _timerUpdate_Tick;
            }
            _timerUpdate.Stop();
            _timerUpdate.Start();
        }

        private void radAnbruchPackungenStueck_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void radAnbruchStueckAutomatik_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void radKeinAnbruch_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Positive offsets get an explicit "+", negative ones already carry "-", and zero has no
        /// sign. For example, Light 5, Normal 0 and Dark -3 give "Hell: +5, Normal: 0, Dunkel: -3".
        /// </summary>
        private void SetHelligkeitsAnpassung()
        {
            txtHelligkeitsanpassungSummary.Text = "aktuell gewählte Werte: " +
                                                  "Hell: " + (txtHelligkeitsOffsetLight.Value > 0 ? "+" : "") + txtHelligkeitsOffsetLight.Value + ", " +
                                                  "Normal: " + (txtHelligkeitsOffset.Value > 0 ? "+" : "") + txtHelligkeitsOffset.Value + ", " +
                                                  "Dunkel: " + (txtHelligkeitsOffsetDark.Value > 0 ? "+" : "") + txtHelligkeitsOffsetDark.Value;
        }

        private void SetSignaturEnabledDisabled()
        {
        }

        /// <summary>
        /// Always copies the active flag. Path, user, backup path and password are only copied
        /// while the route fields are enabled. The result is true only when the fields are enabled
        /// and the password text differs from its loaded snapshot; UpdateParameter uses that to log
        /// a password change without logging the password.
        /// </summary>
        private bool SetSicherungsstreckeData(Parameter par)
        {
            par.SicherungsstreckeAktiv = chkSicherungsstreckeAktiv.IsChecked == true;
            if (txtSicherungsstreckeBenutzer.IsEnabled)
            {
                par.SicherungsstreckePfad = txtSicherungsstreckePfad.Text;
                par.SicherungsstreckeBenutzer = txtSicherungsstreckeBenutzer.Text;
                par.BackupPath = txtBackupPfad.Text;

                if (strOldSicherungsstreckePasswort != txtSicherungsstreckePasswort.Password)
                {
                    // A cleared password box is stored as an empty string and is not encrypted.
                    if (txtSicherungsstreckePasswort.Password == "")
                        par.SicherungsstreckeKennwort = "";
                    else
                    {
                        byte[] key =
                        {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };
                        byte[] iv =
                        {
                           0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };
                        // The password is encrypted, then decrypted again to check the round trip.
                        // If the two texts differ, an error is shown, but the encrypted value is
                        // still stored.
                        using (var rdh = new BLL.RijndaelHelper(key, iv))
                        {
                            var encrypted = rdh.Encrypt(txtSicherungsstreckePasswort.Password);
                            if (rdh.Decrypt(encrypted) != txtSicherungsstreckePasswort.Password)
                                TMessageBox.Show("Fehler beim Speichern des Passworts der Sicherungsstrecke!", MessageBoxImage.Error);

                            par.SicherungsstreckeKennwort = encrypted;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Preselects dir only when it is not null or empty. On cancel the passed-in path is
        /// returned unchanged.
        /// </summary>
        private static string SelectFolder(string dir)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(dir))
                dlg.SelectedPath = dir;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                return dlg.SelectedPath;
            return dir;
        }

        /// <summary>
        /// Escape closes the dialog with DialogResult false, which the caller of ShowDialog sees as
        /// a cancel.
        /// </summary>
        private void TDialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Wraps the single PZN in a delivery data object with one line and lets
        /// PruefeObSuchtmittel decide whether it is a controlled substance according to the given
        /// substance business object. This is the callback that cmdWebserviceTesten_Click hands to
        /// the connection's Test.
        /// </summary>
        private static bool TestPZN(BLL.SuchtmittelBO sbo, string pzn)
        {
            var data = new WebDAL.SAPDeliveryData();
            data.OUT_Data = new[] { new WebDAL.SAPDeliveryLineData { PZN = pzn } }.ToList();
            return BLL.BOs.SAPBO.PruefeObSuchtmittel(sbo, data);
        }

        private void txtLizenzschluessel_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both the license and the name feed the check, so leaving either field queues one.
            QueueLicenseCheck();
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            QueueLicenseCheck();
        }

        // Kennwort soll markiert sein.
        private void txtSicherungsstreckePasswort_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting all means any typing replaces the whole stored, encrypted text. Text that
            // is not a complete new password is therefore never saved by mistake when
            // SetSicherungsstreckeData finds it changed.
            this.txtSicherungsstreckePasswort.SelectAll();
        }

        /// <summary>
        /// Each BLL.Utils.GetChanges call receives a log label, the control value, the current
        /// value and the shared changes text, and its return value is assigned back. The (int)
        /// casts unbox SelectedValue, so they depend on the combos having a selection. The lines
        /// written by hand use the same CRLF separator between entries.
        /// </summary>
        private void UpdateParameter()
        {
            var changes = "";

            _Parameter.Name = BLL.Utils.GetChanges("Name", txtName.Text, _Parameter.Name, ref changes);
            _Parameter.Strasse = BLL.Utils.GetChanges("Straße", txtStrasse.Text, _Parameter.Strasse, ref changes);
            _Parameter.Ort = BLL.Utils.GetChanges("Ort", txtOrt.Text, _Parameter.Ort, ref changes);
            _Parameter.KundenBelegDatum = BLL.Utils.GetChanges("Kundenbeleg-Datumsvorschlag", (int)cboKundenBelegDatum.SelectedValue, _Parameter.KundenBelegDatum, ref changes);
            _Parameter.LieferantenBelegDatum = BLL.Utils.GetChanges("Lieferantenbeleg-Datumsvorschlag", (int)cboLieferantenBelegDatum.SelectedValue, _Parameter.LieferantenBelegDatum, ref changes);
            _Parameter.EntsorgungsBelegDatum = BLL.Utils.GetChanges("Entsorgungsbeleg-Datumsvorschlag", (int)cboEntsorgungsBelegDatum.SelectedValue, _Parameter.EntsorgungsBelegDatum, ref changes);
            _Parameter.BemerkungAktiv = BLL.Utils.GetChanges("Bemerkungsfeld aktiv", (int)cboBemerkungAktiv.SelectedValue, _Parameter.BemerkungAktiv, ref changes);
            _Parameter.LieferantNr = BLL.Utils.GetChanges("Lieferantenvorschlag", (int)cboLieferant.SelectedValue, _Parameter.LieferantNr, ref changes);
            _Parameter.DisableAutoRotate = BLL.Utils.GetChanges("Dokumentendrehung", (int)cboAutoRotate.SelectedValue, _Parameter.DisableAutoRotate, ref changes);
            _Parameter.LagerstandsAnzeigeAuswahl = BLL.Utils.GetChanges("LagerstandsAnzeige:", (int)cboLagerstandsanzeigeBeimBuchen.SelectedValue, _Parameter.LagerstandsAnzeigeAuswahl, ref changes);
            _Parameter.SuchtmittelauswahlSortierung = BLL.Utils.GetChanges("Suchtmittelauswahl - Sortierung:", (int)cboSuchtmittelauswahlSortierung.SelectedValue, _Parameter.SuchtmittelauswahlSortierung, ref changes);
            _Parameter.SuchtmittelauswahlDeaktivierte = BLL.Utils.GetChanges("Suchtmittelauswahl - Deaktivierte:", (int)cboSuchtmittelauswahlDeaktivierte.SelectedValue, _Parameter.SuchtmittelauswahlDeaktivierte, ref changes);

            // Skipped in practice mode, where the license field was blanked by DisplayData.
            if (!DALFixwerte.UebungsModus)
                _Parameter.Lizenz = BLL.Utils.GetChanges("Lizenz", txtLizenzschluessel.Text, _Parameter.Lizenz, ref changes);

            _Parameter.SignaturAutomatisch = BLL.Utils.GetChanges("SignaturAuto", chkBuchungenAutomatischSignieren.IsChecked == true, _Parameter.SignaturAutomatisch, ref changes);
            _Parameter.SignaturNachJederBuchung = BLL.Utils.GetChanges("SignaturManuell", chkSignaturdialogNachJederBuchung.IsChecked == true, _Parameter.SignaturNachJederBuchung, ref changes);
            _Parameter.DokumentenArchiv = BLL.Utils.GetChanges("Dokumentenarchiv", chkDokumentenarchiv.IsChecked == true, _Parameter.DokumentenArchiv, ref changes);
            _Parameter.SentryEnabled = BLL.Utils.GetChanges("Telemetriedaten", chkTelemetriedaten.IsChecked == true, _Parameter.SentryEnabled, ref changes);
            // Stored inverted: an unticked box sets DisableSGSchein to true.
            _Parameter.DisableSGSchein = BLL.Utils.GetChanges("Herba SG-Scheine automatisch laden", chkHerbaSGScheine.IsChecked == false, _Parameter.DisableSGSchein, ref changes);
            _Parameter.DokumentenArchivPflicht = BLL.Utils.GetChanges("DokumentenarchivPflicht", chkDokumentenarchivVerpflichtend.IsChecked == true, _Parameter.DokumentenArchivPflicht, ref changes);

            // When no radio button is checked, none of these branches runs and Anbruch keeps its
            // value.
            if (radKeinAnbruch.IsChecked == true)
                _Parameter.Anbruch = BLL.Utils.GetChanges("Anbruch", (int)DAL.DALFixwerte.Anbruch.Keine, _Parameter.Anbruch, ref changes);
            else if (radEntsorgungAnbruch.IsChecked == true)
                _Parameter.Anbruch = BLL.Utils.GetChanges("Anbruch", (int)DAL.DALFixwerte.Anbruch.EntsorgungStueck, _Parameter.Anbruch, ref changes);
            else if (radVerwendungAnbruch.IsChecked == true)
                _Parameter.Anbruch = BLL.Utils.GetChanges("Anbruch", (int)DAL.DALFixwerte.Anbruch.Verbrauch, _Parameter.Anbruch, ref changes);

            _Parameter.ImportVerzeichnis = BLL.Utils.GetChanges("Import-Verzeichnis", txtVerzeichnis.Text, _Parameter.ImportVerzeichnis, ref changes);
            _Parameter.ImportVerzeichnisBackup = BLL.Utils.GetChanges("Backup-Verzeichnis", txtSicherungsverzeichnis.Text, _Parameter.ImportVerzeichnisBackup, ref changes);
            _Parameter.StammURL = BLL.Utils.GetChanges("Stamm-URL", txtSuchtmittelstammURL.Text, _Parameter.StammURL, ref changes);
            _Parameter.WebserviceURL = BLL.Utils.GetChanges("Herbapoint-URL", txtWebserviceURL.Text, _Parameter.WebserviceURL, ref changes);
            _Parameter.WebserviceIDF = BLL.Utils.GetChanges("Herbapoint-IDF", txtWebserviceIDF.Text, _Parameter.WebserviceIDF, ref changes);
            _Parameter.WebserviceUser = BLL.Utils.GetChanges("Herbapoint-Benutzername", txtWebserviceUsername.Text, _Parameter.WebserviceUser, ref changes);

            // das Passwort selbst wird nicht protokolliert
            if (_Parameter.WebservicePassword != txtWebservicePasswort.Password)
            {
                if (changes != "")
                    changes += "\r\n";
                changes += "Herbapoint-Passwort geändert";
            }
            _Parameter.WebservicePassword = txtWebservicePasswort.Password;

            _Parameter.BackupPath = BLL.Utils.GetChanges("Backuppfad", txtBackupPfad.Text, _Parameter.BackupPath, ref changes);
            // The fixed date prefix means only the time part counts. Validate has already
            // confirmed that this text, with the same prefix, parses as "dd.MM.yyyy HH:mm".
            _Parameter.BackupTime = BLL.Utils.GetChanges("Backupzeit", DateTime.Parse("01.01.2012 " + txtBackupZeit.Text), _Parameter.BackupTime ?? Fixwerte.DEFAULT_BACKUPTIME, ref changes);
            // Validate has already limited the text to a whole number from 1 to 500. A null stored
            // value is compared as the default.
            _Parameter.BackupGenerations = BLL.Utils.GetChanges("Backupgenerationen", int.Parse(txtBackupGenerationen.Text), _Parameter.BackupGenerations ?? Fixwerte.DEFAULT_BACKUPGENERATIONS, ref changes);

            // These three results are thrown away: the calls only add log entries. The actual
            // assignment happens in SetSicherungsstreckeData, which may skip the fields when they
            // are disabled.
            BLL.Utils.GetChanges("Sicherungsstrecke Aktiv", chkSicherungsstreckeAktiv.IsChecked == true, _Parameter.SicherungsstreckeAktiv, ref changes);
            BLL.Utils.GetChanges("Sicherungsstrecke Pfad", txtSicherungsstreckePfad.Text, _Parameter.SicherungsstreckePfad, ref changes);
            BLL.Utils.GetChanges("Sicherungsstrecke Benutzer", txtSicherungsstreckeBenutzer.Text, _Parameter.SicherungsstreckeBenutzer, ref changes);
            // True only when the password was edited, which adds a log line that does not contain
            // the password.
            if (SetSicherungsstreckeData(_Parameter))
            {
                if (changes != "")
                    changes += "\r\n";
                changes += "Sicherungsstrecke - Kennwort geändert";
            }

            // These go to ConfigStore, not to the entity. btnOK_Click calls ConfigStore.Save after
            // this method returns.
            ConfigStore.DefaultPrinter = BLL.Utils.GetChanges("Standarddrucker", txtStandarddrucker.Text, ConfigStore.DefaultPrinter, ref changes);
            ConfigStore.HelligkeitOffsetLight = BLL.Utils.GetChanges("Helligkeit-Offset Hell", (int)txtHelligkeitsOffsetLight.Value, ConfigStore.HelligkeitOffsetLight, ref changes);
            ConfigStore.HelligkeitOffset = BLL.Utils.GetChanges("Helligkeit-Offset", (int)txtHelligkeitsOffset.Value, ConfigStore.HelligkeitOffset, ref changes);
            ConfigStore.HelligkeitOffsetDark = BLL.Utils.GetChanges("Helligkeit-Offset Dunkel", (int)txtHelligkeitsOffsetDark.Value, ConfigStore.HelligkeitOffsetDark, ref changes);

            // No selection or key 0 ("Auto") is stored as null, the reverse of the "?? 0" in
            // DisplayData.
            if (cboDocumentHandlingSelect.SelectedValue == null || (int)cboDocumentHandlingSelect.SelectedValue == 0)
                ConfigStore.DocumentHandlingSelect = BLL.Utils.GetChanges("Dokumenteneinzug", (int?)null, ConfigStore.DocumentHandlingSelect, ref changes);
            else
                ConfigStore.DocumentHandlingSelect = BLL.Utils.GetChanges("Dokumenteneinzug", (int?)(int)cboDocumentHandlingSelect.SelectedValue, ConfigStore.DocumentHandlingSelect, ref changes);

            // All changes go into one log entry, and only when there is at least one.
            if (changes != "")
                BLL.Utils.LogWithNewEntities("Parameteränderung: " + changes, BLL.Utils.LogEintragTyp.SystemSettings, -1, -1);
        }

        /// <summary>
        /// Skipped while either throbber is visible. Outside practice mode, an empty name or
        /// license hides the license icons without any check. The text values are read here on the
        /// UI thread, because the worker thread may not touch controls. The result comes back
        /// through Dispatcher.Invoke, which shows or hides both icons.
        /// </summary>
        private void ValidateLicense()
        {
            if (throbber.Visibility == Visibility.Visible)
                return;
            if (throbber1.Visibility == Visibility.Visible)
                return;

            if (txtLizenzschluessel.Text == "" || txtName.Text == "")
            {
                if (!DALFixwerte.UebungsModus)
                {
                    imgLizenz1.Visibility = Visibility.Hidden;
                    imgLizenz2.Visibility = Visibility.Hidden;
                    return;
                }
            }

            var apothekenname = txtName.Text;
            var lizenz = txtLizenzschluessel.Text;
            // In practice mode the stored license in Fixwerte.Parameter is checked instead of the
            // blank text box.
            if (DALFixwerte.UebungsModus)
                lizenz = Fixwerte.Parameter.Lizenz;

            new System.Threading.Thread(() =>
            {
                if (Fixwerte.CheckLic(apothekenname, lizenz))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        imgLizenz1.Visibility = Visibility.Visible;
                        imgLizenz2.Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        imgLizenz1.Visibility = Visibility.Hidden;
                        imgLizenz2.Visibility = Visibility.Hidden;
                    }));
                }
            }).Start();
        }

        /// <summary>
        /// Stopping first makes the timer one-shot, so each QueueLicenseCheck leads to at most one
        /// check.
        /// </summary>
        private void _timerUpdate_Tick(object sender, EventArgs e)
        {
            _timerUpdate.Stop();
            ValidateLicense();
        }

        #endregion Methods


        /// <summary>
        /// The list is cleared at once. The backup history is then fetched on a worker thread and
        /// bound to the list through the Dispatcher, because only the UI thread may set
        /// ItemsSource.
        /// </summary>
        private void CheckDBBackup()
        {
            lvSicherungDatenbanken.ItemsSource = null;

            new System.Threading.Thread(() =>
            {
                var lstDBs = SPAccess.GetBackupHistory();
                Dispatcher.Invoke(new Action(() =>
                {
                    lvSicherungDatenbanken.ItemsSource = lstDBs;
                }));
            }).Start();
        }

        /// <summary>
        /// Runs every check and collects all messages instead of stopping at the first one.
        /// focusControl keeps the first failing control through "??", so the order of the checks
        /// decides where focus lands. All messages are shown together after the wait cursor is
        /// released. As a side effect, the backup-route test may write to the database and run the
        /// service executable.
        /// </summary>
        private bool Validate()
        {
            var sErrors = new List<string>();
            var ret = true;

            UIElement focusControl = null;

            using (new CursorManager(this, true))
            {
                if (String.IsNullOrEmpty(txtName.Text))
                {
                    ret = false;
                    sErrors.Add("Das Feld \"Apothekenname\" darf nicht leer sein!");
                    focusControl = focusControl ?? txtName;
                }
                if (String.IsNullOrEmpty(txtStrasse.Text))
                {
                    ret = false;
                    sErrors.Add("Das Feld \"Straße\" darf nicht leer sein!");
                    focusControl = focusControl ?? txtStrasse;
                }
                if (String.IsNullOrEmpty(txtOrt.Text))
                {
                    ret = false;
                    sErrors.Add("Das Feld \"Ort\" darf nicht leer sein!");
                    focusControl = focusControl ?? txtOrt;
                }
                if (cboKundenBelegDatum.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboKundenBelegDatum;
                    sErrors.Add("Das Feld \"Datumsvorschlag bei Kundenbelegen\" darf nicht leer sein!");
                }
                if (cboLieferantenBelegDatum.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboLieferantenBelegDatum;
                    sErrors.Add("Das Feld \"Datumsvorschlag bei Lieferantenbelegen\" darf nicht leer sein!");
                }
                if (cboEntsorgungsBelegDatum.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboEntsorgungsBelegDatum;
                    sErrors.Add("Das Feld \"Datumsvorschlag bei Entsorgungsbelegen\" darf nicht leer sein!");
                }
                if (cboBemerkungAktiv.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboBemerkungAktiv;
                    sErrors.Add("Das Feld \"Bemerkung aktiv bei Kunden- & Lieferantenbelegen \" darf nicht leer sein!");
                }
                if (cboLieferant.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboLieferant;
                    sErrors.Add("Das Feld \"Lieferantenvorschlag bei Lieferantenbelegen\" darf nicht leer sein!");
                }
                if (cboAutoRotate.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboAutoRotate;
                    sErrors.Add("Das Feld \"Dokumente automatisch drehen\" darf nicht leer sein!");
                }
                if (cboLagerstandsanzeigeBeimBuchen.SelectedIndex == -1)
                {
                    ret = false;
                    focusControl = focusControl ?? cboLagerstandsanzeigeBeimBuchen;
                    sErrors.Add("Das Feld \"Lagerstandsanzeige beim Buchen\" darf nicht leer sein!");
                }

                // A blank printer is allowed. Otherwise the text must match an installed printer
                // name exactly, including case.
                if (!string.IsNullOrWhiteSpace(txtStandarddrucker.Text))
                {
                    var lst = PrinterSettings.InstalledPrinters;
                    var found = false;
                    foreach (var x in lst)
                    {
                        if ((string)x == txtStandarddrucker.Text)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        sErrors.Add("Bitte geben Sie einen gültigen Drucker an.");
                        ret = false;
                        focusControl = focusControl ?? txtStandarddrucker;
                    }
                }

                // Both paths are normalised before being compared. GetFullPath resolves relative
                // parts, a failure leaves the empty string, and trailing backslashes are cut off.
                // For example, "C:\Daten\Import\" and "c:\daten\import" become equal ignoring case
                // and are rejected as the same folder.
                if (txtVerzeichnis.Text != "" || txtSicherungsverzeichnis.Text != "")
                {
                    // sicher ist sicher. bevor beim Speichern im Arbeitsverzeichniss nach Dateien gesucht wird, die zu löschen wären.
                    // stelle sicher, dass das Arbeitsverzeichnis existiert! 

                    var strVerzeichnis = "";
                    var strSicherungsverzeichnis = "";

                    try
                    {
                        strVerzeichnis = Path.GetFullPath(txtVerzeichnis.Text);
                    }
                    catch { }
                    try
                    {
                        strSicherungsverzeichnis = Path.GetFullPath(txtSicherungsverzeichnis.Text);
                    }
                    catch { }

                    strVerzeichnis = strVerzeichnis.TrimEnd('\\');
                    strSicherungsverzeichnis = strSicherungsverzeichnis.TrimEnd('\\');

                    if (string.Compare(strVerzeichnis, strSicherungsverzeichnis, true) == 0)
                    {
                        ret = false;
                        sErrors.Add("Die Verzeichnisse zum Lesen und zum Sichern von Dokumenten im Rahmen des Imports dürfen nicht ident sein. Üblicherweise wird für die Sicherung ein Unterverzeichnis des Leseverzeichnisses gewählt. Bitte stellen Sie die Angabe richtig.");
                        focusControl = focusControl ?? txtVerzeichnis;
                    }

                    // The existence checks only apply to fields that are filled in.
                    if (txtVerzeichnis.Text != "" && !Directory.Exists(txtVerzeichnis.Text))
                    {
                        sErrors.Add("Das Import-Verzeichnis existiert nicht oder Sie besitzen keine Zugriffsberechtigung!");
                        ret = false;
                        focusControl = focusControl ?? txtVerzeichnis;
                    }
                    if (txtSicherungsverzeichnis.Text != "" && !Directory.Exists(txtSicherungsverzeichnis.Text))
                    {
                        sErrors.Add("Das Sicherungs-Verzeichnis existiert nicht oder Sie besitzen keine Zugriffsberechtigung!");
                        ret = false;
                        focusControl = focusControl ?? txtSicherungsverzeichnis;
                    }
                }

                int n = 0;
                // Rejects text that is not an integer and any value outside 1 to 500. For example,
                // "0" and "501" fail, while "1" and "500" pass.
                if (!int.TryParse(txtBackupGenerationen.Text, out n) || n < 1 || n > 500)
                {
                    sErrors.Add("Die Anzahl der Sicherungs-Generationen muss zwischen 1 und 500 liegen!");
                    ret = false;
                    focusControl = focusControl ?? txtBackupGenerationen;
                }

                // The path must not be empty; btnOK_Click creates this folder before saving.
                if (String.IsNullOrEmpty(txtBackupPfad.Text))
                {
                    sErrors.Add("Bitte geben Sie einen gültigen Pfad für die Datensicherung an!");
                    ret = false;
                    focusControl = focusControl ?? txtBackupPfad;
                }

                

                var ci = new System.Globalization.CultureInfo("de-DE");
                DateTime t;
                // The text is parsed with a fixed date prefix, exactly as "dd.MM.yyyy HH:mm" in
                // de-DE, so only a 24-hour time such as "23:15" passes. A failure puts focus on
                // txtBackupPfad.
                if (!DateTime.TryParseExact("01.01.2012 " + txtBackupZeit.Text, "dd.MM.yyyy HH:mm",ci, System.Globalization.DateTimeStyles.None, out t))
                {
                    sErrors.Add("Bitte geben Sie eine gültige Uhrzeit für den Start der Datensicherung an!");
                    ret = false;
                    focusControl = focusControl ?? txtBackupPfad;
                }

                // Only checked when the route is usable on this machine (the checkbox is enabled
                // only on the SQL host) and switched on.
                if (chkSicherungsstreckeAktiv.IsEnabled && chkSicherungsstreckeAktiv.IsChecked == true)
                {
                    if (string.IsNullOrWhiteSpace(txtSicherungsstreckeBenutzer.Text) && !string.IsNullOrWhiteSpace(txtSicherungsstreckePasswort.Password))
                        txtSicherungsstreckeBenutzer.Text = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                    // pruefe ob Sicherungsstrecke tatsächlich funktioniert
                    if (strOldSicherungsstreckeBenutzer != txtSicherungsstreckeBenutzer.Text ||
                        strOldSicherungsstreckePasswort != txtSicherungsstreckePasswort.Password ||
                        strOldSicherungsstreckePfad != txtSicherungsstreckePfad.Text ||
                        strOldBackupPfad != txtBackupPfad.Text)
                    {

                        // A mapped drive letter whose drive type is Network, such as a mapped
                        // "Z:\Backup", is rejected. A UNC path like "\\server\share" also reports
                        // Network, which is why the StartsWith check lets it through.
                        if (GetPathDriveType(txtSicherungsstreckePfad.Text) == System.IO.DriveType.Network
                            && !txtSicherungsstreckePfad.Text.StartsWith(@"\\"))
                        {
                            sErrors.Add("Verbundene Netzlaufwerke können für die Sicherungsstrecke nicht verwendet werden! Bitte geben Sie einen lokalen Pfad, oder einen UNC-Pfad an.");
                            ret = false;
                            focusControl = focusControl ?? txtSicherungsstreckePfad;
                        }

                        // The costly service test only runs when no earlier check has failed.
                        if (ret)
                        {
                            // temporär in der Datenbank ablegen, damit der serveseitige Test der Sicherungsstrecke funktioniert
                            using (var e = BLL.DT.GetNewEntities())
                            {
                                // Works on a separate context and the first Parameter row.
                                // SetSicherungsstreckeData writes the new route values, with the
                                // password encrypted if it was edited, so the service process
                                // reads them from the database during the test.
                                var par = e.Parameter.FirstOrDefault();
                                if (par != null)
                                {
                                    SetSicherungsstreckeData(par);
                                    e.SaveChanges();

                                    try
                                    {
                                        // http://stackoverflow.com/questions/3338060/how-can-i-start-and-stop-a-service-programmatically-in-c-net

                                        var appPath = Fixwerte.GetInstallDirectory();

                                        // The service executable is expected in the install
                                        // directory. A leading backslash is removed from the built
                                        // path.
                                        appPath += @"\SuchtmittelnachweisService.exe";
                                        if (appPath.StartsWith(@"\"))
                                            appPath = appPath.TrimStart('\\');

                                        #region  Versuchen, verwendeten Service zu starten

                                        // "/start" is run first and waited for. Exit code 1 adds
                                        // the two-second pause before the test run.
                                        var processStartService = new Process
                                          {
                                              StartInfo =
                                              {
                                                  FileName = appPath,
                                                  Arguments = @"/start",
                                                  CreateNoWindow = true,
                                                  UseShellExecute = false
                                              }
                                          };

                                        processStartService.Start();
                                        processStartService.WaitForExit();
                                        if (processStartService.ExitCode == 1) // gar nicht gestartet
                                            System.Threading.Thread.Sleep(2000); // Warte 2 Sekunden, bevor die Sicherungsstrecke geprüft wird (den Dienst brauchts dafür!)

                                        #endregion 

                                        // "/testsicherungsstrecke" reports its result in the exit
                                        // code, where 0 means success.
                                        var processTestSicherungsstrecke = new Process
                                          {
                                              StartInfo =
                                              {
                                                  FileName = appPath,
                                                  Arguments = @"/testsicherungsstrecke",
                                                  CreateNoWindow = true,
                                                  UseShellExecute = false
                                              }
                                          };

                                        processTestSicherungsstrecke.Start();
                                        processTestSicherungsstrecke.WaitForExit();
                                        var exitCode = processTestSicherungsstrecke.ExitCode;
                                        if (exitCode != 0)
                                        {
                                            switch (exitCode)
                                            {
                                                // Exit code 100 is reported as error 1 and puts
                                                // focus on the password.
                                                case 100:
                                                    sErrors.Add(string.Format("Fehler {0} bei der Prüfung der Sicherungsstrecke!", 1));
                                                    ret = false;
                                                    focusControl = focusControl ?? txtSicherungsstreckePasswort;
                                                    break;
                                                default:
                                                    // Codes from 101 upward are shifted down by 101 to
                                                    // choose a message. For example, exit code 103
                                                    // becomes 2, "copy to target failed", and 104
                                                    // becomes 3, "connection to target failed". Any
                                                    // other result falls to the unknown-error text.
                                                    // Non-zero codes below 100 add no message and do not
                                                    // fail validation.
                                                    if (exitCode >= 101)
                                                    {
                                                        exitCode = exitCode - 101;
                                                        if (exitCode == 3)
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Verbindung zum Ziel fehlgeschlagen!");
                                                        else if (exitCode == 2)
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Kopie zum Ziel fehlgeschlagen!");
                                                        else if (exitCode == 1)
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Erstellen der Testdatei im Quellverzeichnis fehlgeschlagen!");
                                                        else if (exitCode == 4)
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Löschen der Testdatei im Quellverzeichnis fehlgeschlagen!");
                                                        else if (exitCode == 5)
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Löschen der Testdatei im Zielverzeichnis fehlgeschlagen!");
                                                        else
                                                            sErrors.Add("Fehler bei der Prüfung der Sicherungsstrecke: Unbekannter Fehler!");
                                                        ret = false;
                                                        focusControl = focusControl ?? txtSicherungsstreckePasswort;
                                                    }
                                                    break;
                                            }
                                            
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception while starting or waiting for either
                                        // process counts as a failed test.
                                        sErrors.Add("Fehler 3 bei der Prüfung der Sicherungsstrecke!");
                                        ret = false;
                                        focusControl = focusControl ?? txtSicherungsstreckePasswort;
                                    }
                                }
                                // Datenbank wieder zurücksetzen, sonst schreibt die Datensicherung als Anwender aus die Datenbank
                                par.SicherungsstreckeBenutzer = strOldSicherungsstreckeBenutzer;
                                par.SicherungsstreckeKennwort = strOldSicherungsstreckePasswort;
                                par.SicherungsstreckePfad = strOldSicherungsstreckePfad;
                                par.BackupPath = strOldBackupPfad;
                                // The old values are written back whether or not the test passed.
                                // The new route values only reach the database later, through
                                // UpdateParameter and SetParameter in btnOK_Click.
                                e.SaveChanges();
                            }
                        }
                    }
                }

                // "Kein Anbruch" cannot be saved while a non-substance pack size that cannot be
                // ordered, has a piece count and holds exactly one piece still shows stock other
                // than zero today. The first hit adds the heading and fails validation; every hit
                // adds a line naming the pack size. No focus control is set for this check.
                if (radKeinAnbruch.IsChecked == true)
                {
                    bool doShowText = false;
                    var lagerstand = (new BLL.LagerstandBO()).GetLagerstand(DateTime.Now, -1, -1);

                    using (var entities = BLL.DT.GetNewEntities())
                    {
                        var sbo = new BLL.SuchtmittelBO(entities);
                        var suchtmittel = sbo.GetSuchtmittel();

                        foreach (var sm in suchtmittel)
                        {
                            // StaerkeStueck is a lazily loaded collection and must be loaded
                            // before it is enumerated.
                            if (!sm.StaerkeStueck.IsLoaded)
                                sm.StaerkeStueck.Load();

                            if (sm.IsSubstanz == false)
                            {
                                foreach (var ss in sm.StaerkeStueck)
                                {
                                    if (!ss.IstBestellbar)
                                    {
                                        if (ss.HatStueckZahl && ss.StueckZahl == 1)
                                        {
                                            // The stock list was fetched once, before the loop,
                                            // and is matched here by StaerkeStueckNr. A pack size
                                            // with no stock entry counts as having no stock.
                                            var lagerItem = lagerstand.FirstOrDefault(l => l.StaerkeStueckNr == ss.StaerkeStueckNr);
                                            if (lagerItem != null && lagerItem.Anzahl != 0)
                                            {
                                                if (!doShowText)
                                                {
                                                    sErrors.Add("Speichern der Option \"Entsorgung ohne Buchführung\" nicht möglich, solange es Anbruch mit Bestand gibt.");
                                                    doShowText = true;
                                                    ret = false;
                                                }
                                                sErrors.Add(" betroffene Packungsgröße: " + ss.GesamtBezeichnung + ss.DDTyp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!ret)
            {
                // All collected messages are shown in one modal box owned by this dialog.
                ErrorMessageBox emb = new ErrorMessageBox();
                sErrors.ForEach(n => emb.AddErrorMessage(n));
                emb.EndAddingErrorMessage();
                emb.Owner = this;
                emb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                emb.ShowDialog();

                if (focusControl != null)
                {
                    // Selects the tab whose panel contains the first failing control. The DoEvents
                    // calls after this let pending window messages be processed, so the newly
                    // selected tab's content can be shown before Focus is called.
                    if (BelveDex.Helper.FindAllVisualChildren(stkApotheke).Contains(focusControl))
                        tabApotheke.IsSelected = true;
                    else if (BelveDex.Helper.FindAllVisualChildren(stkSystem).Contains(focusControl))
                        tabSystem.IsSelected = true;
                    else if (BelveDex.Helper.FindAllVisualChildren(stkScannenDrucken).Contains(focusControl))
                        tabScannenDrucken.IsSelected = true;
                    else if (BelveDex.Helper.FindAllVisualChildren(stkDatensicherung).Contains(focusControl))
                        tabDatensicherung.IsSelected = true;

                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Application.DoEvents();
                    focusControl.Focus();
                }
            }

            return ret;
        }

        /// <summary>
        /// A path starting with "\\" counts as Network. Otherwise the first drive whose root name
        /// starts the path, compared case-insensitively (so "z:\backup" matches "Z:\"), supplies
        /// the type. Relative paths match no drive and give Unknown.
        /// </summary>
        public static DriveType GetPathDriveType(string path)
        {
            if (path.StartsWith(@"\\"))
                return DriveType.Network;
            var rootPathName = DriveInfo.GetDrives().Where(i => path.StartsWith(i.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (rootPathName == null)
                return DriveType.Unknown;
            return rootPathName.DriveType;
        }

        public class PZNMenge
        {
            #region Properties (2)

            public decimal Menge { get; set; }
            public string PZN { get;set; }

            #endregion Properties
        }

        private void chkSicherungsstreckeAktiv_Checked(object sender, RoutedEventArgs e)
        {
            // Turns the route input fields on or off to follow the checkbox.
            EnableDisableSicherungsstrecke();
        }
    }
}
