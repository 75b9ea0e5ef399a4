using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveDex;
using BelveDex.PflegeControls;
using BLL;
using BLL.Events;
using DAL;
using DraleRia;
using DAL.ViewKlassen;

namespace FensaRex
{
    /// <summary>
    /// The lists page: the filter fields feed the current ListenBO (lbo), which creates its list on
    /// a report thread and shows it in the document view of that list.
    /// </summary>
    public partial class Main
    {
        /// <summary>
        /// One ListenBO is created per list kind, all for the same year. ReadListenMembers writes
        /// only into lbo, so each list keeps its own filter values when the page switches lbo. The
        /// page starts on the stock list.
        /// </summary>
        private void CreateListenBOs()
        {
            int iJahr = UIBindingHelper.Current.GetJahrOrNowInt();
            bestandsliste = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            journalliste = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            suchtmittelkonto = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            lieferantenkonto = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            kundenkonto = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            deckblatt = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            rezeptkontrolle = BusinessObjectFactory.CreateListenBO(iJahr, Dispatcher);
            lbo = bestandsliste;
        }

        /// <summary>The document view in which a list of the given kind is shown.</summary>
        private TDocumentViewer GetDocumentViewer(ListenArt la)
        {
            switch (la)
            {
                case ListenArt.Bestand: return docViewerBestandsliste;
                case ListenArt.Journal: return docViewerJournal;
                case ListenArt.Suchtmittelkonto: return docViewerSuchtmittelkonto;
                case ListenArt.Lieferantenkonto: return docViewerLieferantenkonto;
                case ListenArt.Kundenkonto: return docViewerKundenkonto;
                case ListenArt.Deckblatt: return docViewerDeckblatt;
                case ListenArt.Rezeptkontrolle:
                case ListenArt.Kontrollliste: return docViewerRezeptkontrolle;
                // List kinds without a page of their own are shown in the general viewer.
                default: return viewer;
            }
        }

        /// <summary>The progress ring shown while a list of the given kind is created.</summary>
        private BelveDex.Throbber.CircularProgressBar GetThrobber(ListenArt la)
        {
            switch (la)
            {
                case ListenArt.Bestand: return cpbListenBestandsliste;
                case ListenArt.Journal: return cpbListenJournal;
                case ListenArt.Suchtmittelkonto: return cpbListenSuchtmittelkonto;
                case ListenArt.Lieferantenkonto: return cpbListenLieferantenkonto;
                case ListenArt.Kundenkonto: return cpbListenKundenkonto;
                case ListenArt.Deckblatt: return cpbListenDeckblatt;
                case ListenArt.Rezeptkontrolle:
                case ListenArt.Kontrollliste: return cpbListenRezeptkontrolle;
                // List kinds without a page of their own have no ring, so callers get null here.
                default: return null;
            }
        }

