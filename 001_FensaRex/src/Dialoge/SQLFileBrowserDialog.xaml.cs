using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Input;
using BelveDex;
using DAL;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Chooses a folder on the computer of the database server (the backup path is a path there,
    /// not on this computer): the drives and folders are read through the server with
    /// xp_fixeddrives and xp_dirtree. txtPath holds the chosen path.
    /// </summary>
    public partial class SQLFileBrowserDialog : TDialogWindow
    {
        public SQLFileBrowserDialog()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
            // The list is filled on Loaded, so a path the caller put into txtPath before showing
            // the dialog is listed.
            Loaded += (s, e) => FillOrdner();
        }

        /// <summary>Lists the folders below txtPath, or the server's drives when it is empty.</summary>
        private void FillOrdner()
        {
            List<string> lst = new List<string>();
            try
            {
                using (SqlConnection cn = new SqlConnection(ViewAccess.GetConn()))
                {
                    cn.Open();
                    string sPath = txtPath.Text.Trim();
                    SqlCommand cmd;
                    // With an empty path the server's drives are listed; the first column of
                    // xp_fixeddrives is the drive letter.
                    if (sPath == "")
                    {
                        cmd = new SqlCommand("EXEC master.sys.xp_fixeddrives", cn);
                    }
                    else
                    {
                        // Depth 1 with no files lists only the direct subfolders. The path is
                        // passed as a parameter, not pasted into the statement.
                        cmd = new SqlCommand("EXEC master.sys.xp_dirtree @Pfad, 1, 0", cn);
                        cmd.Parameters.AddWithValue("@Pfad", sPath);
                    }

                    using (cmd)
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                            lst.Add(sPath == "" ? dr.GetString(0) + @":\" : dr.GetString(0));
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error the list shows what was read before it, possibly nothing, and the
                // dialog stays open.
                TMessageBox.ShowError("Fehler beim Lesen der Verzeichnisse am Datenbankserver!", ex, "AIT2 Suchtmittelnachweis");
            }

            // Case is ignored in the sort, as Windows paths ignore it.
            lst.Sort(StringComparer.OrdinalIgnoreCase);
            lbOrdner.ItemsSource = lst;
        }

        private void lbOrdner_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string sOrdner = lbOrdner.SelectedItem as string;
            if (sOrdner == null)
                return;

            // For example, "D:\" and "Backup" combine to "D:\Backup".
            txtPath.Text = txtPath.Text.Trim() == "" ? sOrdner : Path.Combine(txtPath.Text.Trim(), sOrdner);
            FillOrdner();
        }

        private void btnAuf_Click(object sender, RoutedEventArgs e)
        {
            // "D:\Backup\Alt\" goes up to "D:\Backup\"; "D:\" has no backslash left after
            // trimming, so the path empties and the drives are listed.
            string sPath = txtPath.Text.Trim().TrimEnd('\\');
            int i = sPath.LastIndexOf('\\');
            txtPath.Text = i < 0 ? "" : sPath.Substring(0, i + 1);
            FillOrdner();
        }

        private void txtPath_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FillOrdner();
                // Marked handled so the Enter key goes no further.
                e.Handled = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The path is taken as typed, whether or not it was listed.
            DialogResult = true;
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
