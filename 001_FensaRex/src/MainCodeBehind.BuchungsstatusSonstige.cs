/*
 * Builds one Buchungsstatus per booking kind (Korrekturbeleg, Ersterfassung, Inventur,
 * Jahresabschluss, Abschluss aufheben, Benutzer) and resets the interface after a login. Each Init
 * method fills a new Buchungsstatus with controls taken from _m, sets null for parts that kind
 * lacks, and stores the object in its own field on _m. Each object also gets delegates from this
 * class or from _m, which it can call back later. ResetUIAfterLogin reads those stored fields. It
 * clears list views, journal state, positions, dates and Belege, then selects default tabs and
 * ribbon buttons based on permissions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelveDex.PflegeControls;
using DraleRia;
using DAL;

namespace FensaRex
{
    public partial class MainCodeBehind
    {
        #region initialize Buchungsstatus
        /// <summary>
        /// Of the kinds set up in this class, Korrekturbeleg has the most wiring. It gets a
        /// reference combo, two position-editing grids with their own button sets, Lagerstand
        /// before/after views, and views for the original and resulting positions.
        /// </summary>
        private void InitBuchungsstatusKorrekturbeleg()
        {
            // Name, BelegArt and BelegArtEcht are set together, and both BelegArt values are the
            // same here, as in every Init method in this class.
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Korrekturbeleg";
            bs.BelegArt = BelegArt.KorrekturBeleg;
            bs.BelegArtEcht = BelegArt.KorrekturBeleg;
            bs.RibbonRadioButton = _m.rrbKorrekturbeleg;
            bs.RibbonTab = _m.rtSonderbuchungen;
            bs.TTabItem = _m.tiKorrekturBeleg;
            bs.Grid = _m.GridKorrB;
            bs.TabItemMain = _m.tiSonderbuchungen;
            // The SelectFirst method of this class is handed over as a delegate, so the
            // Buchungsstatus can trigger the delayed focus restore itself.
            bs.SelectFirstField = SelectFirst;

            bs.CurrentBeleg = null;
            bs.cboBelegReferenz = _m.acbKorrBBelegReferenz;
            // Each run of this method adds one more subscription of bs.SelectionChanged to this
            // combo. Calling it twice would make the handler fire twice per change.
            bs.cboBelegReferenz.SelectionChanged += bs.SelectionChanged;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = _m.txtKorrBDatum;
            bs.txtBelegText = _m.tbKorrBelegText;
            bs.txtEditing = _m.tbKorrBEditing;
            bs.gridKorrBDokuBelegColumn1 = _m.gridKorrBDokuBelegColumn1;
            bs.cnvKorrBTitle = _m.cnvKorrBTitle;
            bs.txtDokuBeleg = _m.tbKorrBDoku;
            bs.txtBelegBemerkung = _m.txtKorrBBemerkung;
            bs.txtBelegMenge = _m.txtKorrBBelegMenge;
            bs.txtTablettenZahl = _m.txtKorrBTablettenZahl;
            bs.cboBelegStaerke = _m.acbKorrBStaerke;
            bs.cboBelegSuchtmittel = _m.acbKorrBSuchtmittel;
            // The same bs.SelectionChanged handler serves both the reference combo and the
            // Suchtmittel combo. It cannot rely on the sender being a particular one of them.
            bs.cboBelegSuchtmittel.SelectionChanged += bs.SelectionChanged;
            bs.panStueckAngabe = _m.panKorrBStueckAngabe;

            bs.colAnbruch = _m.colKorrBAnbruch;
            bs.colAnbruchSpace = _m.colKorrBAnbruchSpace;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = _m.gridKorrBPositionen;
            bs.cmdPositionUp = _m.cmdKorrBPositionUp;
            bs.cmdPositionDown = _m.cmdKorrBPositionDown;
            bs.cmdPositionLeft = _m.cmdKorrBPositionLeft;
            bs.cmdPositionDel = _m.cmdKorrBPositionDel;

            //Positiosbearbeitung 2
            bs.gridPositionsbearbeitung2 = _m.gridKorrB2Positionen;
            bs.cmdPositionUp2 = _m.cmdKorrB2PositionUp;
            bs.cmdPositionDown2 = _m.cmdKorrB2PositionDown;
            bs.cmdPositionLeft2 = _m.cmdKorrB2PositionLeft;
            bs.cmdPositionDel2 = _m.cmdKorrB2PositionDel;

            // Fresh, empty lists are created, so a new Korrekturbeleg starts with no positions, no
            // original positions and no resulting Lagerstand entries.
            bs.BelegPositionen = new TList<PositionsEintrag>();
            bs.BelegPositionenOriginal = new TList<PositionsEintrag>();
            bs.BelegPositionenResultierend = new TList<LagerstandInfo>();
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = _m.lvKorrBPositionenMitReferenz;
            // ItemsSource receives the very list object held in bs.BelegPositionen, so adding to
            // or removing from that list changes what this view shows.
            _m.lvKorrBPositionenMitReferenz.ItemsSource = bs.BelegPositionen;

            bs.lvBelegPositionenOhneRef = _m.lvKorrB2PositionenOhneReferenz;
            // The view without reference gets the same list instance as the view with reference.
            // Both views therefore always show identical positions.
            _m.lvKorrB2PositionenOhneReferenz.ItemsSource = bs.BelegPositionen;

            bs.lvBelegPositionenLagerstandVorher = _m.lvKorrB2LagerstandVorher;
            bs.lvBelegPositionenLagerstandNachher = _m.lvKorrB2Lagerstand;

            bs.lvBelegPositionenOriginalBeleg = _m.lvKorrBOriginalPositionen;
            // The original-positions view is bound to BelegPositionenOriginal, which was created
            // empty above.
            bs.lvBelegPositionenOriginalBeleg.ItemsSource = bs.BelegPositionenOriginal;
            bs.lvBelegPositionenResultierenderBeleg = _m.lvKorrBResultierendePositionen;

            bs.radLagerstandBuchungsdatum = _m.radKorrB2LagerstandBuchungsdatumVor;
            bs.radLagerstandBuchungsdatumNach = _m.radKorrB2LagerstandBuchungsdatumNach;
            bs.radLagerstandHeute = _m.radKorrB2LagerstandHeuteVor;
            bs.radLagerstandHeuteNach = _m.radKorrB2LagerstandHeuteNach;

            bs.lblBedeutung = _m.lblKorrBBedeutung;
            bs.lblFarberklaerung = _m.lblKorrBFarberklaerung;
            bs.lblFarberklaerungGrau1 = _m.lblKorrBFarberklaerungGrau1;
            bs.lblFarberklaerungGrau2 = _m.lblKorrBFarberklaerungGrau2;
            bs.stpLVInfoLagerstand = _m.stpKorrB2LVInfoLagerstand;
            bs.throbberLagerstandInfoVorher = _m.throbberKorrB2LagerstandInfoVorher;
            bs.throbberLagerstandInfo = _m.throbberKorrB2LagerstandInfo;

            bs.lstDokumente = _m.pvLBKorrB;
            bs.docBelegViewer = _m.dvKorrBBeleg;
            bs.cmdPositionOK = _m.btnKorrBPosOK;
            bs.cmdBelegOK = _m.btnKorrBBlgOK;
            bs.cmdBelegAbbrechen = _m.btnKorrBBlgAbbr;
            bs.cmdSignaturTemporaerAufheben = _m.btnKorrBSignaturTemporaerAufheben;

            // Two delegates come from _m and two from this class. ClearBeleg is bound to
            // _m.CleanUpBeleg, which the two ClearBelegGoTo methods also call first.
            bs.DoCheckAltdatenuebernahmeEmpfohlen = _m.DoCheckAltdatenuebernahmeEmpfohlen;
            bs.ClearBelegGoToAltdatenUebernahme = ClearBelegGoToAltdatenUebernahme;
            bs.ClearBelegGoToErsterfassung = ClearBelegGoToErsterfassung;
            bs.DoCheckLeeresJahrKorrekt = _m.CheckEmptyJahrKorrekt;
            bs.ClearBeleg = _m.CleanUpBeleg;

            // The finished state is stored on _m. ResetUIAfterLogin later passes
            // _m._BuchungsstatusKorrB to ClearPosition and ClearBeleg.
            _m._BuchungsstatusKorrB = bs;

            // Registers the quantity box in GotFocusSelectAllList, the same way the Ersterfassung
            // quantity box is registered.
            bs.GotFocusSelectAllList.Add(_m.txtKorrBBelegMenge);
        }

        /// <summary>
        /// Ersterfassung has one position grid and one position list view. It has no reference
        /// combo, Stück panel or Anbruch columns, and no original-positions list, so only
        /// lvEEPositionen receives an ItemsSource.
        /// </summary>
        private void InitBuchungsstatusErsterfassungsBeleg()
        {
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Ersterfassung";
            bs.BelegArt = BelegArt.ErsterfassungsBeleg;
            bs.BelegArtEcht = BelegArt.ErsterfassungsBeleg;
            bs.RibbonRadioButton = _m.rrbErsterfassung;
            bs.RibbonTab = _m.rtSonderbuchungen;
            bs.TTabItem = _m.tiErsterfassung;
            bs.Grid = _m.GridEE;
            bs.TabItemMain = _m.tiSonderbuchungen;
            bs.SelectFirstField = SelectFirst;

            bs.CurrentBeleg = null;
            // With cboBelegReferenz null, only the Suchtmittel combo is subscribed to
            // SelectionChanged for this kind.
            bs.cboBelegReferenz = null;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = _m.txtEEDatum;
            bs.txtBelegText = _m.tbErsterfassungsBelegText;
            bs.txtEditing = _m.tbEEEditing;
            bs.txtDokuBeleg = _m.tbEEDoku;
            bs.txtBelegBemerkung = _m.txtEEBemerkung;
            bs.txtBelegMenge = _m.txtEEMenge;
            bs.cboBelegStaerke = _m.acbEEStaerke;
            bs.cboBelegSuchtmittel = _m.acbEESuchtmittel;
            // Requires _m.acbEESuchtmittel to be non-null when this runs; otherwise the += throws
            // a NullReferenceException.
            bs.cboBelegSuchtmittel.SelectionChanged += bs.SelectionChanged;
            bs.panStueckAngabe = null;
            bs.colAnbruch = null;
            bs.colAnbruchSpace = null;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = _m.gridEEPositionen;
            bs.cmdPositionUp = _m.cmdEEPositionUp;
            bs.cmdPositionDown = _m.cmdEEPositionDown;
            bs.cmdPositionLeft = _m.cmdEEPositionLeft;
            bs.cmdPositionDel = _m.cmdEEPositionDel;

            bs.BelegPositionen = new TList<PositionsEintrag>();
            // BelegPositionenOriginal stays null here, unlike Korrekturbeleg, and no
            // original-positions view is wired.
            bs.BelegPositionenOriginal = null;
            bs.BelegPositionenResultierend = new TList<LagerstandInfo>();
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = _m.lvEEPositionen;
            _m.lvEEPositionen.ItemsSource = bs.BelegPositionen;
            bs.lvBelegPositionenLagerstandVorher = null;
            bs.lvBelegPositionenLagerstandNachher = null;
            bs.lvBelegPositionenOriginalBeleg = null;
            bs.lvBelegPositionenResultierenderBeleg = null;

            bs.lblBedeutung = _m.lblEEBedeutung;
            bs.lblFarberklaerung = _m.lblEEFarberklaerung;
            bs.lblFarberklaerungGrau1 = _m.lblEEFarberklaerungGrau1;
            bs.lblFarberklaerungGrau2 = _m.lblEEFarberklaerungGrau2;
            bs.stpLVInfoLagerstand = null;
            bs.throbberLagerstandInfoVorher = null;
            bs.throbberLagerstandInfo = null;

            bs.lstDokumente = _m.pvLBEE;
            bs.docBelegViewer = _m.dvErsterfassungsBeleg;
            bs.cmdPositionOK = _m.btnEEPosOK;
            bs.cmdBelegOK = _m.btnEEBlgOK;
            bs.cmdBelegAbbrechen = _m.btnEEBlgAbbr;
            bs.cmdSignaturTemporaerAufheben = _m.btnEESignaturTemporaerAufheben;

            bs.DoCheckAltdatenuebernahmeEmpfohlen = _m.DoCheckAltdatenuebernahmeEmpfohlen;
            bs.ClearBelegGoToAltdatenUebernahme = ClearBelegGoToAltdatenUebernahme;
            bs.ClearBelegGoToErsterfassung = ClearBelegGoToErsterfassung;
            bs.DoCheckLeeresJahrKorrekt = _m.CheckEmptyJahrKorrekt;
            bs.ClearBeleg = _m.CleanUpBeleg;

            // Stored on _m. ResetUIAfterLogin clears its positions and Beleg through this field.
            _m._BuchungsstatusEE = bs;

            bs.GotFocusSelectAllList.Add(_m.txtEEMenge);
        }

        /// <summary>
        /// Cleans up the given state through _m.CleanUpBeleg, then selects tiSystem and then
        /// tiAltdatenuebernahme. The cleanup therefore happens before the tabs change.
        /// </summary>
        void ClearBelegGoToAltdatenUebernahme(Buchungsstatus currState)
        {
            _m.CleanUpBeleg(currState);
            _m.tiSystem.IsSelected = true;
            _m.tiAltdatenuebernahme.IsSelected = true;
        }
        /// <summary>
        /// Selects tiSonderbuchungen and then tiErsterfassung. These are exactly the TabItemMain
        /// and TTabItem given to the Ersterfassung state above, so this lands on that state's tab.
        /// </summary>
        void ClearBelegGoToErsterfassung(Buchungsstatus currState)
        {
            _m.CleanUpBeleg(currState);
            _m.tiSonderbuchungen.IsSelected = true;
            _m.tiErsterfassung.IsSelected = true;
        }

        /// <summary>
        /// Does nothing when bs or its Focusmanager is null. Abschluss aufheben and Benutzer are
        /// never given this delegate.
        /// </summary>
        void SelectFirst(Buchungsstatus bs)
        {
            if (bs != null && bs.Focusmanager != null)
            {
                // Each call starts its own new thread. That thread only waits and then hands the
                // focus work back to _m.Dispatcher.
                System.Threading.Thread t = new System.Threading.Thread(delegate()
                {
                    // The focus callback is queued no earlier than 250 ms after the call. Work the
                    // UI thread is doing at that point, such as finishing a tab change, completes
                    // first.
                    System.Threading.Thread.Sleep(250);
                    // Invoke blocks the worker thread until the UI thread has run the delegate.
                    // Focusmanager is touched only on the dispatcher thread.
                    _m.Dispatcher.Invoke(new Action(
                        delegate()
                        {
                            // First tries to restore the last focused control. Only if
                            // TrySelectLastFocused returns false does it fall back to
                            // SelectFirst(false, null).
                            if (!bs.Focusmanager.TrySelectLastFocused())
                                bs.Focusmanager.SelectFirst(false, null);
                        }
                    ));
                }
                );
                t.Start();
            }
        }

        /// <summary>
        /// Inventur has no position editing at all. Its only editable parts are the editing and
        /// Bemerkung text boxes and one checkbox. Its document list and viewer are still wired.
        /// </summary>
        private void InitBuchungsstatusInventur()
        {
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Inventur";
            bs.BelegArt = BelegArt.Inventur;
            bs.BelegArtEcht = BelegArt.Inventur;
            bs.RibbonRadioButton = _m.rrbInventur;
            bs.RibbonTab = _m.rtAbschluss;
            bs.TTabItem = _m.tiInventur;
            bs.TabItemMain = _m.tiAbschluss;
            bs.SelectFirstField = SelectFirst;

            bs.CurrentBeleg = null;
            bs.cboBelegReferenz = null;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = null;
            bs.txtEditing = _m.tbInvEditing;
            bs.txtBelegBemerkung = _m.txtIBemerkung;
            bs.txtBelegMenge = null;
            bs.cboBelegStaerke = null;
            bs.cboBelegSuchtmittel = null;
            bs.panStueckAngabe = null;
            bs.colAnbruch = null;
            bs.colAnbruchSpace = null;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = null;
            bs.cmdPositionUp = null;
            bs.cmdPositionDown = null;
            bs.cmdPositionLeft = null;
            bs.cmdPositionDel = null;

            bs.BelegPositionen = null;
            bs.BelegPositionenOriginal = null;
            bs.BelegPositionenResultierend = null;
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = null;
            bs.lvBelegPositionenLagerstandVorher = null;
            bs.lvBelegPositionenLagerstandNachher = null;
            bs.lvBelegPositionenOriginalBeleg = null;
            bs.lvBelegPositionenResultierenderBeleg = null;
            bs.stpLVInfoLagerstand = null;
            bs.throbberLagerstandInfoVorher = null;
            bs.throbberLagerstandInfo = null;

            bs.lstDokumente = _m.pvLBI;
            bs.docBelegViewer = _m.dvInventur;
            // The position-OK, Beleg-OK, cancel and signature buttons are all null for Inventur.
            bs.cmdPositionOK = null;
            bs.cmdBelegOK = null;
            bs.cmdBelegAbbrechen = null;
            bs.cmdSignaturTemporaerAufheben = null;

            // CheckBoxList holds one checkbox for Inventur. Jahresabschluss gets eight.
            bs.CheckBoxList.Add(_m.chkIBestandslisteGeprueft);

            _m._BuchungsstatusInv = bs;
        }

        /// <summary>
        /// Jahresabschluss has the same layout as Inventur: no positions, a Bemerkung box, a
        /// document list and viewer, and a set of checkboxes.
        /// </summary>
        private void InitBuchungsstatusAbschluss()
        {
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Abschluss";
            bs.BelegArt = BelegArt.Jahresabschluss;
            bs.BelegArtEcht = BelegArt.Jahresabschluss;
            bs.RibbonRadioButton = _m.rrbJahresAbschluss;
            bs.RibbonTab = _m.rtAbschluss;
            bs.TTabItem = _m.tiJahresAbschluss;
            bs.TabItemMain = _m.tiAbschluss;
            bs.SelectFirstField = SelectFirst;

            bs.CurrentBeleg = null;
            bs.cboBelegReferenz = null;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = null;
            bs.txtEditing = _m.tbJAEditing;
            bs.txtBelegBemerkung = _m.txtJABemerkung;
            bs.txtBelegMenge = null;
            bs.cboBelegStaerke = null;
            bs.cboBelegSuchtmittel = null;
            bs.panStueckAngabe = null;
            bs.colAnbruch = null;
            bs.colAnbruchSpace = null;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = null;
            bs.cmdPositionUp = null;
            bs.cmdPositionDown = null;
            bs.cmdPositionLeft = null;
            bs.cmdPositionDel = null;

            bs.BelegPositionen = null;
            bs.BelegPositionenOriginal = null;
            bs.BelegPositionenResultierend = null;
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = null;
            bs.lvBelegPositionenLagerstandVorher = null;
            bs.lvBelegPositionenLagerstandNachher = null;
            bs.lvBelegPositionenOriginalBeleg = null;
            bs.lvBelegPositionenResultierenderBeleg = null;
            bs.stpLVInfoLagerstand = null;
            bs.throbberLagerstandInfoVorher = null;
            bs.throbberLagerstandInfo = null;

            bs.lstDokumente = _m.pvLBJA;
            bs.docBelegViewer = _m.dvAbschluss;
            bs.cmdPositionOK = null;
            bs.cmdBelegOK = null;
            bs.cmdBelegAbbrechen = null;
            bs.cmdSignaturTemporaerAufheben = null;

            // Eight checkboxes are added to CheckBoxList in this order.
            bs.CheckBoxList.Add(_m.chkJABestandsliste);
            bs.CheckBoxList.Add(_m.chkJABestandslisteGeprueft);
            bs.CheckBoxList.Add(_m.chkJADeckblatt);
            bs.CheckBoxList.Add(_m.chkJAJournal);
            bs.CheckBoxList.Add(_m.chkJAKundenkonten);
            bs.CheckBoxList.Add(_m.chkJALieferantenkonten);
            bs.CheckBoxList.Add(_m.chkJASM2);
            bs.CheckBoxList.Add(_m.chkJASuchtmittelKonten);

            _m._BuchungsstatusJA = bs;
        }

        /// <summary>
        /// Abschluss aufheben uses a PSEUDO BelegArt. Apart from its ribbon and tab items, only the
        /// document list and viewer are wired. The other controls set in this method are set to
        /// null, and no SelectFirstField delegate is given.
        /// </summary>
        private void InitBuchungsstatusAbschlussAufheben()
        {
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Abschluss aufheben";
            bs.BelegArt = BelegArt.PSEUDO_AbschlussAufheben;
            bs.BelegArtEcht = BelegArt.PSEUDO_AbschlussAufheben;
            bs.RibbonRadioButton = _m.rrbAbschlussAufheben;
            bs.RibbonTab = _m.rtAbschluss;
            bs.TTabItem = _m.tiAbschlussverwaltung;
            bs.TabItemMain = _m.tiAbschluss;

            bs.CurrentBeleg = null;
            bs.cboBelegReferenz = null;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = null;
            bs.txtBelegBemerkung = null;
            bs.txtBelegMenge = null;
            bs.cboBelegStaerke = null;
            bs.cboBelegSuchtmittel = null;
            bs.panStueckAngabe = null;
            bs.colAnbruch = null;
            bs.colAnbruchSpace = null;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = null;
            bs.cmdPositionUp = null;
            bs.cmdPositionDown = null;
            bs.cmdPositionLeft = null;
            bs.cmdPositionDel = null;

            bs.BelegPositionen = null;
            bs.BelegPositionenOriginal = null;
            bs.BelegPositionenResultierend = null;
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = null;
            bs.lvBelegPositionenLagerstandVorher = null;
            bs.lvBelegPositionenLagerstandNachher = null;
            bs.lvBelegPositionenOriginalBeleg = null;
            bs.lvBelegPositionenResultierenderBeleg = null;
            bs.stpLVInfoLagerstand = null;
            bs.throbberLagerstandInfoVorher = null;
            bs.throbberLagerstandInfo = null;

            bs.lstDokumente = _m.pvLBAA;
            bs.docBelegViewer = _m.dvAbschlussAufheben;
            bs.cmdPositionOK = null;
            bs.cmdBelegOK = null;
            bs.cmdBelegAbbrechen = null;
            bs.cmdSignaturTemporaerAufheben = null;

            _m._BuchungsstatusAA = bs;
        }

        /// <summary>
        /// Benutzer is another PSEUDO state. TTabItem and TabItemMain both point to tiBenutzer, and
        /// only the document list and viewer are wired among its controls.
        /// </summary>
        private void InitBuchungsstatusBenutzer()
        {
            Buchungsstatus bs = new Buchungsstatus();
            bs.Name = "Benutzer";
            bs.BelegArt = BelegArt.PSEUDO_Benutzer;
            bs.BelegArtEcht = BelegArt.PSEUDO_Benutzer;
            bs.RibbonRadioButton = _m.rrbBenutzer;
            bs.RibbonTab = _m.rtStammdaten;
            bs.TTabItem = _m.tiBenutzer;
            bs.TabItemMain = _m.tiBenutzer;

            bs.CurrentBeleg = null;
            bs.cboBelegReferenz = null;
            bs.VorbelegDatum = null;
            bs.txtBelegDatum = null;
            bs.txtBelegBemerkung = null;
            bs.txtBelegMenge = null;
            bs.cboBelegStaerke = null;
            bs.cboBelegSuchtmittel = null;
            bs.panStueckAngabe = null;
            bs.colAnbruch = null;
            bs.colAnbruchSpace = null;

            //Positiosbearbeitung
            bs.gridPositionsbearbeitung = null;
            bs.cmdPositionUp = null;
            bs.cmdPositionDown = null;
            bs.cmdPositionLeft = null;
            bs.cmdPositionDel = null;

            bs.BelegPositionen = null;
            bs.BelegPositionenOriginal = null;
            bs.BelegPositionenResultierend = null;
            bs.CurrentlyEditedPositionsEintrag = null;
            bs.lvBelegPositionen = null;
            bs.lvBelegPositionenLagerstandVorher = null;
            bs.lvBelegPositionenLagerstandNachher = null;
            bs.lvBelegPositionenOriginalBeleg = null;
            bs.lvBelegPositionenResultierenderBeleg = null;
            bs.stpLVInfoLagerstand = null;
            bs.throbberLagerstandInfoVorher = null;
            bs.throbberLagerstandInfo = null;

            bs.lstDokumente = _m.pvLBBenutzer;
            bs.docBelegViewer = _m.dvBenutzer;
            bs.cmdPositionOK = null;
            bs.cmdBelegOK = null;
            bs.cmdBelegAbbrechen = null;
            bs.cmdSignaturTemporaerAufheben = null;

            _m._BuchungsstatusBenutzer = bs;
        }

        #endregion


        /// <summary>
        /// Called after a login. It returns the journal, protocol, position lists, standard dates,
        /// supplier default, Belege, filter list boxes and tab selections to their starting state
        /// for the logged-in user.
        /// </summary>
        internal void ResetUIAfterLogin()
        {
            _m.SetJournalRibbonIsEnabledStates();

            // The protocol view is unbound and its grouping, filter and columns reset. Both
            // SetFilterString("") and ClearFilterString are called, in that order.
            _m.lvProtokoll.ItemsSource = null;
            _m.lvProtokoll.ClearGroup();
            _m.lvProtokoll.SetFilterString("");
            _m.lvProtokoll.ClearFilterString();
            _m.lvProtokoll.ResetColumnsToDefaults();

            _m.lvJournal.ItemsSource = null;
            _m.lvJournal.ClearGroup();
            _m.lvJournal.SetFilterString("");
            _m.lvJournal.ClearFilterString();
            _m.lvJournal.ResetColumnsToDefaults();
            // The click handler is invoked directly with null sender and args. It must not use
            // either of them.
            _m.rbJournalSignaturAlle_Click(null, null);
            // The journal year and status fields are reset before LoadJournalListView, which then
            // loads the year returned by GetJahrOrNowInt.
            _m._JournalJahrCS = "";
            _m._JournalStatusUpdateCS = 0;
            _m._JournalJahr = 0;
            _m.LoadJournalListView(UIBindingHelper.Current.GetJahrOrNowInt());

            // Column layouts are reset for the position and Lagerstand views of the LB, KB, EB, EE
            // and Korrekturbeleg screens.
            _m.lvEBLagerstand.ResetColumnsToDefaults();
            _m.lvEBPositionen.ResetColumnsToDefaults();
            _m.lvEEPositionen.ResetColumnsToDefaults();
            _m.lvKBLagerstand.ResetColumnsToDefaults();
            _m.lvKBPositionen.ResetColumnsToDefaults();
            _m.lvKorrB2Lagerstand.ResetColumnsToDefaults();
            _m.lvKorrB2LagerstandVorher.ResetColumnsToDefaults();
            _m.lvKorrB2PositionenOhneReferenz.ResetColumnsToDefaults();
            _m.lvKorrBOriginalPositionen.ResetColumnsToDefaults();
            _m.lvKorrBPositionenMitReferenz.ResetColumnsToDefaults();
            _m.lvKorrBResultierendePositionen.ResetColumnsToDefaults();
            _m.lvLBLagerstand.ResetColumnsToDefaults();
            _m.lvLBPositionen.ResetColumnsToDefaults();

            // ClearPosition runs only for the five states that edit positions. AA, JA, Inv and
            // Benutzer have null position lists.
            _m.ClearPosition(_m._BuchungsstatusLB);
            _m.ClearPosition(_m._BuchungsstatusKB);
            _m.ClearPosition(_m._BuchungsstatusEB);
            _m.ClearPosition(_m._BuchungsstatusEE);
            _m.ClearPosition(_m._BuchungsstatusKorrB);

            // The standard date is reset and SelectJahr(-1) runs before the loop. Each state then
            // has VorbelegDatum cleared before SetStandardBelegDatum recomputes it.
            _m.ResetStandardDatum();
            _m.SelectJahr(-1);
            foreach (Buchungsstatus bs in _m._BuchungsstatusInfo.lstBuchungsstatus)
            {
                bs.VorbelegDatum = null;
                _m.SetStandardBelegDatum(bs);
            }

            
            // _VorbelegLieferant is cleared first, so SetStandardLieferant sets the default
            // supplier with no earlier preset.
            _m._VorbelegLieferant = null;
            _m.SetStandardLieferant();

            _m.SetLagerstandsanzeige();

            _m.SetStandardBelegDatumDefaults();

            // ClearBeleg with true runs for eight states. The Benutzer state is not included.
            _m.ClearBeleg(_m._BuchungsstatusLB, true);
            _m.ClearBeleg(_m._BuchungsstatusKB, true);
            _m.ClearBeleg(_m._BuchungsstatusEB, true);
            _m.ClearBeleg(_m._BuchungsstatusEE, true);
            _m.ClearBeleg(_m._BuchungsstatusKorrB, true);
            _m.ClearBeleg(_m._BuchungsstatusAA, true);
            _m.ClearBeleg(_m._BuchungsstatusJA, true);
            _m.ClearBeleg(_m._BuchungsstatusInv, true);

            // The four list boxes go through three passes in order: reset checkboxes, clear the
            // search box, then reapply the filter.
            _m.listBoxSuchtmittel.ResetAllCheckBoxes();
            _m.listBoxLieferanten.ResetAllCheckBoxes();
            _m.listBoxKunden.ResetAllCheckBoxes();
            _m.listBoxBenutzer.ResetAllCheckBoxes();

            _m.listBoxSuchtmittel.ClearSearchBox();
            _m.listBoxLieferanten.ClearSearchBox();
            _m.listBoxKunden.ClearSearchBox();
            _m.listBoxBenutzer.ClearSearchBox();

            _m.listBoxSuchtmittel.SetFilter();
            _m.listBoxLieferanten.SetFilter();
            _m.listBoxKunden.SetFilter();
            _m.listBoxBenutzer.SetFilter();

            // Where several of these tab items share a TabControl, the one selected later stays
            // selected. tiJournal, selected at the end, therefore wins within its control.
            _m.tiListenBestandsliste.IsSelected = true;
            // The Checked handler is called directly with nulls before IsChecked is set, so the
            // Bestandsliste setup runs even if the button was already checked.
            _m.rrbBestandsliste_Checked(null, null);
            _m.rrbBestandsliste.IsChecked = true;
            _m.Set_GridRezeptkontrolleHelper_Visibility();

            _m.tiLieferantenBeleg.IsSelected = true;
            _m.rrbLieferantenBeleg.IsChecked = true;//Default Tab nach Login = Lieferantenbeleg

            _m.tiSuchtmittel.IsSelected = true;
            _m.rrbSuchtmittel.IsChecked = true;//Default Tab nach Login = Suchtmittelverwaltung

            // Inventur permission takes precedence over Jahresabschluss. With neither permission,
            // this branch changes nothing. The Jahresabschluss branch selects tiAbschluss, not
            // tiJahresAbschluss.
            if (BLL.PermissionManager.GetPermissionInventur())
            {
                _m.tiInventur.IsSelected = true;
                _m.rrbInventur.IsChecked = true;
            }
            else if (BLL.PermissionManager.GetPermissionJahresabschluss())
            {
                _m.tiAbschluss.IsSelected = true;
                _m.rrbJahresAbschluss.IsChecked = true;
            }
            // This choice is independent of the one above. Superusers get Altdatenübernahme, and
            // everyone else gets Rückbestätigung.
            if (BLL.PermissionManager.GetPermissionSuperuser())
            {
                _m.tiAltdatenuebernahme.IsSelected = true;
                _m.rrbAltdatenUebernahme.IsChecked = true;
            }
            else
            {
                _m.tiRueckbestaetigung.IsSelected = true;
                _m.rrbRueckbestaetitung.IsChecked = true;
            }
            // The Korrekturbeleg tab and ribbon button are selected regardless of permissions.
            _m.tiKorrekturBeleg.IsSelected = true;
            _m.rrbKorrekturbeleg.IsChecked = true;

            _m.tiJournal.IsSelected = true;
        }
    }
}
