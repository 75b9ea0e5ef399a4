/*
 * Drives the list and voucher ribbon of the main window. Each list radio button shows only the
 * filter controls that its list type uses and points the shared field lbo at that type's list
 * object. It then refreshes the list and reports the status as complete. The Rezeptkontrolle list
 * works in two steps: checking its button prepares the controls and the first-booking dates, and
 * the query button runs the check. InitializeListenMembers links each list object to the shared
 * document and status handlers, and the voucher helpers rebuild the supplier, customer and
 * substance pickers without losing the current selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Xps.Packaging;

using BLL;
using BLL.Events;
using DAL;
using System.Windows.Controls;
using static DraleRia.Fixwerte;
using DraleRia;
using BelveDex;
using System.Drawing.Drawing2D;
using System.Windows.Threading;
using Ribbon;
using static DAL.SPAccess;
using System.Threading;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für FensaRex_Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Selects focusedElement in sourceView and scrolls it near the middle of the visible rows.
        /// Both throbbers are stopped on every path: after the scroll when the item is in the list,
        /// at once otherwise. If the element is missing, the first item is selected when the list
        /// has any items.
        /// </summary>
        private void ScrollSelectedListViewItemIntoView(object focusedElement, TListView sourceView)
        {
            if (focusedElement != null)
            {
                if (sourceView.Items.Contains(focusedElement))
                {
                    // A background thread waits 50 ms and then runs the scroll work on the UI
                    // thread through Dispatcher.Invoke. Because IsBackground is set, this thread
                    // does not keep the process alive.
                    Thread thread = new Thread(delegate ()
                    {
                        Thread.Sleep(50);
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            sourceView.SelectedItem = focusedElement;
                            // Reads the non-public ItemsControl field _itemsHost by reflection to
                            // get the panel that hosts the items. The cast throws if that panel is
                            // not a VirtualizingStackPanel.
                            VirtualizingStackPanel vsp = (VirtualizingStackPanel)typeof(System.Windows.Controls.ItemsControl).InvokeMember("_itemsHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField, null, sourceView, null);
                            // The code assumes every row has this fixed height and derives the
                            // number of visible rows from it.
                            double itemHeight = 18.96;
                            // Convert.ToInt32 rounds to the nearest whole number. For example, an
                            // ActualHeight of 190 gives 190 / 18.96 ≈ 10.02, so 10 rows.
                            int visibleItemCount = Convert.ToInt32(vsp.ActualHeight / itemHeight);
                            // Starts the view half a screen above the selected item. With 10
                            // visible rows and the item at index 25, the offset is 25 - 5 = 20.
                            int newOffset = sourceView.Items.IndexOf(sourceView.SelectedItem) - (visibleItemCount / 2);
                            if (newOffset < 0)
                                newOffset = 0;
                            // Caps the offset so the last page stays full. With 28 items and 10
                            // visible rows, the offset of 20 is reduced to 18.
                            if (newOffset > (sourceView.Items.Count - visibleItemCount))
                                newOffset = sourceView.Items.Count - visibleItemCount;
                            bool canScroll = vsp.ScrollOwner.ScrollableHeight > 0;
                            // The offset is given in items, not pixels, to match the index
                            // arithmetic above.
                            vsp.SetVerticalOffset(newOffset);
                            // Sets the selection again after the scroll, so the item stays
                            // selected after the view has moved.
                            sourceView.SelectedItem = focusedElement;
                            StopSuchtmittelThrobber();
                            StopJournalThrobber();
                        }));
                    });
                    thread.IsBackground = true;
                    thread.Start();
                }
                else
                {
                    if (sourceView.Items.Count > 0)
                    {
                        sourceView.SelectedIndex = 0;
                    }
                    StopSuchtmittelThrobber();
                    StopJournalThrobber();
                }
            }
            else
            {
                StopJournalThrobber();
                StopSuchtmittelThrobber();
            }
        }
        /// <summary>
        /// Handler for the Bestandsliste list. It is internal and tolerates a null sender, in which
        /// case it switches the controls and lbo without selecting a tab or loading data.
        /// </summary>
        internal void rrbBestandsliste_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                txtLStichtag.Visibility = Visibility.Visible;
                acbLSuchtmittel.Visibility = Visibility.Visible;
                acbLStaerke.Visibility = Visibility.Visible;
                chkLStuecksummen.Visibility = Visibility.Visible;
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLJahr.Visibility = Visibility.Collapsed;
                cboLMonat.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                cboLSortierung.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                // Must run after btnLAbfragen has been collapsed, so that the Rezeptkontrolle
                // helper grid is hidden as well.
                Set_GridRezeptkontrolleHelper_Visibility();
                if (sender != null)
                {
                    SelectTabAndLoadData(sender as RibbonRadioButton);
                }
                // lbo is the list object that UpdateListenMembers and the status update act on, so
                // it must be set before both calls.
                lbo = bestandsliste;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// The helper grid can appear only while the query button is visible and Rezeptkontrolle is
        /// checked. Even then, the value passed to PermissionManagerUI.GetVB is true only when no
        /// document is shown and the progress control has not started. In every other case the grid
        /// is collapsed.
        /// </summary>
        internal void Set_GridRezeptkontrolleHelper_Visibility()
        {
            if (btnLAbfragen.Visibility == Visibility.Visible && rrbRezeptkontrolle.IsChecked == true)
            {
                gridRezeptkontrolleHelper.Visibility = PermissionManagerUI.GetVB(!docViewerRezeptkontrolle.IsDisplayingDocument() && !cpbListenRezeptkontrolle.IsStarted);
            }
            else
            {
                gridRezeptkontrolleHelper.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Journal list: shows only the year, month and sort filters, then loads the journal and
        /// makes journalliste the active list.
        /// </summary>
        private void rrbJournal_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                txtLJahr.Visibility = Visibility.Visible;
                cboLMonat.Visibility = Visibility.Visible;
                cboLSortierung.Visibility = Visibility.Visible;
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLStichtag.Visibility = Visibility.Collapsed;
                acbLSuchtmittel.Visibility = Visibility.Collapsed;
                acbLStaerke.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                Set_GridRezeptkontrolleHelper_Visibility();
                SelectTabAndLoadData(sender as RibbonRadioButton);
                lbo = journalliste;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Customer account list: the same filters as the journal, plus the customer picker.
        /// </summary>
        private void rrbKundenkonto_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                txtLJahr.Visibility = Visibility.Visible;
                cboLMonat.Visibility = Visibility.Visible;
                acbListenKunde.Visibility = Visibility.Visible;
                cboLSortierung.Visibility = Visibility.Visible;
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLStichtag.Visibility = Visibility.Collapsed;
                acbLSuchtmittel.Visibility = Visibility.Collapsed;
                acbLStaerke.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                Set_GridRezeptkontrolleHelper_Visibility();
                SelectTabAndLoadData(sender as RibbonRadioButton);
                lbo = kundenkonto;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Supplier account list: the same filters as the journal, plus the supplier picker.
        /// </summary>
        private void rrbLieferantenkonto_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                txtLJahr.Visibility = Visibility.Visible;
                cboLMonat.Visibility = Visibility.Visible;
                acbListenLieferant.Visibility = Visibility.Visible;
                cboLSortierung.Visibility = Visibility.Visible;
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLStichtag.Visibility = Visibility.Collapsed;
                acbLSuchtmittel.Visibility = Visibility.Collapsed;
                acbLStaerke.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                Set_GridRezeptkontrolleHelper_Visibility();
                SelectTabAndLoadData(sender as RibbonRadioButton);
                lbo = lieferantenkonto;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Substance account list: the same filters as the journal, plus the substance and strength
        /// pickers.
        /// </summary>
        private void rrbSuchtmittelkonto_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                txtLJahr.Visibility = Visibility.Visible;
                cboLMonat.Visibility = Visibility.Visible;
                acbLSuchtmittel.Visibility = Visibility.Visible;
                acbLStaerke.Visibility = Visibility.Visible;
                cboLSortierung.Visibility = Visibility.Visible;
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLStichtag.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                Set_GridRezeptkontrolleHelper_Visibility();
                SelectTabAndLoadData(sender as RibbonRadioButton);
                lbo = suchtmittelkonto;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Cover sheet list: shows only the closing-year selector.
        /// </summary>
        private void rrbDeckblatt_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                cboLAbschlussJahr.Visibility = Visibility.Visible;
                txtLJahr.Visibility = Visibility.Collapsed;
                cboLMonat.Visibility = Visibility.Collapsed;
                txtLStichtag.Visibility = Visibility.Collapsed;
                acbLSuchtmittel.Visibility = Visibility.Collapsed;
                acbLStaerke.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                cboLSortierung.Visibility = Visibility.Collapsed;
                btnLAbfragen.Visibility = Visibility.Collapsed;
                stpL1Buchungen.Visibility = Visibility.Collapsed;
                Set_GridRezeptkontrolleHelper_Visibility();
                SelectTabAndLoadData(sender as RibbonRadioButton);
                lbo = deckblatt;
                UpdateListenMembers();
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Runs the check only while Rezeptkontrolle is the active list; for any other list the
        /// click does nothing. DoInitRezeptkontrolle first refreshes the controls and returns true
        /// when the chosen cut-off date is earlier than the first recorded booking. In that case
        /// the user is told and no query runs.
        /// </summary>
        private void btnLAbfragen_Click(object sender, RoutedEventArgs e)
        {
            if (lbo == rezeptkontrolle)
            {
                if (DoInitRezeptkontrolle(null))
                {
                    TMessageBox.Show("Der gewählte Stichtag liegt vor der ersten Buchung im JALVORA Suchtmittelnachweis. Die Prüfung kann nicht gestartet werden, weil vor diesem Stichtag keine Rezeptnummern erfasst wurden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK);
                    return;
                }
                DoQueryRezeptkontrolle(null);
                // Shows the first-booking panel again after the query and then recomputes the
                // helper grid. The grid depends on whether a document is shown or the progress
                // control has started.
                stpL1Buchungen.Visibility = Visibility.Visible;
                Set_GridRezeptkontrolleHelper_Visibility();
            }
        }
        /// <summary>
        /// Unlike the other list handlers, this one does not load a result. It only prepares the
        /// controls through DoInitRezeptkontrolle; the actual query waits for btnLAbfragen. The
        /// return value is ignored here.
        /// </summary>
        private void rrbRezeptkontrolle_Checked(object sender, RoutedEventArgs e)
        {
            DoInitRezeptkontrolle(sender);
            UpdateListenMembers();
            UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
        }
        /// <summary>
        /// Returns true only when the window is initialized, both the first SMNW2 booking date and
        /// the cut-off date are set, and the booking date is later than the cut-off. It returns
        /// false in every other case, including before initialization.
        /// </summary>
        private bool DoInitRezeptkontrolle(object sender)
        {
            if (IsInitialized)
            {
                cboLAbschlussJahr.Visibility = Visibility.Collapsed;
                txtLJahr.Visibility = Visibility.Collapsed;
                cboLMonat.Visibility = Visibility.Collapsed;
                acbLSuchtmittel.Visibility = Visibility.Collapsed;
                acbLStaerke.Visibility = Visibility.Collapsed;
                chkLStuecksummen.Visibility = Visibility.Collapsed;
                acbListenKunde.Visibility = Visibility.Collapsed;
                acbListenLieferant.Visibility = Visibility.Collapsed;
                cboLSortierung.Visibility = Visibility.Collapsed;

                txtLStichtag.Visibility = Visibility.Visible;
                btnLAbfragen.Visibility = Visibility.Visible;
                stpL1Buchungen.Visibility = Visibility.Visible;
                Set_GridRezeptkontrolleHelper_Visibility();
                // Binds the query button's IsEnabled to rezeptkontrolle.IsNotCreating, so the
                // button is disabled while that list is building a document.
                Binding bLAbfragen = new Binding("IsNotCreating");
                bLAbfragen.Source = rezeptkontrolle;
                btnLAbfragen.SetBinding(IsEnabledProperty, bLAbfragen);

                // Shows the first-booking dates as "per" plus a dd.MM.yyyy date. When a date has
                // no value, the text "nicht verfügbar" is shown instead.
                DRezeptkontrolleSetup setup = GetRezeptkontrolle_Setup();
                txtL1BuchungTORVANOR.Text = setup.ErsteBuchungSMNW2.HasValue ? ("per " + setup.ErsteBuchungSMNW2.Value.ToString("dd.MM.yyyy")) : "nicht verfügbar";
                txtL1BuchungFlunitrazepam.Text = setup.ErsteBuchungFlunitrazepamMitDokument.HasValue ? ("per " + setup.ErsteBuchungFlunitrazepamMitDokument.Value.ToString("dd.MM.yyyy")) : "nicht verfügbar";

                // A null sender comes from btnLAbfragen_Click. It refreshes the controls without
                // switching tabs or reloading data.
                if (sender != null)
                {
                    SelectTabAndLoadData(sender as RibbonRadioButton);
                }
                lbo = rezeptkontrolle;
                return setup.ErsteBuchungSMNW2.HasValue && txtLStichtag.SelectedDate.HasValue ? (setup.ErsteBuchungSMNW2.Value > txtLStichtag.SelectedDate.Value) : false;
            }
            return false;
        }
        /// <summary>
        /// Unlike the list handlers, this passes true to UpdateListenMembers, then reports the
        /// status for the active list as complete.
        /// </summary>
        private void DoQueryRezeptkontrolle(object sender)
        {
            if (IsInitialized)
            {
                UpdateListenMembers(true);
                UpdateStatus(new object(), new StatusChangedEventArgs("", 100, lbo.AktuelleListe));
            }
        }
        /// <summary>
        /// Dereferences lbo for the sort options, so lbo must already refer to a list object when
        /// this runs. Each of the seven list objects gets its ListenArt and the same four handlers.
        /// Those handlers route document creation and status messages to one shared display.
        /// </summary>
        private void InitializeListenMembers()
        {
            InitializeBuchen();
            ReloadListenLieferant();
            ReloadListenKunden();
            ReloadListenSuchtmittel();
            cboLMonat.ItemsSource = Monatsliste.ToList().ToPflegeList("Bezeichnung");
            // The sort options come from whichever list lbo points to at this moment.
            cboLSortierung.ItemsSource = lbo.Sortierungen.ToList().ToPflegeList("Value");

            bestandsliste.AktuelleListe = ListenArt.Bestand;

            // These are += subscriptions, so calling this method a second time would attach every
            // handler twice.
            bestandsliste.DocumentEvent += ShowCreatedDocument;
            bestandsliste.StatusChanged += UpdateStatus;
            bestandsliste.StatusAdd += AddStatus;
            bestandsliste.StatusInit += InitStatus;

            journalliste.AktuelleListe = ListenArt.Journal;

            journalliste.DocumentEvent += ShowCreatedDocument;
            journalliste.StatusChanged += UpdateStatus;
            journalliste.StatusAdd += AddStatus;
            journalliste.StatusInit += InitStatus;

            suchtmittelkonto.AktuelleListe = ListenArt.Suchtmittelkonto;

            suchtmittelkonto.DocumentEvent += ShowCreatedDocument;
            suchtmittelkonto.StatusChanged += UpdateStatus;
            suchtmittelkonto.StatusAdd += AddStatus;
            suchtmittelkonto.StatusInit += InitStatus;

            lieferantenkonto.AktuelleListe = ListenArt.Lieferantenkonto;

            lieferantenkonto.DocumentEvent += ShowCreatedDocument;
            lieferantenkonto.StatusChanged += UpdateStatus;
            lieferantenkonto.StatusAdd += AddStatus;
            lieferantenkonto.StatusInit += InitStatus;

            kundenkonto.AktuelleListe = ListenArt.Kundenkonto;

            kundenkonto.DocumentEvent += ShowCreatedDocument;
            kundenkonto.StatusChanged += UpdateStatus;
            kundenkonto.StatusAdd += AddStatus;
            kundenkonto.StatusInit += InitStatus;

            deckblatt.AktuelleListe = ListenArt.Deckblatt;

            deckblatt.DocumentEvent += ShowCreatedDocument;
            deckblatt.StatusChanged += UpdateStatus;
            deckblatt.StatusAdd += AddStatus;
            deckblatt.StatusInit += InitStatus;

            rezeptkontrolle.AktuelleListe = ListenArt.Rezeptkontrolle;

            rezeptkontrolle.DocumentEvent += ShowCreatedDocument;
            rezeptkontrolle.StatusChanged += UpdateStatus;
            rezeptkontrolle.StatusAdd += AddStatus;
            rezeptkontrolle.StatusInit += InitStatus;
        }
        /// <summary>
        /// Reloads the supplier or the customer picker, chosen either by the selected tab or by an
        /// explicit toLoad. The supplier check is evaluated first. When toLoad is null, only the
        /// tab selection decides. UpdateSubBelegTabs runs in every case.
        /// </summary>
        private void InitializeBuchen(BelegArt? toLoad = null)
        {
            if (tiLieferanten.IsSelected || toLoad == BelegArt.LieferantenBeleg)
            {
                Reload_acbLBLieferant();
            }
            else if (tiKundenBeleg.IsSelected || toLoad == BelegArt.KundenBeleg)
            {
                Reload_acbKBKunde();
            }
            UpdateSubBelegTabs();
        }
        /// <summary>
        /// Rebuilds the supplier picker from bboLB. The selection is chosen in this order: an
        /// explicit selectLieferant, then the current selection when KeepSelection is true, then
        /// none. Begin/EndDefaultValueChange surround the whole rebuild.
        /// </summary>
        private void Reload_acbLBLieferant(bool KeepSelection = true, Lieferant selectLieferant = null)
        {
            acbLBLieferant.BeginDefaultValueChange();
            // Reads the current selection before ItemsSource is replaced, because the old items
            // are discarded by the rebuild.
            Lieferant showLieferant = selectLieferant != null ? selectLieferant : (KeepSelection ? acbLBLieferant.SelectedItem.GetObject<Lieferant>() : null);
            List<PflegeListBoxItem> lLieferant = bboLB.GetLieferanten().ToPflegeList("Name", n => ((Lieferant)n).istDeaktiviert, null, null, null, null);
            acbLBLieferant.ItemsSource = lLieferant;
            // The default value still points at an item from the previous list, so it is remapped
            // to the new item with the same LieferantNr. FirstOrDefault yields null if that
            // supplier is no longer listed.
            if (acbLBLieferant.DefaultValue != null && acbLBLieferant.DefaultValue is PflegeListBoxItem && (acbLBLieferant.DefaultValue as PflegeListBoxItem).Content is Lieferant)
            {
                Lieferant lDefaultLieferant = (acbLBLieferant.DefaultValue as PflegeListBoxItem).Content as Lieferant;
                acbLBLieferant.DefaultValue = lLieferant.FirstOrDefault(n => (n.Content as Lieferant).LieferantNr == lDefaultLieferant.LieferantNr);
            }
            // Reselects by LieferantNr rather than by object reference, because the list items are
            // newly created. The last argument is true only when a supplier was passed in
            // explicitly.
            if (showLieferant != null)
                acbLBLieferant.SetSelectedItemContentByKey<Lieferant, int>((n) => n.LieferantNr, showLieferant.LieferantNr, selectLieferant != null);
            acbLBLieferant.EndDefaultValueChange();
        }
        /// <summary>
        /// Rebuilds the customer picker in the same way as the supplier picker, without the
        /// default-value remapping. Each item shows NameDisplay and SVNrOderKundenNummer.
        /// </summary>
        private void Reload_acbKBKunde(bool KeepSelection = true, Kunde selectKunde = null)
        {
            Kunde showKunde = selectKunde != null ? selectKunde : (KeepSelection ? acbKBKunde.SelectedItem.GetObject<Kunde>() : null);
            var lKunden = bboKB.GetKunden().ToPflegeList("NameDisplay SVNrOderKundenNummer", n => ((Kunde)n).istDeaktiviert, null, null, null, null);
            // Every new item gets mcb.SearchKunde as its search override. This must be set before
            // the items become the ItemsSource.
            lKunden.ForEach(n => n.SearchFunctionOverride = mcb.SearchKunde);
            acbKBKunde.ItemsSource = lKunden;
            if (showKunde != null)
                acbKBKunde.SetSelectedItemContentByKey<Kunde, int>((n) => n.KundeNr, showKunde.KundeNr, selectKunde!= null);
        }
        /// <summary>
        /// For each checked voucher type, selects its status tab, reloads its substances for the
        /// voucher date and updates its strength picker. The three checks are independent ifs, not
        /// else-ifs, so any checked type is processed.
        /// </summary>
        private void UpdateSubBelegTabs()
        {
            // True only when the parameter SuchtmittelauswahlDeaktivierte is exactly 0. The value
            // is passed on to each strength picker update.
            bool disableCompanyDisabled = Fixwerte.Parameter.SuchtmittelauswahlDeaktivierte == 0;

            if (rrbLieferantenBeleg.IsChecked == true)
            {
                _BuchungsstatusInfo.Select(tiLieferantenBeleg);
                LoadBelegSuchtmittel(_BuchungsstatusLB, acbLBSuchtmittel, txtLBDatum, bboLB);
                UpdateBelegStaerkeComboBox(_BuchungsstatusLB, acbLBSuchtmittel, acbLBStaerke, true, disableCompanyDisabled, BelegArt.LieferantenBeleg);
            }

            if (rrbKundenBeleg.IsChecked == true)
            {
                _BuchungsstatusInfo.Select(tiKundenBeleg);
                LoadBelegSuchtmittel(_BuchungsstatusKB, acbKBSuchtmittel, txtKBDatum, bboKB);
                UpdateBelegStaerkeComboBox(_BuchungsstatusKB, acbKBSuchtmittel, acbKBStaerke, true, disableCompanyDisabled, BelegArt.KundenBeleg);
            }

            if (rrbEntsorgungsBeleg.IsChecked == true)
            {
                _BuchungsstatusInfo.Select(tiEntsorgungsBeleg);
                LoadBelegSuchtmittel(_BuchungsstatusEB, acbEBSuchtmittel, txtEBDatum, bboEB);
                UpdateBelegStaerkeComboBox(_BuchungsstatusEB, acbEBSuchtmittel, acbEBStaerke, true, disableCompanyDisabled, BelegArt.EntsorgungsBeleg);
            }
        }
    }
}
