/*
 * Reloads the four master-data lists of the main window (Suchtmittel, Lieferanten, Kunden,
 * Benutzer) on worker threads, scores list entries against the search text, and resets the input
 * fields of the booking forms. Each Load method first runs on the calling thread: it sets that
 * list's busy flag and remembers which item to reselect (a just-created record, else the current
 * selection) and that item's neighbour. It then starts a thread, which disables the list through
 * the Dispatcher and fetches the records from one of Main's business objects. The results go back
 * through the Dispatcher, which binds them, reapplies the filter, restores selection, scroll
 * position and focus, and clears the flag. The Search methods are attached to each loaded item as
 * its search override and return a score, or -1 for no match.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows.Xps.Packaging;
using System.Printing;

using DraleRia;
using BelveDex;
using DAL;


namespace FensaRex
{
    public partial class MainCodeBehind
    {
        /// <summary>
        /// Owning window, set once by the constructor; every control, the Dispatcher and the
        /// business objects sbo, gpbo and bzbo are reached through it.
        /// </summary>
        private Main _m;
        // UI Constants
        private const Visibility HIDDEN = Visibility.Hidden;
        private const Visibility VISIBLE = Visibility.Visible;
        private const Visibility COLLAPSED = Visibility.Collapsed;
        
        private List<string> _lstDocumentCS = new List<string>();

        private object _lckQueue = new object();

        /// <summary>
        /// Busy flags, one per list. A Load method sets its flag before starting its thread and
        /// clears it inside a Dispatcher callback on both the success and the error path. A Load
        /// call made while the flag is set returns at once, so that request is dropped, not queued.
        /// </summary>
        private volatile bool _bSuchtmittelListeRefreshing = false;
        private volatile bool _bLieferantenListeRefreshing = false;
        private volatile bool _bKundenListeRefreshing = false;
        private volatile bool _bBenutzerListeRefreshing = false;

        /// <summary>
        /// Set elsewhere to a record that was just created. The matching Load method selects that
        /// record, scrolls it into view instead of restoring the old scroll position, and sets the
        /// field back to null so later loads behave normally.
        /// </summary>
        internal DAL.Lieferant Stammdaten_Lieferant_Created = null;
        internal DAL.Kunde Stammdaten_Kunde_Created = null;
        internal DAL.Benutzer Stammdaten_Benutzer_Created = null;
        internal DAL.Suchtmittel Stammdaten_Suchtmittel_Created = null;

        #region Queues

        internal TObservableCollection<ScanDataAttached> _lstQueueLB = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueKB = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueEB = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueEE = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueKorrB = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueInv = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueJa = null;
        internal TObservableCollection<ScanDataAttached> _lstQueueBenutzer = null;
        internal List<TObservableCollection<ScanDataAttached>> _lstAllQueues = null;
        internal List<PreviewListBox> _lstAllPreviewListBoxes = null;

        #endregion

        private static int count;

        #region Brushs

        public Brush SM_BG_GRUEN = new SolidColorBrush(Color.FromRgb(215, 255, 197));
        public Brush SM_BG_WEISS = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        public Brush SM_BG_GRAU = new SolidColorBrush(Color.FromRgb(239, 239, 239));
        public Brush SM_BG_ROT = new SolidColorBrush(Color.FromRgb(254, 226, 226));
        public Brush SM_BG_KEINE = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        #endregion

        private object lck_FLSuchtmittelListeFirst = new object();

        internal QUAVABEXFocusManager _fmListen = null;
        internal QUAVABEXFocusManager _fmReorganisation = null;
        internal QUAVABEXFocusManager _fmJournal = null;
        internal QUAVABEXFocusManager _fmProtokoll = null;
        internal QUAVABEXFocusManager _fmProtokoll2 = null;
        internal QUAVABEXFocusManager _fmAbschlussverwaltung = null;
        internal QUAVABEXFocusManager _fmAltdatenUebernahme = null;
        internal List<QUAVABEXFocusManager> lstFocusManager = new List<QUAVABEXFocusManager>();



        public MainCodeBehind(Main m)
        {
            _m = m;
        }

        /// <summary>
        /// Reloads the Suchtmittel list in the background, colours each entry by its data-service
        /// state, and reselects the previous or newly created entry by SuchtmittelNr, falling back
        /// to its neighbour.
        /// </summary>
        public void Stammdaten_LoadSuchtmittelListe()
        {
            if (_bSuchtmittelListeRefreshing) return;
            _bSuchtmittelListeRefreshing = true;
            
            // Read-only state is updated here before the reload, and again at the end once the new
            // items are bound.
            PermissionManagerUI.SubUpdateSuchtmittelReadOnly();

            // Force Scroll
            bool bScrollIntoView = Stammdaten_Suchtmittel_Created != null;

            // Here the created Suchtmittel object itself is kept, not its EntityKey as in the
            // other lists. It is turned into a SuchtmittelNr after the reload.
            object sel = Stammdaten_Suchtmittel_Created ?? _m.listBoxSuchtmittel.SelectedItem;
            Stammdaten_Suchtmittel_Created = null;

            PflegeListBox currentLB = _m.listBoxSuchtmittel;

            // Picks the item after the selected one, or the one before it if the selection is
            // last, so there is a target if the selected record is gone after the reload. Example:
            // index 3 of 10 gives index 4; index 9 of 10 gives index 8; a single item at index 0
            // of 1 gives null.
            object selNextOrPrev = null;
            if (Stammdaten_Suchtmittel_Created == null && currentLB.SelectedItem != null)
            {
                int iSelIndexChecked = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (iSelIndexChecked != -1)
                {
                    if (iSelIndexChecked < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked + 1];
                    else if (iSelIndexChecked > 0)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked - 1];
                }
            }

            // The fetch runs on a new thread so the UI stays responsive. Each Dispatcher.Invoke
            // blocks this thread until the UI work is done, so the steps run in the written order.
            Thread t = new Thread(delegate ()
            {
                _m.Dispatcher.Invoke(() => {
                    // The position is saved before the list is disabled, so that SetPosition can
                    // return to it after the reload.
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;
                });
                List<PflegeListBoxItem> lst;
                try
                {
                    // Records are sorted by Bezeichnung on the worker thread before being wrapped
                    // as list items.
                    lst = _m.sbo.GetSuchtmittel().OrderBy(n => n.Bezeichnung).ToList().ToPflegeList("Bezeichnung",
                        n => ((Suchtmittel)n).IstDeaktiviert, null, n => ((Suchtmittel)n).IstDeaktiviert);
                }
                catch (Exception ex)
                {
                    // On failure the list is re-enabled and the flag cleared before the error is
                    // shown. Otherwise the list would stay disabled, and every later load would
                    // return at the guard. The old DataContext is left in place.
                    _m.Dispatcher.Invoke(() =>
                    {
                        currentLB.IsEnabled = true;
                        _bSuchtmittelListeRefreshing = false;
                        TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                    });
                    return;
                }

                // The override is set on each item before it is bound, so filtering on the UI
                // thread already uses SearchSuchtmittel.
                lst.ForEach(n => n.SearchFunctionOverride = SearchSuchtmittel);
                
                _m.Dispatcher.Invoke(() =>
                {
                    foreach (PflegeListBoxItem p in lst)
                    {
                        var s = p.Content as Suchtmittel;

                        // Colour precedence: an entry in the reactivation list wins, then local
                        // maintenance (DD_Eigenpflege), then exported (DD_Exportiert). Anything
                        // else gets the colour for new entries.
                        if (DatendienstManager.lstReaktivierungSuchtmittel.Contains(s.SuchtmittelNr))
                            p.Background = UIConsts.BrushDDReaktivierung;
                        else if (s.DD_Eigenpflege)    
                            p.Background = UIConsts.BrushLokal;
                        else if (s.DD_Exportiert)    
                            p.Background = UIConsts.BrushDD;
                        else    
                            p.Background = UIConsts.BrushDDNeu;
                    }

                    // The new list is bound first, and SetFilter is called afterwards so the
                    // filter text still in the box applies to the new items.
                    currentLB.DataContext = lst;
                    
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;
                    
                    // The key to reselect is taken from either a list item or a raw Suchtmittel.
                    // If sel is neither, including null, nSel stays 0.
                    int nSel = 0;
                    if (sel is PflegeListBoxItem) nSel = (sel as PflegeListBoxItem).GetObject<Suchtmittel>().SuchtmittelNr;
                    else if (sel is Suchtmittel)  nSel = (sel as Suchtmittel).SuchtmittelNr;
                    currentLB.SetSelectedItemContentByKey<Suchtmittel, int>(n => n.SuchtmittelNr, nSel);

                    // When the old key is no longer in the list, the neighbour's key is tried
                    // instead.
                    if (currentLB.SelectedItem == null)
                    {
                        if (selNextOrPrev is PflegeListBoxItem) nSel = (selNextOrPrev as PflegeListBoxItem).GetObject<Suchtmittel>().SuchtmittelNr;
                        else if (selNextOrPrev is Suchtmittel)  nSel = (selNextOrPrev as Suchtmittel).SuchtmittelNr;
                        currentLB.SetSelectedItemContentByKey<Suchtmittel, int>(n => n.SuchtmittelNr, nSel);
                    }
                    
                    currentLB.SetFocusToTextBox();

                    // The detail view's Stärke/Stück and Substanz/Größe lists are refreshed so
                    // their displayed items re-render against the reloaded data.
                    _m.detailsSuchtmittel.lstStaerkeStueck.Items.Refresh();
                    _m.detailsSuchtmittel.lstSubstanzGroesse.Items.Refresh();

                    // Scrolle
                    if (bScrollIntoView)
                    {
                        // UpdateLayout runs first so that item containers exist before
                        // ScrollIntoView is asked to bring the selection into view.
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();

                    currentLB.SetFocusToTextBox();
                    
                    PermissionManagerUI.SubUpdateSuchtmittelReadOnly();
                    // The flag is cleared last, after selection, scrolling and permissions are
                    // done, so no second load can start in the middle of these steps.
                    _bSuchtmittelListeRefreshing = false;
                });
            });
            t.Start();
        }

        /// <summary>
        /// Reloads the Lieferanten list in the background. It follows the same steps as the
        /// Suchtmittel load, but it reselects through TrySelect and uses no reactivation colour.
        /// </summary>
        public void Stammdaten_LoadLieferantenListe()
        {
            if (_bLieferantenListeRefreshing) return;
            _bLieferantenListeRefreshing = true;

            // Force Scroll
            bool bScrollIntoView = Stammdaten_Lieferant_Created != null;

            // For a created Lieferant, its EntityKey is passed on as the value to reselect; if
            // there is no record or no key, the current selection is used.
            object sel = IfEntityKeyNotNullOrElse(Stammdaten_Lieferant_Created, _m.listBoxLieferanten.SelectedItem);

            Stammdaten_Lieferant_Created = null;

            PflegeListBox currentLB = _m.listBoxLieferanten;

            object selNextOrPrev = null;
            if (Stammdaten_Lieferant_Created == null && currentLB.SelectedItem != null)
            {
                int iSelIndexChecked = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (iSelIndexChecked != -1)
                {
                    if (iSelIndexChecked < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked + 1];
                    else if (iSelIndexChecked > 0)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked - 1];
                }
            }

            Thread t = new Thread(delegate ()
            {
                _m.Dispatcher.Invoke(() => {
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;
                });
                List<PflegeListBoxItem> lst;
                try
                {
                    // LieferantenNormalSortiert supplies the records already ordered, and the
                    // items are built with Name as their display member.
                    lst = _m.gpbo.LieferantenNormalSortiert.ToPflegeList("Name",
                        n => ((Lieferant)n).istDeaktiviert, null, n => ((Lieferant)n).istDeaktiviert);
                }
                catch (Exception ex)
                {
                    _m.Dispatcher.Invoke(() =>
                    {
                        currentLB.IsEnabled = true;
                        _bLieferantenListeRefreshing = false;
                        TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                    });
                    return;
                }

                lst.ForEach(n => n.SearchFunctionOverride = SearchLieferant);

                _m.Dispatcher.Invoke(() =>
                {
                    foreach (PflegeListBoxItem p in lst)
                    {
                        var s = p.Content as Lieferant;

                        // Colour precedence: local maintenance first, then exported. Anything else
                        // counts as new.
                        if (s.DD_Eigenpflege)
                            p.Background = UIConsts.BrushLokal;
                        else if (s.DD_Exportiert)
                            p.Background = UIConsts.BrushDD;
                        else
                            p.Background = UIConsts.BrushDDNeu;
                    }

                    currentLB.DataContext = lst;

                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;
                    // The remembered item or key is tried first; the neighbour is only tried when
                    // nothing ended up selected.
                    currentLB.TrySelect(sel);

                    if (currentLB.SelectedItem == null)
                        currentLB.TrySelect(selNextOrPrev);

                    currentLB.SetFocusToTextBox();

                    // Scrolle
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();

                    currentLB.SetFocusToTextBox();

                    // Lieferant-specific read-only state is applied after the new list and
                    // selection are in place.
                    PermissionManagerUI.SubUpdateLieferantenReadOnly();
                    _bLieferantenListeRefreshing = false;

                });
            });
            t.Start();
        }

        /// <summary>
        /// Reloads the Kunden list in the background with the same selection, scroll and focus
        /// handling as the Lieferanten list, but without colouring the entries.
        /// </summary>
        public void Stammdaten_LoadKundenListe()
        {
            if (_bKundenListeRefreshing) return;
            _bKundenListeRefreshing = true;

            // Force Scroll
            bool bScrollIntoView = Stammdaten_Kunde_Created != null;
            object sel = IfEntityKeyNotNullOrElse(Stammdaten_Kunde_Created, _m.listBoxKunden.SelectedItem);

            PflegeListBox currentLB = _m.listBoxKunden;
            
            // The neighbour is computed while Stammdaten_Kunde_Created is still set. So when a new
            // customer was just created, no neighbour is remembered.
            object selNextOrPrev = null;
            if (Stammdaten_Kunde_Created == null && currentLB.SelectedItem != null)
            {
                int iSelIndexChecked = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (iSelIndexChecked != -1)
                {
                    if (iSelIndexChecked < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked + 1];
                    else if (iSelIndexChecked > 0)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked - 1];
                }
            }

            // The field is reset only after the neighbour check above has read it.
            Stammdaten_Kunde_Created = null;
            
            Thread t = new Thread(delegate ()
            {
                _m.Dispatcher.Invoke(() => { 
                    currentLB.SavePosition();
                    currentLB.IsEnabled = false;
                });
                List<PflegeListBoxItem> lst;
                try
                {
                    // Customers come from KundenAlphabetischEinsortiert; the first argument lists
                    // the members shown for each entry.
                    lst = _m.gpbo.KundenAlphabetischEinsortiert.ToPflegeList("NameDisplay SVNrOderKundenNummer",
                        n => ((Kunde)n).istDeaktiviert, null, n => ((Kunde)n).istDeaktiviert);
                }
                catch (Exception ex)
                {
                    _m.Dispatcher.Invoke(() =>
                    {
                        currentLB.IsEnabled = true;
                        _bKundenListeRefreshing = false;
                        TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                    });
                    return;
                }
                
                lst.ForEach(n => n.SearchFunctionOverride = SearchKunde);

                _m.Dispatcher.Invoke(() =>
                {
                    currentLB.DataContext = lst;

                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;
                    currentLB.TrySelect(sel);

                    if (currentLB.SelectedItem == null)
                        currentLB.TrySelect(selNextOrPrev);

                    currentLB.SetFocusToTextBox();

                    // Scrolle
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();

                    currentLB.SetFocusToTextBox();

                    PermissionManagerUI.SubUpdateKundenReadOnly();
                    _bKundenListeRefreshing = false;
                });
            });
            t.Start();
        }
        /// <summary>
        /// Scores a customer against the search text: higher is a better match, and -1 means no
        /// match. Field prefix matches score 40100 down to 40050, field substring matches 100 down
        /// to 50, an exact display match 20000, and all search words found in some field 10000.
        /// </summary>
        public int SearchKunde(object obj, string DisplayMember, string search)
        {
            var k = obj as Kunde;
            if (k == null)
                return -1;

            // Search is lowercased once here, so it must not be null; each field is lowercased
            // before comparing.
            search = search.ToLower();

            // Prefix checks come before substring checks, in the order SVNr, KundenNummer,
            // NameDisplay, Strasse, PLZ, Ort. Example: search "12" with KundenNummer "1234" and
            // SVNr "5512" returns 40090, even though the SVNr contains the search.
            if (!string.IsNullOrWhiteSpace(k.SVNr) && k.SVNr.ToLower().StartsWith(search))
                return 40100;

            if (!string.IsNullOrWhiteSpace(k.KundenNummer) && k.KundenNummer.ToLower().StartsWith(search))
                return 40090;

            if (!string.IsNullOrWhiteSpace(k.NameDisplay) && k.NameDisplay.ToLower().StartsWith(search))
                return 40080;

            if (!string.IsNullOrWhiteSpace(k.Strasse) && k.Strasse.ToLower().StartsWith(search))
                return 40070;

            if (!string.IsNullOrWhiteSpace(k.PLZ) && k.PLZ.ToLower().StartsWith(search))
                return 40060;

            if (!string.IsNullOrWhiteSpace(k.Ort) && k.Ort.ToLower().StartsWith(search))
                return 40050;

            // Substring tier, in the same field order; it is reached only when no field starts
            // with the search.
            if (!string.IsNullOrWhiteSpace(k.SVNr) && k.SVNr.ToLower().Contains(search))
                return 100;

            if (!string.IsNullOrWhiteSpace(k.KundenNummer) && k.KundenNummer.ToLower().Contains(search))
                return 90;

            if (!string.IsNullOrWhiteSpace(k.NameDisplay) && k.NameDisplay.ToLower().Contains(search))
                return 80;

            if (!string.IsNullOrWhiteSpace(k.Strasse) && k.Strasse.ToLower().Contains(search))
                return 70;

            if (!string.IsNullOrWhiteSpace(k.PLZ) && k.PLZ.ToLower().Contains(search))
                return 60;

            if (!string.IsNullOrWhiteSpace(k.Ort) && k.Ort.ToLower().Contains(search))
                return 50;

            // The exact display-member match is only tested after every field check above has
            // failed.
            if (DisplayMember.ToLower() == search.ToLower())
                return 20000;

            // When the item's general search string contains the search, the score is 0: still a
            // match, ranked below every other hit.
            if (PflegeListBoxItem.GetSearchString(k).Contains(search.ToLower()))
                return 0;

            // The search is split on spaces, for example "ab 12" into "ab" and "12", and each
            // field is checked against these words through DataHelper.ContainsI.
            var arr = search.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                        DataHelper.ContainsI(DisplayMember.ToLower(), arr),
                        DataHelper.ContainsI(k.SVNr, arr),
                        DataHelper.ContainsI(k.Bemerkung, arr),
                        DataHelper.ContainsI(k.KundenNummer, arr),
                        DataHelper.ContainsI(k.Mail, arr),
                        DataHelper.ContainsI(k.Nachname, arr),
                        DataHelper.ContainsI(k.Vorname, arr),
                        DataHelper.ContainsI(k.Telefon, arr),
                        DataHelper.ContainsI(k.Strasse, arr),
                        DataHelper.ContainsI(k.Ort, arr)))
                return 10000;
            
            // No tier matched.
            return -1;
        }
        /// <summary>
        /// Scores a Suchtmittel against the search text: 20000 if the display member starts with
        /// it; 0 if a unit, strength, packaging name, PZN, EAN or the display member contains it;
        /// 10000 if all search words are found; otherwise -1.
        /// </summary>
        public int SearchSuchtmittel(object obj, string DisplayMember, string search)
        {
            var k = obj as Suchtmittel;
            if (k == null)
                return -1;

            search = search.ToLower();

            if (DisplayMember.ToLower().StartsWith(search))
                return 20000;

            // Einheit is read without a null check, unlike EinheitStaerke on the next check.
            if (k.Einheit.ToLower().Contains(search))
                return 0;

            if (k.EinheitStaerke != null && k.EinheitStaerke.ToLower().Contains(search))
                return 0;

            if (k.AllAbpackungsBezeichnungen.ToLower().Contains(search))
                return 0;

            if (k.AllPZNs.ToLower().Contains(search))
                return 0;

            // EANs are matched as a whole bracketed entry. Search "4001" matches only where
            // "[4001]" occurs in EANs, not an EAN that merely contains those digits.
            if (k.EANs.Contains("[" + search + "]"))
                return 0;

            if (DisplayMember.ToLower() == search)
                return 20000;

            if (DisplayMember.ToLower().Contains(search))
                return 0;

            // Multi-word fallback: the words of the search are checked against the display member
            // and the same fields as above.
            var arr = search.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                        DataHelper.ContainsI(DisplayMember.ToLower(), arr),
                        DataHelper.ContainsI(k.Einheit, arr),
                        DataHelper.ContainsI(k.EinheitStaerke, arr),
                        DataHelper.ContainsI(k.AllAbpackungsBezeichnungen, arr),
                        DataHelper.ContainsI(k.AllPZNs, arr),
                        DataHelper.ContainsI(k.EANs, arr)))
                return 10000;

            return -1;
        }

        /// <summary>
        /// Scores a user: 20000 for an exact display match, 0 for a substring of the display
        /// member, 10000 when all search words are found in name or title fields, otherwise -1.
        /// </summary>
        public int SearchBenutzer(object obj, string DisplayMember, string search)
        {
            var k = obj as Benutzer;
            if (k == null)
                return -1;

            search = search.ToLower();

            if (DisplayMember.ToLower() == search)
                return 20000;

            if (DisplayMember.ToLower().Contains(search))
                return 0;

            // Example: search "dr meier" splits into "dr" and "meier", which are checked against
            // display member, BenutzerName, Titel, Vorname and Nachname.
            var arr = search.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                        DataHelper.ContainsI(DisplayMember.ToLower(), arr),
                        DataHelper.ContainsI(k.BenutzerName, arr),
                        DataHelper.ContainsI(k.Titel, arr),
                        DataHelper.ContainsI(k.Vorname, arr),
                        DataHelper.ContainsI(k.Nachname, arr)))
                return 10000;

            return -1;
        }

        /// <summary>
        /// Scores a supplier with the same tiers as SearchBenutzer, using Name, Anschrift, Mail and
        /// Telefon for the multi-word check.
        /// </summary>
        public int SearchLieferant(object obj, string DisplayMember, string search)
        {
            var k = obj as Lieferant;
            if (k == null)
                return -1;

            search = search.ToLower();

            if (DisplayMember.ToLower() == search)
                return 20000;

            if (DisplayMember.ToLower().Contains(search))
                return 0;

            var arr = search.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (DataHelper.ContainsAll(search.Trim(),
                        DataHelper.ContainsI(DisplayMember.ToLower(), arr),
                        DataHelper.ContainsI(k.Name, arr),
                        DataHelper.ContainsI(k.Anschrift, arr),
                        DataHelper.ContainsI(k.Mail, arr),
                        DataHelper.ContainsI(k.Telefon, arr)))
                return 10000;

            return -1;
        }

        /// <summary>
        /// Reloads the Benutzer list in the background with the same selection, scroll and focus
        /// handling as the Kunden list.
        /// </summary>
        public void Stammdaten_LoadBenutzerListe()
        {
            if (_bBenutzerListeRefreshing) return;
            _bBenutzerListeRefreshing = true;

            

            // Force Scroll
            bool bScrollIntoView = Stammdaten_Benutzer_Created != null;
            object sel = IfEntityKeyNotNullOrElse(Stammdaten_Benutzer_Created, _m.listBoxBenutzer.SelectedItem);

            PflegeListBox currentLB = _m.listBoxBenutzer;

            object selNextOrPrev = null;
            if (Stammdaten_Benutzer_Created == null && currentLB.SelectedItem != null)
            {
                int iSelIndexChecked = currentLB.ListBox.Items.IndexOf(currentLB.SelectedItem);
                if (iSelIndexChecked != -1)
                {
                    if (iSelIndexChecked < currentLB.ListBox.Items.Count - 1)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked + 1];
                    else if (iSelIndexChecked > 0)
                        selNextOrPrev = currentLB.ListBox.Items[iSelIndexChecked - 1];
                }
            }

            Stammdaten_Benutzer_Created = null;

            Thread t = new Thread(delegate ()
            {
                _m.Dispatcher.Invoke(() => {
                    // The position is saved and the list disabled only if the list is still
                    // enabled, so a position saved earlier is not overwritten while the list is
                    // disabled.
                    if (currentLB.IsEnabled)
                    {
                        currentLB.SavePosition();
                        currentLB.IsEnabled = false;
                    }
                });
                List<PflegeListBoxItem> lst;
                try
                {
                    // Users whose BenutzerName equals "superuser", ignoring case, are left out;
                    // the display member is built from title, surname and user name.
                    lst = _m.bzbo.BenutzerAlphabetischEinsortiert.Where(n => n.BenutzerName.ToLower() != "superuser").ToList().ToPflegeList("Titel Nachname BenutzerName",
                        n => ((Benutzer)n).istDeaktiviert, null, n => ((Benutzer)n).istDeaktiviert);
                }
                catch (Exception ex)
                {
                    _m.Dispatcher.Invoke(() =>
                    {
                        currentLB.IsEnabled = true;
                        _bBenutzerListeRefreshing = false;
                        TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis");
                    });
                    return;
                }
                
                // Each user item gets SearchBenutzer as its scoring function before binding.
                lst.ForEach(n => n.SearchFunctionOverride = SearchBenutzer);

                _m.Dispatcher.Invoke(() =>
                {
                    currentLB.DataContext = lst;
                    
                    currentLB.SetFilter();
                    currentLB.IsEnabled = true;
                    currentLB.TrySelect(sel);

                    if (currentLB.SelectedItem == null)
                        currentLB.TrySelect(selNextOrPrev);

                    currentLB.SetFocusToTextBox();

                    // Scrolle
                    if (bScrollIntoView)
                    {
                        currentLB.UpdateLayout();
                        currentLB.ListBox.ScrollIntoView(currentLB.SelectedItem);
                    }
                    else
                        currentLB.SetPosition();

                    currentLB.SetFocusToTextBox();

                    PermissionManagerUI.SubUpdateBenutzerReadOnly();
                    _bBenutzerListeRefreshing = false;
                });
            });
            t.Start();
        }

        /// <summary>
        /// Returns the entity's EntityKey when the entity and its key are both non-null, otherwise
        /// oElse. The Load methods use this to hand TrySelect either the new record's key or the
        /// current selection.
        /// </summary>
        private object IfEntityKeyNotNullOrElse(System.Data.Objects.DataClasses.EntityObject entity, object oElse)
        {
            if (entity != null && entity.EntityKey != null)
                return entity.EntityKey;
            else
                return oElse;
        }

        #region BuchenMeth

        /// <summary>
        /// Resets the customer receipt: clears the selected customer, prescription number, SG
        /// vignette and both status texts, clears Main's temporary customers, and closes the listed
        /// booking popups.
        /// </summary>
        public void Buchen_Kunden_ClearBeleg()
        {
            _m.acbKBKunde.ResetSelection();
            _m.txtKBRezeptNummer.Text = "";
            _m.txtKBSGVignette.Text = "";

            _m.txtStatusKundenbeleg.Text = "";
            _m.txtAIT2Status.Text = "";

            _m.ClearTemporaereKunden();
            Buchen_CloseAllPopups();
        }

        /// <summary>
        /// Resets the correction-booking position: the tablet count goes back to a formatted "0"
        /// and leaves the tab order, the Tag of the receipt quantity is set to false, and both
        /// Anbruch columns are collapsed.
        /// </summary>
        public void Buchen_Kunden_KorrB_ClearPosition()
        {
            // ValidateAndFormat runs after the text is set so the box shows its formatted form of
            // zero.
            _m.txtKorrBTablettenZahl.Text = "0";
            _m.txtKorrBTablettenZahl.ValidateAndFormat();
            _m.txtKorrBTablettenZahl.IsTabStop = false;
            _m.txtKorrBBelegMenge.Tag = false;
            // Setting both column widths to NOGRIDLENGTH hides the Anbruch input and its spacer
            // column.
            _m.colKorrBAnbruchSpace.Width = UIConsts.NOGRIDLENGTH;
            _m.colKorrBAnbruch.Width = UIConsts.NOGRIDLENGTH;
            Buchen_CloseAllPopups();
        }

        /// <summary>
        /// Resets the customer-booking position in the same way as the correction form, and also
        /// clears the second SG count field.
        /// </summary>
        public void Buchen_Kunden_ClearPosition()
        {
            _m.txtKBZaehlMengeSG2.Clear(); 
            _m.txtKBTablettenZahl.Text = "0";
            _m.txtKBTablettenZahl.ValidateAndFormat();
            _m.txtKBTablettenZahl.IsTabStop = false;
            _m.txtKBBelegMenge.Tag = false;
            _m.colKBAnbruchSpace.Width = UIConsts.NOGRIDLENGTH;
            _m.colKBAnbruch.Width = UIConsts.NOGRIDLENGTH;
            Buchen_CloseAllPopups();
        }

        /// <summary>
        /// Closes the auto-complete popups of the customer (KB), EB and supplier (LB) booking
        /// forms; the correction form has none here.
        /// </summary>
        public void Buchen_CloseAllPopups()
        {
            _m.acbKBSuchtmittel.ClosePopup();
            _m.acbKBStaerke.ClosePopup();
            _m.acbKBKunde.ClosePopup();

            _m.acbEBSuchtmittel.ClosePopup();
            _m.acbEBStaerke.ClosePopup();

            _m.acbLBSuchtmittel.ClosePopup();
            _m.acbLBStaerke.ClosePopup();
            _m.acbLBLieferant.ClosePopup();
        }

        #endregion
    }
}
