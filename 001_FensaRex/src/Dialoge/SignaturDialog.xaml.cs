/*
 * Asks for a user name and password to authorise signing, or, after SetSignaturAufheben or
 * SetTemporaerAufheben, removing a signature. The constructors prefill the name and focus the
 * first empty field. OK passes the credentials to PermissionManager.TryLogin and then checks, in
 * this order: the superuser name (signing only), not found, disabled, and missing signing
 * permission (signing only). The first failing check shows an error and keeps the dialog open. On
 * success the user goes into Benutzer and DialogResult becomes true, so callers read Benutzer
 * after ShowDialog returns true.
 */
using BelveDex;
using DraleRia;
using Ribbon;
using BLL;
using System.Windows.Input;

namespace FensaRex.Dialoge
{
	/// <summary>
	/// Interaktionslogik für SignaturDialog.xaml
	/// </summary>
	public partial class SignaturDialog : TDialogWindow
	{
		public SignaturDialog()
		{
			InitializeComponent();
			DoInit();
			if (PermissionManager.GetPermissionSignieren())
			{
				txtBenutzername.Text = PermissionManager.GetCurrentUsername();
			}
			else
			{
				txtBenutzername.Text = "";
			}

			// Runs after the permission branch, so a current user named "superuser" in any letter
			// case always gets an empty name box.
			if (PermissionManager.GetCurrentUsername().ToLower() == "superuser")
			{
				txtBenutzername.Text = "";
			}

			SetFocus();
		}

		private void SetFocus()
		{
			if (txtBenutzername.Text == "")
			{
				txtBenutzername.Focus();
			}
			else
			{
				pwbKennwort.Focus();
			}
		}

		/// <summary>
		/// The given name is fixed and the box is disabled, so only the password can be entered.
		/// </summary>
		public SignaturDialog(string Username)
		{
			InitializeComponent();
			DoInit();
			txtBenutzername.Text = Username;
			txtBenutzername.IsEnabled = false;
			SetFocus();
		}

		/// <summary>
		/// Both Set methods set this flag, so they lead to the same OK checks and differ only in
		/// their texts; they must run before OK is clicked.
		/// </summary>
		private bool _SignaturAufheben = false;
		public void SetSignaturAufheben()
		{
			_SignaturAufheben = true;
			this.Title = "Signatur aufheben";
			topTitle.Text = "Signatur aufheben";
			topDescription.Text = "Mit diesem Dialog könnnen Sie die Signatur der gewählten Buchungen aufheben.";
		}

		internal void SetTemporaerAufheben()
		{
			_SignaturAufheben = true;
			this.Title = "Signatur temporär aufheben";
			topTitle.Text = "Signatur temporär aufheben";
			topDescription.Text = "Mit diesem Dialog könnnen Sie die Signatur des gewählten Beleges temporär aufheben. Der Beleg wird nach Abschluss der Änderungen wieder mit ihrem Namen signiert!";
		}

		private void DoInit()
		{
			this.gridRoot.LayoutTransform = LayoutTransform;
		}

		private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			DAL.Benutzer BE;
			bool Found;
			bool Disabled;

			PermissionManager.TryLogin(txtBenutzername.Text, pwbKennwort.Password, out BE, out Found, out Disabled);
			if (this._SignaturAufheben == false)
			{
				// Checked after TryLogin and regardless of its result; both fields are cleared so
				// the user starts over.
				if (txtBenutzername.Text.ToLower() == "superuser")
				{
					txtBenutzername.Text = "";
					pwbKennwort.Password = "";
					TMessageBox.ShowError("Die Belegsignatur mittels hardcodiertem Superuser ist unzulässig. Bitte geben Sie einen anderen Benutzer mit Buchungs- und Signaturberechtigung an.", "Fehler beim Aufheben der Signatur");

					txtBenutzername.Focus();
					return;
				}
			}
			if (Found == false)
			{
				if (this._SignaturAufheben == true)
				{
					TMessageBox.ShowError("Der Benutzername und/oder das Passwort ist falsch!", "Fehler beim Aufheben der Signatur");
				}
				else
				{
					TMessageBox.ShowError("Der Benutzername und/oder das Passwort ist falsch!", "Fehler beim Signieren");
				}

				pwbKennwort.SelectAll();
				return;
			}
			if (Disabled == true)
			{
				if (this._SignaturAufheben)
				{
					TMessageBox.ShowError("Der Benutzer ist deaktiviert!", "Fehler beim Aufheben der Signatur");
				}
				else
				{
					TMessageBox.ShowError("Der Benutzer ist deaktiviert!", "Fehler beim Signieren");
				}

				pwbKennwort.SelectAll();
				return;
			}
			// When BE is null, the permission check is skipped and Benutzer is set to null.
			if (BE != null)
			{
				if (BE.Signieren == false && this._SignaturAufheben == false)
				{
					TMessageBox.ShowError("Der Benutzer '" + BE.BenutzerName + "' verfügt über keine Signaturberechtigung.", "Fehler beim Signieren");
					txtBenutzername.Text = "";
					pwbKennwort.Password = "";
					txtBenutzername.Focus();
					return;
				}
			}

			this.Benutzer = BE;
			this.DialogResult = true;
		}

		/// <summary>
		/// Übergibt den gefundenen BE
		/// </summary>
		public DAL.Benutzer Benutzer { get; set; }

		private void btnAbbrechen_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void txtBenutzername_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Selecting on focus lets typed input replace the old text.
			this.txtBenutzername.SelectAll();
		}

		private void pwbKennwort_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			this.pwbKennwort.SelectAll();
		}

		private void txtBenutzername_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Marking the key handled stops further processing of Escape once the dialog is
				// closed with false.
				e.Handled = true;
				DialogResult = false;
				Close();
			}
		}
	}
}
