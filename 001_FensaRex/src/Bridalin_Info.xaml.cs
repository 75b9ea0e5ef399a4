using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Ribbon;

namespace FensaRex
{

	public partial class Bridalin_Info : TDialogWindow
	{

		public Bridalin_Info()
		{

			InitializeComponent();

			txtVersion.Text = txtVersion.Text.Replace("0.0.0.0", Assembly.GetExecutingAssembly().GetName().Version.ToString());
			txtVersion.Text = txtVersion.Text.Replace("xx.xx.xxxx", "12.02.2026 13:48:48");
			txtVersion.Text = txtVersion.Text.Replace("dbvxxxx", DAL.ViewAccess.GetDBVersion());

			try
			{
				var strDatum = "12.02.2026 13:48:48".Split(' ')[0];
				// Keeps only the last four characters of the date part, which is the year for a
				// dd.MM.yyyy value; a part shorter than four characters throws, and the exception
				// is only logged, so the tokens stay unreplaced.
				txtDALTATROCopyright.Text = txtDALTATROCopyright.Text.Replace("BISDAT", strDatum.Substring(strDatum.Length - 4));
				txtQUAVABEXCopyright.Text = txtQUAVABEXCopyright.Text.Replace("BISDAT", strDatum.Substring(strDatum.Length - 4));
			}
			catch (Exception exp)
			{
				DAL.Logging.TryWriteError(exp);
			}

			// When no parameters are loaded, the WaWi token becomes "???" instead of dereferencing
			// a null Parameter.
			if (DraleRia.Fixwerte.Parameter != null)
			{
				txtVersion.Text = txtVersion.Text.Replace("xxxxx", BLL.WaWiConnectionManager.GetWawiTextFromId(DraleRia.Fixwerte.Parameter.WawiTyp));
			}
			else
			{
				txtVersion.Text = txtVersion.Text.Replace("xxxxx", "???");
			}

			DoInit();
			cmdOK.Focus();

		}



		private void DoInit()
		{
			this.gridRoot.LayoutTransform = this.LayoutTransform;
		}



		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(((Hyperlink)sender).NavigateUri.ToString());
		}

		private void cmdOK_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{

			// vonwegen shift
			var Modifiers = Keyboard.Modifiers;

			// Modifier checks compare for equality, so each branch needs exactly its combination.
			// Ctrl+Shift+Alt opens in Notepad each log file matching the prefix and extension that
			// was last written today, and it does not also trigger the Ctrl+Shift branch.
			if (Modifiers == (ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt))
			{
				foreach (var fi in new DirectoryInfo(DAL.Logging.GLOBAL_Pfad).GetFiles(DAL.Logging.GLOBAL_DateiPrefix + "*" + DAL.Logging.GLOBAL_DateiEndung))
				{
					if (fi.LastWriteTime.Date == DateTime.Now.Date)
						Process.Start("notepad.exe", fi.FullName);
				}
			}

			if (Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
			{
				// #175836
				Process.Start("explorer.exe", "/e,\"" + DAL.Logging.GLOBAL_Pfad + "\"");
			}

			if (Modifiers == ModifierKeys.Control)
			{
				throw new Exception("TestException");
			}

			e.Handled = false;
		}
	}
}
