/*
 * Builds the per-document-type Buchungsstatus objects that tie each booking screen's controls,
 * lists and callbacks together, and computes a cached list of Suchtmittel with stock and activity
 * flags. InitBuchungsstatussystem creates a BuchungsstatusInfo and calls each Init method in turn.
 * Each Init method stores its state in the matching _m field, and the next line registers that
 * field. Focus handlers and the CancelBeleg and ClearPosition delegates are attached only after
 * every state exists. PrepareFLSuchtmittelListe keeps its result and the values it was computed
 * from on the Buchungsstatus passed in, guarded by lck_FLSuchtmittelListeFirst, so a repeat call
 * with unchanged inputs returns the same list instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BelveDex.PflegeControls;
using DraleRia;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Xps;
using System.Data.Objects;
using System.Drawing.Printing;
using System.Windows.Xps.Serialization;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Data.Objects.DataClasses;
using System.Security.Cryptography;
using DAL;

namespace FensaRex
{
    public partial class MainCodeBehind
    {
        /// <summary>
        /// Turns off display attributes the current settings don't use. With colours off the
        /// background becomes SM_BG_KEINE, and with colour-code sorting off Order becomes 0. Either
        /// flag true leaves that property as it is.
        /// </summary>
        private void CheckReset(StaerkeStueck ss, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            if (!bSuchtmittellisteFarben) ss.Background = SM_BG_KEINE;

            if (!bSuchtmittellisteFarbcodesSortierungRelevant) ss.Order = 0;

        }
        /// <summary>
        /// Returns the Suchtmittel of pBBo with FL_* flags and stock figures computed for the
        /// cut-off date dt. The result is cached on currState and keyed by dt, the journal
        /// changeset of dt's year, the SM version, pBBo.UniqueId and bDeaktivierteAnzeigen. If any
        /// one of them differs, the list is rebuilt from GetLagerstand(dt) and stored on currState.
        /// </summary>
        public List<Suchtmittel> PrepareFLSuchtmittelListe(DateTime dt, BLL.BelegBO pBBo, Buchungsstatus currState, bool bDeaktivierteAnzeigen)
        {
            // When both stored changeset strings are empty, the store refresh of each Suchtmittel
            // and StaerkeStueck further down is skipped. Stock is still always taken from the
            // freshly queried lager list.
            bool isAlwaysRecalculate = currState.TempSMChangeset == "" && currState.TempLagerstandChangeset == "";
            // 1 January of the previous calendar year. A call made on any day of year Y gives 1
            // January of Y-1.
            DateTime dt1JahrZurueck = new DateTime(DateTime.Now.AddYears(-1).Year, 1, 1);
            // Both version values are read before any lock is taken. A journal change in dt's
            // year, or a new SM version, makes the cached list stale.
            string journalCS = DAL.ViewAccess.GetJournalCS(dt.Year);
            string smVersion = DAL.ViewAccess.GetSMVersion();

            // A fast path for a cache hit. It returns the stored list without querying stock and
            // without the wait below.
            lock (lck_FLSuchtmittelListeFirst)
            {
                if (dt == currState.TempLagerstandStichtag
                    && currState.TempLagerstandChangeset == journalCS
                    && currState.TempSMChangeset == smVersion
                    && currState.TempBBOId == pBBo.UniqueId
                    && bDeaktivierteAnzeigen == currState.DeaktivierteAnzeigen
                    )
                {
                    // das ergebnis ist schon gecacht
                    return currState.TempLagerstandListe;
                }
            }

            // The call that brings count to 1 goes straight on. Any other call waits 100 ms first,
            // which gives a computation already running time to fill the cache before the check is
            // repeated.
            if (Interlocked.Add(ref count, 1) != 1) 
                Thread.Sleep(100);

            // The same cache test again, because another thread may have stored a matching result
            // during the wait.
            lock (lck_FLSuchtmittelListeFirst)
            {
                if (dt == currState.TempLagerstandStichtag
                    && currState.TempLagerstandChangeset == journalCS
                    && currState.TempSMChangeset == smVersion
                    && currState.TempBBOId == pBBo.UniqueId
                    && bDeaktivierteAnzeigen == currState.DeaktivierteAnzeigen
                    )
                {
                    // das ergebnis ist schon gecacht
                    return currState.TempLagerstandListe;
                }
            }


            // The whole rebuild and the write of all six cache fields happen under one lock.
            // Another thread therefore never sees a list paired with keys from a different
            // computation.
            lock (lck_FLSuchtmittelListeFirst)
            {
                // Stock rows for the cut-off date. Each StaerkeStueck is later matched against
                // this list by StaerkeStueckNr.
                List<DAL.ViewKlassen.VWLagerstand> lager = DAL.ViewAccess.GetLagerstand(dt);

                List<Suchtmittel> lstSM = pBBo.GetSuchtmittel();
                // With deactivated entries hidden, a filtered copy replaces the list from
                // GetSuchtmittel. Otherwise that list is used and cached as returned.
                if (!bDeaktivierteAnzeigen)
                {
                    lstSM = lstSM.Where(n => !n.IstDeaktiviert).ToList();
                }
                for (int i = 0; i < lstSM.Count; i++)
                {
                    var sm = lstSM[i];

                    // Every flag is cleared first, so after the loop each one is true only if this
                    // pass set it. Unless the refresh is skipped, sm is then reloaded with
                    // RefreshMode.StoreWins, and calls on pBBo.en are serialised by locking it.
                    sm.FL_SuchtmittelAktivSet = false;
                    sm.FL_SuchtmittelAktiv = false;
                    sm.FL_Lagerstand = 0;
                    sm.FL_SuchtmittelEingangInLetzten2Jahren = false;
                    sm.FL_SuchtmittelLagerstandPositiv = false;

                    // Lagerstand neu holen
                    if (!isAlwaysRecalculate)
                        lock (pBBo.en) pBBo.en.Refresh(RefreshMode.StoreWins, sm);

                    // The loop runs over a ToList copy of the collection, so a change to
                    // sm.StaerkeStueck during the refresh does not break the enumeration. Each
                    // StaerkeStueck is reset and, unless skipped, refreshed just like sm.
                    foreach (StaerkeStueck ss in sm.StaerkeStueck.ToList())
                    {
                        ss.FL_Lagerstand = 0;
                        ss.FL_SuchtmittelAktiv = false;
                        ss.FL_SuchtmittelEingangInLetzten2Jahren = false;
                        ss.FL_SuchtmittelLagerstandPositiv = false;

                        // Lagerstand neu holen
                        if (!isAlwaysRecalculate)
                            lock (pBBo.en) pBBo.en.Refresh(RefreshMode.StoreWins, ss);

                        // im Lager wird immer berechnet
                        var lagerstand = lager.FirstOrDefault(n => n.StaerkeStueckNr == ss.StaerkeStueckNr);
                        // A StaerkeStueck with no stock row keeps FL_Lagerstand 0 and both stock
                        // flags false.
                        if (lagerstand != null)
                        {
                            ss.FL_Lagerstand = lagerstand.Anzahl;

                            // A single StaerkeStueck with positive stock is enough to mark the
                            // whole Suchtmittel as positive. With stocks of 0 and 3, sm is marked
                            // true, the first StaerkeStueck false and the second true.
                            if (lagerstand.Anzahl > 0)
                            {
                                sm.FL_SuchtmittelLagerstandPositiv = true;
                                ss.FL_SuchtmittelLagerstandPositiv = true;
                            }
                            // auch alle anderen Datenpunkte sind aus deren Formel zu berechnen
                            if (lagerstand.LastOrder >= dt1JahrZurueck)
                            {
                                // This is reached when LastOrder is on or after 1 January of the
                                // previous year. The window is therefore the current and the
                                // previous calendar year, not a rolling two years.
                                sm.FL_SuchtmittelEingangInLetzten2Jahren = true;
                                ss.FL_SuchtmittelEingangInLetzten2Jahren = true;
                            }
                        }

                        if (ss.IstAktiv && !sm.IstDeaktiviert)
                        {
                            if (!sm.FL_SuchtmittelAktivSet)
                            {
                                sm.FL_SuchtmittelAktiv = true;
                                ss.FL_SuchtmittelAktiv = true;
                            }
                        }
                        else
                        {
                            ss.FL_SuchtmittelAktiv = false;
                        }

                        // A deactivated Suchtmittel overrides everything above: it sets
                        // FL_SuchtmittelAktivSet and forces the activity flags of sm and of the
                        // current StaerkeStueck to false.
                        if (sm.IstDeaktiviert)
                        {
                            sm.FL_SuchtmittelAktivSet = true;
                            sm.FL_SuchtmittelAktiv = false;
                            ss.FL_SuchtmittelAktiv = false;
                        }
                    }
                }

                currState.TempLagerstandListe = lstSM;
                currState.TempLagerstandChangeset = journalCS;
                currState.TempLagerstandStichtag = dt;
                currState.TempSMChangeset = smVersion;
                currState.TempBBOId = pBBo.UniqueId;
                currState.DeaktivierteAnzeigen = bDeaktivierteAnzeigen;

                return currState.TempLagerstandListe;
            }
        }

        /// <summary>
        /// Loads the Suchtmittel combo for the five booking types that have one. Each call gets
        /// that type's state, combo box, date text box and BelegBO, and bSync is passed through
        /// unchanged.
        /// </summary>
        internal void InitSuchtmittelACBs(bool bSync = false)
        {
            _m.LoadBelegSuchtmittel(_m._BuchungsstatusLB, _m.acbLBSuchtmittel, _m.txtLBDatum, _m.bboLB, bSync);
            _m.LoadBelegSuchtmittel(_m._BuchungsstatusKB, _m.acbKBSuchtmittel, _m.txtKBDatum, _m.bboKB, bSync);
            _m.LoadBelegSuchtmittel(_m._BuchungsstatusEB, _m.acbEBSuchtmittel, _m.txtEBDatum, _m.bboEB, bSync);
            _m.LoadBelegSuchtmittel(_m._BuchungsstatusEE, _m.acbEESuchtmittel, _m.txtEEDatum, _m.bboEE, bSync);
            _m.LoadBelegSuchtmittel(_m._BuchungsstatusKorrB, _m.acbKorrBSuchtmittel, _m.txtKorrBDatum, _m.bboKorrB, bSync);
        }

        #region Buchungsstatussystem

        /// <summary>
        /// Each Init method assigns its _m._Buchungsstatus field, and the AddBuchungsstatus call
        /// after it reads that field. Swapping a pair would register the previous value of the
        /// field instead.
        /// </summary>
        internal void InitBuchungsstatussystem()
        {
            _m._BuchungsstatusInfo = new BuchungsstatusInfo();

            InitBuchungsstatusLieferantenbeleg();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusLB);

            InitBuchungsstatusKundenbeleg();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusKB);

            InitBuchungsstatusEntsorgungsbeleg();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusEB);

            InitBuchungsstatusKorrekturbeleg();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusKorrB);

            InitBuchungsstatusErsterfassungsBeleg();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusEE);

            InitBuchungsstatusInventur();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusInv);

            InitBuchungsstatusAbschluss();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusJA);

            InitBuchungsstatusAbschlussAufheben();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusAA);

            InitBuchungsstatusBenutzer();
            _m._BuchungsstatusInfo.AddBuchungsstatus(_m._BuchungsstatusBenutzer);

            // GotFocusSelectAllList is filled inside the Init methods, for example with
            // txtLBMenge, so handlers can only be attached after those methods have run. A second
            // call of this method would attach each handler again.
            _m._BuchungsstatusLB.GotFocusSelectAllList.ForEach(n => n.GotFocus += n_GotFocusSelectAll);
            _m._BuchungsstatusKB.GotFocusSelectAllList.ForEach(n => n.GotFocus += n_GotFocusSelectAll);
            _m._BuchungsstatusEB.GotFocusSelectAllList.ForEach(n => n.GotFocus += n_GotFocusSelectAll);
            _m._BuchungsstatusKorrB.GotFocusSelectAllList.ForEach(n => n.GotFocus += n_GotFocusSelectAll);
            _m._BuchungsstatusEE.GotFocusSelectAllList.ForEach(n => n.GotFocus += n_GotFocusSelectAll);

            // CancelBeleg goes to seven states and ClearPosition to five; the remaining registered
            // states get neither here.
            _m._BuchungsstatusLB.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusKB.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusEB.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusKorrB.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusEE.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusInv.CancelBeleg = _m.CancelBeleg;
            _m._BuchungsstatusJA.CancelBeleg = _m.CancelBeleg;

            _m._BuchungsstatusLB.ClearPosition = _m.ClearPosition;
            _m._BuchungsstatusKB.ClearPosition = _m.ClearPosition;
            _m._BuchungsstatusEB.ClearPosition = _m.ClearPosition;
            _m._BuchungsstatusKorrB.ClearPosition = _m.ClearPosition;
            _m._BuchungsstatusEE.ClearPosition = _m.ClearPosition;
        }

        /// <summary>
        /// Selects the whole text when the box gets focus, so typing replaces the old value. It is
        /// attached through GotFocusSelectAllList, whose entries shown here are the quantity text
        /// boxes.
        /// </summary>
        private void n_GotFocusSelectAll(object sender, RoutedEventArgs e)
        {

            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Binds the supplier-document screen's controls to a new Buchungsstatus. Fields that don't
        /// apply to this type are explicitly set to null, and the state is stored in
        /// _m._BuchungsstatusLB.
        /// </summary>
        private void InitBuchungsstatusLieferantenbeleg()
        {
            Buchungsstatus b = new Buchungsstatus();
            b.Name = "Lieferantenbeleg";
            b.BelegArt = BelegArt.LieferantenBeleg;
            b.BelegArtEcht = BelegArt.LieferantenBeleg;
            b.RibbonRadioButton = _m.rrbLieferantenBeleg;
            b.RibbonTab = _m.rtBuchen;
            b.TTabItem = _m.tiLieferantenBeleg;
            b.Grid = _m.gridLB;
            b.TabItemMain = _m.tiBuchen;

            // A callback that Buchungsstatus can invoke to put focus on the first input field.
            b.SelectFirstField = SelectFirst;

            b.CurrentBeleg = null;
            // nicht für LB
            b.cboBelegReferenz = null;

            // nicht für LB
            b.VorbelegDatum = null;

            b.txtBelegDatum = _m.txtLBDatum;
            b.txtLBBelegNummer = _m.txtLBBelegNummer;

            b.cboLBBelegLieferant = _m.acbLBLieferant;
            b.cboLBBelegLieferant.SelectionChanged += b.SelectionChanged;
            b.txtBelegText = _m.tbLieferantenBeleg;
            b.txtEditing = _m.tbLBEditing;
            b.txtDokuBeleg = _m.tbLBDoku;
            b.txtBelegBemerkung = _m.txtLBBemerkung;
            b.txtBelegMenge = _m.txtLBMenge;
            b.txtTablettenZahl = null;
            b.cboBelegStaerke = _m.acbLBStaerke;
            b.cboBelegSuchtmittel = _m.acbLBSuchtmittel;
            b.cboBelegSuchtmittel.SelectionChanged += b.SelectionChanged;
            // nicht für LB
            b.panStueckAngabe = null;
            b.colAnbruch = null;
            b.colAnbruchSpace = null;

            b.gridPositionsbearbeitung = _m.gridLBPositionen;
            b.cmdPositionUp = _m.cmdLBPositionUp;
            b.cmdPositionDown = _m.cmdLBPositionDown;
            b.cmdPositionLeft = _m.cmdLBPositionLeft;
            b.cmdPositionDel = _m.cmdLBPositionDel;

            b.BelegPositionen = new TList<PositionsEintrag>();
            b.BelegPositionenOriginal = null;
            b.BelegPositionenResultierend = new TList<DAL.LagerstandInfo>();
            b.CurrentlyEditedPositionsEintrag = null;

            b.lvBelegPositionen = _m.lvLBPositionen;
            b.lvBelegPositionen.ItemsSource = b.BelegPositionen;

            // Of the four stock and document list views, this screen uses only the one for stock
            // after booking.
            b.lvBelegPositionenLagerstandVorher = null;
            b.lvBelegPositionenLagerstandNachher = _m.lvLBLagerstand;
            b.lvBelegPositionenOriginalBeleg = null;
            b.lvBelegPositionenResultierenderBeleg = null;

            
            b.radLagerstandBuchungsdatum = _m.radLBLagerstandBuchungsdatum;
            b.radLagerstandHeute = _m.radLBLagerstandHeute;
            b.lblBedeutung = _m.lblLBBedeutung;
            b.lblFarberklaerung = _m.lblLBFarberklaerung;
            b.lblFarberklaerungGrau1 = _m.lblLBFarberklaerungGrau1;
            b.lblFarberklaerungGrau2 = _m.lblLBFarberklaerungGrau2;
            b.stpLVInfoLagerstand = _m.stpLBLVInfoLagerstand;
            
            b.throbberLagerstandInfoVorher = null;
            b.throbberLagerstandInfo = _m.throbberLBLagerstandInfo;
            b.lstDokumente = _m.pvLBLB;

            b.docBelegViewer = _m.dvLieferantenBeleg;
            
            b.cmdPositionOK = _m.btnLBPosOK;
            b.cmdBelegOK = _m.btnLBBlgOK;
            b.cmdBelegAbbrechen = _m.btnLBBlgAbbr;
            b.cmdSignaturTemporaerAufheben = _m.btnLBSignaturTemporaerAufheben;

            // Hands the state the checks and the clean-up and navigation actions it calls back
            // into. Each of the three Init methods shown wires the same ones.
            b.DoCheckAltdatenuebernahmeEmpfohlen = _m.DoCheckAltdatenuebernahmeEmpfohlen;
            b.ClearBelegGoToAltdatenUebernahme = ClearBelegGoToAltdatenUebernahme;
            b.ClearBelegGoToErsterfassung = ClearBelegGoToErsterfassung;
            b.DoCheckLeeresJahrKorrekt = _m.CheckEmptyJahrKorrekt;
            
            b.ClearBeleg = _m.CleanUpBeleg;

            // This must run before InitBuchungsstatussystem calls AddBuchungsstatus, which reads
            // this field.
            _m._BuchungsstatusLB = b;
            _m._BuchungsstatusLB.GotFocusSelectAllList.Add(_m.txtLBMenge);
        }

        /// <summary>
        /// Like the supplier screen, but with a customer combo instead of a supplier combo. It also
        /// fills the fields for prescription number, vignette number, tablet count, count quantity,
        /// strength label, piece panel and the Anbruch columns, which the supplier screen leaves
        /// null or unset.
        /// </summary>
        private void InitBuchungsstatusKundenbeleg()
        {
            Buchungsstatus b = new Buchungsstatus();
            b.Name = "Kundenbeleg";
            b.BelegArt = BelegArt.KundenBeleg;
            b.BelegArtEcht = BelegArt.KundenBeleg;
            b.RibbonRadioButton = _m.rrbKundenBeleg;
            b.RibbonTab = _m.rtBuchen;
            b.TTabItem = _m.tiKundenBeleg;
            b.Grid = _m.GridKB;
            b.TabItemMain = _m.tiBuchen;

            b.SelectFirstField = SelectFirst;

            b.CurrentBeleg = null;
            // hier wäre es "Referenzlieferant"
            b.cboBelegReferenz = null;

            // nicht für KB
            b.VorbelegDatum = null;

            b.txtBelegDatum = _m.txtKBDatum;

            b.cboKBBelegKunde = _m.acbKBKunde;
            b.cboKBBelegKunde.SelectionChanged += b.SelectionChanged;
            b.txtKBRezeptnummer = _m.txtKBRezeptNummer;
            b.txtKBSGVignettenummer = _m.txtKBSGVignette;
            b.txtBelegText = _m.tbKundenBeleg;
            b.txtEditing = _m.tbKBEditing;
            b.txtDokuBeleg = _m.tbKBDoku;
            b.txtBelegBemerkung = _m.txtKBBemerkung;
            b.txtBelegMenge = _m.txtKBBelegMenge;
            b.txtTablettenZahl = _m.txtKBTablettenZahl;
            b.txtZaehlMengeSG2 = _m.txtKBZaehlMengeSG2;
            b.lblZaehlMenge = _m.lblKBZaehlmenge;
            b.lblStaerke = _m.lblKBStaerke;
            b.cboBelegStaerke = _m.acbKBStaerke;
            b.cboBelegSuchtmittel = _m.acbKBSuchtmittel;
            b.cboBelegSuchtmittel.SelectionChanged += b.SelectionChanged;
            b.panStueckAngabe = _m.panKBStueckAngabe;
            b.colAnbruch = _m.colKBAnbruch;
            b.colAnbruchSpace = _m.colKBAnbruchSpace;

            b.gridPositionsbearbeitung = _m.gridKBPositionen;
            b.cmdPositionUp = _m.cmdKBPositionUp;
            b.cmdPositionDown = _m.cmdKBPositionDown;
            b.cmdPositionLeft = _m.cmdKBPositionLeft;
            b.cmdPositionDel = _m.cmdKBPositionDel;

            // A new positions list and result list for this screen, separate from those of the
            // other booking types.
            b.BelegPositionen = new TList<PositionsEintrag>();
            b.BelegPositionenOriginal = null;
            b.BelegPositionenResultierend = new TList<DAL.LagerstandInfo>();
            b.CurrentlyEditedPositionsEintrag = null;

            b.lvBelegPositionen = _m.lvKBPositionen;
            b.lvBelegPositionen.ItemsSource = b.BelegPositionen;

            b.lvBelegPositionenLagerstandVorher = null;
            b.lvBelegPositionenLagerstandNachher = _m.lvKBLagerstand;
            b.lvBelegPositionenOriginalBeleg = null;
            b.lvBelegPositionenResultierenderBeleg = null;

            b.radLagerstandBuchungsdatum = _m.radKBLagerstandBuchungsdatum;
            b.radLagerstandHeute = _m.radKBLagerstandHeute;
            b.lblBedeutung = _m.lblKBBedeutung;
            b.lblFarberklaerung = _m.lblKBFarberklaerung;
            b.lblFarberklaerungGrau1 = _m.lblKBFarberklaerungGrau1;
            b.lblFarberklaerungGrau2 = _m.lblKBFarberklaerungGrau2;
            b.stpLVInfoLagerstand = _m.stpKBLVInfoLagerstand;

            b.throbberLagerstandInfoVorher = null;
            b.throbberLagerstandInfo = _m.throbberKBLagerstandInfo;
            b.lstDokumente = _m.pvLBKB;

            b.docBelegViewer = _m.dvKundenBeleg;

            b.cmdPositionOK = _m.btnKBPosOK;
            b.cmdBelegOK = _m.btnKBBlgOK;
            b.cmdBelegAbbrechen = _m.btnKBAbbr;
            b.cmdSignaturTemporaerAufheben = _m.btnKBSignaturTemporaerAufheben;

            b.DoCheckAltdatenuebernahmeEmpfohlen = _m.DoCheckAltdatenuebernahmeEmpfohlen;
            b.ClearBelegGoToAltdatenUebernahme = ClearBelegGoToAltdatenUebernahme;
            b.ClearBelegGoToErsterfassung = ClearBelegGoToErsterfassung;
            b.DoCheckLeeresJahrKorrekt = _m.CheckEmptyJahrKorrekt;

            b.ClearBeleg = _m.CleanUpBeleg;

            // Stored before the quantity box is registered for select-all, which reads the list
            // through this field.
            _m._BuchungsstatusKB = b;
            _m._BuchungsstatusKB.GotFocusSelectAllList.Add(_m.txtKBBelegMenge);
        }

        /// <summary>
        /// Sets up the disposal screen. It has no partner combo, so only the Suchtmittel combo is
        /// subscribed. txtTablettenZahl is never assigned here and keeps whatever a new
        /// Buchungsstatus starts with.
        /// </summary>
        private void InitBuchungsstatusEntsorgungsbeleg()
        {
            Buchungsstatus b = new Buchungsstatus();
            b.Name = "Entsorgungsbeleg";
            b.BelegArt = BelegArt.EntsorgungsBeleg;
            b.BelegArtEcht = BelegArt.EntsorgungsBeleg;
            b.RibbonRadioButton = _m.rrbEntsorgungsBeleg;
            b.RibbonTab = _m.rtBuchen;
            b.TTabItem = _m.tiEntsorgungsBeleg;
            b.Grid = _m.GridEB;
            b.TabItemMain = _m.tiBuchen;

            b.SelectFirstField = SelectFirst;

            b.CurrentBeleg = null;
            // hier wäre es "Referenzlieferant"
            b.cboBelegReferenz = null;

            // nicht für EB
            b.VorbelegDatum = null;

            b.txtBelegDatum = _m.txtEBDatum;

            b.txtBelegText = _m.tbEntsorgungsBeleg;
            b.txtEditing = _m.tbEBEditing;
            b.txtDokuBeleg = _m.tbEBDoku;
            b.txtBelegBemerkung = _m.txtEBBemerkung;
            b.txtBelegMenge = _m.txtEBMenge;
            b.cboBelegStaerke = _m.acbEBStaerke;
            b.cboBelegSuchtmittel = _m.acbEBSuchtmittel;
            b.cboBelegSuchtmittel.SelectionChanged += b.SelectionChanged;
            // nicht für EB
            b.panStueckAngabe = null;
            b.colAnbruch = null;
            b.colAnbruchSpace = null;

            b.gridPositionsbearbeitung = _m.gridEBPositionen;
            b.cmdPositionUp = _m.cmdEBPositionUp;
            b.cmdPositionDown = _m.cmdEBPositionDown;
            b.cmdPositionLeft = _m.cmdEBPositionLeft;
            b.cmdPositionDel = _m.cmdEBPositionDel;

            // The same list setup as on the other screens. Only the stock-after-booking view is
            // bound.
            b.BelegPositionen = new TList<PositionsEintrag>();
            b.BelegPositionenOriginal = null;
            b.BelegPositionenResultierend = new TList<DAL.LagerstandInfo>();
            b.CurrentlyEditedPositionsEintrag = null;

            b.lvBelegPositionen = _m.lvEBPositionen;
            b.lvBelegPositionen.ItemsSource = b.BelegPositionen;

            b.lvBelegPositionenLagerstandVorher = null;
            b.lvBelegPositionenLagerstandNachher = _m.lvEBLagerstand;
            b.lvBelegPositionenOriginalBeleg = null;
            b.lvBelegPositionenResultierenderBeleg = null;


            b.radLagerstandBuchungsdatum = _m.radEBLagerstandBuchungsdatum;
            b.radLagerstandHeute = _m.radEBLagerstandHeute;
            b.lblBedeutung = _m.lblEBBedeutung;
            b.lblFarberklaerung = _m.lblEBFarberklaerung;
            b.lblFarberklaerungGrau1 = _m.lblEBFarberklaerungGrau1;
            b.lblFarberklaerungGrau2 = _m.lblEBFarberklaerungGrau2;
            b.stpLVInfoLagerstand = _m.stpEBLVInfoLagerstand;

            b.throbberLagerstandInfoVorher = null;
            b.throbberLagerstandInfo = _m.throbberEBLagerstandInfo;
            b.lstDokumente = _m.pvLBEB;

            b.docBelegViewer = _m.dvEntsorgungsBeleg;

            // The button set matches the supplier and customer screens, including the one for
            // temporarily lifting the signature.
            b.cmdPositionOK = _m.btnEBPosOK;
            b.cmdBelegOK = _m.btnEBBlgOK;
            b.cmdBelegAbbrechen = _m.btnEBBlgAbbr;
            b.cmdSignaturTemporaerAufheben = _m.btnEBSignaturTemporaerAufheben;

            b.DoCheckAltdatenuebernahmeEmpfohlen = _m.DoCheckAltdatenuebernahmeEmpfohlen;
            b.ClearBelegGoToAltdatenUebernahme = ClearBelegGoToAltdatenUebernahme;
            b.ClearBelegGoToErsterfassung = ClearBelegGoToErsterfassung;
            b.DoCheckLeeresJahrKorrekt = _m.CheckEmptyJahrKorrekt;

            b.ClearBeleg = _m.CleanUpBeleg;

            // Read by the AddBuchungsstatus call and by the focus wiring in
            // InitBuchungsstatussystem. txtEBMenge is the only select-all entry for this screen.
            _m._BuchungsstatusEB = b;
            _m._BuchungsstatusEB.GotFocusSelectAllList.Add(_m.txtEBMenge);
        }
        #endregion Buchungsstatussystem
    }
}
