using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelveDex;
using BelveDex.PflegeControls;
using BLL;
using DAL;
using DraleRia;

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
            p.EnableControlsForSpez(!sm.IsSubstanz);
            p.txtSpezNeueStaerke.Text = p.txtSpezNeueStueckzahl.Text = p.txtNeueBezeichnung.Text = p.txtSubstNeuePackungsgroesse.Text = "";
            p.OriginChanged = false;
        }

        /// <summary>
        /// Adds what the entry rows hold to the narcotic before it is saved: a strength with piece
        /// count (a known strength keeps its StaerkeNr, a new one gets the next) or a pack size of a
        /// substance (named after the narcotic when no name is given). The rows are emptied then.
        /// </summary>
        public static void AddNeueZeilen(SuchtmittelPflegeControl p, Suchtmittel sm)
        {
            int iStueck;
            decimal dMenge;
            if (!sm.IsSubstanz && p.txtSpezNeueStaerke.Text.Trim() != "" && int.TryParse(p.txtSpezNeueStueckzahl.Text, out iStueck))
            {
                StaerkeStueck neu = new StaerkeStueck { StaerkeSet = p.txtSpezNeueStaerke.Text.Trim() };
                StaerkeStueck gleich = sm.StaerkeStueck.FirstOrDefault(n => n.Staerke == neu.Staerke);
                neu.StaerkeNr = gleich != null ? gleich.StaerkeNr : sm.StaerkeStueck.Select(n => n.StaerkeNr).DefaultIfEmpty(0).Max() + 1;
                foreach (StaerkeStueck ss in SuchtmittelBO.CreateStueckzahl(new TObservableCollection<StaerkeStueck>(sm.StaerkeStueck), iStueck, new List<StaerkeStueck> { neu }, sm.EinheitStaerke))
                {
                    ss.IstAktiv = ss.IstBestellbar = true;
                    sm.StaerkeStueck.Add(ss);
                }
            }
            if (sm.IsSubstanz && decimal.TryParse(p.txtSubstNeuePackungsgroesse.Text, out dMenge))
                sm.SubstanzUmrechnung.Add(new SubstanzUmrechnung { GesamtBezeichnung = p.txtNeueBezeichnung.Text.Trim() != "" ? p.txtNeueBezeichnung.Text.Trim() : sm.Bezeichnung, Mengeninhalt = dMenge, IstAktiv = true });
            p.txtSpezNeueStaerke.Text = p.txtSpezNeueStueckzahl.Text = p.txtNeueBezeichnung.Text = p.txtSubstNeuePackungsgroesse.Text = "";
        }

        /// <summary>Takes the edited fields back into the narcotic (insert and update log the changes themselves).</summary>
        public static void UpdateSuchtmittelFromFields(SuchtmittelPflegeControl p, Suchtmittel sm)
        {
            sm.Bezeichnung = p.txtBezeichnung.Text.Trim();
            sm.Typ = (byte)(p.chkSubstanz.IsChecked == true ? SuchtmittelTyp.Substanz : SuchtmittelTyp.FertigArzneiMittel);
            sm.EinheitStaerke = p.txtEinheitStaerke.Text.Trim();
            sm.Einheit = p.txtEinheit.Text.Trim();
            sm.Flunitrazepam = p.chkFlunitrazepam.IsChecked == true;
            sm.IstAnbruchZulaessig = p.chkAnbruchZulaessig.IsChecked == true;
            sm.DD_Eigenpflege = p.chkEigenpflege.IsChecked == true;
            sm.DD_Exportiert = p.chkExportiert.IsChecked == true;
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
