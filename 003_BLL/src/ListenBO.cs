/*
 * Builds the prescription control list: prescriptions that the merchandise system dispensed with
 * tracked narcotic PZNs but that have no matching entry in the narcotics register journal. One
 * worker thread loads the journal, PZN, stock, conversion and setup data while a second pulls
 * position data through an AIT2Connection. Both are joined, and a failure in either is rethrown on
 * the calling thread. The merchandise lines are then filtered to known PZNs, grouped by
 * prescription number and date, and compared against the journal keys. The remainder is sorted,
 * turned into list entries and per-substance pending totals, and handed to
 * CreateRezeptkontrolleVisuals, while StatusChanged reports progress percentages along the way.
 */
using DAL;
using static DAL.SPAccess;
using static DAL.ViewAccess;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using BLL.Events;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using DAL.WaWi;
using EO.Pdf;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using WebDAL;
using ScanDAL;
using System.IO.Packaging;
using System.Windows.Xps.Packaging;
using System.Windows.Media.Animation;
using DraleRia;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        private const int iPosREZK_ABGABEDATUM = 40;
        private const int iPosREZK_REZEPTNUMMER = 120;
        private const int iPosREZK_SVNR = 340;
        private const int iPosREZK_PATIENTNAME = 440;
        private const int iPosREZK_STATUS = 720;
        private const int iPosREZK_MENGE = 260;
        private const int iPosREZK_SUCHTMITTEL = 290;

        private const int iPosPEND_OFFSET = 25;
        private const int iPosPEND_GesBez = 40;
        private const int iPosPEND_Lag_Akt = 425;
        private const int iPosPEND_Lag_RezSumme = 575;
        private const int iPosPEND_Lag_Restbestand = 695;

        private const bool SIMULATE = true;

        #region used for creating XPS-Document

        Package _package;
        MemoryStream _ms = new MemoryStream();  
        #endregion

        const int OFFSET_X = 40;
        const int OFFSET_Y = 50;
        const int MAX_HEIGHT = 980;
        const int MAX_WIDTH = 720;
        private const int MINUSRECHTS = 0;

        public const int SORTIERUNG_ERFASSUNGSREIHENFOLGE = 1;
        public const int SORTIERUNG_DATUM = 2;
        public const int SORTIERUNG_BELEG = 3;

        const int OPTIMIZATION_LINECOUNT = 600;
        const int OPTIMIZATION_PAGECOUNT = 50;

        const int ANSCHRIFT_HEIGHT = 70;
        const int JAHRESABSCHLUSS_HEIGHT = 25;
        const int GROUPHEADER_HEIGHT = 30;
        const int DOKUEBERSCHRIFT_HEIGHT = 40;
        const int JOURNAL_HEADER_HEIGHT = 14;
        const int JOURNAL_HEADER_LINE_HEIGHT = 2;
        const int DEFAULT_LINE_HEIGHT = 13;
        const int DEFAULT_LINE_LINE_HEIGHT = 2;

        /// <summary>
        /// Height of the journal header block is 70 + 40 + 14 + 2 = 126; JOURNAL_HEAD_ABSCHLUSS
        /// adds the 25-unit year-end block, giving 151.
        /// </summary>
        const int JOURNAL_HEAD = ANSCHRIFT_HEIGHT + DOKUEBERSCHRIFT_HEIGHT + JOURNAL_HEADER_HEIGHT + JOURNAL_HEADER_LINE_HEIGHT;
        const int JOURNAL_HEAD_ABSCHLUSS = JOURNAL_HEAD + JAHRESABSCHLUSS_HEIGHT;

        #region BackgroundWorker Variables

        List<TDrawingVisual> tempVisualsStore = new List<TDrawingVisual>();
        List<TDrawingContext> tempDCsStore = new List<TDrawingContext>();

        /// <summary>
        /// CurrentDispatcher is read when the instance is created, so this holds the dispatcher of
        /// the constructing thread, not of any worker thread started later.
        /// </summary>
        private Dispatcher _disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        string _docPath;

        #endregion
        #region Sortierung

        /// <summary>
        /// Maps the public SORTIERUNG_* codes to the label of each sort order; the keys must stay
        /// in step with those constants.
        /// </summary>
        public Dictionary<int, string> _sortierungen = new Dictionary<int, string>() { { ListenBO.SORTIERUNG_ERFASSUNGSREIHENFOLGE, "Datum + Rezeptnummer" },
                                                                                       { ListenBO.SORTIERUNG_DATUM, "Datum + Name Patient" },
                                                                                       { ListenBO.SORTIERUNG_BELEG, "Belegnummer" }};

        #endregion

        private bool _bCreatingJournal;
        private bool _bCancelCreateJournal;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change;
        /// CreateRezeptkontrolle clears it for the length of a run so that a call arriving in the
        /// meantime returns at once.
        /// </summary>
        public bool IsNotCreating
        {
            get { return _IsNotCreating; }
            set
            {
                _IsNotCreating = value;
                RaisePropertyChanged("IsNotCreating");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void CreateRezeptkontrolle(bool bCtrlShift)
        {
            // Returns immediately while a run is in progress; callers that pass this check at the
            // same moment still wait for each other on the lock below instead of running
            // concurrently.
            if (IsNotCreating == false)
                return;
            // The finally block restores IsNotCreating even when the data load throws, so a failed
            // run does not leave later calls returning early.
            lock (lck_Rezeptkontrolle)
            {
                try
                {
                    IsNotCreating = false;
                    DateTime datStichtag = Stichtag;
                    DateTime? datStichtag2 = Stichtag2;

                    CreateRezeptkontrolle(WaWiConnectionType.DALTATRO2Connection, bCtrlShift);
                }
                finally
                {
                    IsNotCreating = true;
                }
            }
        }

        /// <summary>
        /// Progress callback handed to GetPositionData; it invokes StatusChanged without a null
        /// test, so it is passed only when a subscriber exists, as the branch in the second thread
        /// ensures.
        /// </summary>
        private void UpdateStatus(string str)
        {
            StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten der Warenwirtschaft abfragen (" + str + ") ...", 40, AktuelleListe));
        }

        /// <summary>
        /// Works in phases: parallel loading, filtering, grouping, comparison and list building.
        /// Each phase reports a fixed percentage between 20 and 99 through StatusChanged and adds
        /// its elapsed milliseconds to iSMNW, iWawi or iData.
        /// </summary>
        public void CreateRezeptkontrolle(WaWiConnectionType typ, bool bCtrlShift)
        {
            long iSMNW = 0;
            long iWawi = 0;
            long iData = 0;
            List<VWJournal> lstJou = null;
            List<VWLagerstand> lstLagerstand = null;
            List<DPZNLine> lstPZNs = null;
            List<AnyLineData> lstLD_FromWawi = null;
            DRezeptkontrolleSetup setup = null;
            List<SubstanzUmrechnung> lstSubstanzUmrechnung = null;
            List<StaerkeStueck> lstStaerkeStueck = null;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Written by both threads and read only after both Join calls; if both fail, whichever
            // thread writes last determines the exception rethrown.
            Exception internalException = null;

            Thread t1 = new Thread(() =>
            {
              try
              {
                Stopwatch stopwatchSM = new Stopwatch();
                stopwatchSM.Start();

                DateTime datStichtagBegin = Stichtag.AddMonths(-2); // Zwei Monate freiwillig mehr einlesen
                lstJou = ViewAccess.GetJournal(-datStichtagBegin.Year, -1, -1, 0);

                stopwatchSM.Stop();
                iSMNW += stopwatchSM.ElapsedMilliseconds;

                Stopwatch stopwatchSM2 = new Stopwatch();
                stopwatchSM2.Start();

                lstPZNs = ViewAccess.GetPZNs();
                lstPZNs.OrderBy(n => n.Term);

                lstLagerstand = ViewAccess.GetLagerstand(DateTime.Now.Date, -1, -2, false);

                // Refresh with StoreWins overwrites the cached entity values with the current
                // database values, so changes made since the context first loaded them are picked
                // up.
                lstSubstanzUmrechnung = DT.ASEntities.SubstanzUmrechnung.ToList();
                lstSubstanzUmrechnung.ForEach(n => DT.ASEntities.Refresh(System.Data.Objects.RefreshMode.StoreWins, n));

                lstStaerkeStueck = DT.ASEntities.StaerkeStueck.ToList();
                lstStaerkeStueck.ForEach(n => DT.ASEntities.Refresh(System.Data.Objects.RefreshMode.StoreWins, n));

                // Supplies ErsteBuchungFlunitrazepamMitDokument, the cutoff used when filtering
                // Flunitrazepam lines below.
                setup = SPAccess.GetRezeptkontrolle_Setup();

                stopwatchSM2.Stop();
                iSMNW += stopwatchSM2.ElapsedMilliseconds;
              }
              catch (Exception ex)
              {
                  // Stored like in t2 and rethrown on the calling thread after both joins.
                  internalException = ex;
              }
            });
            t1.Start();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten aus Suchtmittelnachweis abfragen ...", 20, AktuelleListe));

            Thread t2 = new Thread(() =>
            {
                Stopwatch stopwatchWawi = new Stopwatch();
                stopwatchWawi.Start();

                try
                {
                    // Only this connection type fetches data; for any other type lstLD_FromWawi
                    // stays null and the filter step produces no lines.
                    if (typ == WaWiConnectionType.DALTATRO2Connection)
                    {
                        using (AIT2Connection conn = new AIT2Connection())
                        {
                            conn.Init();
                            // Routes the connection's log messages into the application log under
                            // the tag AIT2.
                            conn.SetSchreibeLog(n => Logging.WriteMessage("AIT2", n));

                            // Data carries the request in IN_Date and IsKontrollListe and receives
                            // the result in OUT_Data once GetPositionData returns.
                            AnyParamData Data = new AnyParamData();
                            Data.IN_Date = Stichtag;
                            Data.IsKontrollListe = true;
                            // Without subscribers the overload without a progress callback is
                            // used, because UpdateStatus would otherwise invoke an event with no
                            // handler.
                            if (StatusChanged == null)
                            {
                                conn.GetPositionData(Data);
                            }
                            else
                            {
                                conn.GetPositionData(Data, UpdateStatus, bCtrlShift);
                            }
                            // DeInit runs only when GetPositionData returns normally; on an
                            // exception the using block still disposes the connection and the
                            // catch stores the error.
                            conn.DeInit();

                            lstLD_FromWawi = Data.OUT_Data;
                        }
                    }

                    // The elapsed time is added only on success; a failed fetch leaves iWawi
                    // unchanged.
                    stopwatchWawi.Stop();
                    iWawi += stopwatchWawi.ElapsedMilliseconds;
                }
                catch (Exception ex)
                {
                    internalException = ex;
                }
            });
            t2.Start();

            // Joining t1 first lets the 40 percent message appear as soon as the register data is
            // in while t2 may still be running; t2 is joined before any shared list is read.
            t1.Join();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten der Warenwirtschaft abfragen ...", 40, AktuelleListe));

            t2.Join();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten der Warenwirtschaft filtern ...", 50, AktuelleListe));

            // Checked only after both joins, so neither thread is still writing; the progress
            // display is reset to 0 before the exception is rethrown here, ahead of any use of the
            // possibly null lists.
            if (internalException != null)
            {
                if (StatusChanged != null)
                    StatusChanged(this, new StatusChangedEventArgs("", 0.0, AktuelleListe));
                throw internalException;
            }

            Stopwatch stopwatchData = new Stopwatch();
            stopwatchData.Start();

            List<AnyLineData> lstLine_Filtered = new List<AnyLineData>();

            // The HashSets give constant-time membership tests for every merchandise line; a PZN
            // flagged Flunitrazepam is in both sets.
            HashSet<string> hashSetPZNs = new HashSet<string>();
            lstPZNs.ForEach(n => hashSetPZNs.Add(n.PZN));

            HashSet<string> hashSetFlunitrazepamPZNs = new HashSet<string>();
            lstPZNs.Where(n => n.Flunitrazepam).ToList().ForEach(n => hashSetFlunitrazepamPZNs.Add(n.PZN));

            if (lstLD_FromWawi != null)
            {
                for (int i = 0; i < lstLD_FromWawi.Count; i++)
                {
                    var line = lstLD_FromWawi[i];
                    // Lines without a PZN, or with a PZN not in the register's list, are dropped,
                    // so only tracked narcotics reach the comparison.
                    if (string.IsNullOrWhiteSpace(line.PZN))
                        continue;
                    if (hashSetPZNs.Contains(line.PZN) == false)
                        continue;

                    // Flunitrazepam lines count only from the setup cutoff on: because the test is
                    // >=, a line dated exactly at the cutoff is kept and one a day earlier is
                    // dropped. The comparison includes the time of day.
                    if (hashSetFlunitrazepamPZNs.Contains(line.PZN))
                    {
                        if (line.Datum >= setup.ErsteBuchungFlunitrazepamMitDokument)
                            lstLine_Filtered.Add(line);
                    }
                    else
                        lstLine_Filtered.Add(line);
                }
            }

            stopwatchData.Stop();
            iData += stopwatchData.ElapsedMilliseconds;
            stopwatchData.Restart();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten der Warenwirtschaft aufbereiten ...", 60, AktuelleListe));

            // Both dictionaries key on BuildDictKey(number, date), so a prescription is identified
            // by number and date together; capacities are preset to the source counts.
            Dictionary<string, DMinRezept> dictWAWI = new Dictionary<string, DMinRezept>(lstLine_Filtered.Count);
            Dictionary<string, DMinRezept> dictSM = new Dictionary<string, DMinRezept>(lstJou.Count);

            // Lines sharing a key are merged: two lines with the same prescription number and date
            // yield one DMinRezept with two positions. Every entry therefore has at least one
            // position, which the sort below relies on through Positionen[0].
            foreach (var line in lstLine_Filtered)
            {
                var key = DMinRezept.BuildDictKey(line.Rezeptnummer, line.Datum);
                DMinRezept oExist = null;

                if (dictWAWI.ContainsKey(key))
                    oExist = dictWAWI[key];

                if (oExist == null)
                {
                    oExist = new DMinRezept(line.Rezeptnummer, line.Datum);
                    dictWAWI.Add(key, oExist);
                }

                oExist.Positionen.Add(new DMinPosition() { PZN = line.PZN, Menge = line.Menge, LineData = line });
            }

            stopwatchData.Stop();
            iData += stopwatchData.ElapsedMilliseconds;
            stopwatchData.Restart();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten aus Suchtmittelnachweis aufbereiten ...", 70, AktuelleListe));

            // Only the keys matter on this side: journal entries get no positions, and entries
            // with a blank prescription number are skipped.
            foreach (VWJournal oJournal in lstJou)
            {
                if (string.IsNullOrWhiteSpace(oJournal.RezeptNummer))
                    continue;

                var key = DMinRezept.BuildDictKey(oJournal.RezeptNummer, ((VWJournalMinimal)oJournal).Datum);
                DMinRezept oExist = null;

                if (dictSM.ContainsKey(key))
                    oExist = dictSM[key];

                if (oExist == null)
                {
                    oExist = new DMinRezept(oJournal.RezeptNummer, ((VWJournalMinimal)oJournal).Datum);
                    dictSM.Add(key, oExist);
                }
            }

            stopwatchData.Stop();
            iData += stopwatchData.ElapsedMilliseconds;
            stopwatchData.Restart();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Daten vergleichen ...", 80, AktuelleListe));

            // Except keeps the merchandise prescriptions with no equal entry in dictSM under
            // ExceptCompareDMinRezept. The sort uses the first position's patient data, and false
            // orders before true. Entries with surname, first name and SV number present therefore
            // come first, and non-anonymous names come before anonymous ones. The remaining order
            // is alphabetical by surname, first name and SV number, then by date.
            List<DMinRezept> lstKontrolle = dictWAWI.Except(dictSM, new ExceptCompareDMinRezept())
                .Select(n => n.Value)
                .OrderBy(n => string.IsNullOrWhiteSpace(n.Positionen[0].LineData.Nachname))
                .ThenBy(n => string.IsNullOrWhiteSpace(n.Positionen[0].LineData.Vorname))
                .ThenBy(n => string.IsNullOrWhiteSpace(n.Positionen[0].LineData.SVNr))
                .ThenBy(n => AIT2Connection.IsAnonymous(n.Positionen[0].LineData.Nachname))
                .ThenBy(n => n.Positionen[0].LineData.Nachname)
                .ThenBy(n => n.Positionen[0].LineData.Vorname)
                .ThenBy(n => n.Positionen[0].LineData.SVNr)
                .ThenBy(n => n.Positionen[0].LineData.Datum)
                .ToList();

            stopwatchData.Stop();
            iData += stopwatchData.ElapsedMilliseconds;
            stopwatchData.Restart();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle: Listen erstellen ...", 90, AktuelleListe));

            List<PendenzSummary> lstPendenzen = new List<PendenzSummary>();
            List<KontrolllistenEintrag> lstKontrolllistenEintrag = new List<KontrolllistenEintrag>();

            foreach (var rezept in lstKontrolle)
            {
                var eintrag = new KontrolllistenEintrag();

                // A 13-character number (the value of DEFAULT_LINE_HEIGHT) starting with '2' loses
                // that leading digit if the remaining 12 characters form a valid e-prescription
                // number or the number contains any letter; all other numbers are kept unchanged.
                if (rezept.RezeptNummer.Length == DEFAULT_LINE_HEIGHT
                    && rezept.RezeptNummer[0] == '2'
                    && Barcode.IsERezeptNummer(rezept.RezeptNummer.Substring(1)))
                {
                    // Sonderfall: Rezeptnummer ist eine Nachverarbeitete Version. Die 2 vorne muss weg, damit wir die valide Nummer haben
                    eintrag.RezeptNummer = rezept.RezeptNummer.Substring(1);
                } else if (rezept.RezeptNummer.Length == DEFAULT_LINE_HEIGHT
                    && rezept.RezeptNummer[0] == '2'
                    && rezept.RezeptNummer.ToCharArray().Any(n => char.IsLetter(n)))
                {
                    // Sonderfall: Rezeptnummer ist eine doppelt nachverarbeitete Version ("Microcash"). Die 2 vorne muss weg, damit wir die valide Nummer haben
                    eintrag.RezeptNummer = rezept.RezeptNummer.Substring(1);
                }
                else
                {
                    eintrag.RezeptNummer = rezept.RezeptNummer;
                }

                eintrag.Positionen = new List<KontrollPosition>();

                AnyLineData rl = null;
                AIT2LineData line2 = null;

                foreach (var pos in rezept.Positionen)
                {
                    var kp = new KontrollPosition();
                    kp.Menge = pos.LineData.Menge;

                    // Linear search per position; an unknown PZN is shown as its raw code instead
                    // of the product designation.
                    var pzn = lstPZNs.FirstOrDefault(n => n.PZN == pos.LineData.PZN);
                    if (pzn != null)
                    {
                        kp.SuchtmittelPZN = pzn.GesamtBezeichnung;
                        kp.IsSubstanz = pzn.IsSubstanz;
                    }
                    else
                        kp.SuchtmittelPZN = pos.LineData.PZN;

                    rl = pos.LineData;

                    bool bIsCancelled = false;
                    // Only AIT2LineData carries a billing status, so for other line types
                    // kp.Status stays unset. Status -1 marks the position as cancelled, and it
                    // then contributes 0 to the pending totals.
                    if (rl is AIT2LineData)
                    {
                        line2 = (AIT2LineData)rl;

                        if (line2.Abr_Stapel_Status == 0)
                            kp.Status = "offen";
                        else if (line2.Abr_Stapel_Status == 1)
                            kp.Status = "taxiert";
                        else if (line2.Abr_Stapel_Status == 2)
                            kp.Status = "abgerechnet";
                        else if (line2.Abr_Stapel_Status == -1)
                        {
                            kp.Status = "storniert";
                            bIsCancelled = true;
                        }
                        else
                            kp.Status = "unbekannt (" + line2.Abr_Stapel_Status + ")";
                    }

                    eintrag.Positionen.Add(kp);

                    // Adds this position's quantity to the per-substance totals using the
                    // conversion and strength tables; the list is passed by ref, so AddMenge may
                    // replace it.
                    PendenzSummary.AddMenge(ref lstPendenzen, lstSubstanzUmrechnung, lstStaerkeStueck, pos.LineData.PZN, bIsCancelled ? 0 : pos.LineData.Menge, pos.LineData.IsMagistral);

                    // For compounded (magistral) positions whose PZN has a conversion entry and
                    // whose substance has at least one StaerkeStueck row, the displayed name
                    // becomes the substance name. The Load calls fetch those navigation properties
                    // from the database first.
                    var su = lstSubstanzUmrechnung.FirstOrDefault(n => n.PZNFormatted == pos.LineData.PZN);

                    if (su != null)
                    {
                        su.SuchtmittelReference.Load();
                        su.Suchtmittel.StaerkeStueck.Load();
                        StaerkeStueck st = su.Suchtmittel.StaerkeStueck.FirstOrDefault();
                        if (st != null && pos.LineData.IsMagistral == true)
                            kp.SuchtmittelPZN = su.Suchtmittel.Bezeichnung;
                    }
                }

                // Date, SV number and patient name come from the first position; merged positions
                // share the same date because it is part of the key.
                if (rezept.Positionen.Count > 0)
                {
                    rl = rezept.Positionen[0].LineData;
                    eintrag.Abgabedatum = rl.Datum.ToString("dd.MM.yyyy");
                    eintrag.SVNr = rl.SVNr;
                    eintrag.PatientName = rl.Nachname + " " + rl.Vorname;
                }

                lstKontrolllistenEintrag.Add(eintrag);
            }

            // Each total is matched to a PZN line by StaerkeStueckNr first, falling back to the
            // PZN. When a stock row exists, remaining stock is current stock minus the summed
            // prescription quantities: with 100 on hand and quantities 20 and 30, RezeptSumme is
            // 50 and Restbestand is 50.
            foreach (PendenzSummary ps in lstPendenzen)
            {
                DPZNLine line = null;
                line = lstPZNs.FirstOrDefault(n => n.StaerkeStueckNr == ps.StaerkeStueckNr);
                if (line == null)
                    line = lstPZNs.FirstOrDefault(n => n.PZN == ps.PZN);
                if (line != null)
                {
                    ps.GesamtBezeichnung = line.GesamtBezeichnung;
                    ps.IsSubstanz = line.IsSubstanz;
                    ps.Flunitrazepam = line.Flunitrazepam;

                    // GetValueOrDefault turns a missing StaerkeStueckNr into 0, so the null test
                    // beside it keeps such a PZN from taking the stock of a row numbered 0. Either
                    // failure replaces the designation with the PZN error text.
                    VWLagerstand itemLag = lstLagerstand.FirstOrDefault(n => n.StaerkeStueckNr == line.StaerkeStueckNr.GetValueOrDefault());
                    if (itemLag != null && line.StaerkeStueckNr != null)
                    {
                        ps.Lagerstand_Aktuell = itemLag.Anzahl;
                        ps.Lagerstand_RezeptSumme = ps.Mengen.Sum();
                        ps.Lagerstand_Restbestand = ps.Lagerstand_Aktuell - ps.Lagerstand_RezeptSumme;
                    }
                    else
                    {
                        ps.GesamtBezeichnung = " (PZN-Fehler!)";
                    }
                }
                else
                    ps.GesamtBezeichnung = ps.PZN;

            }

            // Flunitrazepam totals are removed only after the loop above, because that loop sets
            // the flag from the matching PZN line.
            lstPendenzen.RemoveAll(n => n.Flunitrazepam); // Ignoriere Flunitrazepam
            lstPendenzen = lstPendenzen.OrderBy(n => n.GesamtBezeichnung).ToList();

            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle", 99, AktuelleListe));

            // With no entries the visuals are still created, carrying the explanatory empty
            // message instead.
            string sEmptyMessage = "";

            if (lstKontrolllistenEintrag.Any() == false)
                sEmptyMessage = "Ab dem angegebenen Stichtag sind im Warenwirtschaftssystem keine im Suchtmittelnachweis nicht gebuchten Rezeptnummern evident.";

            CreateRezeptkontrolleVisuals(lstKontrolllistenEintrag, lstPendenzen, sEmptyMessage, "");
        }
    }
}
