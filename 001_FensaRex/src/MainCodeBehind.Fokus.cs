/*
 * Builds one focus manager per work area of the main window in _m. Each area's input fields and
 * buttons are registered with Add, and its position buttons, lists and views with AddLink. Each
 * manager is then handed to that area's Buchungsstatus object and to the matching entry of
 * lstRibbonRadioButtonTabItemZuordnung, found by tab item or, for Listen, by tab control; several
 * are also kept in fields of this partial class. The window's controls must exist first, because
 * the date-box subscriptions at the top dereference them directly.
 */
using System.Linq;
using System.Windows;
using BelveDex;

namespace FensaRex
{
	public partial class MainCodeBehind
	{
		#region Fokus-Manager

		/// <summary>
		/// Hooks the date boxes' lost-focus handlers. Each += adds another subscription, so calling
		/// this method twice would run each handler twice.
		/// </summary>
		internal void InitFocusSystem()
		{
			this._m.txtLBDatum.PreviewLostKeyboardFocus += this._m.txtLBDatum_PreviewLostKeyboardFocus;
			this._m.txtKBDatum.PreviewLostKeyboardFocus += this._m.txtKBDatum_PreviewLostKeyboardFocus;
			this._m.txtEBDatum.PreviewLostKeyboardFocus += this._m.txtEBDatum_PreviewLostKeyboardFocus;
			this._m.txtKorrBDatum.PreviewLostKeyboardFocus += this._m.txtKorrBDatum_PreviewLostKeyboardFocus;
			this._m.txtEEDatum.PreviewLostKeyboardFocus += this._m.txtEEDatum_PreviewLostKeyboardFocus;

			// Later blocks overwrite this local, so a manager built into it lives on only through
			// whatever its own block assigns it to.
			QUAVABEXFocusManager FM = null;
			// ---------- Aktuelle Fokus-Manager ein für alle mal einheitlich setzen ----------

			//{ ---------- Anmeldung ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			// Each block first sets MainWindow and then registers that screen's controls with Add,
			// in the sequence the manager receives them.
			FM.MainWindow = this._m;
			FM.Add(this._m.txtBenutzer);
			FM.Add(this._m.txtPasswort);
			FM.Add(this._m.btnAnmelden);
			FM.Add(this._m.btnUeben);


			//{ ---------- Listen ----------
			_fmListen = QUAVABEXFocusManager.CreateManager(true);
			_fmListen.MainWindow = this._m;
			_fmListen.Add(this._m.txtLJahr);
			_fmListen.Add(this._m.cboLMonat);
			_fmListen.Add(this._m.cboLAbschlussJahr);
			_fmListen.Add(this._m.txtLStichtag);
			_fmListen.Add(this._m.acbLSuchtmittel);
			_fmListen.Add(this._m.acbLStaerke);
			_fmListen.Add(this._m.acbListenKunde);
			_fmListen.Add(this._m.acbListenLieferant);
			_fmListen.Add(this._m.cboLSortierung);
			_fmListen.Add(this._m.chkLStuecksummen);
			_fmListen.Add(this._m.btnLAbfragen);
			// Listen
			this._m.lstRibbonRadioButtonTabItemZuordnung.Where(n => n.TC == this._m.tcListenMain).ToList().ForEach(n => n.FM = _fmListen);

			//{ ---------- Lieferanten-Belege ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			FM.Add(this._m.txtLBDatum);
			FM.Add(this._m.acbLBLieferant);
			FM.Add(this._m.txtLBBelegNummer);
			FM.Add(this._m.acbLBSuchtmittel);
			FM.Add(this._m.acbLBStaerke);
			FM.Add(this._m.txtLBMenge);
			FM.Add(this._m.txtLBBemerkung);
			FM.Add(this._m.btnLBPosOK);
			FM.Add(this._m.btnLBBlgOK);
			FM.Add(this._m.btnLBBlgAbbr);
			FM.Add(this._m.btnLBSignaturTemporaerAufheben);  // membership(280546)
			// AddLink registers the position buttons, lists, document view and pvLBLB apart from
			// the Add sequence, and the other Beleg screens repeat this split.
			FM.AddLink(this._m.cmdLBPositionDel);
			FM.AddLink(this._m.cmdLBPositionDown);
			FM.AddLink(this._m.cmdLBPositionLeft);
			FM.AddLink(this._m.cmdLBPositionUp);
			FM.AddLink(this._m.lvLBPositionen);
			FM.AddLink(this._m.lvLBLagerstand);
			FM.AddLink(this._m.dvLieferantenBeleg);
			FM.AddLink(this._m.pvLBLB);
			// The Buchungsstatus object and the ribbon tab entry below receive the same manager
			// instance.
			this._m._BuchungsstatusLB.Focusmanager = FM;
			// FirstOrDefault returns null when no entry has tiLieferantenBeleg as TI, and setting
			// FM then throws NullReferenceException, which stops setup of every later screen. The
			// same holds for each FirstOrDefault assignment below.
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiLieferantenBeleg).FM = FM;

