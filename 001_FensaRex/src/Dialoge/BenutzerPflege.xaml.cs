/*
 * Dialog for creating or editing a Benutzer record and its permission flags. The parameterless
 * constructor opens an empty form; the other loads the given user again into this dialog's own
 * TORVANOREntities instance and copies its values into the controls through FillFields. On OK,
 * btnOK_Click checks the name first. It then either builds a new Benutzer and runs the
 * reserved-name and duplicate checks before AddBenutzer, or, for an existing user, blocks changes
 * to one's own permissions and removal of the last regular superuser before UpdateBenutzer. Both
 * paths write the form back through UpdateBenutzerFromFields, log the collected change text and
 * dispose en before closing.
 */
using BelveDex;
using Ribbon;
using DAL;
using System;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using BLL;
using BelveDex.PflegeControls;
using System.Text;

namespace FensaRex.Dialoge
{
    public partial class BenutzerPflege : TDialogWindow
    {
        /// <summary>
        /// _b is the record being saved. It stays null in create mode until OK, and btnOK_Click
        /// uses that null to tell the two modes apart. _bOrig holds the instance passed in for
        /// editing.
        /// </summary>
        Benutzer _b, _bOrig;
        BenutzerBO bbo;
        /// <summary>
        /// This dialog owns it: each constructor creates its own, and BenutzerBO works on it. It is
        /// disposed only after a successful save.
        /// </summary>
        TORVANOREntities en;

        public BenutzerPflege()
        {
            InitializeComponent();
            this.Loaded += BenutzerPflege_Loaded;

            en = DT.GetNewEntities();
            bbo = new BenutzerBO(en);

            InitializeFields();

            topTitle.Text = "Neuer Benutzer";
            topDescription.Text = "Hier können Sie einen neuen Benutzer anlegen.";
            topImage.Fill = (Brush)FindResource("imgKundeNeu");

            p.txtTitel.Focus();
        }

        public BenutzerPflege(Benutzer b)
        {
            InitializeComponent();
            this.Loaded += BenutzerPflege_Loaded;

            en = DT.GetNewEntities();
            bbo = new BenutzerBO(en);

            _bOrig = b;
            // Looks the user up again in en by BenutzerNr, so edits go to an instance tracked by
            // this dialog's context and not to the caller's object.
            _b = en.Benutzer.FirstOrDefault(n => n.BenutzerNr == b.BenutzerNr);
            FillFields(p, _b);

            InitializeFields();

            topTitle.Text = "Benutzer bearbeiten";
            topDescription.Text = "Hier können Sie den ausgewählten Benutzer bearbeiten.";
            topImage.Fill = (Brush)FindResource("imgKundeAendern");

            p.txtTitel.Focus();

            // The name cannot be changed while editing, so the value UpdateBenutzerFromFields
            // writes back equals the loaded one.
            p.txtBenutzername.IsEnabled = false;
        }

        private void BenutzerPflege_Loaded(object sender, RoutedEventArgs e)
        {
            gridRoot.LayoutTransform = LayoutTransform;
        }

        void InitializeFields()
        {
        }

