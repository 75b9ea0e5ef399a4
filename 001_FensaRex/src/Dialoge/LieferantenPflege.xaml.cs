/*
 * Dialog for creating or editing one Lieferant record through the shared LieferantenPflegeControl
 * `p`. One constructor starts an insert with an empty entity. The other reloads the given
 * Lieferant by LieferantNr into a private context and fills the control. The static helpers
 * InitializeFields and UpdateLieferantFromFields copy values between entity and control, and the
 * second also builds a change log. On OK the name is validated, then the record is inserted or
 * updated through GeschaeftspartnerBO, the log is written, the context is disposed and the window
 * closes.
 */
using BelveDex;
using BLL;
using DAL;
using Ribbon;
using System;
using System.Data.Objects.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für LieferantenPflege.xaml
    /// </summary>
    public partial class LieferantenPflege : TDialogWindow
    {
        /// <summary>
        /// Business object bound to `en`; does the duplicate check, the insert and the update.
        /// </summary>
        GeschaeftspartnerBO gpbo;
        /// <summary>
        /// Context owned by this dialog; disposed after a successful save or on cancel.
        /// </summary>
        DAL.TORVANOREntities en;
        /// <summary>
        /// Entity being edited; null means insert mode, which is how btnOK_Click chooses its
        /// branch.
        /// </summary>
        Lieferant _l = null;
        /// <summary>
        /// Instance passed in by the caller, kept apart from `_l`, which is the copy loaded from
        /// `en`.
        /// </summary>
        Lieferant _lOrig = null;
        /// <summary>
        /// Insert mode; SearchText prefills the name field.
        /// </summary>
        public LieferantenPflege(string SearchText = "")
        {
            InitializeComponent();
            DoInit();
            en = BLL.DT.GetNewEntities();
            gpbo = new BLL.GeschaeftspartnerBO(en);
            
            topTitle.Text = "Neuer Lieferant";
            topDescription.Text = "Hier können Sie einen neuen Lieferanten anlegen.";
            topImage.Fill = (Brush)this.FindResource("imgLieferantNeu");

            p.txtName.Focus();
            p.txtName.Text = SearchText;
            // A new Lieferant starts as Eigenpflege and not exported. Handlers are attached only
            // later by SetEvents, so setting these boxes triggers no confirmation prompt.
            p.chkEigenpflege.IsChecked = true;
            p.chkExportiert.IsChecked = false;
            SetEvents();
            // Called by hand because no Checked handler was attached when the boxes were set; here
            // it shows "eigengepflegt".
            SetDDColor(null, p);
        }
        /// <summary>
        /// Collapses the 20-pixel checkbox row, hides both checkboxes and wires the handlers. Both
        /// constructors call it last, so their own IsChecked assignments fire nothing.
        /// </summary>
        void SetEvents()
        {
            p.rowArt.Height = new GridLength(0);
            p.chkEigenpflege.Visibility = System.Windows.Visibility.Hidden;
            p.chkExportiert.Visibility = System.Windows.Visibility.Hidden;
            p.txtDDBorder.Visibility = System.Windows.Visibility.Visible;
            p.txtDD.MouseDown += new MouseButtonEventHandler(txtDD_MouseDown);
            p.txtDDBorder.MouseDown += new MouseButtonEventHandler(txtDD_MouseDown);


            // Only checking Eigenpflege can prompt; every other box change just recolors the
            // status area.
            p.chkEigenpflege.Checked += new RoutedEventHandler(chkEigenpflege_Checked);
            p.chkEigenpflege.Unchecked += new RoutedEventHandler(chk_Checked);
            p.chkExportiert.Checked += new RoutedEventHandler(chk_Checked);
            p.chkExportiert.Unchecked += new RoutedEventHandler(chk_Checked);
        }


        /// <summary>
        /// Edit mode: the record is reloaded in this dialog's own context, so the caller's object
        /// is not touched.
        /// </summary>
        public LieferantenPflege(Lieferant l)
        {
            _lOrig = l;
            en = BLL.DT.GetNewEntities();
            gpbo = new BLL.GeschaeftspartnerBO(en);
            // If no row matches, `_l` stays null, the fields stay empty and OK takes the insert
            // branch.
            _l = en.Lieferant.FirstOrDefault(n => n.LieferantNr == l.LieferantNr);
            InitializeComponent();
            DoInit();
            
            // Runs before SetEvents, so loading the checkbox values cannot raise the Eigenpflege
            // prompt.
            InitializeFields(_l, p);
            topTitle.Text = "Lieferant bearbeiten";
            topDescription.Text = "Hier können Sie den ausgewählten Lieferanten bearbeiten.";
            topImage.Fill = (Brush)this.FindResource("imgLieferantAendern");

            p.txtName.Focus();

            SetEvents();
       }

        /// <summary>
        /// Clicking the status area or its border toggles the checkbox row, but only with the
        /// superuser permission. A row height of 0 means hidden; ChangeHeight gets +20 or -20 to
        /// match.
        /// </summary>
        void txtDD_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!BLL.PermissionManager.GetPermissionBridalinSuperuser())
                return;

            if (p.rowArt.Height.Value == 0)
            {
                p.rowArt.Height = new GridLength(20);
                ChangeHeight(20);
                p.chkEigenpflege.Visibility = System.Windows.Visibility.Visible;
                p.chkExportiert.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                p.rowArt.Height = new GridLength(0);
                ChangeHeight(-20);
                p.chkEigenpflege.Visibility = System.Windows.Visibility.Hidden;
                p.chkExportiert.Visibility = System.Windows.Visibility.Hidden;
            }

           
        }


        /// <summary>
        /// Fills the control from `l`; a null `l` leaves the control untouched. Optional text
        /// fields show "" for null, but Name is copied as is.
        /// </summary>
        public static void InitializeFields(Lieferant l, BelveDex.PflegeControls.LieferantenPflegeControl p)
        {
            if (l != null)
            {
                p.txtName.Text = l.Name;
                p.txtAnschrift.Text = l.Anschrift ?? "";
                p.txtMail.Text = l.Mail ?? "";
                p.txtTelefon.Text = l.Telefon ?? "";
                p.txtSearchkey.Text = l.UniqueSearchKey ?? "";
                p.txtDDBorder.Visibility = System.Windows.Visibility.Visible;
                // Tag set to true makes chkEigenpflege_Checked return at once, so loading the
                // value never prompts even if handlers are attached; it is cleared right after.
                p.chkEigenpflege.Tag = true;
                p.chkEigenpflege.IsChecked = l.DD_Eigenpflege;
                p.chkExportiert.IsChecked = l.DD_Exportiert;
                p.chkEigenpflege.Tag = null;
                SetDDColor(l, p);
                // Cleared after filling, so the assignments above do not count as a change.
                p.OriginChanged = false;
                p.SetSearchKeyVisibility(PermissionManagerUI.GetVB(BLL.PermissionManager.GetPermissionBridalinSuperuser()));
            }
        }
                        
        void chk_Checked(object sender, RoutedEventArgs e)
        {
            SetDDColor(_l, p);
        }

        /// <summary>
        /// Confirms switching an exported Lieferant to Eigenpflege. An answer other than Yes
        /// (default No) unchecks the box again, which also fires chk_Checked through Unchecked.
        /// </summary>
        void chkEigenpflege_Checked(object sender, RoutedEventArgs e)
        {
            
            // A bool Tag marks a programmatic change from InitializeFields; skip the prompt.
            if (p.chkEigenpflege.Tag is bool)
                return;

            if (p.chkExportiert.IsChecked == true && MessageBoxResult.Yes != TMessageBox.Show("Achtung! Sie ändern einen bereits für den Datendienst exportierten Lieferanten auf Eigenpflege. Änderungen an diesem Lieferanten werden nicht mehr in den Datendienst übernommen!\r\n\r\nSind Sie sicher, dass dies beabsichtigt ist?", "JALVORA Suchtmittelnachweis", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.No))
            {
                p.chkEigenpflege.IsChecked = false;
            }
            SetDDColor(_l, p);
        }

        /// <summary>
        /// Eigenpflege wins over Exportiert. Example: Eigenpflege false and Exportiert true gives
        /// BrushDD with "datendienstgepflegt"; both false gives BrushDDNeu with
        /// "datendienstgepflegt, nicht exportiert".
        /// </summary>
        static void SetDDColor(DAL.Lieferant _l, BelveDex.PflegeControls.LieferantenPflegeControl p) 
        {
            if (p.chkEigenpflege.IsChecked == true)
            {
                p.txtDD.Background = UIConsts.BrushLokal;
                p.txtDDText.Text = "eigengepflegt";
            }
            else if (p.chkExportiert.IsChecked == true)
            {
                p.txtDD.Background = UIConsts.BrushDD;
                p.txtDDText.Text = "datendienstgepflegt"; 
            }
            else 
            {
                p.txtDD.Background = UIConsts.BrushDDNeu;
                p.txtDDText.Text = "datendienstgepflegt, nicht exportiert"; 
            }
        }

        /// <summary>
        /// Applies the window's LayoutTransform to the root grid and shows the search key only with
        /// the superuser permission.
        /// </summary>
        void DoInit() 
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
            p.SetSearchKeyVisibility(PermissionManagerUI.GetVB(BLL.PermissionManager.GetPermissionBridalinSuperuser()));
        }


        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.Focus();
            // INSERT
            if (_l == null)
            {
                // The entity exists before validation; on failure it is set back to null so the
                // next click is again an insert.
                _l = new DAL.Lieferant();
                try
                {
                    if (ValidateLieferantendaten())
                    {
                        var logstring = UpdateLieferantFromFields(_l, p);
                        gpbo.InsertLieferant(_l);
                        // Keeps the inserted entity in NewCreated.
                        NewCreated = _l;
                        if (logstring != "")
                        {
                            // The log call uses 50 for an insert and 51 for an update.
                            BLL.Utils.LogWithNewEntities("Lieferantenanlage: " + _l.Name + "\r\n" + logstring, 50, -1, -1);
                        }
                        // The context is disposed before closing, as every successful path does.
                        en.Dispose();
                        Close();
                    }
                    else
                    {
                        _l = null;
                        // Discards pending Lieferant changes in `en` so a retry starts clean.
                        BLL.DT.RejectChanges<Lieferant>(en);
                    }
                }
                catch (Exception ex)
                {
                    _l = null;
                    BLL.DT.RejectChanges<Lieferant>(en);
                    TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                }
            }
            // UPDATE
            else
            {
                // Update mode: fields are copied into `_l` only after validation passes, so a
                // failed validation leaves the entity unchanged.
                try
                {
                    if (ValidateLieferantendaten())
                    {
                        var logstring = UpdateLieferantFromFields(_l, p);
                        gpbo.UpdateLieferant(_l);
                        if (logstring != "")
                        {
                            BLL.Utils.LogWithNewEntities("Lieferantenänderung: " + _l.Name + "\r\n" + logstring, 51, -1, -1);
                        }
                        en.Dispose();
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    // Rolls back the copied values; the dialog stays open for another try.
                    BLL.DT.RejectChanges<Lieferant>(en);
                    TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                }
            }
        }
        /// <summary>
        /// Shows at most one message, since the duplicate check runs only for a non-blank name. The
        /// failing field gets focus.
        /// </summary>
        bool ValidateLieferantendaten()
        {
            bool value = true;
            FrameworkElement focusEmptyField = null;
            if (p.txtName.Text.Trim().Length == 0)
            {
                TMessageBox.Show("Sie müssen einen Lieferantennamen angeben!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation, true);
                value = false;
                focusEmptyField = focusEmptyField ?? p.txtName;
            }
            else if (gpbo.CheckLieferantDuplicate(p.txtName.Text ?? "", _l != null ? _l.LieferantNr : (int?)-1) != null)
            {
                TMessageBox.Show("Der Lieferant '" + p.txtName.Text + "' wurde bereits angelegt.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Exclamation, true);
                value = false;
                focusEmptyField = focusEmptyField ?? p.txtName;
            }
          
            if (focusEmptyField != null)
                focusEmptyField.Focus();
            return value;
        }
       

        /// <returns>log-string / empty string im return value</returns>
        public static string UpdateLieferantFromFields(Lieferant l, BelveDex.PflegeControls.LieferantenPflegeControl p)
        {
            // Each GetChanges call returns the value to store and may append to `log` through ref;
            // the result is "" when `l` is null.
            var log = "";
            if (l != null)
            {
                // Text fields are stored trimmed.
                l.Name = BLL.Utils.GetChanges("Name", p.txtName.Text.Trim(), l.Name, ref log);
                l.Anschrift = BLL.Utils.GetChanges("Anschrift", p.txtAnschrift.Text.Trim(), l.Anschrift, ref log);
                l.Mail = BLL.Utils.GetChanges("Mail", p.txtMail.Text.Trim() , l.Mail, ref log);
                l.Telefon = BLL.Utils.GetChanges("Telefon", p.txtTelefon.Text.Trim() , l.Telefon, ref log);
                l.UniqueSearchKey = BLL.Utils.GetChanges("UniqueSearchKey", p.txtSearchkey.Text.Trim(), l.UniqueSearchKey, ref log);
                // IsChecked.Value assumes both checkboxes hold true or false, not null.
                l.DD_Eigenpflege = BLL.Utils.GetChanges("Eigenpflege", p.chkEigenpflege.IsChecked.Value, l.DD_Eigenpflege, ref log);
                l.DD_Exportiert = BLL.Utils.GetChanges("Exportiert", p.chkExportiert.IsChecked.Value, l.DD_Exportiert, ref log);
              
            }
            return log;
        }

        /// <summary>
        /// Cancel only disposes the context; nothing copied from the fields is saved.
        /// </summary>
        void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            en.Dispose();
        }

    }
}
