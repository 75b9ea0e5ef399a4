using System.Windows;
using System.Windows.Controls;
using BelveDex;
using BelveDex.PflegeControls;
using BLL;
using DAL;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Master-data care of narcotics, as LieferantenPflege does it for suppliers: fills the detail
    /// control of the narcotics page from a narcotic and marks the strengths and substance sizes
    /// that the data service reactivated.
    /// </summary>
    public static class SuchtmittelPflege
    {
        public static void FillSuchtmittelFields(SuchtmittelPflegeControl p, Suchtmittel sm)
        {
            if (sm == null)
                return;

            p.txtBezeichnung.Text = sm.Bezeichnung ?? "";
            p.chkSubstanz.IsChecked = sm.IsSubstanz;
            p.txtEinheitStaerke.Text = sm.EinheitStaerke ?? "";
            p.txtEinheit.Text = sm.Einheit ?? "";
            p.chkFlunitrazepam.IsChecked = sm.Flunitrazepam;
            p.chkAnbruchZulaessig.IsChecked = sm.IstAnbruchZulaessig;
            p.txtDDBorder.Visibility = Visibility.Visible;
            p.chkEigenpflege.IsChecked = sm.DD_Eigenpflege;
            p.chkExportiert.IsChecked = sm.DD_Exportiert;
            SetDDColor(sm, p);

            // A substance is kept in sizes, a finished medicine in strengths and pieces.
            p.lstStaerkeStueck.Visibility = PermissionManagerUI.GetVB(!sm.IsSubstanz);
            p.lstSubstanzGroesse.Visibility = PermissionManagerUI.GetVB(sm.IsSubstanz);
            p.OriginChanged = false;
        }

        /// <summary>Takes the edited fields back into the narcotic; returns the changes for the log.</summary>
        public static string UpdateSuchtmittelFromFields(SuchtmittelPflegeControl p, Suchtmittel sm)
        {
            string log = "";
            sm.Bezeichnung = Utils.GetChanges("Bezeichnung", p.txtBezeichnung.Text.Trim(), sm.Bezeichnung, ref log);
            sm.EinheitStaerke = Utils.GetChanges("Einheit Stärke", p.txtEinheitStaerke.Text.Trim(), sm.EinheitStaerke, ref log);
            sm.Einheit = Utils.GetChanges("Einheit", p.txtEinheit.Text.Trim(), sm.Einheit, ref log);
            sm.Flunitrazepam = Utils.GetChanges("Flunitrazepam", p.chkFlunitrazepam.IsChecked == true, sm.Flunitrazepam, ref log);
            sm.IstAnbruchZulaessig = Utils.GetChanges("Anbruch zulässig", p.chkAnbruchZulaessig.IsChecked == true, sm.IstAnbruchZulaessig, ref log);
            sm.DD_Eigenpflege = Utils.GetChanges("Eigenpflege", p.chkEigenpflege.IsChecked == true, sm.DD_Eigenpflege, ref log);
            sm.DD_Exportiert = Utils.GetChanges("Exportiert", p.chkExportiert.IsChecked == true, sm.DD_Exportiert, ref log);
            return log;
        }

        /// <summary>Same precedence as the narcotics list: reactivation, own care, exported, new.</summary>
        static void SetDDColor(Suchtmittel sm, SuchtmittelPflegeControl p)
        {
            if (DatendienstManager.lstReaktivierungSuchtmittel.Contains(sm.SuchtmittelNr))
            {
                p.txtDD.Background = UIConsts.BrushDDReaktivierung;
                p.txtDDText.Text = "durch den Datendienst reaktiviert";
            }
            else if (sm.DD_Eigenpflege)
            {
                p.txtDD.Background = UIConsts.BrushLokal;
                p.txtDDText.Text = "eigengepflegt";
            }
            else if (sm.DD_Exportiert)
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

        public static void SetReaktivierungVisibility(StaerkeStueck ss)
        {
            ss.Reaktivierung = PermissionManagerUI.GetVB(DatendienstManager.lstReaktivierungStaerkeStueck.Contains(ss.StaerkeStueckNr));
        }

        public static void SetReaktivierungVisibility(SubstanzUmrechnung su)
        {
            su.Reaktivierung = PermissionManagerUI.GetVB(DatendienstManager.lstReaktivierungSubstanzUmrechnung.Contains(su.SubstanzUmrechnungNr));
        }

        /// <summary>
        /// The reactivation menu of the strength and size lists opens only for a user who may
        /// reactivate, and only on a selected row.
        /// </summary>
        public static void cmiStaerkeStueck_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ListView lv = sender as ListView;
            if (!PermissionManager.GetPermissionSuchtmittelReaktivieren() || lv == null || lv.SelectedItem == null)
                e.Handled = true;
        }
    }
}