        /// <summary>Reads the filter fields of the lists page into the current ListenBO.</summary>
        private void ReadListenMembers()
        {
            int iJahr;
            // If the year box does not parse as a number, the year from UIBindingHelper is used
            // instead.
            lbo.Jahr = int.TryParse(txtLJahr.Text, out iJahr) ? iJahr : UIBindingHelper.Current.GetJahrOrNowInt();
            Fixwerte.DMonat monat = cboLMonat.SelectedItem.GetObject<Fixwerte.DMonat>();
            lbo.Monat = monat != null ? monat.Key : Fixwerte.Monate.None;
            // Without a chosen date, the last day of the current year is used.
            lbo.Stichtag = txtLStichtag.SelectedDate ?? UIBindingHelper.Current.GetLastOfCurrentYear();

            Suchtmittel sm = acbLSuchtmittel.SelectedItem.GetObject<Suchtmittel>();
            // Each lookup writes its number and its text together. An empty box sets both to null,
            // which clears an earlier choice.
            lbo.SMNr = sm?.SuchtmittelNr;
            lbo.SuchtmittelText = sm?.Bezeichnung;
            StaerkeStueck ss = acbLStaerke.SelectedItem.GetObject<StaerkeStueck>();
            lbo.StNr = ss?.StaerkeStueckNr;
            lbo.StaerkeDisplay = ss?.GesamtBezeichnung;
            Kunde k = acbListenKunde.SelectedItem.GetObject<Kunde>();
            lbo.KundenNr = k?.KundeNr;
            lbo.KundeText = k?.NameDisplay;
            Lieferant l = acbListenLieferant.SelectedItem.GetObject<Lieferant>();
            lbo.LiefNr = l?.LieferantNr;
            lbo.LieferantText = l?.Name;

            object oSort = cboLSortierung.SelectedItem.GetObject<object>();
            // Only a KeyValuePair<int, string> item is taken over. Any other item, or no item,
            // leaves the previous sort on lbo.
            if (oSort is KeyValuePair<int, string>)
            {
                lbo.Sortierung = ((KeyValuePair<int, string>)oSort).Key;
                lbo.SortierungsText = ((KeyValuePair<int, string>)oSort).Value;
            }
            lbo.Abschluss = cboLAbschlussJahr.SelectedItem.GetObject<Abschluss>();
            // An indeterminate check box counts as unchecked.
            lbo.StkSummen = chkLStuecksummen.IsChecked == true;
        }

        private void UpdateListenMembers()
        {
            UpdateListenMembers(false);
        }

        /// <summary>
        /// Takes the filter fields over and creates the list when everything it needs is set. The
        /// prescription check runs only on request (bAbfrage, the query button).
        /// </summary>
        private void UpdateListenMembers(bool bAbfrage)
        {
            // The flag suppresses updates while SetListenItems refills boxes. lbo is null before
            // CreateListenBOs, and IsInitialized guards against events raised while the XAML is
            // loading.
            if (_updatingListenMembers || lbo == null || !IsInitialized)
                return;

            ReadListenMembers();
            if (AllMustFieldsSet() && (lbo.AktuelleListe != ListenArt.Rezeptkontrolle || bAbfrage))
                CreateCurrentList(bAbfrage);
        }

        /// <summary>Whether the filter fields that the current list needs are filled.</summary>
        private bool AllMustFieldsSet()
        {
            switch (lbo.AktuelleListe)
            {
                case ListenArt.Bestand:
                case ListenArt.Rezeptkontrolle:
                    return txtLStichtag.SelectedDate.HasValue;
                case ListenArt.Suchtmittelkonto:
                    return acbLSuchtmittel.SelectedItem != null;
                case ListenArt.Deckblatt:
                    return cboLAbschlussJahr.SelectedItem != null;
                default:
                    return true;
            }
        }

        /// <summary>Creates the current list on a report thread.</summary>
        private void CreateCurrentList(bool bAbfrage)
        {
            // The current ListenBO is captured so the report thread keeps working on it, even if
            // lbo is switched to another list in the meantime.
            ListenBO lb = lbo;
            // The ring is started on the UI thread before the thread starts. On success it is not
            // stopped in this method, only in the catch below.
            StartListenThrobber(lb.AktuelleListe);
            TThreadManager.Current.StartThread(new ThreadStart(() => CreateCurrentList(lb, bAbfrage)), TThreadOperation.Reports);
        }

