using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using BelveDex;
using BLL;
using DAL;
using DraleRia;
using Ribbon;
using Ribbon.Ribbon;

namespace FensaRex
{
    /// <summary>
    /// Construction and loading of the main window: business objects, the helper MainCodeBehind,
    /// the voucher states, document queues, focus managers and list members, and the assignment
    /// of the ribbon's radio buttons to the pages of the content tabs.
    /// </summary>
    public partial class Main
    {
        /// <summary>Jumps to the remark field of the voucher being entered (Alt+B).</summary>
        public static readonly RoutedUICommand GoToBemerkungCommand = new RoutedUICommand("Zur Bemerkung", "GoToBemerkung", typeof(Main));
        /// <summary>Escape in the print preview closes it.</summary>
        public static readonly RoutedUICommand EscapePressedCommand = new RoutedUICommand("Druckvorschau schließen", "EscapePressed", typeof(Main));

        internal List<TabZuordnung> lstRibbonRadioButtonTabItemZuordnung = new List<TabZuordnung>();
        internal string _JournalJahrCS = "";
        string _ProtokollCS = null;
        string _statusText = null;
        DAL.Suchtmittel _currentSM = null;
        /// <summary>Customers created only for the merchandise-system query of the current voucher.</summary>
        List<Kunde> _lstTemporaereKunden = new List<Kunde>();

        /// <summary>Set by App when the login was handed over by the previous instance.</summary>
        public bool LoadedWithCredentials { get; set; }
        /// <summary>Set by App for /nosplash: there is no splash screen to close.</summary>
        public bool NoSplash { get; set; }
        /// <summary>Set by App for /altdaten: the window only serves the take-over of the old data.</summary>
        public bool IsAltdatenModus { get; set; }

