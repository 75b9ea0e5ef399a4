/*
 * Wires the main window's controls to their event handlers once the window has finished
 * initializing, so that later user actions reach the handler methods defined in the other parts of
 * this partial class. OnInitialized calls the base method first and then subscribes window-wide
 * input and lifetime events, the command bindings, the ribbon and application menu, and then each
 * tab's controls: journal, lists, booking forms, closings, master data, system, special bookings
 * and print preview. Many handlers are shared between controls on different tabs, so a change to
 * one shared handler changes the behaviour of every control listed here that uses it. The method
 * keeps no state apart from the themainForm field.
 */
using BelveDex;
using BelveDex.PflegeControls;
using BelveDex.Throbber;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable InconsistentNaming


namespace FensaRex
{
    /// <summary>
    /// Hauptformular.
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Holds a reference to this same window and is set only in OnInitialized below, so it is
        /// null for any code that reads it before initialization has run.
        /// </summary>
        internal Main themainForm;

        /// <summary>
        /// Verbindet die Elemente des Hauptformulars mit ihren Ereignisbehandlern.
        /// </summary>
        /// <param name="e">Ereignisargumente</param>
        protected override void OnInitialized(EventArgs e)
        {
            // WPF raises the Initialized event from the base method, so subscribers to Initialized
            // run before any of the handlers below are attached. Every named control used below
            // must already exist at this point; a null field would throw a NullReferenceException
            // and stop the wiring partway through. Each += adds one more subscription and none is
            // removed here, so the wiring depends on this method running only once per window.
            base.OnInitialized(e);

            // The field is assigned before any subscription, so the handlers below can already
            // read it when they first run.
            themainForm = this;
            // The Preview events tunnel from the window down to the focused element, so these
            // window-level handlers see every text input and key press in the window before any
            // child control does.
            themainForm.PreviewTextInput += RibbonWindow_PreviewTextInput;
            themainForm.PreviewKeyDown += RibbonWindow_PreviewKeyDown;
            themainForm.Closing += themainForm_Closing;
            themainForm.StateChanged += winMain_StateChanged;
            // Mouse down and up are handled in the tunnelling Preview phase, while MouseMove is
            // subscribed as the bubbling event, so it reaches the window only after child controls
            // have had it and only if none marked it handled.
            themainForm.PreviewMouseDown += winMain_PreviewMouseDown;
            themainForm.PreviewMouseUp += winMain_PreviewMouseUp;
            themainForm.MouseMove += winMain_MouseMove;

            // Each command binding gets an Executed handler, which performs the action, and a
            // CanExecute handler, which WPF queries to decide whether the command's buttons and
            // shortcuts are enabled.
            cbGoToBemerkung.Executed += GoToBemerkungCommandExecuted;
            cbGoToBemerkung.CanExecute += GoToBemerkungCommandCanExecute;
            cbIncreaseZoom.Executed += HandleIncreaseZoomExecuted;
            cbIncreaseZoom.CanExecute += HandleIncreaseZoomCanExecute;
            cbDecreaseZoom.Executed += HandleDecreaseZoomExecuted;
            cbDecreaseZoom.CanExecute += HandleDecreaseZoomCanExecute;

            // Application menu entries: the application button reacts to a double click, each menu
            // item has its own Click handler, and changing the ribbon's selected tab goes to
            // rbnMenu_SelectionChanged.
            appButton.MouseDoubleClick += appButton_MouseDoubleClick;
            ambParameter.Click += ambParameter_Click;
            ambKennwortAendern.Click += ambKennwortAendern_Click;
            ambSGVignettenprüfung.Click += ambSGVignettenprüfung_Click;
            ambHilfe.Click += ambHilfe_Click;
            ambInfo.Click += ambInfo_Click;
            ambFernwartung.Click += ambFernwartung_Click;
            ambAbmelden.Click += ambAbmelden_Click;
            ambBeenden.Click += ambBeenden_Click;
            rbnMenu.SelectionChanged += rbnMenu_SelectionChanged;

            // Selector.SelectedEvent is an attached routed event, so it is subscribed through
            // AddHandler rather than a CLR event; the handler runs when this ribbon tab is
            // selected.
            rtJournal.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(rtJournal_Selected));
            // The same GotFocus and PreviewKeyDown pair is attached to the dummy text boxes of the
            // journal, list, booking, special-booking and print-preview ribbon tabs, so both
            // handlers serve all five boxes.
            DummyTextBox.GotFocus += DummyTextBox_GotFocus;
            DummyTextBox.PreviewKeyDown += DummyTextBox_PreviewKeyDown;
            rbJournalDrucken.Click += rbJournalDrucken_Click;
            rbJournalAuswahlDrucken.Click += rbJournalAuswahlDrucken_Click;
            rbJournalNichtSignierte.Click += rbJournalNichtSignierte_Click;
            rbJournalOhneDokument.Click += rbJournalOhneDokument_Click;
            rbJournalRegistrierte.Click += rbJournalRegistrierte_Click;
            rbJournalSignaturAlle.Click += rbJournalSignaturAlle_Click;
            rbJournalBelegBearbeiten.Click += rbJournalBelegBearbeiten_Click;
            rbJournalKorrekturBeleg.Click += rbJournalKorrektur_Click;
            // The ribbon's sign button and the journal context-menu item cmiSignaturSetzen
            // (subscribed further down) share cmiSignaturSetzen_Click, so signing behaves the same
            // from either place.
            rbJournalSignieren.Click += cmiSignaturSetzen_Click;
            ribJournalLieferantenBeleg.Click += ribJournalLieferantenBeleg_Click;
            ribJournalKundenBeleg.Click += ribJournalKundenBeleg_Click;
            ribJournalEntsorgungsBeleg.Click += ribJournalEntsorgungsBeleg_Click;