        /// <summary>
        /// Creates the list of a ListenBO on the calling thread; the ListenBO hands the document to
        /// ShowCreatedDocument.
        /// </summary>
        private void CreateCurrentList(ListenBO lb, bool bAbfrage)
        {
            try
            {
                switch (lb.AktuelleListe)
                {
                    case ListenArt.Bestand:
                        lb.CreateBestandsliste();
                        break;
                    case ListenArt.Suchtmittelkonto:
                        lb.CreateSuchtmittelkonto();
                        break;
                    case ListenArt.Journal:
                    case ListenArt.Lieferantenkonto:
                    case ListenArt.Kundenkonto:
                        lb.CreateLiefKtoORKundenKtoORJournal();
                        break;
                    case ListenArt.Deckblatt:
                        lb.CreateDeckblatt();
                        break;
                    case ListenArt.Rezeptkontrolle:
                        if (bAbfrage)
                        {
                            bool bCtrlShift = false;
                            // The keyboard state is read on the UI thread through
                            // Dispatcher.Invoke. Only exactly Ctrl+Shift counts, so with Alt also
                            // held the value is false.
                            Dispatcher.Invoke(() => bCtrlShift = Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift));
                            lb.CreateRezeptkontrolle(bCtrlShift);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to the UI thread. There the ring of this ListenBO's list kind
                // is stopped and the message is shown.
                Dispatcher.Invoke(() =>
                {
                    StopListenThrobber(lb.AktuelleListe);
                    ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Erstellen der Liste!");
                });
            }
        }

        /// <summary>
        /// Prints the journal of the year (to the print preview); with journal lines only those
        /// vouchers are printed.
        /// </summary>
        private void CreateCurrentList(ListenArt la, DateTime stichtag, List<VWJournal> lstJournal = null)
        {
            // A separate ListenBO is created for the year of the date, so the filters of the lists
            // page stay untouched.
            ListenBO lb = BusinessObjectFactory.CreateListenBO(stichtag.Year, Dispatcher);
            lb.AktuelleListe = la;
            lb.Jahr = stichtag.Year;
            lb.Stichtag = stichtag;
            // The handlers are attached before the thread starts, so no event of this run is
            // missed.
            lb.DocumentEvent += StopCursor_PreviewCreatedDocument;
            lb.StatusChanged += UpdateStatus;

            TThreadManager.Current.StartThread(new ThreadStart(() =>
            {
                try
                {
                    if (lstJournal != null)
                    {
                        // Each journal line is paired with an empty string list.
                        lb.JournalPositionen = lstJournal.Select(n => new Tuple<VWJournal, List<string>>(n, new List<string>())).ToList();
                        lb.CreateSelektivesJournal_OR_CreateBeleg();
                    }
                    else
                    {
                        lb.CreateLiefKtoORKundenKtoORJournal();
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Erstellen des Journals!"));
                }
                finally
                {
                    // The journal ring is stopped on every outcome, success or error.
                    Dispatcher.Invoke(() => StopJournalThrobber());
                }
            }), TThreadOperation.Reports);
        }

        /// <summary>Fills a filter box without the fill counting as the user's choice.</summary>
        private void SetListenItems(Action fill)
        {
            // The finally resets the flag even if the fill throws, so later changes are not
            // ignored for good.
            _updatingListenMembers = true;
            try
            {
                fill();
            }
            finally
            {
                _updatingListenMembers = false;
            }
        }

        private void ReloadListenSuchtmittel()
        {
            SetListenItems(() => acbLSuchtmittel.ItemsSource = sbo.GetSuchtmittel().OrderBy(n => n.Bezeichnung).ToList().ToPflegeList("Bezeichnung", n => ((Suchtmittel)n).IstDeaktiviert));
        }

        private void ReloadListenKunden()
        {
            SetListenItems(() => acbListenKunde.ItemsSource = gpbo.Kunden.ToPflegeList("NameDisplay SVNrOderKundenNummer", n => ((Kunde)n).istDeaktiviert));
        }

        private void ReloadListenLieferant()
        {
            SetListenItems(() => acbListenLieferant.ItemsSource = gpbo.Lieferanten.ToPflegeList("Name", n => ((Lieferant)n).istDeaktiviert));
        }

        /// <summary>The year-end closings for the cover sheet, latest first.</summary>
        private void ReloadListenJahresabschlussListe()
        {
            SetListenItems(() => cboLAbschlussJahr.ItemsSource = abo.GetAbschluesse()
                .Where(n => n.Typ == (int)AbschlussTyp.JahresAbschluss && n.Status == (int)AbschlussStatus.Abgeschlossen)
                .OrderByDescending(n => n.Jahr).ToList().ToPflegeList("Jahr"));
        }

        /// <summary>The strengths of the narcotic chosen for the narcotic account.</summary>
        private bool acbLSuchtmittel_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            // Temporary selections and programmatic fills are ignored. The handler always returns
            // false.
            if (e.IsTemporary || _updatingListenMembers)
                return false;

            Suchtmittel sm = acbLSuchtmittel.SelectedItem.GetObject<Suchtmittel>();
            // Without a narcotic, the strength box is emptied. Only active strengths are listed,
            // ordered by strength and then by piece count. The refill triggers no update of its
            // own; the single update follows.
            SetListenItems(() => acbLStaerke.ItemsSource = sm == null ? null : sm.StaerkeStueck.Where(n => n.IstAktiv).OrderBy(n => n.Staerke).ThenBy(n => n.StueckZahl).ToList().ToPflegeList("GesamtBezeichnung"));
            UpdateListenMembers();
            return false;
        }

        private bool acbLStaerke_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            if (!e.IsTemporary)
                UpdateListenMembers();
            return false;
        }