        /// <summary>
        /// Null strings are shown as empty text. The checkboxes take the stored bools directly.
        /// </summary>
        public static void FillFields(BenutzerPflegeControl p, Benutzer _b)
        {
            p.txtTitel.Text = _b.Titel ?? "";
            p.txtVorname.Text = _b.Vorname ?? "";
            p.txtNachname.Text = _b.Nachname ?? "";
            p.txtBenutzername.Text = _b.BenutzerName ?? "";
            p.chkBuchen.IsChecked = _b.Buchen;
            p.chkSignieren.IsChecked = _b.Signieren;
            p.chkInventur.IsChecked = _b.Inventur;
            p.chkJahresabschluss.IsChecked = _b.Jahresabschluss;
            p.chkSuchtmittel.IsChecked = _b.Suchtmittel;
            p.chkGeschaeftspartner.IsChecked = _b.GeschaeftsPartner;
            p.chkIstSU.IsChecked = _b.IstSuperUser;
            p.CurrentLoggedInUser = PermissionManager.GetCurrentUsername();
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOK.Focus();

            // Example: "ab" is rejected here and focus returns to the name box; "abc" passes on to
            // the create or edit branch.
            if (!IsValidBenutzername())
            {
                TMessageBox.Show("Der Benutzername ist ungültig. Er muss zumindest aus 3 Zeichen "
                    + "bestehen!", "Benutzer", MessageBoxButton.OK, MessageBoxImage.Warning);

                p.txtBenutzername.Focus();
                return;
            }

            // _b is null in create mode and also after a failed create attempt reset it, so a
            // retry takes this branch again.
            if (_b == null) //neuen Eintrag anlegen
            {
                try
                {
                    // _b is set before the checks so UpdateBenutzerFromFields can fill it. Every
                    // rejection below sets it back to null; without that, the next OK would take
                    // the edit branch with an unsaved object.
                    _b = new DAL.Benutzer();
                    string chg = UpdateBenutzerFromFields(p, _b);

                    // The name is compared in lower case, so "SuperUser" or "SUPERUSER" is
                    // rejected as well.
                    if (_b.BenutzerName.ToLower() == "superuser")
                    {
                        TMessageBox.ShowError("Die Anlage eines Benutzers mit dem Benutzernamen '" +
                            _b.BenutzerName + "' ist unzulässig. Bitte wählen Sie einen anderen Benutzernamen.",
                            "Fehler bei der Benutzeranlage");
                        Utils.LogWithNewEntities("Benutzeranlage gescheitert: " + _b.BenutzerName, Utils.LogEintragTyp.Benutzer);
                        p.txtBenutzername.Focus();
                        _b = null;
                        return;
                    }

                    if (bbo.CheckBenutzerDuplicate(_b.BenutzerName))
                    {
                        TMessageBox.ShowError("Der Benutzer '" + _b.BenutzerName + "' wurde bereits "
                            + "angelegt. Bitte verwenden Sie einen eindeutigen Benutzernamen.", "Fehler bei der Benutzeranlage");
                        Utils.LogWithNewEntities("Benutzeranlage gescheitert (existiert bereits): " + _b.BenutzerName, Utils.LogEintragTyp.Benutzer);
                        p.txtBenutzername.Focus();
                        _b = null;
                        return;
                    }

                    bbo.AddBenutzer(_b);

                    if (chg != "")
                        Utils.LogWithNewEntities("Benutzeranlage: " + _b.BenutzerName + "\r\n" + chg, Utils.LogEintragTyp.Benutzer);

                    NewCreated = _b;

                    // Reached only after AddBenutzer returned without an exception; on failure en
                    // stays open so the user can correct the form and retry.
                    en.Dispose();
                    this.Close();
                }
                catch (Exception ex)
                {
                    // Dropped so that the next OK creates a new object again instead of editing
                    // this one.
                    _b = null;
                    DT.RejectChanges<DAL.Benutzer>(en);
                    TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                }
            }
            else
            {
                // The flags on _b still hold the stored values here, because
                // UpdateBenutzerFromFields runs only later. The comparison therefore catches any
                // toggled checkbox. An indeterminate (null) IsChecked never equals a bool, so it
                // also counts as a change and is refused.
                if (_b.BenutzerName == PermissionManager.GetCurrentUsername())
                {
                    if (_b.Buchen == p.chkBuchen.IsChecked
                        && _b.Signieren == p.chkSignieren.IsChecked
                        && _b.Inventur == p.chkInventur.IsChecked
                        && _b.Jahresabschluss == p.chkJahresabschluss.IsChecked
                        && _b.Suchtmittel == p.chkSuchtmittel.IsChecked
                        && _b.GeschaeftsPartner == p.chkGeschaeftspartner.IsChecked
                        && _b.IstSuperUser == p.chkIstSU.IsChecked)
                    {
                        //alles ok
                    }
                    else
                    {
                        TMessageBox.ShowError("Die Änderung eigener Berechtigungen ist unzulässig. " +
                           "Bitte starten Sie das Programm mit einem anderen Superuser, um die Berechtigungen von '"
                            + p.txtBenutzername.Text + "' zu verändern.", "JALVORA Suchtmittelnachweis");
                        return;
                    }
                }

                // Only a change from superuser to non-superuser is checked. The save is refused
                // unless some other user that is not IsHardcodedSuperUser still has IstSuperUser.
                // Example: if this is the only such superuser, unchecking the box stops here.
                if (_b.IstSuperUser != p.chkIstSU.IsChecked)
                    if (_b.IstSuperUser)
                        if (!bbo.Benutzer.Any(n => n.BenutzerName != _b.BenutzerName
                            && !n.IsHardcodedSuperUser && n.IstSuperUser))
                        {
                            TMessageBox.ShowError("Bitte legen Sie zuerst einen anderen Superuser an, bevor "
                                + "Sie diesem Benutzer die Superuser-Berechtigung entziehen.", "JALVORA Suchtmittelnachweis");
                            return;
                        }

                try
                {
                    string chg = BenutzerPflege.UpdateBenutzerFromFields(p, _b);
                    bbo.UpdateBenutzer(_b);
                    if (chg != "")
                        Utils.LogWithNewEntities("Benutzeränderung: " + _b.BenutzerName + "\r\n" + chg, 21);
                    en.Dispose();
                    this.Close();
                }
                catch (Exception ex)
                {
                    DT.RejectChanges<DAL.Benutzer>(en);
                    TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                }
            }
        }