            DummyTextBoxListen.GotFocus += DummyTextBox_GotFocus;
            DummyTextBoxListen.PreviewKeyDown += DummyTextBox_PreviewKeyDown;
            // List ribbon: each radio button reacts only to Checked, so its handler runs when that
            // list type becomes selected, not when another one replaces it.
            rrbBestandsliste.Checked += rrbBestandsliste_Checked;
            rrbJournal.Checked += rrbJournal_Checked;
            rrbSuchtmittelkonto.Checked += rrbSuchtmittelkonto_Checked;
            rrbLieferantenkonto.Checked += rrbLieferantenkonto_Checked;
            rrbKundenkonto.Checked += rrbKundenkonto_Checked;
            rrbDeckblatt.Checked += rrbDeckblatt_Checked;
            rrbRezeptkontrolle.Checked += rrbRezeptkontrolle_Checked;

            DummyTextBoxBuchen.GotFocus += DummyTextBox_GotFocus;
            DummyTextBoxBuchen.PreviewKeyDown += DummyTextBox_PreviewKeyDown;
            // Only the supplier receipt button also has an Unchecked handler, so leaving that
            // receipt type runs rbLieferantenBeleg_Unchecked before or along with the Checked
            // handler of the newly chosen type.
            rrbLieferantenBeleg.Checked += rrbLieferantenBeleg_Checked;
            rrbLieferantenBeleg.Unchecked += rrbLieferantenBeleg_Unchecked;
            rrbKundenBeleg.Checked += rrbKundenBeleg_Checked;
            rrbEntsorgungsBeleg.Checked += rrbEntsorgungsBeleg_Checked;
            // The scan, dark scan, light scan and file-import buttons on this tab share their
            // handlers with the master-data scan buttons wired further down.
            rbBelegScan.Click += rbBelegScan_Click;
            rbBelegScanDunkel.Click += rbBelegScanDunkel_Click;
            rbBelegScanHell.Click += rbBelegScanHell_Click;
            rbDokumentAusDatei.Click += rbDokumentAusDatei_Click;
            // rbBuchenCalc_Click is shared by the calculator buttons of the booking, closing and
            // special-booking tabs.
            rbBuchenCalc.Click += rbBuchenCalc_Click;

            rrbInventur.Checked += rrbInventur_Checked;
            rrbJahresAbschluss.Checked += rrbJahresAbschluss_Checked;
            rrbAbschlussAufheben.Checked += rrbAbschlussAufheben_Checked;
            // The closing tab has its own scan and file-import handlers, separate from the booking
            // tab's, although its calculator button reuses rbBuchenCalc_Click.
            rbAbschlussBelegScan.Click += rbAbschlussBelegScan_Click;
            rbAbschlussBelegScanDunkel.Click += rbAbschlussBelegScanDunkel_Click;
            rbAbschlussBelegScanHell.Click += rbAbschlussBelegScanHell_Click;
            rbAbschlussDokumentAusDatei.Click += rbAbschlussDokumentAusDatei_Click;
            rbAbschlussCalc.Click += rbBuchenCalc_Click;

            rrbSuchtmittel.Checked += rrbSuchtmittel_Checked;
            rrbLieferanten.Checked += rrbLieferanten_Checked;
            rrbKunden.Checked += rrbKunden_Checked;
            rrbBenutzer.Checked += rrbBenutzer_Checked;
            // Business-partner buttons for new, change, delete, deactivate and reactivate,
            // followed by the user password reset and the reprint of the signature agreement.
            rbGeschaeftsPartnerNeu.Click += rbGeschaeftsPartnerNeu_Click;
            rbGeschaeftsPartnerAendern.Click += rbGeschaeftsPartnerAendern_Click;
            rbGeschaeftsPartnerLoeschen.Click += rbGeschaeftsPartnerLoeschen_Click;
            rbGeschaeftsPartnerDeAktivieren.Click += rbGeschaeftsPartnerDeAktivieren_Click;
            rbGeschaeftsPartnerReAktivieren.Click += rbGeschaeftsPartnerReAktivieren_Click;
            btnBenutzerKennwortRuecksetzen.Click += btnBenutzerKennwortRuecksetzen_Click;
            btnSignaturVereinbarungNachdrucken.Click += btnSignaturVereinbarungNachdrucken_Click;
            rbSuchtmittelImportieren_DD.Click += rbSuchtmittelImportieren_Click;
            rbSuchtmittelUeberfuehren.Click += rbSuchtmittelUeberfuehren_Click;
            rbSuchtmittelEANImportieren.Click += rbSuchtmittelEANImportieren_Click;
            rbSuchtmittelExportieren.Click += rbSuchtmittelExportieren_Click;
            rbSuchtmittelAlleLoeschen.Click += rbSuchtmittelAlleLoeschen_Click;
            // The master-data scan and import buttons reuse the booking tab's rbBelegScan,
            // rbBelegScanDunkel, rbBelegScanHell and rbDokumentAusDatei handlers, so those
            // handlers receive clicks from both tabs.
            rbStammdatenScan.Click += rbBelegScan_Click;
            rbStammdatenScanDunkel.Click += rbBelegScanDunkel_Click;
            rbStammdatengScanHell.Click += rbBelegScanHell_Click;
            rbStammdatenAusDatei.Click += rbDokumentAusDatei_Click;