        private bool acbListenKunde_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            if (!e.IsTemporary)
                UpdateListenMembers();
            return false;
        }

        private bool cboLMonat_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            if (!e.IsTemporary)
                UpdateListenMembers();
            return false;
        }

        private bool cboLAbschlussJahr_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            if (!e.IsTemporary)
                UpdateListenMembers();
            return false;
        }

        private bool cboLSortierung_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            if (!e.IsTemporary)
                UpdateListenMembers();
            return false;
        }

        private void txtLJahr_TextChanged(object sender, TextChangedEventArgs e)
        {
            int iJahr;
            // Only a four-digit number triggers an update, so a year typed in part, such as its
            // first three digits, creates no list.
            if (int.TryParse(txtLJahr.Text, out iJahr) && txtLJahr.Text.Length == 4)
                UpdateListenMembers();
        }

        private void chkLStuecksummen_Checked(object sender, RoutedEventArgs e)
        {
            UpdateListenMembers();
        }

        private void chkLStuecksummen_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateListenMembers();
        }

        private void txtLStichtag_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The prescription check waits for its query button.
            if (lbo != null && lbo.AktuelleListe != ListenArt.Rezeptkontrolle)
                UpdateListenMembers();
            // This runs even when lbo is still null.
            Set_GridRezeptkontrolleHelper_Visibility();
        }

        private void txtLStichtag_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter takes a typed date over at once (its change creates the list); in the
            // prescription check it starts the query as its button does.
            if (e.Key == Key.Enter)
            {
                TakeOverTypedStichtag();
                // This is a reference comparison with the ListenBO of the prescription check.
                if (lbo == rezeptkontrolle)
                    btnLAbfragen_Click(btnLAbfragen, e);
                // Enter is marked handled so the date box does not process it a second time.
                e.Handled = true;
            }
        }

        private void txtLStichtag_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TakeOverTypedStichtag();
        }

        private void txtLStichtag_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Set_GridRezeptkontrolleHelper_Visibility();
        }

        /// <summary>A date typed into the date box counts before the box itself parses it.</summary>
        private void TakeOverTypedStichtag()
        {
            DateTime dt;
            // PART_TextBox is the text part of the date box's template. Before the template is
            // applied, tb is null and nothing is taken over.
            var tb = txtLStichtag.Template?.FindName("PART_TextBox", txtLStichtag) as TextBox;
            // Only the date part is kept. An equal date leaves SelectedDate untouched and raises
            // no change.
            if (tb != null && DateTime.TryParse(tb.Text, out dt) && txtLStichtag.SelectedDate != dt.Date)
                txtLStichtag.SelectedDate = dt.Date;
        }

        /// <summary>Choosing a list page directly (tab header) switches the ribbon's radio button too.</summary>
        private void tcListenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }
    }
}
