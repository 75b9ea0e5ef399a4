/*
 * Holds the working state of one booking tab: references to its WPF controls, the loaded document
 * and its positions, and a status of creating, editing or viewing that is derived from the current
 * document. The focus manager's events feed into this state. A pseudo-focus resets the escape
 * sequence, a possible change refreshes the indicator visibility, and a real focus change runs the
 * year-total and first-booking checks through delegates that the host supplies. Escape presses
 * step from undoing a field, to clearing the position, to cancelling the whole document. Whether
 * the UI is empty is cached in a flag that stays false until ResetIsUIEmtpy is called. The host
 * must assign the controls and delegates before any focus or escape events arrive, because the
 * handlers use them directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveDex;
using BelveDex.PflegeControls;
using DAL;
using BLL;
using DraleRia;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Ribbon;

namespace FensaRex
{
    /// <summary>
    /// One instance per booking tab; the host wires the controls, delegates and focus manager into
    /// it and calls Escape_EscapePressed and StateChanged from its UI events.
    /// </summary>
    public class Buchungsstatus
    {
        /// <summary>
        /// IsUIEmpty reads this list for inventory and year-end documents: any checked box there
        /// makes the UI count as non-empty.
        /// </summary>
        public List<System.Windows.Controls.CheckBox> CheckBoxList = new List<System.Windows.Controls.CheckBox>();
        public List<Suchtmittel> AktiviereSuchtmittel = new List<Suchtmittel>();
        public List<StaerkeStueck> AktiviereStaerkeStueck = new List<StaerkeStueck>();
        /// <summary>
        /// Cache behind IsUIEmptyCheck. It starts true and, once IsUIEmpty has returned false,
        /// stays false without re-evaluating until ResetIsUIEmtpy sets it back to true.
        /// </summary>
        private bool _IsUIEmptyStore = true;

        /// <summary>
        /// CREATING applies when no document is loaded, EDITING to an unsigned document or a
        /// position being edited, and VIEWING to a signed document; see the CurrentBeleg setter.
        /// </summary>
        public enum BelegStatus
        {
            CREATING, EDITING, VIEWING
        }

        #region Tabverwaltung

        public string Name { get; set; }
        public Ribbon.Ribbon.RibbonTab RibbonTab { get; set; }
        public Ribbon.RibbonRadioButton RibbonRadioButton { get; set; }
        public TTabItem TTabItem { get; set; }
        public Grid Grid { get; set; }
        public TTabItem TabItemMain { get; set; }

        public Action<Buchungsstatus> SelectFirstField { get; set; }
        public PreviewListBox lstDokumente { get; set; }
        public TList<PositionsEintrag> BelegPositionen { get; set; }
        public TList<PositionsEintrag> BelegPositionenOriginal { get; set; }
        public TList<LagerstandInfo> BelegPositionenResultierend { get; set; }
        public int BelegNummer { get; set; }
        public System.Windows.Controls.TextBlock txtBelegText { get; set; }
        public System.Windows.Controls.TextBlock txtEditing { get; set; }
        public System.Windows.UIElement txtDokuBeleg { get; set; }

        public TTextBox txtBelegDatum { get; set; }
        public TExtendedAutoCompleteBox cboLBBelegLieferant { get; set; }        
        public TextBox txtLBBelegNummer { get; set; }
        /// <summary>
        /// The stored number is valid only while txtLBBelegNummer still shows the text it had when
        /// the number was set. Example: set "A1" while the box shows "100"; the box then changes to
        /// "101", so the getter returns "" and wipes both fields. Changing the box back to "100"
        /// still returns "", because the pairing is gone.
        /// </summary>
        public string LagerAuftragsNummer
        {
            set
            {
                _LagerAuftragsNummer = value;
                // Records the box text at the time of setting, which makes txtLBBelegNummer a
                // prerequisite for assigning this property.
                _MatchingBelegNummer = txtLBBelegNummer.Text;
            }
            get
            {
                if (_MatchingBelegNummer == txtLBBelegNummer.Text)
                    return _LagerAuftragsNummer;
                else
                {
                    _LagerAuftragsNummer = "";
                    _MatchingBelegNummer = "";
                    return "";
                }
            }
        }
        public TExtendedAutoCompleteBox cboKBBelegKunde { get; set; }
        public System.Windows.Controls.TextBox txtKBRezeptnummer { get; set; }
        public System.Windows.Controls.TextBox txtKBSGVignettenummer { get; set; }
        public TExtendedAutoCompleteBox cboBelegSuchtmittel { get; set; }
        public TExtendedAutoCompleteBox cboBelegStaerke { get; set; }
        public TExtendedAutoCompleteBox cboBelegReferenz { get; set; }

        public System.Windows.Controls.Grid gridPositionsbearbeitung { get; set; }
        public TTextBox txtBelegMenge { get; set; }
        public TTextBox txtTablettenZahl { get; set; }
        public System.Windows.Controls.Grid panStueckAngabe { get; set; }
        public System.Windows.Controls.ColumnDefinition colAnbruchSpace { get; set; }
        public System.Windows.Controls.ColumnDefinition colAnbruch { get; set; }
        public System.Windows.Controls.Button cmdPositionOK { get; set; }

        public System.Windows.Controls.Button cmdBelegOK { get; set; }
        public System.Windows.Controls.Button cmdBelegAbbrechen { get; set; }
        public System.Windows.Controls.Button cmdSignaturTemporaerAufheben { get; set; }
        public System.Windows.Controls.TextBox txtBelegBemerkung { get; set; }
        private string _LagerAuftragsNummer;
        private string _MatchingBelegNummer;


        public TListView lvBelegPositionenOhneRef { get; set; }
        /// <summary>
        /// Correction documents with no reference document selected show their positions in the
        /// separate list without reference; all other cases use the regular list. cboBelegReferenz
        /// must be set whenever BelegArt is KorrekturBeleg.
        /// </summary>
        public TListView lvBelegPositionen
        {
            get
            {
                if (BelegArt == BelegArt.KorrekturBeleg && cboBelegReferenz.SelectedItem.GetObject<Beleg>() == null)
                {
                    return lvBelegPositionenOhneRef;
                }

                return _lvBelegPositionen;
            }
            set { _lvBelegPositionen = value; }
        }
        private TListView _lvBelegPositionen;

        public bool BelegReferenzGesetzt { get; set; }
        public Beleg BeiKorrekturOriginalBelegMitSignieren { get; set; }
        public bool SkipSearchERP { get; set; }

        public TListView lvBelegPositionenOriginalBeleg { get; set; }
        public TListView lvBelegPositionenResultierenderBeleg { get; set; }
        public TListView lvBelegPositionenLagerstandVorher { get; set; }
        public TListView lvBelegPositionenLagerstandNachher { get; set; }

        public BelveDex.Throbber.CircularProgressBar throbberLagerstandInfo { get; set; }
        public BelveDex.Throbber.CircularProgressBar throbberLagerstandInfoVorher { get; set; }

        public System.Windows.Controls.StackPanel stpLVInfoLagerstand { get; set; }
        public Boolean? LagerstandNegativ { get; set; }
        public DateTime? LagerstandNegativPer { get; set; }        

        public TDocumentViewer docBelegViewer { get; set; }
        /// <summary>
        /// entspricht BelegArt beim Editieren und ist manipulierbar für Anzeige, lieferte bisher immer den selben Wert wie die echte BelegArt
        /// </summary>
        public BelegArt BelegArt { get; set; }
        /// <summary>
        /// The focus-change checks branch on this value, while the emptiness test, escape handling
        /// and list-view choice use BelegArt.
        /// </summary>
        public BelegArt BelegArtEcht { get; set; }
        public DateTime? VorbelegDatum { get; set; }

        public Tuple<StaerkeStueck, decimal> LagerstandSG3Cache { get; set; }
        public string LagerstandSG3Cache_CS { get; set; }
        public string LagerstandSG3Cache_Params { get; set; }
        #endregion

        #region QUAVABEX

        /// <summary>
        /// Replacing the manager first detaches the three handlers from the previous one, so events
        /// are neither received twice nor from a stale manager. The new value is subscribed without
        /// a check, so it must not be null.
        /// </summary>
        public BelveDex.QUAVABEXFocusManager Focusmanager
        {
            get { return this._Focusmanager; }
            set
            {
                if (this._Focusmanager != null)
                {
                    this._Focusmanager.Element_GotFocusPseudoFocus -= new BelveDex.QUAVABEXFocusManager.dlgElementGotFocus(_Focusmanager_Element_GotPseudoFocus);
                    this._Focusmanager.Element_MayBeChanged -= new BelveDex.QUAVABEXFocusManager.dlgElementMayBeChanged(_Focusmanager_Element_MayBeChanged);
                    this._Focusmanager.ElementGotFocus -= new BelveDex.QUAVABEXFocusManager.dlgLostFocus(_Focusmanager_GotLostFocus);
                }

                this._Focusmanager = value;

                this._Focusmanager.Element_GotFocusPseudoFocus += new BelveDex.QUAVABEXFocusManager.dlgElementGotFocus(_Focusmanager_Element_GotPseudoFocus);
                this._Focusmanager.Element_MayBeChanged += new BelveDex.QUAVABEXFocusManager.dlgElementMayBeChanged(_Focusmanager_Element_MayBeChanged);
                this._Focusmanager.ElementGotFocus += new BelveDex.QUAVABEXFocusManager.dlgLostFocus(_Focusmanager_GotLostFocus);
                this._Focusmanager.UndoHandledOtherwise = true;
            }
        }

        private BelveDex.QUAVABEXFocusManager _Focusmanager;
        /// <summary>
        /// Guards that are set while GoToErsterfassung or GoToAltdatenUebernahme clear the tab. The
        /// focus changes they cause then return early from _Focusmanager_GotLostFocus instead of
        /// running the checks again.
        /// </summary>
        private bool _bInDoGoToErsterfassung = false;
        private bool _bInDoGoToAltdatenUebernahme = false;

        public bool InDoGoToErsterfassung
        {
            get { return _bInDoGoToErsterfassung; }
            set { _bInDoGoToErsterfassung = value; }
        }

        public bool InDoGoToAltdatenUebernahme
        {
            get { return _bInDoGoToAltdatenUebernahme; }
            set { _bInDoGoToAltdatenUebernahme = value; }
        }
        private bool _NoCheckErsterfassung = false;

        public bool NoCheckErsterfassung
        {
            get { return _NoCheckErsterfassung; }
            set { _NoCheckErsterfassung = value; }
        }

        public int CheckedBuchungsdatum { get; set; }
        /// <summary>
        /// Nesting counters rather than flags: any value above zero suppresses the focus checks.
        /// IsInDoCheck is raised and lowered in pairs inside _Focusmanager_GotLostFocus.
        /// </summary>
        public int IsInCleanUpBeleg { get; set; }
        public int IsInDoCheck { get; set; }

        /// <summary>
        /// Runs the document-level checks whenever the focus manager reports a focus change.
        /// bHandled comes back true when the tab was cleared or switched to initial entry or legacy
        /// import, and when a non-superuser picks the import. Only the real document type decides
        /// which checks run.
        /// </summary>
        void _Focusmanager_GotLostFocus(object sender, object newFocusedElement, out bool bHandled)
        {
            bHandled = false;

            if (this._bInDoGoToErsterfassung || this._bInDoGoToAltdatenUebernahme || this.IsInCleanUpBeleg > 0)
                return;

            if (IsInDoCheck > 0)
                return;

            try
            {
                // The increment sits inside try so that the finally block balances it on every
                // exit, including the early return below. Focus changes raised by ClearBeleg or by
                // the Focus calls in the GoTo methods therefore return at the IsInDoCheck test.
                this.IsInDoCheck++;

                //check der Jahressummen beim Verlassen des Datumsfeldes
                if (this.BelegArtEcht == BelegArt.ErsterfassungsBeleg || this.BelegArtEcht == BelegArt.LieferantenBeleg || this.BelegArtEcht == BelegArt.KundenBeleg || this.BelegArtEcht == BelegArt.EntsorgungsBeleg || this.BelegArtEcht == BelegArt.KorrekturBeleg)
                {
                    // If the check for an empty year fails, the tab is cleared and the focus
                    // change counts as handled.
                    if (CanShowCheckMeldung() && !DoCheckLeeresJahrKorrekt(this))
                    {
                        bHandled = true;
                        ClearBeleg(this);
                    }
                }

                //check der ersten Buchung
                if (this.BelegArtEcht == BelegArt.ErsterfassungsBeleg)
                {
                    // The prompt appears only when both booking counts are zero, meaning no
                    // booking exists yet, and only once, because the flag is set right after it.
                    if (CanShowCheckMeldung() && !_NoCheckErsterfassung && ViewAccess.GetBuchungsCount() == 0 && ViewAccess.GetBuchungsCountAll() == 0)
                    {
                        MessageBoxResult mbReturn = TMessageBox.ShowCustomButtons(
                            "Achtung!\r\n\r\nSie sind gerade im Begriff, als allererste Buchung eine Ersterfassung durchzuführen.\r\nSofern Sie zuvor den AIT Suchtmittelnachweis verwendet haben, besteht die Möglichkeit, die Altdaten und somit auch die Suchtmittelbestände in den JALVORA Suchtmittelnachweis zu importieren. Beachten Sie bitte, dass der Altdatenimport nach Durchführung anderer Buchungen nicht mehr möglich ist.\r\n\r\nMöchten Sie eine Altdatenübernahme durchführen oder mit der Ersterfassung fortfahren?",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, "_Altdatenübernahme", "_Fortfahren");

                        // Set whatever the answer is, so later focus changes in the same session
                        // do not ask again until the host resets NoCheckErsterfassung.
                        _NoCheckErsterfassung = true;

                        // Yes leads to the legacy-data import, which only a superuser may start;
                        // any other answer continues with the initial entry unchanged.
                        if (mbReturn == MessageBoxResult.Yes)
                        {
                            if (PermissionManager.GetPermissionSuperuser())
                            {
                                bHandled = GoToAltdatenUebernahme(bHandled);
                            }
                            else
                            {
                                TMessageBox.Show("Diese Funktion steht leider nur einem Superuser zur Verfügung! Bitte melden Sie sich mit einem Benutzer mit der Berechtigung \"Superuser\" an!", MessageBoxImage.Information);
                            }
                        }
                    }
                }
                else if (this.BelegArtEcht == BelegArt.LieferantenBeleg || this.BelegArtEcht == BelegArt.KundenBeleg || this.BelegArtEcht == BelegArt.EntsorgungsBeleg || this.BelegArtEcht == BelegArt.KorrekturBeleg)
                {
                    if (CanShowCheckMeldung() && !_NoCheckErsterfassung)
                    {
                        _NoCheckErsterfassung = true;
                        Boolean? bClickResult = new Boolean?(false);
                        DateTime dtBelegDatum;

                        // An unparsable date text is passed on as null, so the delegate decides
                        // without a date.
                        if (DateTime.TryParse(txtBelegDatum.Text, out dtBelegDatum))
                            bClickResult = DoCheckAltdatenuebernahmeEmpfohlen(dtBelegDatum, this);
                        else
                            bClickResult = DoCheckAltdatenuebernahmeEmpfohlen(null, this);

                        // The three-valued result decides the path: true switches to legacy import
                        // (superuser only), false switches to initial entry, and null leaves the
                        // focus change unhandled.
                        if (bClickResult == true)
                        {
                            if (PermissionManager.GetPermissionSuperuser())
                            {
                                bHandled = GoToAltdatenUebernahme(bHandled);
                            }
                            else
                            {
                                TMessageBox.Show("Diese Funktion steht leider nur einem Superuser zur Verfügung! Bitte melden Sie sich mit einem Benutzer mit der Berechtigung \"Superuser\" an!", MessageBoxImage.Information);
                                // Handled and return, so the focus change is not processed
                                // further; the finally block still lowers IsInDoCheck.
                                bHandled = true;
                                return;
                            }
                        }
                        else if (bClickResult == false)
                        {
                            bHandled = GoToErsterfassung(bHandled);
                        }
                        else
                        {
                            bHandled = false;
                        }

                    }
                }
            }
            finally
            {
                IsInDoCheck--;
            }
        }

        /// <summary>
        /// Prompts are allowed only while a new document has input and no escape sequence is in
        /// progress. An empty tab, an existing document or a pending Escape therefore suppresses
        /// every check.
        /// </summary>
        public bool CanShowCheckMeldung()
        {
            return StateIsCreating && !this.IsUIEmptyCheck() && Escape_EscapeCount ==0;
        }

        /// <summary>
        /// Sets the guard flag so that the focus move to the cancel button and the clearing do not
        /// re-enter the checks. The flag is reset in finally, and the method returns true unless
        /// the clearing delegate throws.
        /// </summary>
        private bool GoToErsterfassung(bool bHandled)
        {
            try
            {
                InDoGoToErsterfassung = true;
                bHandled = true;
                cmdBelegAbbrechen.Focus();
                ClearBelegGoToErsterfassung(this);
            }
            finally
            {
                InDoGoToErsterfassung = false;
            }
            return bHandled;
        }

        private bool GoToAltdatenUebernahme(bool bHandled)
        {
            try
            {
                InDoGoToAltdatenUebernahme = true;
                bHandled = true;
                cmdBelegAbbrechen.Focus();
                ClearBelegGoToAltdatenUebernahme(this);
            }
            finally
            {
                InDoGoToAltdatenUebernahme = false;
            }
            return bHandled;
        }

        /// <summary>
        /// These delegate types are filled in by the host; this class only decides when they are
        /// called. ClearBelegGoToAltdatenUebernahme and ClearBelegGoToErsterfassung run only
        /// through the GoTo methods, while the other three are called from the focus check.
        /// </summary>
        public delegate void dlgClearBelegGoToAltdatenUebernahme(Buchungsstatus currState);
        public delegate void dlgClearBelegClearBelegGoToErsterfassung(Buchungsstatus currState);
        public delegate void dlgClearBeleg(Buchungsstatus currState);
        public delegate bool? dlgDoCheckAltdatenuebernahmeEmpfohlen(DateTime? dtBelegDatum, Buchungsstatus currState);
        public delegate bool dlgDoCheckLeeresJahrKorrekt(Buchungsstatus currState);

        public dlgClearBelegGoToAltdatenUebernahme ClearBelegGoToAltdatenUebernahme { get; set; }
        public dlgClearBelegClearBelegGoToErsterfassung ClearBelegGoToErsterfassung { get; set; }
        public dlgClearBeleg ClearBeleg { get; set; }
        public dlgDoCheckAltdatenuebernahmeEmpfohlen DoCheckAltdatenuebernahmeEmpfohlen { get; set; }
        public dlgDoCheckLeeresJahrKorrekt DoCheckLeeresJahrKorrekt { get; set; }
        

        /// <summary>
        /// Any possible change of a field refreshes the editing and document indicators.
        /// </summary>
        void _Focusmanager_Element_MayBeChanged(object sender)
        {
            StateChanged();
        }

        /// <summary>
        /// wird True, wenn ein QUAVABEX.Pseudofocus aufgerufen wurde, während der escape gedrückt wurde
        /// </summary>
        public bool InEscapePressing { get; set; }
        /// <summary>
        /// Input that moves the pseudo-focus ends a running escape sequence, so the next Escape
        /// starts again at the undo step. Pseudo-focus raised during the Escape press itself is
        /// ignored.
        /// </summary>
        void _Focusmanager_Element_GotPseudoFocus(object sender)
        {
            if (!InEscapePressing)
                Escape_OtherInput(sender);

        }

        #endregion

        #region Active-Status

        public DateTime? LastInventurMeldung { get; set; }

        private BelegStatus _Status
        { get; set; }
        public bool IstDokuBeleg
        {
            get;
            private set;
        }
        public void SetIstDokuBeleg(bool bIstDokuBeleg = true)
        {
            IstDokuBeleg = bIstDokuBeleg;
            StateChanged();
        }

        /// <summary>
        /// For inventory and year-end documents, empty means no checked box, no remark and no
        /// attached document. Every other type is empty only when all header and position fields
        /// are at their defaults, no positions exist and no document or scan is attached.
        /// </summary>
        private bool IsUIEmpty()
        {
            if(this.BelegArt == BelegArt.Inventur || this.BelegArt == BelegArt.Jahresabschluss)
            {
                if (this.CheckBoxList.Any<System.Windows.Controls.CheckBox>(n => n.IsChecked == true))
                    return false;
                if (!String.IsNullOrWhiteSpace(this.txtBelegBemerkung.Text))
                {
                    // A year-end remark counts as empty while it still equals the text stored in
                    // the box's Tag.
                    if(this.BelegArt != BelegArt.Jahresabschluss || this.txtBelegBemerkung.Text != (string)txtBelegBemerkung.Tag)
                        return false;
                }
                if (this.lstDokumente != null && this.lstDokumente.Dokumente.Items.Count > 0)
                {
                    return false;
                }
                return true;
            }

            // A missing control counts as empty for its field. A quantity of "", "0" or any text
            // that parses to zero, such as "0.00", also counts as empty.
            if (
                (this.BelegPositionen == null || this.BelegPositionen.Count == 0) &&
                (this.txtBelegDatum == null || this.txtBelegDatum.GetFormattedDefaultValueWithoutExtension() == this.txtBelegDatum.GetFormattedTextWithoutExtension()) &&
                (this.cboLBBelegLieferant == null || this.cboLBBelegLieferant.IsValue_DefaultValue()) &&
                (this.cboKBBelegKunde == null || this.cboKBBelegKunde.IsValue_DefaultValue()) &&
                (this.txtLBBelegNummer == null || String.IsNullOrWhiteSpace(this.txtLBBelegNummer.Text)) &&
                (this.txtKBRezeptnummer == null || String.IsNullOrWhiteSpace(this.txtKBRezeptnummer.Text)) &&
                (this.txtKBSGVignettenummer == null || String.IsNullOrWhiteSpace(this.txtKBSGVignettenummer.Text)) &&

                (this.cboBelegReferenz == null || this.cboBelegReferenz.SelectedItem.GetObject<Beleg>() == null) &&
                (this.cboBelegSuchtmittel == null || this.cboBelegSuchtmittel.SelectedItem.GetObject<Suchtmittel>() == null) &&
                (this.cboBelegStaerke == null || this.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>() == null) &&
                (this.txtBelegMenge == null || this.txtBelegMenge.Text == null || this.txtBelegMenge.Text == "" || this.txtBelegMenge.Text == "0" || (Decimal.TryParse(this.txtBelegMenge.Text, out Decimal tmpDec) && tmpDec == Decimal.Zero)) &&
                (this.lstDokumente == null || (this.lstDokumente.Dokumente.Items.Count == 0 && (this.lstDokumente.Dokumente.ItemsSource == null || this.lstDokumente.Dokumente.ItemsSource.OfType<ScanDataAttached>().Count() == 0)))
            )
                return true;

            return false;
        }//Überprüft, ob irgendwo etwas eingetragen wurde. 
        /// <summary>
        /// Shows the editing marker while editing, while creating with input, or during an escape
        /// sequence, and shows the document marker for document-only receipts. Visibility is
        /// assigned only when it differs, which avoids needless layout changes.
        /// </summary>
        public void StateChanged()
        {      
            if (this.txtEditing != null)
            {
                bool EIN = this.StateIsEditing || this.StateIsCreating || Escape_EscapeCount > 0;
                if (this.txtEditing.Visibility != PermissionManagerUI.GetVB(EIN))
                    this.txtEditing.Visibility = PermissionManagerUI.GetVB(EIN);
            }
            if (this.txtDokuBeleg != null)
            {
                bool EIN = this.IstDokuBeleg;
                if (this.txtDokuBeleg.Visibility != PermissionManagerUI.GetVB(EIN))
                    this.txtDokuBeleg.Visibility = PermissionManagerUI.GetVB(EIN);
            }
        }

        /// <summary>
        /// Handler for autocomplete selection changes that refreshes the indicators and always
        /// returns false.
        /// </summary>
        public bool SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            StateChanged();
            return false;
        }

        /// <summary>
        /// Ist wahr, wenn das UI noch als leer angesehen wird (UI unverändert seit letztem Mal)
        /// UI ist dann leer, wenn nach letztem Belegzugriff keine Eingabe mehr vorgenommen wurde
        /// </summary>
        public bool StateIsEmpty
        {
            get
            {
                // Within CREATING, StateIsEmpty and StateIsCreating are complementary; both are
                // false in EDITING and VIEWING.
                if (this._Status == BelegStatus.CREATING && IsUIEmptyCheck())
                {
                    return true;
                }
                else
                    return false;
            }
        }
        public bool StateIsCreating
        {
            get
            {
                if (this._Status == BelegStatus.CREATING && !IsUIEmptyCheck())
                {
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Re-evaluates IsUIEmpty only while the cached value is true. Example: the user types a
        /// quantity, so this returns false; after the quantity is deleted it still returns false
        /// until ResetIsUIEmtpy is called.
        /// </summary>
        public bool IsUIEmptyCheck()
        {
            if (!_IsUIEmptyStore) return false;
            _IsUIEmptyStore = IsUIEmpty();
            return _IsUIEmptyStore;
        }
        /// <summary>
        /// Must be called after the tab has been cleared; otherwise StateIsCreating keeps reporting
        /// input and the checks and prompts stay active.
        /// </summary>
        public void ResetIsUIEmtpy()
        {
            _IsUIEmptyStore = true;
        }
        public bool StateIsEditing
        {
            get
            {
                return this._Status == BelegStatus.EDITING;
            }
        }
        public bool StateIsViewing
        {
            get
            {
                return this._Status == BelegStatus.VIEWING;
            }
        }

        private Beleg _CurrentBeleg;
        /// <summary>
        /// Setting null starts a new document (CREATING). A document without a signator opens for
        /// editing, and a signed one opens read-only (VIEWING). The document-receipt flag is taken
        /// over from the document in both cases.
        /// </summary>
        public Beleg CurrentBeleg
        {
            get { return _CurrentBeleg; }
            set
            {
                _CurrentBeleg = value;
                if (_CurrentBeleg == null)
                {
                    this._Status = BelegStatus.CREATING;
                    IstDokuBeleg = false;
                }
                else
                {
                    if (value.Signator == null)
                        this._Status = BelegStatus.EDITING;
                    else
                        this._Status = BelegStatus.VIEWING;
                    this.IstDokuBeleg = _CurrentBeleg.IstDokuBeleg;
                }
                this.StateChanged();
            }
        }

        private PositionsEintrag _CurrentlyEditedPositionsEintrag;
        /// <summary>
        /// Starting to edit a position on a viewed document switches it to EDITING; clearing the
        /// position later does not switch back to VIEWING.
        /// </summary>
        public PositionsEintrag CurrentlyEditedPositionsEintrag
        {
            get { return _CurrentlyEditedPositionsEintrag; }
            set
            {
                _CurrentlyEditedPositionsEintrag = value;
                if (this._Status == BelegStatus.VIEWING && value != null)
                { this._Status = BelegStatus.EDITING; }
                this.StateChanged();
            }
        }

        public void SetBelegStatusEditing()
        {
            this._Status = BelegStatus.EDITING;
            this.StateChanged();
        }
        public void SetBelegStatusViewing()
        {
            this._Status = BelegStatus.VIEWING;
            this.StateChanged();
        }


        #endregion

        public System.Windows.Controls.Button cmdPositionLeft { get; set; }
        public System.Windows.Controls.Button cmdPositionUp { get; set; }
        public System.Windows.Controls.Button cmdPositionDown { get; set; }
        public System.Windows.Controls.Button cmdPositionDel { get; set; }

        public System.Windows.Controls.Grid gridPositionsbearbeitung2 { get; set; }
        public System.Windows.Controls.Button cmdPositionLeft2 { get; set; }
        public System.Windows.Controls.Button cmdPositionUp2 { get; set; }
        public System.Windows.Controls.Button cmdPositionDown2 { get; set; }
        public System.Windows.Controls.Button cmdPositionDel2 { get; set; }
        public System.Windows.Controls.Label lblZaehlMenge { get; set; }
        public TTextBox txtZaehlMengeSG2 { get; set; }
        public System.Windows.Controls.Label lblStaerke { get; set; }

        #region Aktives Stornieren + Löschen

        public delegate void dlgCancelBeleg(Buchungsstatus currState);
        public dlgCancelBeleg CancelBeleg { get; set; }
        public dlgCancelBeleg ClearPosition { get; set; }


        /// <summary>
        /// Position in the escape sequence: 0 means none, 1 means a field was undone or input was
        /// marked for deletion, 2 means the position was cleared. Escape_OtherInput resets it to 0.
        /// </summary>
        public int Escape_EscapeCount
        {
            get
            {
                return _Escape_EscapeCount;
            }
        }
        private int _Escape_EscapeCount = 0;

        internal void Escape_OtherInput(object Source)
        {
            this._Escape_EscapeCount = 0;
            this.StateChanged();
        }

        /// <summary>
        /// Each Escape moves one step further: undo the focused field, then clear the position,
        /// then cancel the document. An empty new document or a signed one is cancelled at once.
        /// </summary>
        internal void Escape_EscapePressed(object Source)
        {
            //bei Korrekturbuchungen zwei Mal escape, um zurück zusetzen
            if (this.BelegArt == BelegArt.Inventur || this.BelegArt == BelegArt.Jahresabschluss)
            {
                // For inventory and year-end documents, count 1 jumps to 2, so the second Escape
                // cancels the document at once and skips the position-clearing step.
                if (_Escape_EscapeCount == 1)
                    _Escape_EscapeCount++;
            }

            // An empty new document is cancelled directly, but not in the middle of a sequence, so
            // stages 1 and 2 proceed normally.
            if (this.StateIsEmpty && _Escape_EscapeCount != 1 && _Escape_EscapeCount != 2)
            {
                this.CancelBeleg(this);
                this.StateChanged();
                return;
            }



            if (this.StateIsViewing)
            {
                this.CancelBeleg(this);
                this.StateChanged();
                return;
            }

            bool bUndone = false;
            // The first Escape tries to undo the focused control. If that succeeds, the count
            // becomes 1 and the method returns without refreshing the indicators.
            if (_Escape_EscapeCount == 0)
            {
                if (Source is IUndoable)
                {
                    bUndone = (Source as IUndoable).DoUndo();
                }
                else if (Source is TextBox)
                {
                    bUndone = (Source as TextBox).Undo();
                }
                if (bUndone)
                {
                    this._Escape_EscapeCount = 1;
                    return;
                }
            }
               
            // Nothing could be undone, so the first Escape only arms the next stage.
            if (this._Escape_EscapeCount == 0) // alles Eingegebene löschen
            {
                this._Escape_EscapeCount = 1;
            }
            else if (this._Escape_EscapeCount == 1) // Beleg (bei Korr: evtl. auch Kunde/Lieflogen) löschen  -> wenn Position eine Eingabe, dann Position
            {
                // A valid date is reformatted before the position is cleared, so the header keeps
                // a normalised date.
                if (this.txtBelegDatum != null && txtBelegDatum.IsValid)
                    this.txtBelegDatum.ValidateAndFormat();

                if (this.ClearPosition != null)
                {
                    this.ClearPosition(this);
                    cboBelegSuchtmittel.Focus();
                    // Opens the substance drop-down after clearing so that a new position can be
                    // chosen at once; the helper acts only when the box is a ComboBox.
                    this.AutoExpandComboBoxOnGotFocus(cboBelegSuchtmittel, new RoutedEventArgs());
                }

                this._Escape_EscapeCount++;
            }
            else if (this._Escape_EscapeCount == 2) // ganze Buchung löschen -> wenn Beleg eine Eingabe, dann Beleg
            {
                this.CancelBeleg(this);
                this._Escape_EscapeCount = 0;
            }
            else
            {
                this._Escape_EscapeCount = 0;
            }

            this.StateChanged();
        }

        /// <summary>
        /// Expands a ComboBox through its UI Automation expand/collapse pattern, but only when it
        /// has items and nothing is selected yet.
        /// </summary>
        private void AutoExpandComboBoxOnGotFocus(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (comboBox.Items.Count > 0 && comboBox.SelectedItem == null)
                {
                    IExpandCollapseProvider provider = (IExpandCollapseProvider)new ComboBoxAutomationPeer(comboBox).GetPattern(PatternInterface.ExpandCollapse);
                    provider.Expand();
                }
            }
        }

        #endregion

        #region Korrekturbuchung-Correction-Einschränkungen

        //Mit Kontext-Menü wird für Positionen korrigiert, ohne Kontext-Menü für Belege
        public bool KorrekturMitKontextMenue { get; set; }
        public RadioButton radLagerstandBuchungsdatum { get; set; }
        public RadioButton radLagerstandHeute { get; set; }
        public RadioButton radLagerstandBuchungsdatumNach { get; set; }
        public RadioButton radLagerstandHeuteNach { get; set; }
        public TextBlock lblBedeutung { get; set; }
        public TextBlock lblFarberklaerungGrau1 { get; set; }
        public TextBlock lblFarberklaerungGrau2 { get; set; }
        public StackPanel lblFarberklaerung { get; set; }
        #endregion

        #region ERP-Dokuaufnahme

        /// <summary>
        /// A document-only receipt is possible when the position list exists but is empty and at
        /// least one document is attached; null positions or a missing document list give false.
        /// </summary>
        public bool IsPossibleDokuBeleg()
        {
            return this.BelegPositionen != null
                && this.BelegPositionen.Count == 0
                && lstDokumente != null
                && lstDokumente.Dokumente != null
                && !(lstDokumente.Dokumente.Items.Count < 1);
        }

        public ColumnDefinition gridKorrBDokuBelegColumn1 { get; set; }

        /// <summary>
        /// A correction without a reference gets a zero-width column. Otherwise the column width is
        /// the title width plus 40, minus 338, and never below zero. Example: title 400 gives 400 +
        /// 20 + 15 + 5 - 338 = 102, while a title of 250 gives 0.
        /// </summary>
        internal void SetBelegTextDependentWidth(BelegArt baSelect)
        {
            if (this.gridKorrBDokuBelegColumn1 != null)
            {
                if (Beleg.IsNotKorrBelegMitReferenz((int)baSelect))
                {
                    this.gridKorrBDokuBelegColumn1.Width = new GridLength(0);
                }
                else
                {
                    // Forces layout so that ActualWidth reflects the current title text before it
                    // is used.
                    this.txtBelegText.UpdateLayout();
                    this.gridKorrBDokuBelegColumn1.Width = new GridLength(Math.Max(0, this.txtBelegText.ActualWidth + 20 + 15 + 5 - 338));
                }
            }

        }

        public Canvas cnvKorrBTitle { get; set; }
        public int SelectedTack { get; internal set; }
        public int SelectedTick { get; internal set; }

        #endregion

        #region Öffnen bestehende Belege für Korrektur

        /// <summary>
        /// Returns the positions that have a strength entry. A null position list yields a new
        /// empty list, so callers never receive null.
        /// </summary>
        internal List<PositionsEintrag> GetPosMitSS()
        {
            if (this.BelegPositionen == null)
                return new List<PositionsEintrag>();

            return this.BelegPositionen.Where(n => (n.Position != null && n.Position.StaerkeStueck != null)).ToList();
        }

        /// <summary>
        /// Same filter as GetPosMitSS, applied to the original document's positions, with the same
        /// empty result on null.
        /// </summary>
        internal List<PositionsEintrag> GetOrigPosMitSS()
        {
            if (this.BelegPositionenOriginal == null)
                return new List<PositionsEintrag>();

            return this.BelegPositionenOriginal.Where(n => (n.Position != null && n.Position.StaerkeStueck != null)).ToList();
        }
        #endregion

        #region Neues Backup im Rahmen von Aufgabe JALVORA#1021

        public List<System.Windows.FrameworkElement> GotFocusSelectAllList = new List<System.Windows.FrameworkElement>();

        /// <summary>
        /// These temporary strings start as empty strings, not null, so comparisons and
        /// concatenations need no null check.
        /// </summary>
        public String TempLagerstandChangeset = "";

        public String TempSMChangeset = "";

        public String TempBBOId = "";

        public List<Suchtmittel> TempLagerstandListe;
        /// <summary>
        /// Starts at DateTime.MinValue, because new DateTime() is the default date.
        /// </summary>
        public DateTime TempLagerstandStichtag = new DateTime();

        /// <summary>
        /// Three-valued and starts null, so a deliberate true or false can be told apart from never
        /// set.
        /// </summary>
        public Nullable<Boolean> DeaktivierteAnzeigen = null;


        #endregion
    }
}
