/*
 * Forwards selection changes from the substance and strength autocomplete boxes of the two
 * correction document forms to shared handlers. Each handler finds the entry in
 * _BuchungsstatusInfo.lstBuchungsstatus whose combo box is the sender, matching by reference. It
 * then passes that entry on to SuchtmittelChanged or StaerkeChangedImpl. The strength handlers
 * also pass along the strength that was selected before the change. Every handler returns false,
 * and the substance handlers report focus moves through the event args instead.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

using Ribbon.Ribbon;

using BelveDex;

using DAL;
using BLL;

using BelveDex.PflegeControls;
using FensaRex.Dialoge;
using Application = System.Windows.Application;
using BindingFlags = System.Reflection.BindingFlags;
using Control = System.Windows.Controls.Control;
using ComboBox = System.Windows.Controls.ComboBox;
using Task = System.Threading.Tasks.Task;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using DraleRia;
using ListenBO = BLL.ListenBO;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow
    {
        #region Korrekturbeleg neu

        private bool acbKBSuchtmittel_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            // OnSuchtmittelSelected reports whether focus has already been moved.
            bool fca = OnSuchtmittelSelected(sender, e);
            // OR-ing keeps a FocusAlreadyChanged flag that is already true from being reset to
            // false.
            e.FocusAlreadyChanged |= fca;
            return false;
        }

        #endregion
        #region Korrekturabgangsbeleg neu

        private bool acbKorrBSuchtmittel_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            bool fca = OnSuchtmittelSelected(sender, e);
            e.FocusAlreadyChanged |= fca;
            return false;
        }

        #endregion
        /// <summary>
        /// Shared by every substance box, including those in Main_CodeBehind. If no entry's
        /// cboBelegSuchtmittel is the sender, a null item is passed on.
        /// </summary>
        private bool OnSuchtmittelSelected(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            var item = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            // IsTemporary is forwarded unchanged, so SuchtmittelChanged decides how temporary
            // selections are handled.
            return SuchtmittelChanged(item, e.IsTemporary);
        }

        #region Korrekturbeleg neu
        private bool acbKBStaerke_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            // Reads the previous value of the sender's strength box. If it is not a
            // PflegeListBoxItem, or its Content is not a StaerkeStueck, s is null.
            DAL.StaerkeStueck s = (_BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender).cboBelegStaerke.GetPreviousValue() as PflegeListBoxItem)?.Content as StaerkeStueck;
            // OnStaerkeChanged always returns false, so this handler returns false too.
            return this.OnStaerkeChanged(sender, e.IsTemporary, s);
        }
        #endregion
        #region Korrekturabgangsbeleg neu
        private bool acbKorrBStaerke_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            DAL.StaerkeStueck s = (_BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender).cboBelegStaerke.GetPreviousValue() as PflegeListBoxItem)?.Content as StaerkeStueck;
            // The result is discarded, which gives the same false return as
            // acbKBStaerke_SelectionChanged.
            this.OnStaerkeChanged(sender, e.IsTemporary, s);
            return false;
        }
        #endregion

        /// <summary>
        /// ss is the previously selected strength. The entry is found by comparing the sender with
        /// each cboBelegStaerke, and the method always returns false.
        /// </summary>
        private bool OnStaerkeChanged(object sender, bool bIsTemporary, StaerkeStueck ss)
        {
            var item = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender);
            this.StaerkeChangedImpl(item, bIsTemporary, ss);
            return false;
        }
    }
}