        public Main()
        {
            // Parameters and licence first: the business objects and the pages read them.
            LoadParameter();

            bboAll[0] = bboDefault = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "Default");
            bboAll[1] = bboLB = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "LB");
            bboAll[2] = bboKB = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "KB");
            bboAll[3] = bboEB = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "EB");
            bboAll[4] = bboEE = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "EE");
            bboAll[5] = bboKorrB = BusinessObjectFactory.CreateBelegBO(DT.GetNewEntities(), "KorrB");
            sbo = BusinessObjectFactory.CreateSuchtmittelBO(DT.GetNewEntities());
            gpbo = BusinessObjectFactory.CreateGeschaeftsPartnerBO(DT.GetNewEntities());
            bzbo = BusinessObjectFactory.CreateBenutzerBO(DT.GetNewEntities());
            jbo = BusinessObjectFactory.CreateJournalBO();
            abo = BusinessObjectFactory.CreateJahresAbschlussBO();
            lbbo = BusinessObjectFactory.CreateLagerstandBO();
            sysbo = BusinessObjectFactory.CreateSystemBO();
            logbo = BusinessObjectFactory.CreateLoginBO();

            mcb = new MainCodeBehind(this);
            mcb.Init();

            InitializeComponent();

            LoadWindowAndZoom();
            InitTabZuordnung();
            mcb.InitBuchungsstatussystem();
            mcb.DokumentQueues_Init();
            mcb.InitFocusSystem();
            mcb.Init_PositionsLVs();
            mcb.InitStyle();
            InitStammdaten();
            confUpload.Init();
            CreateListenBOs();
            InitializeListenMembers();

            TDialogWindow.Main = this;
            TDialogWindow.SyncZoom = SyncZoom;
            TDialogWindow.StartHilfe = StartHilfe;
            TMessageBox.LogError = DAL.Logging.WriteError;

            // The plain start shows the login; App switches to the handed-over login afterwards.
            PermissionManagerUI.MainWindow = this;
            PermissionManagerUI.UpdateAllPermissions();
            PermissionManagerUI.ShowLogin();

            // The background work of the client: its heartbeat (which keeps its claimed scans) and
            // the upload of delivery confirmations; both end when the window closes.
            DocumentManager.ClientAliveSystem_StartThread();
            UploadManager.StartThread();

            UIBindingHelper.Current.PropertyChanged += UIBindingHelper_PropertyChanged;
            Loaded += Main_Loaded;
        }

        /// <summary>A year chosen in one of the year boxes: all boxes show it and the journal and the list shown follow.</summary>
        private void UIBindingHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(UIBindingHelper.Jahr) || UIBindingHelper.Current.Jahr == null)
                return;
            int iJahr = UIBindingHelper.Current.Jahr.Jahr;
            if (iJahr == _Jahr_PropertyChanged_Temp)
                return;
            _Jahr_PropertyChanged_Temp = iJahr;

            foreach (StyledCombo2 cmb in new[] { cmbJahrJournal, cmbJahrListen, cmbJahrBuchen, cmbJahrSonderbuchungen })
                cmb.UpdateOverlay();
            if (_Loaded && PermissionManager.GetIsLoggedIn())
                LoadJournalWithThread(false);
            if (_Loaded && rtListen.IsSelected)
                UpdateListenMembers();
        }

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            _Loaded = true;

            int idxZoom = Array.IndexOf(UIConsts.ZoomLevels, ConfigStore.Zoom);
            SyncZoom(idxZoom, this);

            FillJournalComboBox(false);
            SetTitle();
            SetUebungsmodusVisibility();
            tbLoginApothekenName.Text = Fixwerte.Parameter.Name;

            if (!NoSplash)
                (Application.Current as AIT2Suchtmittelnachweis.App)?.DismissSplashScreen(1);

            // A login handed over by App runs the same steps as a login on the start page.
            if (LoadedWithCredentials && PermissionManager.GetIsLoggedIn())
            {
                mcb.ResetUIAfterLogin();
                SetTitle();
                SPAccess.SetLastLogin(PermissionManager.CurrentUser.BenutzerNr);
                if (!IsAltdatenModus)
                {
                    CheckAbschluss();
                    CheckSicherung();
                    CheckLoadJournal(cmbJahrJournal, false);
                    CheckFirstLoginWithNewVersion(PermissionManager.CurrentUser.BenutzerNr);
                    CheckKontrollListe();
                    SelectJournalDelayed();
                }
            }
            else if (!PermissionManager.GetIsLoggedIn())
            {
                txtBenutzer.Focus();
            }
        }

        /// <summary>Which radio button of which ribbon tab opens which page of which tab control.</summary>
        private void InitTabZuordnung()
        {
            lstRibbonRadioButtonTabItemZuordnung.Clear();
            Action<RibbonTab, RibbonRadioButton, TabControl, TabItem> add = (rt, rrb, tc, ti) => lstRibbonRadioButtonTabItemZuordnung.Add(new TabZuordnung(rt, rrb, tc, ti));

            add(rtListen, rrbBestandsliste, tcListenMain, tiListenBestandsliste);
            add(rtListen, rrbJournal, tcListenMain, tiListenJournal);
            add(rtListen, rrbSuchtmittelkonto, tcListenMain, tiListenSuchtmittelkonto);
            add(rtListen, rrbLieferantenkonto, tcListenMain, tiListenLieferantenkonto);
            add(rtListen, rrbKundenkonto, tcListenMain, tiListenKundenkonto);
            add(rtListen, rrbDeckblatt, tcListenMain, tiListenDeckblatt);
            add(rtListen, rrbRezeptkontrolle, tcListenMain, tiListenRezeptkontrolle);

            add(rtBuchen, rrbLieferantenBeleg, tcBuchenMain, tiLieferantenBeleg);
            add(rtBuchen, rrbKundenBeleg, tcBuchenMain, tiKundenBeleg);
            add(rtBuchen, rrbEntsorgungsBeleg, tcBuchenMain, tiEntsorgungsBeleg);

            add(rtAbschluss, rrbInventur, tcAbschlussMain, tiInventur);
            add(rtAbschluss, rrbJahresAbschluss, tcAbschlussMain, tiJahresAbschluss);
            add(rtAbschluss, rrbAbschlussAufheben, tcAbschlussMain, tiAbschlussverwaltung);

            add(rtStammdaten, rrbSuchtmittel, tcStammDatenMain, tiSuchtmittel);
            add(rtStammdaten, rrbLieferanten, tcStammDatenMain, tiLieferanten);
            add(rtStammdaten, rrbKunden, tcStammDatenMain, tiKunden);
            add(rtStammdaten, rrbBenutzer, tcStammDatenMain, tiBenutzer);

            add(rtSystem, rrbAltdatenUebernahme, tcSystemMain, tiAltdatenuebernahme);
            add(rtSystem, rrbRueckbestaetitung, tcSystemMain, tiRueckbestaetigung);
            add(rtSystem, rrbReorganisation, tcSystemMain, tiReorganisation);
            add(rtSystem, rrbProtokoll, tcSystemMain, tiProtokoll);

            add(rtSonderbuchungen, rrbKorrekturbeleg, tcSonderbuchungenMain, tiKorrekturBeleg);
            add(rtSonderbuchungen, rrbErsterfassung, tcSonderbuchungenMain, tiErsterfassung);
        }

        /// <summary>The page of the content tab control that holds the given tab control.</summary>
        private static TabItem GetOuterTabItem(DependencyObject o)
        {
            for (DependencyObject p = LogicalTreeHelper.GetParent(o); p != null; p = LogicalTreeHelper.GetParent(p))
            {
                if (p is TabItem)
                    return (TabItem)p;
            }
            return null;
        }

        /// <summary>Shows the page of a radio button, loads its data and focuses its first field.</summary>
        internal void SelectTabAndLoadData(RibbonRadioButton rrb)
        {
            TabZuordnung tz = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.RRB == rrb);
            if (tz == null || !IsInitialized)
                return;

            if (rrb.IsChecked != true)
                rrb.IsChecked = true;

            SelectTabZuordnung(tz);
            // The list pages' own Checked handlers create their list after this call.
            if (tz.RT != rtListen)
                DoOnlyLoadData(rrb);
            FocusTabZuordnung(tz);
        }

        private void SelectTabZuordnung(TabZuordnung tz)
        {
            TabItem tiOuter = GetOuterTabItem(tz.TC);
            if (tiOuter != null && !tiOuter.IsSelected)
                tiOuter.IsSelected = true;
            if (!tz.TI.IsSelected)
                tz.TI.IsSelected = true;
            _BuchungsstatusInfo.Select(tz.RT, tz.RRB);
        }

        /// <summary>Loads what the page of a radio button shows, without changing the selection.</summary>
        private void DoOnlyLoadData(RibbonRadioButton rrb)
        {
            if (rrb == null)
                return;

            if (rrb == rrbBestandsliste) rrbBestandsliste_Checked(null, null);
            else if (rrb == rrbJournal) rrbJournal_Checked(null, null);
            else if (rrb == rrbSuchtmittelkonto) rrbSuchtmittelkonto_Checked(null, null);
            else if (rrb == rrbLieferantenkonto) rrbLieferantenkonto_Checked(null, null);
            else if (rrb == rrbKundenkonto) rrbKundenkonto_Checked(null, null);
            else if (rrb == rrbDeckblatt) rrbDeckblatt_Checked(null, null);
            else if (rrb == rrbRezeptkontrolle) rrbRezeptkontrolle_Checked(null, null);
            else if (rrb == rrbLieferantenBeleg) DoLoadLieferantenBeleg();
            else if (rrb == rrbKundenBeleg) DoLoadKundenbeleg();
            else if (rrb == rrbEntsorgungsBeleg) DoLoadEntsorgungsbeleg();
            else if (rrb == rrbKorrekturbeleg) DoLoadKorrekturbeleg();
            else if (rrb == rrbErsterfassung) DoLoadErsterfassungsbeleg();
            else if (rrb == rrbInventur) LoadInventur();
            else if (rrb == rrbJahresAbschluss) LoadJahresAbschluss();
            else if (rrb == rrbAbschlussAufheben) LoadAbschlussAufheben();
            else if (rrb == rrbSuchtmittel) mcb.Stammdaten_LoadSuchtmittelListe();
            else if (rrb == rrbLieferanten) mcb.Stammdaten_LoadLieferantenListe();
            else if (rrb == rrbKunden) mcb.Stammdaten_LoadKundenListe();
            else if (rrb == rrbBenutzer) mcb.Stammdaten_LoadBenutzerListe();
            else if (rrb == rrbAltdatenUebernahme) LoadAltdatenUebernahme();
            else if (rrb == rrbRueckbestaetitung) LoadRueckBestaetitung();
            else if (rrb == rrbReorganisation) LoadReorganisation();
            else if (rrb == rrbProtokoll) LoadProtokollListe();
        }

        /// <summary>Shows the page of the assignment and hands the focus to its focus manager.</summary>
        private void FocusTabZuordnung(TabZuordnung tz)
        {
            SelectTabZuordnung(tz);
            if (tz.FM != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => tz.FM.SelectFirst(false)));
        }

        /// <summary>Window title: program, pharmacy, logged-in user and practice mode.</summary>
        internal void SetTitle()
        {
            string sTitle = "AIT2 Suchtmittelnachweis";
            if (Fixwerte.Parameter != null && !string.IsNullOrEmpty(Fixwerte.Parameter.Name))
                sTitle += " - " + Fixwerte.Parameter.Name;
            if (PermissionManager.GetIsLoggedIn())
                sTitle += " - " + PermissionManager.GetCurrentUsernameForTitle();
            if (DALFixwerte.UebungsModus)
                sTitle += " - ÜBUNGSMODUS";
            Title = sTitle;
            ControlHelper.AppTitle = sTitle;
        }

        /// <summary>The practice-mode marks of all ribbon tabs and of the journal.</summary>
        internal void SetUebungsmodusVisibility()
        {
            Visibility v = PermissionManagerUI.GetVB(DALFixwerte.UebungsModus);
            foreach (TextBlock tb in new[] { txtUebungsmodus1, txtUebungsmodus2, txtUebungsmodus3, txtUebungsmodus4, txtUebungsmodus5,
                                             txtUebungsmodus6, txtUebungsmodus7, txtUebungsmodus8, txtUebungsmodus9, txtUebungsmodusOverlay })
                tb.Visibility = v;
        }

        /// <summary>
        /// Fills the year boxes of the ribbon. bAbschlussGeaendert: a year-end closing changed, so
        /// the journal of the chosen year is loaded again.
        /// </summary>
        internal void FillJournalComboBox(bool bAbschlussGeaendert)
        {
            UIBindingHelper.Current.RefreshJahre();
            foreach (StyledCombo2 cmb in new[] { cmbJahrJournal, cmbJahrListen, cmbJahrBuchen, cmbJahrSonderbuchungen })
            {
                if (cmb.ComboBox == null)
                    continue;
                cmb.ComboBox.ItemsSource = UIBindingHelper.Current.Jahre;
                if (BindingOperations.GetBinding(cmb.ComboBox, System.Windows.Controls.Primitives.Selector.SelectedItemProperty) == null)
                    cmb.ComboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty,
                                            new Binding("Jahr") { Source = UIBindingHelper.Current, Mode = BindingMode.TwoWay });
                cmb.UpdateOverlay();
            }

            if (bAbschlussGeaendert)
            {
                _JournalJahrCS = "";
                LoadJournalWithThread(true);
            }
        }

        /// <summary>Chooses a year in the year boxes; -1 chooses the current year.</summary>
        internal void SelectJahr(int iJahr)
        {
            int iWanted = iJahr == -1 ? DateTime.Now.Year : iJahr;
            UIBindingHelper.Current.Jahr = UIBindingHelper.Current.Jahre.FirstOrDefault(n => n.Jahr == iWanted) ?? UIBindingHelper.Current.Jahre.FirstOrDefault();
        }

        /// <summary>Loads the journal of the year chosen in the given year box when it is not loaded yet.</summary>
        private void CheckLoadJournal(StyledCombo2 cmb, bool bForce)
        {
            if (UIBindingHelper.Current.Jahr == null)
                FillJournalComboBox(false);
            cmb.UpdateOverlay();
            LoadJournalWithThread(bForce || !IsJournalLoaded);
        }

        /// <summary>Opens the journal once the window has finished the login.</summary>
        private void SelectJournalDelayed()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                rtJournal.IsSelected = true;
                tiJournal.IsSelected = true;
                lvJournal.Focus();
            }));
        }

        /// <summary>
        /// The journal page: selected by the ribbon (sender null) or by its tab item. Selected
        /// events of the journal's own rows bubble up here and are ignored.
        /// </summary>
        private void tiJournal_Selected(object sender, RoutedEventArgs e)
        {
            if (e != null && e.OriginalSource != tiJournal)
                return;
            if (!tiJournal.IsSelected)
            {
                // Selecting raises this handler again with the tab item as source.
                tiJournal.IsSelected = true;
                return;
            }
            CheckLoadJournal(cmbJahrJournal, false);
        }

        private void SaveWindowAndZoom()
        {
            ConfigStore.IsMaximized = WindowState == WindowState.Maximized;
            if (WindowState == WindowState.Normal)
            {
                ConfigStore.Left = (int)Left;
                ConfigStore.Top = (int)Top;
                ConfigStore.Width = (int)Width;
                ConfigStore.Height = (int)Height;
            }
            if (cboZoom.SelectedIndex >= 0)
                ConfigStore.Zoom = UIConsts.ZoomLevels[cboZoom.SelectedIndex];
            SaveZoomInfo(null);
        }

        /// <summary>The window and the document views come back as SaveWindowAndZoom kept them.</summary>
        private void LoadWindowAndZoom()
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = ConfigStore.Left;
            Top = ConfigStore.Top;
            Width = ConfigStore.Width;
            Height = ConfigStore.Height;
            if (ConfigStore.IsMaximized)
                WindowState = WindowState.Maximized;

            Action<TDocumentViewer, int, int, int> set = (dv, iZoom, iLeft, iTop) => { dv.Zoom = iZoom; dv.Left = iLeft; dv.Top = iTop; };
            set(dvLieferantenBeleg, ConfigStore.LBZoom, ConfigStore.LBLeft, ConfigStore.LBTop);
            set(dvKundenBeleg, ConfigStore.KBZoom, ConfigStore.KBLeft, ConfigStore.KBTop);
            set(dvEntsorgungsBeleg, ConfigStore.EBZoom, ConfigStore.EBLeft, ConfigStore.EBTop);
            set(docViewerBestandsliste, ConfigStore.ListenZoomBestandsliste, ConfigStore.ListenLeftBestandsliste, ConfigStore.ListenTopBestandsliste);
            set(docViewerJournal, ConfigStore.ListenZoomJournal, ConfigStore.ListenLeftJournal, ConfigStore.ListenTopJournal);
            set(docViewerLieferantenkonto, ConfigStore.ListenZoomLieferantenkonto, ConfigStore.ListenLeftLieferantenkonto, ConfigStore.ListenTopLieferantenkonto);
            set(docViewerKundenkonto, ConfigStore.ListenZoomKundenkonto, ConfigStore.ListenLeftKundenkonto, ConfigStore.ListenTopKundenkonto);
            set(docViewerSuchtmittelkonto, ConfigStore.ListenZoomSuchtmittelkonto, ConfigStore.ListenLeftSuchtmittelkonto, ConfigStore.ListenTopSuchtmittelkonto);
            set(docViewerDeckblatt, ConfigStore.ListenZoomDeckblatt, ConfigStore.ListenLeftDeckblatt, ConfigStore.ListenTopDeckblatt);
        }

        /// <summary>
        /// Keeps the zoom and scroll position of the document views (of the given one, or of all
        /// when null), so the next start shows them the same way.
        /// </summary>
        private void SaveZoomInfo(TDocumentViewer dv)
        {
            if (dv == null || dv == dvLieferantenBeleg) { ConfigStore.LBZoom = (int)dvLieferantenBeleg.Zoom; ConfigStore.LBLeft = (int)dvLieferantenBeleg.Left; ConfigStore.LBTop = (int)dvLieferantenBeleg.Top; }
            if (dv == null || dv == dvKundenBeleg) { ConfigStore.KBZoom = (int)dvKundenBeleg.Zoom; ConfigStore.KBLeft = (int)dvKundenBeleg.Left; ConfigStore.KBTop = (int)dvKundenBeleg.Top; }
            if (dv == null || dv == dvEntsorgungsBeleg) { ConfigStore.EBZoom = (int)dvEntsorgungsBeleg.Zoom; ConfigStore.EBLeft = (int)dvEntsorgungsBeleg.Left; ConfigStore.EBTop = (int)dvEntsorgungsBeleg.Top; }
            if (dv == null || dv == docViewerBestandsliste) { ConfigStore.ListenZoomBestandsliste = (int)docViewerBestandsliste.Zoom; ConfigStore.ListenLeftBestandsliste = (int)docViewerBestandsliste.Left; ConfigStore.ListenTopBestandsliste = (int)docViewerBestandsliste.Top; }
            if (dv == null || dv == docViewerJournal) { ConfigStore.ListenZoomJournal = (int)docViewerJournal.Zoom; ConfigStore.ListenLeftJournal = (int)docViewerJournal.Left; ConfigStore.ListenTopJournal = (int)docViewerJournal.Top; }
            if (dv == null || dv == docViewerLieferantenkonto) { ConfigStore.ListenZoomLieferantenkonto = (int)docViewerLieferantenkonto.Zoom; ConfigStore.ListenLeftLieferantenkonto = (int)docViewerLieferantenkonto.Left; ConfigStore.ListenTopLieferantenkonto = (int)docViewerLieferantenkonto.Top; }
            if (dv == null || dv == docViewerKundenkonto) { ConfigStore.ListenZoomKundenkonto = (int)docViewerKundenkonto.Zoom; ConfigStore.ListenLeftKundenkonto = (int)docViewerKundenkonto.Left; ConfigStore.ListenTopKundenkonto = (int)docViewerKundenkonto.Top; }
            if (dv == null || dv == docViewerSuchtmittelkonto) { ConfigStore.ListenZoomSuchtmittelkonto = (int)docViewerSuchtmittelkonto.Zoom; ConfigStore.ListenLeftSuchtmittelkonto = (int)docViewerSuchtmittelkonto.Left; ConfigStore.ListenTopSuchtmittelkonto = (int)docViewerSuchtmittelkonto.Top; }
            if (dv == null || dv == docViewerDeckblatt) { ConfigStore.ListenZoomDeckblatt = (int)docViewerDeckblatt.Zoom; ConfigStore.ListenLeftDeckblatt = (int)docViewerDeckblatt.Left; ConfigStore.ListenTopDeckblatt = (int)docViewerDeckblatt.Top; }
        }
    }
}
