/*
 * Declares the state held by the main ribbon window's partial class. This includes business
 * objects for partners, stock, documents, users, journal, closing, narcotics, system, login and
 * lists, plus a booking status per area, window-placement tracking, timers and re-entry guard
 * counters. Fields without an initializer start at the language default of null, zero or false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Ribbon.Ribbon;

using DAL;
using BLL;
using FensaRex.Dialoge;

namespace FensaRex  
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow
    {        
        internal BLL.GeschaeftspartnerBO gpbo = null;
        BLL.LagerstandBO lbbo;
        internal BLL.BelegBO bboDefault;
        internal BLL.BelegBO bboLB;
        internal BLL.BelegBO bboKB;
        internal BLL.BelegBO bboEB;
        internal BLL.BelegBO bboEE;
        internal BLL.BelegBO bboKorrB;
        /// <summary>
        /// Sized for six entries, the same number as the named BelegBO fields above. Its elements
        /// start null, and this declaration does not link them to those fields.
        /// </summary>
        internal BLL.BelegBO[] bboAll = new BLL.BelegBO[6];
        internal BLL.BenutzerBO bzbo;
        BLL.JournalBO jbo;
        BLL.AbschlussBO abo;
        internal BLL.SuchtmittelBO sbo;
        BLL.SystemBO sysbo;
        BLL.LoginBO logbo;
        BLL.ListenBO lbo;        
        BLL.ListenBO bestandsliste;
        BLL.ListenBO suchtmittelkonto;
        BLL.ListenBO lieferantenkonto;
        BLL.ListenBO kundenkonto;
        BLL.ListenBO journalliste;
        BLL.ListenBO deckblatt;
        BLL.ListenBO rezeptkontrolle;

        MainCodeBehind mcb;
                
        internal Buchungsstatus _BuchungsstatusLB;
        internal Buchungsstatus _BuchungsstatusKB;
        internal Buchungsstatus _BuchungsstatusEB;
        internal Buchungsstatus _BuchungsstatusEE;
        internal Buchungsstatus _BuchungsstatusKorrB;
        internal Buchungsstatus _BuchungsstatusInv;
        internal Buchungsstatus _BuchungsstatusJA;
        internal Buchungsstatus _BuchungsstatusAA;
        internal Buchungsstatus _BuchungsstatusBenutzer;

        bool bIgnore = false;
        Key _lastKey = Key.None;
        
        bool _Loaded = false;
        int _MaximizedLeft = 0;
        /// <summary>
        /// Starts at Normal like _lastWindowState, so both remembered window states agree before
        /// either is changed.
        /// </summary>
        WindowState _lastlastWindowState = System.Windows.WindowState.Normal;
        bool Moved = false;
        WindowState _lastWindowState = System.Windows.WindowState.Normal;
               

        BLL.ParameterBO _pbo = null;

        #region Journal Members

        internal long _JournalStatusUpdateCS = 0;
        internal int _JournalJahr = 0;

        HashSet<int> lstSelectedJournal;
        
        #endregion Journal Members

        #region Listen Members

        private int _LastYear = 0;
        bool _updatingListenMembers = false;

        #endregion Listen Members

        #region Buchungs Members

        #region Lieferantenbeleg
        internal Lieferant _VorbelegLieferant = null;
        #endregion Lieferantenbeleg
        #region Kundenbeleg
        // Scan
        public const int SCAN_NORMAL = 0;
        /// <summary>
        /// The scan constants 0, 1 and 2 are distinct public values, so callers can switch on them
        /// without overlap.
        /// </summary>
        public const int SCAN_DUNKEL = 1;
        public const int SCAN_HELL = 2;
        bool bStdKundenBelegSet = false;
        bool bStdLieferantenBelegSet = false;
        bool bStdEntsorgungsBelegSet = false;
        bool bStdErstErfassungsBelegSet = false;
        #endregion Kundenbeleg
        #region gespeichbuch: Doz an BO
        const int ADD_CURRENT_BEMERKUNG___FALSE = 0;
        const int ADD_CURRENT_BEMERKUNG___TRUE = 1;
        const int ADD_CURRENT_BEMERKUNG___EMPTY = 2;
        /// <summary>
        /// The two Dokubuchung codes, 10 and 20, lie outside the 0 to 2 range of the other three
        /// codes, so none can be mistaken for another.
        /// </summary>
        const int ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_OK = 10;
        const int ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK = 20;
        /// <summary>
        /// volatile stops the compiler and runtime from caching this flag, so each thread reads the
        /// latest write; a check followed by a set is still not atomic.
        /// </summary>
        volatile bool _bIsCalcLagerstand = false;
        #endregion gespeichbuch: Doz an BO

        #endregion Buchungs Members

        #region Sonderbuchungs Members

        /// <summary>
        /// The sense is inverted: HIDE is true and SHOW is false, so a bool taking these constants
        /// means hidden when true.
        /// </summary>
        const bool HIDE = true;
        const bool SHOW = false;
        string _Korrekturbeleg_UI_CS;

        #endregion Sonderbuchungs Members

        #region Druckvorgang Members

        List<ListenArt> PrintListQueue = new List<ListenArt>();
        DateTime PrintListQueueStichtag = DateTime.MinValue;

        #endregion Druckvorgang Members


        #region Numeric Comboboxen
        private string _currentListenLieferantCS = "";
        private string _currentListenKundenCS = "";
        private string _currentListenSuchtmittelCS = "";
        #endregion Numeric Comboboxen

        #region Statusdialog Datenübernahme

        StatusAltdatenUebernahme _dlgStatusDatenUebernahme;
        StatusDatendienst _dlgStatusDienst;

        #endregion Statusdialog Datenübernahme

        #region Protokoll Members

        HashSet<int> lstSelectedProtokoll;

        #endregion Protokoll Members

        #region StatusBar Status-Update
        int _statusValue = 0;
        int _statusCounter = 0;
        int _statusMax = 0;
        #endregion StatusBar Status-Update

        #region Geschäftspartner Members

        /// <summary>
        /// Being nullable, null is a state separate from every BelegArt value.
        /// </summary>
        private BelegArt? _BASelect = null;

        /// <summary>
        /// A DispatcherTimer raises Tick on its dispatcher's thread, so Tick handlers can touch the
        /// window's controls directly; both timers start null.
        /// </summary>
        DispatcherTimer dtSuchtmittelStamm = null;
        DispatcherTimer dtLoadDetailsBenutzer = null;

        System.Windows.Media.Brush OrigBorder;


        #endregion Geschäftspartner Members

        #region Backup Members

        int _Jahr_PropertyChanged_Temp = 0;

        /// <summary>
        /// Because it is static, every Main instance shares this flag, and it keeps its value for
        /// the life of the process rather than one window.
        /// </summary>
        static bool bSicherung_atProgrammbeendigung_Done = false;

        #endregion Backup Members

        #region Tabcontrol Members

        System.Windows.Controls.TabItem lastSelected;

        #endregion Tabcontrol Members


        #region Gemeinsame Member

        int IsInDoCheckBuchungsdatum = 0;
        bool _bAllowBuchenSelectionChanged = true;

        DispatcherTimer dtAbschlussDetails = null;

        DependencyObject deplistBoxSuchtmittel;
        DependencyObject deplistBoxLieferanten;
        DependencyObject deplistBoxKunden;
        DependencyObject deplistBoxBenutzer;

        #endregion Gemeinsame Member

        #region Reorganisationsmember
        int _ReorganisationEscapeCount = 0;
        #endregion Reorganisationsmember

        #region BenutzerDocuments UI-Vergleiche members

        int IsIn_CheckUnchangedBenutzerDokumente;

        #endregion BenutzerDocuments UI-Vergleiche members

        #region LagerstandBuchungsdatum_Checked BO-Member

        /// <summary>
        /// volatile gives each thread the current value, but an increment or decrement of this
        /// counter is still a separate read and write and is not atomic.
        /// </summary>
        volatile int _IsInLagerstandBuchungsdatum_Checked = 0;

        #endregion LagerstandBuchungsdatum_Checked BO-Member
    }
}
