/*
 * Lets the user pick an Access database file (.mde), either from the standard path box or from a
 * custom path that is typed in or chosen in a file dialog. The custom path and the radio choice
 * are kept in static fields, so the next instance of the dialog opens with them. OK only closes
 * with DialogResult true once the chosen file exists and, for a custom path, has the .mde
 * extension; the caller then reads FilePath.
 */
using BelveDex;
using DraleRia;
using Ribbon;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace FensaRex.Dialoge
{
	/// <summary>
	/// Interaktionslogik für AltDatenbankAuswahl.xaml
	/// </summary>
	public partial class AltDatenbankAuswahl : TDialogWindow
	{

		/// <summary>
		/// Static, so the values outlive the dialog instance; they are written only after OK passes
		/// validation.
		/// </summary>
		private static string _LastPath = "";
		private static bool _LastChecked = false;

		public AltDatenbankAuswahl()
		{
			InitializeComponent();
			this.txtBenutzerdefinierterPfad.Text = _LastPath;
			this.rbBenutzerdefinierterPfad.IsChecked = _LastChecked;
			DoInit();
		}

		private void DoInit()
		{
			this.gridRoot.LayoutTransform = LayoutTransform;
		}

		public String FilePath
		{
			get
			{
				// IsChecked is bool?, so a null state counts as unchecked and the custom path is
				// returned.
				if (this.rbStandardPfad.IsChecked == true)
				{
					return this.txtStandardPfad.Text;
				}
				else
				{
					return this.txtBenutzerdefinierterPfad.Text;
				}
			}
		}

		private void btnDatenbankWaehlen_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.Multiselect = false;
			ofd.Filter = "Access Datenbank (*.mde)|*.mde";

			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.txtBenutzerdefinierterPfad.Text = ofd.FileName;
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Cut evt noch vorhandene Anführungszeichen am Start und am Ende des Pfades, denn von der Zwischenablage kommst .... naja die streuen sie aus wie Heu
			this.txtBenutzerdefinierterPfad.Text = (this.txtBenutzerdefinierterPfad.Text ?? "").Replace("\"", "");

			if ((this.rbBenutzerdefinierterPfad.IsChecked == true && !File.Exists(this.txtBenutzerdefinierterPfad.Text))
				|| (this.rbStandardPfad.IsChecked == true && !File.Exists(this.txtStandardPfad.Text)))
			{
				TMessageBox.Show("Am angegeben Pfad wurde keine gültige Datei gefunden!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			if (this.rbBenutzerdefinierterPfad.IsChecked == true)
			{
				FileInfo fi = new FileInfo(this.txtBenutzerdefinierterPfad.Text);
				// Only the custom path gets the extension check; the comparison ignores case, so
				// "X.MDE" passes.
				if (!string.Equals(fi.Extension, ".mde", StringComparison.OrdinalIgnoreCase))
				{
					TMessageBox.Show("Die angegebene Datei ist keine gültige Datenbankdatei!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
			}
			// The custom text is remembered even when the standard path was chosen.
			_LastPath = this.txtBenutzerdefinierterPfad.Text;
			_LastChecked = rbBenutzerdefinierterPfad.IsChecked == true;

			this.DialogResult = true;
			this.Close();
		}
	}
}