			//{ ---------- Kunden-Belege ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			FM.Add(this._m.txtKBDatum);
			FM.Add(this._m.acbKBKunde);
			// Mirrors the supplier block but adds txtKBRezeptNummer, txtKBSGVignette,
			// txtKBZaehlMengeSG2 and txtKBTablettenZahl between the partner and remark fields.
			FM.Add(this._m.txtKBRezeptNummer);
			FM.Add(this._m.txtKBSGVignette);
			FM.Add(this._m.acbKBSuchtmittel);
			FM.Add(this._m.acbKBStaerke);
			FM.Add(this._m.txtKBZaehlMengeSG2);
			FM.Add(this._m.txtKBBelegMenge);
			FM.Add(this._m.txtKBTablettenZahl);
			FM.Add(this._m.txtKBBemerkung);
			FM.Add(this._m.btnKBPosOK);
			FM.Add(this._m.btnKBBlgOK);
			FM.Add(this._m.btnKBAbbr);
			FM.Add(this._m.btnKBSignaturTemporaerAufheben);  // membership(280546)
			FM.AddLink(this._m.cmdKBPositionDel);
			FM.AddLink(this._m.cmdKBPositionDown);
			FM.AddLink(this._m.cmdKBPositionLeft);
			FM.AddLink(this._m.cmdKBPositionUp);
			FM.AddLink(this._m.lvKBPositionen);
			FM.AddLink(this._m.lvKBLagerstand);
			FM.AddLink(this._m.dvKundenBeleg);
			FM.AddLink(this._m.pvLBKB);
			this._m._BuchungsstatusKB.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiKundenBeleg).FM = FM;