            rrbAltdatenUebernahme.Checked += rrbAltdatenUebernahme_Checked;
            rrbRueckbestaetitung.Checked += rrbRueckbestaetitung_Checked;
            rrbReorganisation.Checked += rrbReorganisation_Checked;
            rrbProtokoll.Checked += rrbProtokoll_Checked;
            // A radio button raises Checked only when its state changes, but Click on every click;
            // with both subscribed, clicking the log button again while it is already checked
            // still reaches rrbProtokoll_Click.
            rrbProtokoll.Click += rrbProtokoll_Click;

            DummyTextBoxSonderbuchungen.GotFocus += DummyTextBox_GotFocus;
            DummyTextBoxSonderbuchungen.PreviewKeyDown += DummyTextBox_PreviewKeyDown;
            rrbKorrekturbeleg.Checked += rrbKorrekturbeleg_Checked;
            rrbErsterfassung.Checked += rrbErsterfassung_Checked;
            // Special bookings use their own scan and import handlers; only the calculator below
            // is shared with the booking tab.
            rbSonderbuchungenBelegScan.Click += rbSonderbuchungenBelegScan_Click;
            rbSonderbuchungenBelegScanDunkel.Click += rbSonderbuchungenBelegScanDunkel_Click;
            rbSonderbuchungenBelegScanHell.Click += rbSonderbuchungenBelegScanHell_Click;
            rbSonderbuchungenDokumentAusDatei.Click += rbSonderbuchungenDokumentAusDatei_Click;
            rbSonderbuchungenCalc.Click += rbBuchenCalc_Click;

