/*
 * Lets a user change their own password. The constructor stores the user and shows the user name.
 * The OK handler runs a fixed chain of checks on the three password boxes. Each failing check
 * shows a message, moves focus and returns. Only when the old password is verified and the new one
 * is non-empty, confirmed and different from the old does it save the new password through a fresh
 * entities context. It then refreshes the caller's user object from the store and writes a log
 * entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ribbon;
using DAL;
using BelveDex;
using BLL;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaction logic for KennwortAendern.xaml
    /// </summary>
    public partial class KennwortAendern : TDialogWindow
    {
        /// <summary>
        /// User whose password is changed. It stays the caller's object: it is only read and then
        /// refreshed from the store after saving.
        /// </summary>
        Benutzer _User;

        public KennwortAendern(Benutzer user)
        {
            InitializeComponent();
            DoInit();
            _User = user;
            if (user != null)
                txtBenutzer.Text = user.BenutzerName;

            pwbAltesKennwort.Focus();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = LayoutTransform;
        }

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // The first check dereferences _User, so OK assumes the dialog was opened with a
            // non-null user even though the constructor accepts null.
            if (!PermissionManager.CheckPassword(_User.BenutzerName, pwbAltesKennwort.Password))
            {
                TMessageBox.Show( "Ungültiges altes Kennwort angegeben.", "JALVORA Suchtmittelnachweis" );
                pwbAltesKennwort.Clear();
                pwbAltesKennwort.Focus();
                return;
            }

            // Catches the case "new filled, confirmation empty" before the general emptiness
            // check, so the message asks only for the confirmation.
            if (!string.IsNullOrEmpty(pwbNeuesKennwort.Password) && string.IsNullOrEmpty(pwbBestaetigung.Password))
            {
                TMessageBox.Show("Bitte bestätigen Sie das neue Kennwort noch, indem Sie es ein zweites Mal angeben!", "JALVORA Suchtmittelnachweis");
                pwbBestaetigung.Focus();
                return;
            }

            if (string.IsNullOrEmpty(pwbNeuesKennwort.Password) || string.IsNullOrEmpty(pwbBestaetigung.Password))
            {
                TMessageBox.Show("Bitte geben Sie ein neues Kennwort ein und bestätigen Sie dieses!", "JALVORA Suchtmittelnachweis");
                if (string.IsNullOrEmpty(pwbNeuesKennwort.Password))
                    pwbNeuesKennwort.Focus();
                else pwbBestaetigung.Focus();
                return;
            }

            // Both boxes are non-empty here. On a mismatch both new boxes are cleared and the user
            // starts again at the new password.
            if (pwbNeuesKennwort.Password != pwbBestaetigung.Password)
            {
                TMessageBox.Show("Das neue Kennwort und die Bestätigung stimmen nicht überein.", "JALVORA Suchtmittelnachweis");
                if (pwbBestaetigung.Password.Length == 0)
                    pwbBestaetigung.Focus();
                else
                {
                    pwbBestaetigung.Clear();
                    pwbNeuesKennwort.Clear();
                    pwbNeuesKennwort.Focus();
                }
                return;
            }

            // The old box has already passed CheckPassword, so this rejects re-entering the
            // current password as the new one.
            if (pwbAltesKennwort.Password == pwbNeuesKennwort.Password)
            {
                TMessageBox.Show("Bitte geben Sie in den Feldern \"Neues Kennwort\" und \"Bestätigung\" Ihr neues Kennwort und nicht nochmals das alte Kennwort an.", "JALVORA Suchtmittelnachweis");
                pwbNeuesKennwort.Focus();
                return;
            }

            try
            {
                // The change is saved in its own short-lived context, with the user re-fetched by
                // BenutzerNr, so only this context's changes are written by SaveChanges.
                using (TORVANOREntities entities = DT.GetNewEntities())
                {
                    var user = entities.Benutzer.FirstOrDefault(n => n.BenutzerNr == _User.BenutzerNr);

                    PermissionManager.ChangePassword(user, pwbNeuesKennwort.Password);
                    entities.SaveChanges();
                }
                // StoreWins overwrites the caller's copy of the user with the saved database
                // values.
                _User.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, _User);
                Utils.LogWithNewEntities("Das Kennwort des Benutzers '" + _User.BenutzerName + "' wurde geändert.", Utils.LogEintragTyp.SystemSettings, -1, -1);

                TMessageBox.Show("Ihre Anmeldedaten wurden geändert!", "JALVORA Suchtmittelnachweis");
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // On any exception the dialog stays open, and the full exception text is shown.
                TMessageBox.ShowError("Fehler beim Ändern des Kennworts: \r\n" + ex.ToString(), "JALVORA Suchtmittelnachweis");
            }
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