        /// <summary>
        /// Copies each form field onto b, passing the new and the old value through
        /// Utils.GetChanges, which takes chg by ref. The returned text is what callers log; an
        /// empty string means nothing was reported. Empty text fields are stored as null, and a
        /// checkbox becomes true only when IsChecked is exactly true.
        /// </summary>
        public static string UpdateBenutzerFromFields(BenutzerPflegeControl p, Benutzer b)
        {
            string chg = "";

            b.Titel = Utils.GetChanges("Titel", p.txtTitel.Text == "" ? null : p.txtTitel.Text, b.Titel,
                ref chg);
            b.Vorname = Utils.GetChanges("Vorname", p.txtVorname.Text == "" ? null : p.txtVorname.Text, b.Vorname,
                ref chg);
            b.Nachname = Utils.GetChanges("Nachname", p.txtNachname.Text == "" ? null : p.txtNachname.Text, b.Nachname,
                ref chg);
            // A default password is set only for a user that has none. A random 16-byte salt is
            // Base64-encoded and hashed into Salt, then the fixed default password is hashed with
            // that salt. A password that already exists is left unchanged.
            if (string.IsNullOrEmpty(b.Passwort))
            {
                byte[] saltBytes = new byte[16];
                using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    rng.GetBytes(saltBytes);
                b.Salt = PermissionManager.GeneratePasswordHash(Convert.ToBase64String(saltBytes), "");
                b.Passwort = PermissionManager.GeneratePasswordHash("123", b.Salt);
                chg += "\r\nPasswort: Standard gesetzt";
            }

            b.BenutzerName = Utils.GetChanges("Benutzername", p.txtBenutzername.Text, b.BenutzerName,
                ref chg);
            b.Buchen = Utils.GetChanges("Berechtigung Buchen", p.chkBuchen.IsChecked == true, b.Buchen,
                ref chg);
            b.Signieren = Utils.GetChanges("Berechtigung Signieren", p.chkSignieren.IsChecked == true, b.Signieren,
                ref chg);
            b.Inventur = Utils.GetChanges("Berechtigung Inventur", p.chkInventur.IsChecked == true, b.Inventur,
                ref chg);
            b.Jahresabschluss = Utils.GetChanges("Berechtigung Jahresabschluss", p.chkJahresabschluss.IsChecked == true, b.Jahresabschluss,
                ref chg);
            b.Suchtmittel = Utils.GetChanges("Berechtigung Suchtmittel", p.chkSuchtmittel.IsChecked == true, b.Suchtmittel,
                ref chg);
            b.GeschaeftsPartner = Utils.GetChanges("Berechtigung Geschäftspartner", p.chkGeschaeftspartner.IsChecked == true, b.GeschaeftsPartner,
                ref chg);
            b.IstSuperUser = Utils.GetChanges("Berechtigung Superuser", p.chkIstSU.IsChecked == true, b.IstSuperUser,
                ref chg);
            return chg;
        }

        /// <summary>
        /// Counts raw characters, so spaces count too: "ab" fails, while "a b" passes.
        /// </summary>
        private bool IsValidBenutzername()
        {
            bool retVal = false;

            if (string.IsNullOrEmpty(p.txtBenutzername.Text))
            {
                return false;
            }
            if (p.txtBenutzername.Text.Length >= 3)
            {
                retVal = true;
            }
            return retVal;
        }
    }
}