			//{ ---------- Entsorgungs-Belege ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			FM.Add(this._m.txtEBDatum);
			// Unlike the supplier and customer blocks, no partner box follows txtEBDatum.
			FM.Add(this._m.acbEBSuchtmittel);
			FM.Add(this._m.acbEBStaerke);
			FM.Add(this._m.txtEBMenge);
			FM.Add(this._m.txtEBBemerkung);
			FM.Add(this._m.btnEBPosOK);
			FM.Add(this._m.btnEBBlgOK);
			FM.Add(this._m.btnEBBlgAbbr);
			FM.Add(this._m.btnEBSignaturTemporaerAufheben);  // membership(280546)
			FM.AddLink(this._m.cmdEBPositionDel);
			FM.AddLink(this._m.cmdEBPositionDown);
			FM.AddLink(this._m.cmdEBPositionLeft);
			FM.AddLink(this._m.cmdEBPositionUp);
			FM.AddLink(this._m.lvEBPositionen);
			FM.AddLink(this._m.lvEBLagerstand);
			FM.AddLink(this._m.dvEntsorgungsBeleg);
			FM.AddLink(this._m.pvLBEB);
			this._m._BuchungsstatusEB.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiEntsorgungsBeleg).FM = FM;

			//{ ---------- Ersterfassungs-Belege ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			FM.Add(this._m.txtEEDatum);
			FM.Add(this._m.acbEESuchtmittel);
			FM.Add(this._m.acbEEStaerke);
			FM.Add(this._m.txtEEMenge);
			FM.Add(this._m.txtEEBemerkung);
			FM.Add(this._m.btnEEPosOK);
			FM.Add(this._m.btnEEBlgOK);
			FM.Add(this._m.btnEEBlgAbbr);
			FM.Add(this._m.btnEESignaturTemporaerAufheben);  // membership(280546)
			FM.AddLink(this._m.cmdEEPositionDel);
			FM.AddLink(this._m.cmdEEPositionDown);
			FM.AddLink(this._m.cmdEEPositionLeft);
			FM.AddLink(this._m.cmdEEPositionUp);
			// Ersterfassung links one position list only, with no Lagerstand list beside it.
			FM.AddLink(this._m.lvEEPositionen);
			FM.AddLink(this._m.dvErsterfassungsBeleg);
			FM.AddLink(this._m.pvLBEE);
			this._m._BuchungsstatusEE.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiErsterfassung).FM = FM;

			//{ ---------- Korrekturbeleg ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			// The Korrekturbeleg sequence starts with acbKorrBBelegReferenz ahead of the date, and
			// it links six list views plus cmdKorrBZeilestornieren.
			FM.Add(this._m.acbKorrBBelegReferenz);
			FM.Add(this._m.txtKorrBDatum);
			FM.Add(this._m.acbKorrBSuchtmittel);
			FM.Add(this._m.acbKorrBStaerke);
			FM.Add(this._m.txtKorrBBelegMenge);
			FM.Add(this._m.txtKorrBTablettenZahl);
			FM.Add(this._m.txtKorrBBemerkung);
			FM.Add(this._m.btnKorrBPosOK);
			FM.Add(this._m.btnKorrBBlgOK);
			FM.Add(this._m.btnKorrBBlgAbbr);
			FM.Add(this._m.btnKorrBSignaturTemporaerAufheben);  // membership(280546)
			FM.AddLink(this._m.cmdKorrBPositionDel);
			FM.AddLink(this._m.cmdKorrBPositionDown);
			FM.AddLink(this._m.cmdKorrBPositionLeft);
			FM.AddLink(this._m.cmdKorrBPositionUp);
			FM.AddLink(this._m.cmdKorrBZeilestornieren);
			FM.AddLink(this._m.lvKorrB2Lagerstand);
			FM.AddLink(this._m.lvKorrB2LagerstandVorher);
			FM.AddLink(this._m.lvKorrB2PositionenOhneReferenz);
			FM.AddLink(this._m.lvKorrBOriginalPositionen);
			FM.AddLink(this._m.lvKorrBPositionenMitReferenz);
			FM.AddLink(this._m.lvKorrBResultierendePositionen);
			FM.AddLink(this._m.dvKorrBBeleg);
			FM.AddLink(this._m.pvLBKorrB);
			this._m._BuchungsstatusKorrB.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiKorrekturBeleg).FM = FM;

			//{ ---------- Inventur ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			// Inventur and Abschluss use Add only, with no AddLink entries, yet still pass their
			// manager to the matching Buchungsstatus object and tab entry.
			FM.Add(this._m.txtILetzteUeberpruefung);
			FM.Add(this._m.txtIJournalnummern);
			FM.Add(this._m.txtIEmpfehlung);
			FM.Add(this._m.txtIStatus);
			FM.Add(this._m.chkIBestandslisteGeprueft);
			FM.Add(this._m.txtIBemerkung);
			FM.Add(this._m.cmdIBestandslisteDrucken);
			FM.Add(this._m.cmdIOK);
			FM.Add(this._m.cmdIAbbrechen);
			// Buchungsstatus
			this._m._BuchungsstatusInv.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiInventur).FM = FM;

			//{ ---------- Abschluss ----------
			FM = QUAVABEXFocusManager.CreateManager(true);
			FM.MainWindow = this._m;
			FM.Add(this._m.txtJAJahr);
			FM.Add(this._m.txtJAZaehler);
			FM.Add(this._m.txtJAEmpfehlung);
			FM.Add(this._m.txtJAStatus);
			FM.Add(this._m.chkJASM2);
			FM.Add(this._m.chkJABestandslisteGeprueft);
			FM.Add(this._m.txtJABemerkung);
			FM.Add(this._m.chkJADeckblatt);
			FM.Add(this._m.chkJABestandsliste);
			FM.Add(this._m.chkJAJournal);
			FM.Add(this._m.chkJASuchtmittelKonten);
			FM.Add(this._m.chkJALieferantenkonten);
			FM.Add(this._m.chkJAKundenkonten);
			FM.Add(this._m.cmdJABestandslisteDrucken);
			FM.Add(this._m.cmdJAOK);
			FM.Add(this._m.cmdJAAbbrechen);
			// Buchungsstatus
			this._m._BuchungsstatusJA.Focusmanager = FM;
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiJahresAbschluss).FM = FM;

			//{ ---------- Reorganisation ----------
			_fmReorganisation = QUAVABEXFocusManager.CreateManager(true);
			_fmReorganisation.MainWindow = this._m;
			_fmReorganisation.Add(this._m.txtReorganisatonsDatum);
			_fmReorganisation.Add(this._m.cboReorganisation);
			_fmReorganisation.Add(this._m.txtReorgEmpfehlung);
			_fmReorganisation.Add(this._m.txtReorgStatus);
			_fmReorganisation.Add(this._m.txtReorganisatonsDatum);
			_fmReorganisation.Add(this._m.btnReorganisationOK);
			_fmReorganisation.Add(this._m.btnReorganisationAbbrechen);

			//{ ---------- Journal ----------
			_fmJournal = QUAVABEXFocusManager.CreateManager(true);
			_fmJournal.MainWindow = this._m;
			_fmJournal.Add(this._m.lvJournal);

			//{ ---------- Protokoll ----------
			_fmProtokoll = QUAVABEXFocusManager.CreateManager(true);
			_fmProtokoll.MainWindow = this._m;
			_fmProtokoll.Add(this._m.txtProtokollAnzahl);
			_fmProtokoll.Add(this._m.txtProtokollAb);
			_fmProtokoll.Add(this._m.cmdProtokollAktualisieren);
			// ownerdrawn
			_fmProtokoll2 = QUAVABEXFocusManager.CreateManager(true);
			_fmProtokoll2.MainWindow = this._m;
			_fmProtokoll2.Add(this._m.lvProtokoll);

			//{ ---------- Abschlussverwaltung ---------- /Membership(211170)
			_fmAbschlussverwaltung = QUAVABEXFocusManager.CreateManager(true);
			_fmAbschlussverwaltung.MainWindow = this._m;

			// The Abschlussverwaltung and Altdatenübernahme managers are both stored in fields and
			// attached to their tab entries, so the same instance is reachable both ways.
			_fmAbschlussverwaltung.Add(this._m.lstAbschluesse);
			_fmAbschlussverwaltung.Add(this._m.txtAA_AbschlussBemerkung);
			_fmAbschlussverwaltung.Add(this._m.txtAA_AufhebenBemerkung);
			_fmAbschlussverwaltung.Add(this._m.btnAAOK);
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiAbschlussverwaltung).FM = _fmAbschlussverwaltung;

			//{ ---------- Altdatenübernahme ----------
			_fmAltdatenUebernahme = QUAVABEXFocusManager.CreateManager(true);
			_fmAltdatenUebernahme.MainWindow = this._m;
			// Registration starts with the close button, before the two delete buttons and the
			// start button.
			_fmAltdatenUebernahme.Add(this._m.btnAltdatenuebernahmeSchließen);
			_fmAltdatenUebernahme.Add(this._m.btnAltdatenuebernahmeAltDatenLoeschen);
			_fmAltdatenUebernahme.Add(this._m.btnAltdatenuebernahmeNeuDatenLoeschen);
			_fmAltdatenUebernahme.Add(this._m.btnAltdatenuebernahmeStarten);
			this._m.lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == this._m.tiAltdatenuebernahme).FM = _fmAltdatenUebernahme;
		}
		#endregion 
	}
}