            // Print preview tab: its Selected event is subscribed like the other tabs, and the two
            // buttons print to the default printer or close the preview.
            tabDruckvorschau.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabDruckvorschau_Selected));
            DummyTextBoxDruckvorschau.GotFocus += DummyTextBox_GotFocus;
            DummyTextBoxDruckvorschau.PreviewKeyDown += DummyTextBox_PreviewKeyDown;
            btnPrintDefaultPrinter.Click += btnPrintDefaultPrinter_Click;
            btnCloseDruckvorschau.Click += btnCloseDruckvorschau_Click;

            // The zoom combo box reacts to a changed selection and, in the Preview phase, to keys
            // pressed while it has focus.
            cboZoom.SelectionChanged += cboZoom_SelectionChanged;
            cboZoom.PreviewKeyDown += cboZoom_PreviewKeyDown;

            // Login area: both credential boxes share GotFocus_SelectAll, only the user name box
            // has a KeyDown handler, and the two buttons start a normal login or btnUeben_Click.
            txtBenutzer.GotFocus += GotFocus_SelectAll;
            txtBenutzer.KeyDown += txtBenutzer_KeyDown;
            txtPasswort.GotFocus += GotFocus_SelectAll;
            btnAnmelden.Click += btnAnmelden_Click;
            btnUeben.Click += btnUeben_Click;

            // Journal tab: double click and selection change on the journal list, and the context
            // menu's Opened event, which fires before its items are shown.
            tiJournal.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiJournal_Selected));
            lvJournal.MouseDoubleClick += lvJournal_MouseDoubleClick;
            lvJournal.SelectionChanged += lvJournal_SelectionChanged;
            cmJournal.Opened += ContextMenu_Opened;
            // The context-menu edit entry uses BelegBearbeiten_Click, a different handler from the
            // ribbon's rbJournalBelegBearbeiten_Click subscribed above.
            cmiBelegBearbeiten.Click += BelegBearbeiten_Click;
            cmiPositionKorrigieren.Click += PositionKorrigieren_Click;
            cmiSignaturSetzen.Click += cmiSignaturSetzen_Click;
            cmiBelegDrucken.Click += cmiBelegDrucken_Click;
            cmiBelegRueckbestaetigen.Click += cmiBelegRueckbestaetigen_Click;

            // List tab: the year, month and closing-year fields, the key date picker, the narcotic
            // and strength selectors, the piece-sum checkbox, customer and supplier filters, sort
            // order and the query button each get a handler.
            tiListen.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiListen_Selected));
            txtLJahr.TextChanged += txtLJahr_TextChanged;
            cboLMonat.SelectionChanged += cboLMonat_SelectionChanged;
            cboLAbschlussJahr.SelectionChanged += cboLAbschlussJahr_SelectionChanged;
            // The key date gets PreviewLostKeyboardFocus before LostKeyboardFocus; marking the
            // Preview event handled keeps keyboard focus in the control, so that handler can hold
            // the user in the field, while the second one runs only once focus has really moved.
            txtLStichtag.PreviewLostKeyboardFocus += txtLStichtag_PreviewLostKeyboardFocus;
            txtLStichtag.LostKeyboardFocus += txtLStichtag_LostKeyboardFocus;
            txtLStichtag.PreviewKeyDown += txtLStichtag_PreviewKeyDown;
            txtLStichtag.SelectedDateChanged += txtLStichtag_SelectedDateChanged;
            txtLStichtag.MouseDown += txtLStichtag_MouseDown;
            acbLSuchtmittel.SelectionChanged += acbLSuchtmittel_SelectionChanged;
            acbLStaerke.SelectionChanged += acbLStaerke_SelectionChanged;
            // The piece-sum checkbox has separate Checked and Unchecked handlers, so both
            // switching on and switching off are handled.
            chkLStuecksummen.Checked += chkLStuecksummen_Checked;
            chkLStuecksummen.Unchecked += chkLStuecksummen_Unchecked;
            acbListenKunde.SelectionChanged += acbListenKunde_SelectionChanged;
            // The supplier list selector acbListenLieferant is bound to
            // acbLLieferant_SelectionChanged, whose name differs from the control's.
            acbListenLieferant.SelectionChanged += acbLLieferant_SelectionChanged;
            cboLSortierung.SelectionChanged += cboLSortierung_SelectionChanged;
            btnLAbfragen.Click += btnLAbfragen_Click;
            tcListenMain.SelectionChanged += tcListenMain_SelectionChanged;
            // One CanExecute handler decides for all seven document viewers of the list tab
            // whether their commands are available.
            cbDocViewerBestandsliste.CanExecute += CommandBinding_CanExecute;
            cbDocViewerJournal.CanExecute += CommandBinding_CanExecute;
            cbDocViewerSuchtmittelkonto.CanExecute += CommandBinding_CanExecute;
            cbDocViewerLieferantenkonto.CanExecute += CommandBinding_CanExecute;
            cbDocViewerKundenkonto.CanExecute += CommandBinding_CanExecute;
            cbDocViewerDeckblatt.CanExecute += CommandBinding_CanExecute;
            cbDocViewerRezeptkontrolle.CanExecute += CommandBinding_CanExecute;

            tiBuchen.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiBuchen_Selected));
            tcBuchenMain.SelectionChanged += tcBuchenMain_SelectionChanged;
            // PreviewKeyDown on the booking tab control reaches tcBuchenMain_KeyDown before the
            // focused field inside the tab, so keys can be processed there first for every booking
            // form.
            tcBuchenMain.PreviewKeyDown += tcBuchenMain_KeyDown;

            // Supplier receipt form. Its date field, like the disposal receipt's, uses
            // txtKBDatum_PreviewKeyDown, the key handler of the customer receipt's date field.
            txtLBDatum.TextChanged += txtLBDatum_TextChanged;
            txtLBDatum.PreviewKeyDown += txtKBDatum_PreviewKeyDown;
            acbLBLieferant.SelectionChanged += acbLBLieferant_SelectionChanged;
            // CreateNewElement is raised by the supplier selector itself, so creating a new
            // supplier from the booking form goes through acbLBLieferant_CreateNewElement.
            acbLBLieferant.CreateNewElement += acbLBLieferant_CreateNewElement;
            // The receipt number field gets KeyUp, both focus-loss events and TextChanged; as with
            // the key date, the Preview focus event runs first and can keep focus in the field.
            txtLBBelegNummer.KeyUp += txtLBBelegNummer_KeyUp;
            txtLBBelegNummer.PreviewLostKeyboardFocus += txtLBBelegnummer_PreviewLostKeyboardFocus;
            txtLBBelegNummer.LostKeyboardFocus += txtLBBelegNummer_LostKeyboardFocus;
            txtLBBelegNummer.TextChanged += txtLBBelegNummer_TextChanged;
            acbLBSuchtmittel.SelectionChanged += acbLBSuchtmittel_SelectionChanged;
            acbLBStaerke.SelectionChanged += acbLBStaerke_SelectionChanged;
            txtLBBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            // The OK, accept-receipt, cancel and temporary signature-release buttons use handlers
            // shared by the supplier, customer, disposal, correction and initial-entry forms.
            btnLBPosOK.Click += btnBelegPositionOK_Click;
            btnLBBlgOK.Click += btnBelegOK_Click;
            btnLBBlgAbbr.Click += btnBelegAbbrechen_Click;
            btnLBSignaturTemporaerAufheben.Click += btnBelegSignaturTemporaerAufheben_Click;
            // The left, up, down and delete position buttons share handlers with the customer,
            // disposal and initial-entry forms; the correction forms share only the left handler.
            cmdLBPositionLeft.Click += cmdPositionLeft_Click;
            cmdLBPositionUp.Click += cmdPositionUp_Click;
            cmdLBPositionDown.Click += cmdPositionDown_Click;
            cmdLBPositionDel.Click += cmdPositionDel_Click;
            // Double click, selection change, key down and Preview mouse down on the position list
            // go to the lvPositionen handlers that all receipt forms use.
            lvLBPositionen.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvLBPositionen.SelectionChanged += lvPositionen_SelectionChanged;
            lvLBPositionen.KeyDown += lvPositionen_KeyDown;
            lvLBPositionen.PreviewMouseDown += lvPositionen_PreviewMouseDown;
            // Both stock radio buttons, booking date and today, call
            // radLagerstandBuchungsdatum_Checked, so the same handler runs whichever of the two is
            // chosen, on every form that has this pair.
            radLBLagerstandBuchungsdatum.Checked += radLagerstandBuchungsdatum_Checked;
            radLBLagerstandHeute.Checked += radLagerstandBuchungsdatum_Checked;
            // Double-clicking the stock list calls the same handler as double-clicking a position
            // list.
            lvLBLagerstand.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            // Barcode recognition from the supplier and customer receipt viewers goes to the same
            // handler; the disposal form subscribes no viewer for it.
            dvLieferantenBeleg.RecognizeBarcodeClicked += BelegTDocumentViewer_RecognizeBarcodeClicked;
            // lstDokumente_SelectionChanged handles document-list selection for the supplier,
            // customer, disposal, inventory, annual-closing, closing-reversal, user, correction
            // and initial-entry lists.
            pvLBLB.SelectionChanged += lstDokumente_SelectionChanged;

            // Customer receipt form: the date field gets TextChanged, PreviewKeyDown and
            // LostFocus, and the customer remark field reacts to MouseDown.
            txtKBDatum.TextChanged += txtKBDatum_TextChanged;
            txtKBDatum.PreviewKeyDown += txtKBDatum_PreviewKeyDown;
            txtKBDatum.LostFocus += txtKBDatum_LostFocus;
            txtKBInfoKundenBemerkung.MouseDown += txtKBInfoKundenBemerkung_MouseDown;
            acbKBKunde.SelectionChanged += acbKBKunde_SelectionChanged;
            acbKBKunde.CreateNewElement += acbKBKunde_CreateNewElement;
            // The prescription number and vignette fields each get TextChanged, KeyUp and
            // LostKeyboardFocus handlers.
            txtKBRezeptNummer.TextChanged += txtKBRezeptNummer_TextChanged;
            txtKBRezeptNummer.KeyUp += txtKBRezeptNummer_KeyUp;
            txtKBRezeptNummer.LostKeyboardFocus += txtKBRezeptNummer_LostKeyboardFocus;
            txtKBSGVignette.TextChanged += txtKBSGVignette_TextChanged;
            txtKBSGVignette.KeyUp += txtKBSGVignette_KeyUp;
            txtKBSGVignette.LostKeyboardFocus += txtKBSGVignette_LostKeyboardFocus;
            acbKBSuchtmittel.SelectionChanged += acbKBSuchtmittel_SelectionChanged;
            acbKBStaerke.SelectionChanged += acbKBStaerke_SelectionChanged;
            // Leaving the count field and the quantity field runs their LostFocus handlers;
            // txtKBMenge_LostFocus also serves the correction form's quantity field.
            txtKBZaehlMengeSG2.LostFocus += txtKBZaehlMengeSG2_LostFocus;
            txtKBBelegMenge.LostFocus += txtKBMenge_LostFocus;
            txtKBBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            // Customer form buttons, position commands, lists and stock radios use the same shared
            // handlers as the supplier form above.
            btnKBPosOK.Click += btnBelegPositionOK_Click;
            btnKBBlgOK.Click += btnBelegOK_Click;
            btnKBAbbr.Click += btnBelegAbbrechen_Click;
            btnKBSignaturTemporaerAufheben.Click += btnBelegSignaturTemporaerAufheben_Click;
            cmdKBPositionLeft.Click += cmdPositionLeft_Click;
            cmdKBPositionUp.Click += cmdPositionUp_Click;
            cmdKBPositionDown.Click += cmdPositionDown_Click;
            cmdKBPositionDel.Click += cmdPositionDel_Click;
            lvKBPositionen.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvKBPositionen.SelectionChanged += lvPositionen_SelectionChanged;
            lvKBPositionen.KeyDown += lvPositionen_KeyDown;
            lvKBPositionen.PreviewMouseDown += lvPositionen_PreviewMouseDown;
            radKBLagerstandBuchungsdatum.Checked += radLagerstandBuchungsdatum_Checked;
            radKBLagerstandHeute.Checked += radLagerstandBuchungsdatum_Checked;
            lvKBLagerstand.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            dvKundenBeleg.RecognizeBarcodeClicked += BelegTDocumentViewer_RecognizeBarcodeClicked;
            pvLBKB.SelectionChanged += lstDokumente_SelectionChanged;

            // Disposal receipt form: same pattern as the customer form, with its own date and
            // selector handlers and no barcode viewer.
            txtEBDatum.TextChanged += txtEBDatum_TextChanged;
            txtEBDatum.PreviewKeyDown += txtKBDatum_PreviewKeyDown;
            acbEBSuchtmittel.SelectionChanged += acbEBSuchtmittel_SelectionChanged;
            acbEBStaerke.SelectionChanged += acbEBStaerke_SelectionChanged;
            txtEBBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            btnEBPosOK.Click += btnBelegPositionOK_Click;
            btnEBBlgOK.Click += btnBelegOK_Click;
            btnEBBlgAbbr.Click += btnBelegAbbrechen_Click;
            btnEBSignaturTemporaerAufheben.Click += btnBelegSignaturTemporaerAufheben_Click;
            cmdEBPositionLeft.Click += cmdPositionLeft_Click;
            cmdEBPositionUp.Click += cmdPositionUp_Click;
            cmdEBPositionDown.Click += cmdPositionDown_Click;
            cmdEBPositionDel.Click += cmdPositionDel_Click;
            lvEBPositionen.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvEBPositionen.SelectionChanged += lvPositionen_SelectionChanged;
            lvEBPositionen.KeyDown += lvPositionen_KeyDown;
            lvEBPositionen.PreviewMouseDown += lvPositionen_PreviewMouseDown;
            radEBLagerstandBuchungsdatum.Checked += radLagerstandBuchungsdatum_Checked;
            radEBLagerstandHeute.Checked += radLagerstandBuchungsdatum_Checked;
            lvEBLagerstand.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            pvLBEB.SelectionChanged += lstDokumente_SelectionChanged;

            // Closing tab: the inner tab control's SelectionChanged handler runs when switching
            // between inventory, annual closing and closing reversal.
            tiAbschluss.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiAbschluss_Selected));
            tcAbschlussMain.SelectionChanged += tcAbschlussMain_SelectionChanged;

            txtIBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            // Inventory: print the stock list, confirm or cancel; its remark field uses the shared
            // remark key handler.
            cmdIBestandslisteDrucken.Click += cmdIBestandslisteDrucken_Click;
            cmdIOK.Click += cmdIOK_Click;
            cmdIAbbrechen.Click += cmdIAbbrechen_Click;
            pvLBI.SelectionChanged += lstDokumente_SelectionChanged;

            txtJABemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            // Annual closing mirrors inventory with its own print, confirm and cancel handlers.
            cmdJABestandslisteDrucken.Click += cmdJABestandslisteDrucken_Click;
            cmdJAOK.Click += cmdJAOK_Click;
            cmdJAAbbrechen.Click += cmdJAAbbrechen_Click;
            pvLBJA.SelectionChanged += lstDokumente_SelectionChanged;

            // Closing reversal: choosing a closing in the list goes to
            // lstAbschluesse_SelectionChanged, and both remark fields share the remark key
            // handler.
            lstAbschluesse.SelectionChanged += lstAbschluesse_SelectionChanged;
            txtAA_AbschlussBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            txtAA_AufhebenBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            btnAAOK.Click += btnAAOK_Click;
            pvLBAA.SelectionChanged += lstDokumente_SelectionChanged;

            // The master-data tab subscribes both Selected and Unselected, so its handlers run
            // when the tab is entered and when it is left.
            tiStammdaten.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiStammdaten_Selected));
            tiStammdaten.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tiStammdaten_Unselected));
            tcStammDatenMain.SelectionChanged += tcStammDatenMain_SelectionChanged;

            // Only the narcotic list also subscribes ContextMenuOpening; the supplier, customer
            // and user lists get EditElement, SelectedItemChanged and PreviewMouseRightButtonDown,
            // and each list's context menu has its own Opened handler.
            listBoxSuchtmittel.EditElement += listBoxSuchtmittel_EditElement;
            listBoxSuchtmittel.SelectedItemChanged += listBoxSuchtmittel_SelectedItemChanged;
            listBoxSuchtmittel.ContextMenuOpening += listBoxSuchtmittel_ContextMenuOpening;
            listBoxSuchtmittel.PreviewMouseRightButtonDown += listBoxSuchtmittel_PreviewMouseRightButtonDown;
            // The context menu's Opened handler runs before its items are shown; new, edit,
            // delete, deactivate and reactivate each have their own Click handler.
            cmSuchtmittelpflege.Opened += cmiSuchtmittelpflege_Opened;
            cmiSuchtmittelNeu.Click += cmiSuchtmittelNeu_Click;
            cmiSuchtmittelBearbeiten.Click += cmiSuchtmittelBearbeiten_Click;
            cmiSuchtmittelLoeschen.Click += cmiSuchtmittelLoeschen_Click;
            cmiSuchtmittelDeaktivieren.Click += cmiSuchtmittelDeaktivieren_Click;
            cmiSuchtmittelReaktivieren.Click += cmiSuchtmittelReaktivieren_Click;

            listBoxLieferanten.SelectedItemChanged += listBoxLieferanten_SelectedItemChanged;
            listBoxLieferanten.EditElement += listBoxLieferanten_EditElement;
            listBoxLieferanten.PreviewMouseRightButtonDown += listBoxLieferanten_PreviewMouseRightButtonDown;
            cmLieferantenpflege.Opened += cmiLieferantenpflege_Opened;
            cmiLieferantNeu.Click += cmiLieferantNeu_Click;
            cmiLieferantBearbeiten.Click += cmiLieferantBearbeiten_Click;
            cmiLieferantLoeschen.Click += cmiLieferantLoeschen_Click;
            cmiLieferantDeaktivieren.Click += cmiLieferantDeaktivieren_Click;
            cmiLieferantReaktivieren.Click += cmiLieferantReaktivieren_Click;

            // The customer list is wired to handlers spelled listBoxKunten, which is how they must
            // be named to match.
            listBoxKunden.EditElement += listBoxKunten_EditElement;
            listBoxKunden.SelectedItemChanged += listBoxKunten_SelectedItemChanged;
            listBoxKunden.PreviewMouseRightButtonDown += listBoxKunden_PreviewMouseRightButtonDown;
            cmKundenpflege.Opened += cmiKundenpflege_Opened;
            cmiKundeNeu.Click += cmiKundeNeu_Click;
            cmiKundeBearbeiten.Click += cmiKundeBearbeiten_Click;
            cmiKundeLoeschen.Click += cmiKundeLoeschen_Click;
            cmiKundeDeaktivieren.Click += cmiKundeDeaktivieren_Click;
            cmiKundeReaktivieren.Click += cmiKundeReaktivieren_Click;

            // The user tab subscribes only Unselected, so its handler runs when the user leaves
            // the tab; PreSearchEvent on the user list goes to its own handler.
            tiBenutzer.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tiBenutzer_Unselected));
            listBoxBenutzer.EditElement += listBoxBenutzer_EditElement;
            listBoxBenutzer.SelectedItemChanged += listBoxBenutzer_SelectedItemChanged;
            listBoxBenutzer.PreviewMouseRightButtonDown += listBoxBenutzer_PreviewMouseRightButtonDown;
            listBoxBenutzer.PreSearchEvent += listBoxBenutzer_PreSearchEvent;
            cmBenutzerpflege.Opened += cmiBenutzerpflege_Opened;
            cmiBenutzerNeu.Click += cmiBenutzerNeu_Click;
            cmiBenutzerBearbeiten.Click += cmiBenutzerBearbeiten_Click;
            cmiBenutzerLoeschen.Click += cmiBenutzerLoeschen_Click;
            cmiBenutzerDeaktivieren.Click += cmiBenutzerDeaktivieren_Click;
            cmiBenutzerReaktivieren.Click += cmiBenutzerReaktivieren_Click;
            cmiBenutzerKennwortRuecksetzen.Click += cmiBenutzerKennwortRuecksetzen_Click;
            cmiBenutzerSignaturvereinbarung.Click += cmiBenutzerSignaturvereinbarung_Click;
            pvLBBenutzer.SelectionChanged += lstDokumente_SelectionChanged;
            // DocumentChanged on the user's document list, together with the save and discard
            // buttons, lets changed documents be kept or dropped.
            pvLBBenutzer.DocumentChanged += pvLBBenutzer_DocumentChanged;
            cmdBenutzerDokumenteSpeichern.Click += cmdBenutzerDokumenteSpeichern_Click;
            cmdBenutzerDokumenteVerwerfen.Click += cmdBenutzerDokumenteVerwerfen_Click;

            // System tab: the legacy data import has buttons to delete old data, delete new data,
            // start and close.
            tiSystem.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiSystem_Selected));
            tcSystemMain.SelectionChanged += tcSystemMain_SelectionChanged;
            btnAltdatenuebernahmeAltDatenLoeschen.Click += btnAltdatenuebernahmeAltDatenLoeschen_Click;
            btnAltdatenuebernahmeNeuDatenLoeschen.Click += btnAltdatenuebernahmeNeuDatenLoeschen_Click;
            btnAltdatenuebernahmeStarten.Click += btnAltdatenuebernahmeStarten_Click;
            btnAltdatenuebernahmeSchließen.Click += btnAltdatenuebernahmeSchließen_Click;

            // Reorganisation: the combo box and the OK button each get a PreviewKeyDown handler
            // besides their selection and click handlers.
            tiReorganisation.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiReorganisation_Selected));
            cboReorganisation.SelectionChanged += cboReorganisation_SelectionChanged;
            cboReorganisation.PreviewKeyDown += cboReorganisation_PreviewKeyDown;
            btnReorganisationOK.Click += btnReorganisationOK_Click;
            btnReorganisationOK.PreviewKeyDown += btnReorganisationOK_PreviewKeyDown;
            btnReorganisationAbbrechen.Click += btnReorganisationAbbrechen_Click;

            // One PreviewKeyDown handler serves the log caption, count field, start field and
            // refresh button, so keys in any of them take the same path.
            tbProtokollBeschriftung.PreviewKeyDown += TextBlock_Protokoll_PreviewKeyDown;
            txtProtokollAnzahl.PreviewKeyDown += TextBlock_Protokoll_PreviewKeyDown;
            txtProtokollAb.PreviewKeyDown += TextBlock_Protokoll_PreviewKeyDown;
            cmdProtokollAktualisieren.Click += cmdProtokollAktualisieren_Click;
            cmdProtokollAktualisieren.PreviewKeyDown += TextBlock_Protokoll_PreviewKeyDown;
            lvProtokoll.MouseDown += lvProtokoll_MouseDown;

            // Special bookings tab: correction receipt form with its reference selector, narcotic
            // and strength selectors, quantity field and shared receipt buttons.
            tiSonderbuchungen.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tiSonderbuchungen_Selected));
            tcSonderbuchungenMain.SelectionChanged += tcSonderbuchungenMain_SelectionChanged;

            acbKorrBBelegReferenz.SelectionChanged += acbKorrBBelegReferenz_SelectionChanged;
            acbKorrBSuchtmittel.SelectionChanged += acbKorrBSuchtmittel_SelectionChanged;
            acbKorrBStaerke.SelectionChanged += acbKorrBStaerke_SelectionChanged;
            txtKorrBBelegMenge.LostFocus += txtKBMenge_LostFocus;
            txtKorrBBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            btnKorrBPosOK.Click += btnBelegPositionOK_Click;
            btnKorrBBlgOK.Click += btnBelegOK_Click;
            btnKorrBBlgAbbr.Click += btnBelegAbbrechen_Click;
            btnKorrBSignaturTemporaerAufheben.Click += btnBelegSignaturTemporaerAufheben_Click;
            // Cancelling a line has its own handler, and the correction lists use cmdKorrB and
            // cmdKorrB2 handlers for up, down and delete, reusing only cmdPositionLeft_Click.
            cmdKorrBZeilestornieren.Click += cmdKorrBZeilestornieren_Click;
            cmdKorrBPositionLeft.Click += cmdPositionLeft_Click;
            cmdKorrBPositionUp.Click += cmdKorrBPositionUp_Click;
            cmdKorrBPositionDown.Click += cmdKorrBPositionDown_Click;
            cmdKorrBPositionDel.Click += cmdKorrBPositionDel_Click;
            lvKorrBPositionenMitReferenz.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvKorrBPositionenMitReferenz.SelectionChanged += lvPositionen_SelectionChanged;
            lvKorrBPositionenMitReferenz.KeyDown += lvPositionen_KeyDown;
            lvKorrBPositionenMitReferenz.PreviewMouseDown += lvPositionen_PreviewMouseDown;
            // The resulting-positions list, the before-stock list and the stock list react only to
            // double click, not to selection or key events.
            lvKorrBResultierendePositionen.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            radKorrB2LagerstandBuchungsdatumVor.Checked += radLagerstandBuchungsdatum_Checked;
            radKorrB2LagerstandHeuteVor.Checked += radLagerstandBuchungsdatum_Checked;
            lvKorrB2LagerstandVorher.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            cmdKorrB2PositionLeft.Click += cmdPositionLeft_Click;
            cmdKorrB2PositionUp.Click += cmdKorrB2PositionUp_Click;
            cmdKorrB2PositionDown.Click += cmdKorrB2PositionDown_Click;
            cmdKorrB2PositionDel.Click += cmdKorrB2PositionDel_Click;
            lvKorrB2PositionenOhneReferenz.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvKorrB2PositionenOhneReferenz.SelectionChanged += lvPositionen_SelectionChanged;
            lvKorrB2PositionenOhneReferenz.KeyDown += lvPositionen_KeyDown;
            lvKorrB2PositionenOhneReferenz.PreviewMouseDown += lvPositionen_PreviewMouseDown;
            radKorrB2LagerstandBuchungsdatumNach.Checked += radLagerstandBuchungsdatum_Checked;
            radKorrB2LagerstandHeuteNach.Checked += radLagerstandBuchungsdatum_Checked;
            lvKorrB2Lagerstand.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            pvLBKorrB.SelectionChanged += lstDokumente_SelectionChanged;

            // Initial-entry form: its date field reacts to LostFocus, and its position list
            // subscribes only double click and key down, not selection change or Preview mouse
            // down.
            txtEEDatum.LostFocus += txtEEDatum_LostFocus;
            acbEESuchtmittel.SelectionChanged += acbEESuchtmittel_SelectionChanged;
            acbEEStaerke.SelectionChanged += acbEEStaerke_SelectionChanged;
            txtEEBemerkung.PreviewKeyDown += txtBemerkung_PreviewKeyDown;
            btnEEPosOK.Click += btnBelegPositionOK_Click;
            btnEEBlgOK.Click += btnBelegOK_Click;
            btnEEBlgAbbr.Click += btnBelegAbbrechen_Click;
            btnEESignaturTemporaerAufheben.Click += btnBelegSignaturTemporaerAufheben_Click;
            cmdEEPositionLeft.Click += cmdPositionLeft_Click;
            cmdEEPositionUp.Click += cmdPositionUp_Click;
            cmdEEPositionDown.Click += cmdPositionDown_Click;
            cmdEEPositionDel.Click += cmdPositionDel_Click;
            lvEEPositionen.MouseDoubleClick += lvPositionen_MouseDoubleClick;
            lvEEPositionen.KeyDown += lvPositionen_KeyDown;
            pvLBEE.SelectionChanged += lstDokumente_SelectionChanged;

            // The Escape command binding is wired last; its CanExecute handler decides when
            // pressing Escape is available to the window.
            cbEscapePressed.Executed += EscapePressedExecuted;
            cbEscapePressed.CanExecute += EscapePressedCanExecute;
        }
    }
}
