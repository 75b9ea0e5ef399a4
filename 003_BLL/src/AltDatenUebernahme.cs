/*
 * Imports a legacy Microsoft Access database into the application's entity store. Start opens the
 * Access file. ValidateData then checks the source for PZNs that occur more than once and for
 * inconsistent substance/Anbruch pairings, and on any finding it builds an import error report
 * instead of writing anything. When validation passes, substances, business partners, journal
 * receipts, year closings and log entries are copied in that order inside one store transaction.
 * The key maps filled by the earlier steps (old substance id to StaerkeStueckNr, old partner id to
 * supplier or customer number) are read by the later steps. Progress is reported through
 * TabelleChanged per table and DatensatzChanged per record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Controls;
using System.Windows;
using System.Drawing.Printing;
using System.Linq;
using DAL;
using BLL.Events;
using DraleRia;

namespace BLL
{
    /// <summary>
    /// One import run. Every receipt, position and closing this class creates is signed with
    /// SignaturBenutzer, so set it before Start. The error flag survives between calls: once it is
    /// true, through an earlier finding or through the ErrorOccured setter, a later validation also
    /// returns false.
    /// </summary>
    public class AltDatenUebernahme
    {
        /// <summary>
        /// Created in Start from FileName. Every read of the old data, whether row queries or
        /// scalar counts, goes through this connector.
        /// </summary>
        private DAL.MSAccessConnector _MSAccessConnector;


        /// <summary>
        /// Maps the ImportId of each imported strength entry to its new StaerkeStueckNr. It is
        /// filled at the end of the substance step and read by CreatePosition and by the
        /// year-closing step. Both of those throw their own exception type when an old id has no
        /// entry.
        /// </summary>
        private Dictionary<int, int> _SuchtmittelKeyMapping;
        /// <summary>
        /// The same pairs as the forward map, keyed the other way round: StaerkeStueckNr to
        /// ImportId.
        /// </summary>
        private Dictionary<int, int> _SuchtmittelKeyMappingReverse;
        /// <summary>
        /// Maps an old Lf_Id to a LieferantNr for partner rows whose Typ is the supplier type.
        /// CreateBeleg looks here before the customer map.
        /// </summary>
        private Dictionary<int, int> _LieferantKeyMapping;
        /// <summary>
        /// Maps an old Lf_Id to a KundeNr for every partner row that is not of the supplier type.
        /// CreateBeleg falls back to this map when an id is not a supplier.
        /// </summary>
        private Dictionary<int, int> _KundeKeyMapping;

        /// <summary>
        /// Working list shared by the substance step. It is passed to DDSuchtmittel.IsMatching and
        /// CreateAnbruchById, then turned into entities and read again for the key maps.
        /// </summary>
        private List<DDSuchtmittel> _lstAlleImportiertenSM;

        /// <summary>
        /// Report object created by ValidateData. Start hands its XPS document to
        /// FailureReportGenerated.
        /// </summary>
        private ListenBO _lbo;

        /// <summary>
        /// Set to true by ValidateData on any finding. Nothing in this class resets it except the
        /// ErrorOccured setter.
        /// </summary>
        private bool bError;

        private const string AND_EXISTS_BUCHUNG_OR_BESTAND = " AND (EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id))";
        private const string AND_KLAMMER_EXISTS_BUCHUNG_OR_BESTAND = " AND ((EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id))";

        /// <summary>
        /// Raised with a table name and a percentage when a table starts, at each progress step,
        /// and when the table ends.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> TabelleChanged;
        /// <summary>
        /// Raised once per imported record with a display text and the running percentage of its
        /// table.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> DatensatzChanged;
        public event EventHandler Finished;
        /// <summary>
        /// Raised after Finished, only when validation found errors. The sender is the report
        /// object, not this instance.
        /// </summary>
        public event EventHandler<AltdatenEventArgs> FailureReportGenerated;

        public string FileName { get; set; }
        /// <summary>
        /// Progress step as a percentage of a table's row count. The default of 1 gives about one
        /// TabelleChanged per one percent of rows.
        /// </summary>
        public double PercentNotify { get; set; }
        public DAL.Benutzer SignaturBenutzer { get; set; }

        /// <summary>
        /// Stores the path and the default progress step only; the Access file is not opened until
        /// Start.
        /// </summary>
        public AltDatenUebernahme(string filename)
        {
            this.FileName = filename;
            this.PercentNotify = 1;
        }

        /// <summary>
        /// Opens the Access file, validates, and transfers the data if validation passed. It then
        /// raises Finished and, when errors were found, FailureReportGenerated with the report
        /// rendered as an XPS document.
        /// </summary>
        public void Start()
        {
            // The connector is built here rather than in the constructor, so a FileName changed
            // after construction is used by this run.
            _MSAccessConnector = new MSAccessConnector(FileName);

            PerformDataTransfer();

            // Finished fires whether validation passed or failed. If a transfer step throws, the
            // exception leaves Start before either event is raised.
            if (Finished != null)
            {
                Finished(this, EventArgs.Empty);
            }

            // The report exists only after ValidateData ran, which is always the case here because
            // PerformDataTransfer calls it first.
            if (bError && FailureReportGenerated != null)
            {
                FailureReportGenerated(_lbo, new AltdatenEventArgs(this._lbo.GetXpsDocument()));
            }
        }

        /// <summary>
        /// Writes nothing unless ValidateData reports no error. The step order is required:
        /// CreateBeleg reads the partner maps and CreatePosition reads the substance map, so both
        /// must be filled before the journal. The year closings also read the substance map, and
        /// they work on journal data already written.
        /// </summary>
        private void PerformDataTransfer()
        {            
            if (ValidateData())
            {                
                // All steps share one transaction opened on the entity connection. A throw in any
                // step leaves the using block without Commit, and disposing an uncommitted
                // DbTransaction rolls it back.
                using (DbTransaction tranFile = DT.ASEntities.Connection.BeginTransaction())
                {
                    // The stored procedures are run through ExecuteStoreQuery, and each result is
                    // disposed at once because only the call's effect is wanted. Substances,
                    // partners and journal run while the check is disabled.
                    DT.ASEntities.ExecuteStoreQuery<Object>("exec spTempDisableConsistencyCheck").Dispose();
                    this.PerformSuchtmittelTransferOld();
                    this.PerformGeschaeftsPartnerTransfer();
                    this.PerformJournalTransfer();
                    DT.ASEntities.ExecuteStoreQuery<Object>("exec spTempReEnableConsistencyCheck").Dispose();
                    // The check is re-enabled after the journal and disabled again just around the
                    // year closings. It is enabled again before the log entries are copied.
                    DT.ASEntities.ExecuteStoreQuery<Object>("exec spTempDisableConsistencyCheck").Dispose();
                    this.PerformJahresAbschlussTransfer();
                    DT.ASEntities.ExecuteStoreQuery<Object>("exec spTempReEnableConsistencyCheck").Dispose();
                    this.PerformProtokollTransfer();
                    // Reached only when every step returned normally; any exception before this
                    // point discards the run.
                    tranFile.Commit();
                }
            }
        }

        /// <summary>
        /// Reads or sets the flag ValidateData uses. Setting it to true before Start makes
        /// validation fail even without findings.
        /// </summary>
        public bool ErrorOccured
        {
            get { return this.bError; }
            set { this.bError = value; }
        }


        /// <summary>
        /// Runs two checks against the Access data: PZN uniqueness, and agreement between each
        /// substance and the Anbruch row it points to. Messages and failing rows go to
        /// errorTextList and records at matching indexes. Pairing findings go to checkList. A
        /// report is built only if one of the checks found something. Returns false whenever bError
        /// is true.
        /// </summary>
        private bool ValidateData()
        {
            // The report object is created for the current year and switched to the import error
            // report list before anything is added to it.
            this._lbo = BusinessObjectFactory.CreateListenBO(DateTime.Now.Year, null);
            this._lbo.AktuelleListe = ListenArt.Importfehlerbericht;
            List<string> errorTextList = new List<string>();
            List<IEnumerable<DbDataRecord>> records = new List<IEnumerable<DbDataRecord>>();

            // Überprüfung auf doppelte PZNs
            var reader = this._MSAccessConnector.GetData("SELECT Suchtmittel.pzn, Suchtmittel.bez, Suchtmittel.staerke, Suchtmittel.stk, Suchtmittel.einh FROM Suchtmittel WHERE (SELECT COUNT(*) FROM Suchtmittel SM WHERE SM.PZN = Suchtmittel.PZN) > 1 AND Suchtmittel.PZN <> '' ORDER BY pzn, bez");
            // The query returns every row whose non-empty PZN occurs more than once, sorted so
            // duplicates sit together. Count() only decides whether any such row exists; the
            // enumerable itself goes into the report.
            if (reader.Count() > 0)
            {
                errorTextList.Add("Folgende Suchtmittel besitzen keine eindeutige PZN - bitte stellen Sie die PZN richtig!");
                records.Add(reader);
                this.bError = true;
            }

            // Counts how many substances point to each Anbruch row, keyed by anbr_sm_id. The GROUP
            // BY makes every key unique, so Add cannot collide.
            Dictionary<int, int> anbrCount = new Dictionary<int, int>();

            foreach (DbDataRecord r in _MSAccessConnector.GetData("SELECT anbr_sm_id, COUNT(*) FROM Suchtmittel WHERE NOT ISNULL(anbr_sm_id) GROUP BY anbr_sm_id"))
            {
                anbrCount.Add(r.GetInt32(0), r.GetInt32(1));
            }

            // Check für Fehler in STAERKE (Suchtmittel + Anbruch)
            List<Tuple<string, string>> checkList = new List<Tuple<string, string>>();

            // SELECT 
            // - Suchtmittel und Anbruch
            // - Bezeichnung, Staerke, Anzahl, Einheit
            foreach (DbDataRecord r in _MSAccessConnector.GetData("SELECT SM.anbr_sm_id as anbr_sm_id, SM.bez as SuchtmittelBezeichnung, SM.staerke as SuchtmittelStaerke, SM.stk as SuchtmittelStueck, SM.einh as SuchtmittelEinheit, Anbr.bez as AnbruchBezeichnung, Anbr.staerke as AnbruchStaerke, Anbr.stk as AnbruchStueck, Anbr.einh as AnbruchEinheit FROM Suchtmittel SM INNER JOIN Suchtmittel Anbr ON SM.anbr_sm_id = Anbr.sm_id"))
            {
                // The INNER JOIN yields only rows that have a matching Anbruch row, so anbr_sm_id
                // always has a value here.
                int anbrSmID = r.GetInt32("anbr_sm_id").Value;
                // Stays 0 when the id is missing from the count map, which turns off the name
                // check in the condition below.
                int anbrCnt = 0;
                if (anbrCount.ContainsKey(anbrSmID))
                {
                    anbrCnt = anbrCount[anbrSmID];
                }

                string rSuchtmittelBezeichnung = r.GetStringOrEmptyIfNull("SuchtmittelBezeichnung");
                string rSuchtmittelStaerke = r.GetStringOrEmptyIfNull("SuchtmittelStaerke");
                // The piece count is optional. A null becomes an empty string so the description
                // line can still be built.
                string rSuchtmittelStueck = r.GetInt16("SuchtmittelStueck").HasValue ? r.GetInt16("SuchtmittelStueck").ToString() : "";
                string rSuchtmittelEinheit = r.GetStringOrEmptyIfNull("SuchtmittelEinheit");

                // The parsed forms are what get compared below. Two raw strings that the Parse
                // methods turn into the same text therefore count as equal. Strength is parsed
                // with the same second argument for both sides.
                rSuchtmittelBezeichnung = DDSuchtmittel.ParseBezeichnungFromAccess(rSuchtmittelBezeichnung);
                rSuchtmittelStaerke = DDSuchtmittel.ParseStaerkeFromAccess(rSuchtmittelStaerke, 1);
                rSuchtmittelEinheit = DDSuchtmittel.ParseEinheitFromAccess(rSuchtmittelEinheit);

                string rAnbruchBezeichnung = r.GetStringOrEmptyIfNull("AnbruchBezeichnung");
                string rAnbruchStaerke = r.GetStringOrEmptyIfNull("AnbruchStaerke");
                string rAnbruchStueck = r.GetInt16("AnbruchStueck").HasValue ? r.GetInt16("AnbruchStueck").ToString() : "";
                string rAnbruchEinheit = r.GetStringOrEmptyIfNull("AnbruchEinheit");

                rAnbruchBezeichnung = DDSuchtmittel.ParseBezeichnungFromAccess(rAnbruchBezeichnung);
                rAnbruchStaerke = DDSuchtmittel.ParseStaerkeFromAccess(rAnbruchStaerke, 1);
                rAnbruchEinheit = DDSuchtmittel.ParseEinheitFromAccess(rAnbruchEinheit);

                // A pair is reported in three cases: more than one substance points to the Anbruch
                // and they carry more than one distinct raw bez; or the parsed strengths differ;
                // or the parsed units differ. The piece count is never compared. Example: two
                // substances named differently that share one Anbruch give anbrCnt 2 and two
                // distinct names, so both pairs are reported even when strength and unit agree.
                if ((anbrCnt > 1 && _MSAccessConnector.GetData("SELECT DISTINCT bez FROM Suchtmittel WHERE anbr_sm_id = " + anbrSmID.ToString()).Count() > 1)
                    || rSuchtmittelStaerke != rAnbruchStaerke || rSuchtmittelEinheit != rAnbruchEinheit)
                {
                    // SuchtmittelFehler holds the Anbruch line and AnbruchFehler the substance
                    // line. The tuple keeps that order, so Item1 is the Anbruch text and the
                    // grouping below keys on it.
                    string SuchtmittelFehler = "Anbruch: " + rAnbruchBezeichnung + " (" + rAnbruchStaerke + " " + rAnbruchStueck + " " + rAnbruchEinheit + ")\r\n";
                    string AnbruchFehler = "Suchtmittel: " + rSuchtmittelBezeichnung + " (" + rSuchtmittelStaerke + " " + rSuchtmittelStueck + " " + rSuchtmittelEinheit + ")\r\n";

                    // Empty fields leave double spaces and spaces next to the parentheses.
                    // Normalizing makes identical findings produce identical strings, which the
                    // sort and GroupBy below rely on.
                    SuchtmittelFehler = this.NormalizeSuchtmittelBezeichnungBeiFehler(SuchtmittelFehler);
                    AnbruchFehler = this.NormalizeSuchtmittelBezeichnungBeiFehler(AnbruchFehler);

                    checkList.Add(new Tuple<string, string>(SuchtmittelFehler, AnbruchFehler));
                    this.bError = true;
                }
            }

            // für jede AnbruchsGruppe 

            List<Tuple<string, List<string>>> gruppedList = new List<Tuple<string, List<string>>>();
            // Sorts by Anbruch text, then by substance text, and groups by Anbruch. The result is
            // one Anbruch line with its sorted substance lines. Example: (A1,S2),(A1,S1),(A2,S3)
            // becomes [(A1,[S1,S2]),(A2,[S3])]. Duplicate tuples are kept.
            gruppedList = checkList.OrderBy(i => i.Item1).ThenBy(i => i.Item2).GroupBy(g => g.Item1).Select(g => new Tuple<string, List<string>>(g.Key, g.Select(i => i.Item2).ToList())).ToList();

            // Both checks feed one report. It is created only when at least one of them produced
            // an entry.
            if (errorTextList.Count > 0 || gruppedList.Count > 0)
            {
                _lbo.CreateFehlerbericht(errorTextList, records, gruppedList);
            }

            return !this.bError; //return true - wenn KEIN Fehler auftrat

        }

        /// <summary>
        /// Collapses repeated spaces and removes spaces just inside parentheses. Example: "Anbruch:
        /// X (10mg  ml)", left by an empty piece count, becomes "Anbruch: X (10mg ml)". Likewise
        /// "(10mg 5 )" becomes "(10mg 5)".
        /// </summary>
        private string NormalizeSuchtmittelBezeichnungBeiFehler(string fehler)
        {
            // A loop is needed because Replace handles non-overlapping pairs only. Three spaces
            // become two on the first pass and one on the second.
            while(fehler.Contains("  ")){
                fehler = fehler.Replace("  ", " ");
            }
            while (fehler.Contains(" )"))
            {
                fehler = fehler.Replace(" )", ")");
            }
            while (fehler.Contains("( "))
            {
                fehler = fehler.Replace("( ", "(");
            }

            return fehler;
        }

        /// <summary>
        /// Builds the substance list in two passes. The first pass covers non-Anbruch rows in use,
        /// and the second covers Anbruch rows in use, added against that list. All resulting
        /// objects are stored with a single SaveChanges, and then the map from each old strength id
        /// to its new StaerkeStueckNr is filled. Both key maps and the shared list are recreated on
        /// each call.
        /// </summary>
        private void PerformSuchtmittelTransferOld()
        {
            int cntMax, cnt = 0;

            // Counts non-Anbruch rows that have a journal or stock row or that point to an
            // Anbruch. The loop below uses the same filter, so cntMax equals its row count and
            // progress ends at 100.
            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Suchtmittel WHERE Anbr_Sm_Kz = FALSE AND ((EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id)) OR anbr_sm_id IS NOT NULL)");

            int onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);
            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Suchtmittel", 0.0));
            }
            _lstAlleImportiertenSM = new List<DDSuchtmittel>();
            this._SuchtmittelKeyMapping = new Dictionary<int, int>();
            this._SuchtmittelKeyMappingReverse = new Dictionary<int, int>();

            // Rows are read sorted by Bez. Each one goes with the shared list to
            // DDSuchtmittel.IsMatching, and the returned object's UI_Bezeichnung labels the
            // progress event.
            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT * FROM Suchtmittel WHERE Anbr_Sm_Kz = FALSE AND ((EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id)) OR anbr_sm_id IS NOT NULL) ORDER BY Bez"))
            {
                DDSuchtmittel crrDDSM = DDSuchtmittel.IsMatching(record, _lstAlleImportiertenSM);

                ++cnt;

                // Running percentage of the table. Example: the 50th of 200 rows gives 25.0. No
                // division by zero can occur, because the loop body runs only when rows exist.
                double fortschritt = ((double)cnt / (double)cntMax) * 100;
                if (DatensatzChanged != null)
                {
                    DatensatzChanged(this, new StatusChangedEventArgs(crrDDSM.UI_Bezeichnung, fortschritt));
                }
            }

            // Anbruch rows are counted only when they have a journal or stock row. The query for
            // the second loop uses the same filter.
            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Suchtmittel WHERE Anbr_Sm_Kz = TRUE AND (EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id))");
            onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);
            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Suchtmittel ...", 100.0));
            }

            foreach (DDSuchtmittel ssKapsel in _lstAlleImportiertenSM)
	        {
                if (ssKapsel.StaerkenListe != null)
                {
                    foreach (DDStaerkeStueck ssk in ssKapsel.StaerkenListe)
                    {
                    }
                }

                if (ssKapsel.SubstanzUmrechnungListe != null)
                {
                    foreach (DDSubstanzUmrechnung ssk in ssKapsel.SubstanzUmrechnungListe)
                    {
                    }
                }	 
        }

            // The counter restarts so the Anbruch pass reports its own 0 to 100 progress.
            cnt = 0;

            // Anbruch rows are handled only after every substance row, because CreateAnbruchById
            // receives the filled list together with the row's own sm_id.
            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT * FROM Suchtmittel WHERE Anbr_Sm_Kz = TRUE AND (EXISTS(SELECT * FROM Journal WHERE Journal.sm_id = Suchtmittel.sm_id) OR EXISTS(SELECT * FROM Bestand WHERE Bestand.sm_id = Suchtmittel.sm_id)) ORDER BY Bez"))
            {
                int crrSmId = record.GetInt32("sm_id").Value;

                DDSuchtmittel.CreateAnbruchById(_lstAlleImportiertenSM, crrSmId, record);

                ++cnt;

                double fortschritt = ((double)cnt / (double)cntMax) * 100;
                if (DatensatzChanged != null)
                {
                    DatensatzChanged(this, new StatusChangedEventArgs("Anbruch ...", fortschritt));
                }
            }

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Anbruch ...", 100.0));
            }


            // Alle DDSuchtmittelObjekte in die Datenbank einfügen
            foreach (DDSuchtmittel crrDDSM in _lstAlleImportiertenSM)
            {
                // Each list entry becomes a fresh Suchtmittel entity through ToEntity before it is
                // added to the context.
                Suchtmittel crrSM = new Suchtmittel();
                crrDDSM.ToEntity(crrSM, false, true);
                DT.ASEntities.AddToSuchtmittel(crrSM);
            }
           
            // One SaveChanges covers all substances. The mapping below reads StaerkeStueckNr from
            // the saved entities, so it must run after this call.
            DT.ASEntities.SaveChanges();

            // Mapping Tabelle erstellen
            foreach (DDSuchtmittel crrDDSM in _lstAlleImportiertenSM)
            {
                // Adds every strength entry's ImportId and StaerkeStueckNr. Dictionary.Add throws
                // on a repeated key, which stops the import and rolls back the transaction.
                foreach (DDStaerkeStueck crrDDStaerke in crrDDSM.StaerkenListe)
                {
                    StaerkeStueck crrStaerke = crrDDStaerke.Entity as StaerkeStueck;
                    this._SuchtmittelKeyMapping.Add(crrDDStaerke.ImportId, crrStaerke.StaerkeStueckNr);
                    this._SuchtmittelKeyMappingReverse.Add(crrStaerke.StaerkeStueckNr, crrDDStaerke.ImportId);

                }
            }
        }



        private bool IsAnbruchCreationNeeded(DbDataRecord record, StaerkeStueck staerke)
        {
            // Prüft, ob zu dieser Relation (Suchtmittel - Staerke) bereitst ein Anbruch und ein Suchtmittel mit gleichem Stärkewert besteht
            if (staerke.EntityState != System.Data.EntityState.Detached)
            {
                if (!staerke.SuchtmittelReference.IsLoaded)
                {
                    staerke.SuchtmittelReference.Load();
                }
            }

            var matching = staerke.Suchtmittel.StaerkeStueck.AsQueryable().Where(p => p.IsAnbruch() && p.Staerke == staerke.Staerke);

            return record.GetInt32("anbr_sm_id").HasValue && !matching.Any();
        }

            
        /// <summary>
        /// Turns journal rows into receipts (Beleg) with positions. Consecutive rows with the same
        /// year, type and number form one receipt. Links between receipts and positions come from
        /// zu_journ_id. A link whose target row has not been read yet is parked and retried once
        /// all rows exist. The late receipt-correction pass runs first, then the Anbruch pass, then
        /// the position pass.
        /// </summary>
        private void PerformJournalTransfer()
        {
            int cntMax, onePercent, cnt = 0;

            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Journal");
            
            // Rows per progress step. Example: 250 rows with PercentNotify 1 give 2.5, which
            // Convert.ToInt32 rounds to even, giving 2. With 40 rows the result is 0.4, which
            // becomes 0.
            onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);

            // Forced to at least 1 because the cnt % onePercent test below would otherwise divide
            // by zero.
            if (onePercent == 0)
            {
                onePercent = 1;
            }

            // Every Journ_Id read so far maps to its position and to the receipt holding it, and
            // zu_journ_id links are resolved against these maps. Add throws on a repeated
            // Journ_Id.
            Dictionary<int, Beleg> _Journ_Beleg = new Dictionary<int, Beleg>();
            Dictionary<int, Position> _Journ_Pos = new Dictionary<int, Position>();

            // Links whose target comes later in the sort order are collected here. The receipt
            // lists only see zu_journ_id of a receipt's first row.
            List<LateReferenceBelegInfo> lateInfoKorrekturBelege = new List<LateReferenceBelegInfo>();
            List<LateReferenceBelegInfo> lateInfoAnbruchBelege = new List<LateReferenceBelegInfo>();
            List<LateReferencePositionInfo> lateInfoPositionen = new List<LateReferencePositionInfo>();

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Journal", 0, ListenArt.Unbekannt));
            }

            Beleg crrBel = null;
            int pos = 1;
            // Sorted by year, receipt type and receipt number, so all rows of one receipt are
            // consecutive. The LEFT JOIN supplies stk and einh for the piece calculation, and both
            // are null when no substance row matches.
            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT Jahr, BA, BNr, Dat, Lf_Id, Journ_Id, zu_journ_id, Journal.Sm_Id, Mng, zaehl_mng, Abg_Stk, Bem, Suchtmittel.stk, Suchtmittel.einh FROM Journal LEFT JOIN Suchtmittel ON Journal.Sm_Id = Suchtmittel.Sm_Id ORDER BY Jahr, BA, BNr, Journ_Id, Dat, Lf_Id"))
            {
                int crrJahr = record.GetInt16("Jahr").Value;
                int crrBelArt = record.GetByte("BA").Value;
                int crrBelNr = record.GetInt32("BNr").Value;

                // Neuer Beleg
	            if (crrBel == null || crrBel.BelegArt != crrBelArt || crrBel.Jahr != crrJahr || crrBel.BelegNummer != crrBelNr)
	            {
    	            crrBel = this.CreateBeleg(record);
                    DT.ASEntities.AddToBeleg(crrBel);

                    // Receipt links use only the first row's zu_journ_id. Anbruch types link to
                    // their main receipt, and correction types link to the receipt they correct.
                    // Other types ignore it at this level.
                    int? crrJournNr = record.GetInt32("zu_journ_id");
                    if (crrJournNr.HasValue)
                    {
                        if (crrBel.BelegArt == (int)BelegArt.Anbruch || crrBel.BelegArt == (int)BelegArt.KorrekturAnbruch)
                        {
                            // False here means the target row is not read yet, or the receipt is a
                            // KorrekturAnbruch whose main receipt has no Korrigiert yet.
                            if (!SetAnbruchsReferenzen(_Journ_Beleg, crrBel, crrJournNr, false))
                            {
                                lateInfoAnbruchBelege.Add(new LateReferenceBelegInfo() { Bel = crrBel, JournNr = crrJournNr.Value });
                            }
                        }
                        else if (crrBel.BelegArt == (int)BelegArt.KorrekturKundenBeleg || crrBel.BelegArt == (int)BelegArt.KorrekturLieferantenBeleg)
                        {
                            if (!SetKorrekturReferenzen(_Journ_Beleg, crrBel, crrJournNr))
                            {
                                lateInfoKorrekturBelege.Add(new LateReferenceBelegInfo() { Bel = crrBel, JournNr = crrJournNr.Value });
                            }
                        } 
                    }

                    // Position numbering restarts for every new receipt.
                    pos = 1;
	            }

                Position crrPos = this.CreatePosition(record, crrBel.BelegArt);
                // Both maps are keyed by this row's Journ_Id, so later rows pointing at it can
                // find it.
                _Journ_Pos.Add(crrPos.AltbestandKey.Value, crrPos);
                _Journ_Beleg.Add(crrPos.AltbestandKey.Value, crrBel);

                // Positions copy the receipt's creator, signer and signature times.
                crrPos.Erfasser = crrBel.Erfasser;
                crrPos.Sig_Erfasser_Datum = crrBel.Sig_Erfasser_Datum;
                crrPos.Signator = crrBel.Signator;
                crrPos.Sig_Signator_Datum = crrBel.Sig_Signator_Datum;
                crrPos.PositionsNummer = pos++;
                crrBel.Position.Add(crrPos);
                // The value that is stored is the position's 1-based place in the receipt after it
                // is added.
                crrPos.PositionsNummer = crrBel.Position.Count;

                // Unlike the receipt link, every row's own zu_journ_id is tried for the position
                // link. It has an effect only on Anbruch receipt types.
                int? crrJournPos = record.GetInt32("zu_journ_id");
                if (crrJournPos.HasValue)
                {
                    if (!SetAnbruchsReferenzPosition(_Journ_Pos, crrBel, crrPos, crrJournPos))
                    {
                        lateInfoPositionen.Add(new LateReferencePositionInfo() { JournNr = crrJournPos.Value, Pos = crrPos, Bel = crrBel });
                    }
                }

                ++cnt;

                double fortschritt = ((double)cnt / (double)cntMax) * 100;
                if (DatensatzChanged != null)
                {
                    DatensatzChanged(this, new StatusChangedEventArgs("Beleg " + crrBel.Jahr + " " + crrBel.BelegText, fortschritt, ListenArt.Unbekannt));
                }

                // Every onePercent rows the table progress is raised and pending changes are
                // saved. Both happen only when TabelleChanged has a handler; otherwise everything
                // is saved at the end.
                if (cnt % onePercent == 0 && TabelleChanged != null)
                {
                    TabelleChanged(this, new StatusChangedEventArgs("Journal", fortschritt, ListenArt.Unbekannt));
                    DT.ASEntities.SaveChanges();
                }


            }


            // The three late passes run in this order: receipt corrections first, because a late
            // Anbruchkorrektur takes Korrigiert from its main receipt, which correction links set.
            // Then Anbruch links, then position links.
            foreach (LateReferenceBelegInfo lateInfo in lateInfoKorrekturBelege)
            {
                // A link that still cannot be made at this stage fails the whole import, and the
                // transaction is left uncommitted.
                if (!SetKorrekturReferenzen(_Journ_Beleg, lateInfo.Bel, lateInfo.JournNr))
                {
                    throw new Exception("Fehler beim verspäteten Setzen der Korrekturbelegreferenz! {" + lateInfo.Bel.BelegArt + ", " + lateInfo.Bel.BelegNummer + ", " + lateInfo.JournNr + "}");
                }
            }

            foreach (LateReferenceBelegInfo lateInfo in lateInfoAnbruchBelege)
            {
                // Passing true lets a KorrekturAnbruch be accepted when its main receipt still has
                // no Korrigiert after the correction pass.
                if (!SetAnbruchsReferenzen(_Journ_Beleg, lateInfo.Bel, lateInfo.JournNr, true))
                {
                    throw new Exception("Fehler beim verspäteten Setzen der Anbruchsreferenz! {" + lateInfo.Bel.BelegArt + ", " + lateInfo.Bel.BelegNummer + ", " + lateInfo.JournNr + "}");
                }
            }

            // Position targets are all read by now. Failure here means the referenced Journ_Id
            // does not exist in the file.
            foreach (LateReferencePositionInfo lateInfo in lateInfoPositionen)
            {
                if (!SetAnbruchsReferenzPosition(_Journ_Pos, lateInfo.Bel, lateInfo.Pos, lateInfo.JournNr))
                {
                    throw new Exception("Fehler beim verspäteten Setzen der Anbruchsreferenz für Positionen! {" + lateInfo.Bel.BelegArt + ", " + lateInfo.Bel.BelegNummer + ", " + lateInfo.Pos.JournalNummer + ", " + lateInfo.JournNr + "}");
                }
            }

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Journal", 100.0, ListenArt.Unbekannt));
            }

            // Final save for receipts and positions not yet written by the periodic saves.
            DT.ASEntities.SaveChanges();
        }


        /// <summary>
        /// Links an Anbruch receipt to the receipt whose journal row zuJourn names. Returns false
        /// when that row is not read yet. For a KorrekturAnbruch it also returns false on the first
        /// attempt while the main receipt carries no Korrigiert; bLate set to true accepts that
        /// case.
        /// </summary>
        static private bool SetAnbruchsReferenzen(Dictionary<int, Beleg> _Journ_Beleg, Beleg beleg, int? zuJourn, bool bLate)
        {
            if (!_Journ_Beleg.ContainsKey(zuJourn.Value))
            {
                return false;
            }

            // The link goes both ways: the Anbruch receipt points to its main receipt, and the
            // main receipt points back to it.
            beleg.AnbruchHaupt = _Journ_Beleg[zuJourn.Value];
            beleg.AnbruchHaupt.AnbruchBeleg = beleg;

            // Wenn der Anbruch selbst korrigiert ist, muss die Korrektur auf den Anbruch übertragen werden
            beleg.Korrigiert = beleg.AnbruchHaupt.Korrigiert;
            // This branch is taken only for a KorrekturAnbruch. On the first attempt a missing
            // Korrigiert defers the link, because the correction pass may still set it on the main
            // receipt.
            if (beleg.BelegArt == (int)BelegArt.KorrekturAnbruch && beleg.Korrigiert == null)
            {
                // Versuch später erneut
                if (!bLate)
                {
                    return false;
                }
            }
            else if (beleg.BelegArt == (int)BelegArt.KorrekturAnbruch && beleg.Korrigiert.AnbruchBeleg != null)
            {
                // The Anbruch of the corrected receipt is marked as corrected by this receipt's
                // main receipt.
                beleg.Korrigiert.AnbruchBeleg.KorrigiertVon = beleg.AnbruchHaupt;
            }

            // Links set above stay in place even when false is returned, and the retry sets them
            // again.
            return true;
        }

        /// <summary>
        /// For Anbruch receipt types, points the position at the position whose Journ_Id is
        /// zuJournPos. Returns false when that row is not read yet. For every other receipt type it
        /// returns true and ignores the reference.
        /// </summary>
        static private bool SetAnbruchsReferenzPosition(Dictionary<int, Position> _Journ_Pos, Beleg beleg, Position position, int? zuJournPos)
        {
            if (beleg.BelegArt == (int)BelegArt.Anbruch || beleg.BelegArt == (int)BelegArt.KorrekturAnbruch)
            {
                if (_Journ_Pos.ContainsKey(zuJournPos.Value))
                {
                    position.AnbruchHaupt = _Journ_Pos[zuJournPos.Value];
                }
                else
                {
                    // Versuch später erneut
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Links a correction receipt with the receipt named by zuJourn in both directions. Returns
        /// false only when that receipt is not read yet.
        /// </summary>
        static private bool SetKorrekturReferenzen(Dictionary<int, Beleg> _Journ_Beleg, Beleg beleg, int? zuJourn)
        {
            if (!_Journ_Beleg.ContainsKey(zuJourn.Value))
            {
                return false;
            }
            // A link is made only when the target is neither corrected nor itself a correction.
            // Otherwise the method returns true without linking, so such a receipt is never
            // deferred.
            if (_Journ_Beleg[zuJourn.Value].Korrigiert == null && _Journ_Beleg[zuJourn.Value].KorrigiertVon == null)
            {
                // Aufwändiger Trick wegen gegenseiteiger Referenzen von Korrigiert <-> KorrigiertVon
                beleg.ReorgFlag = true;
                DT.ASEntities.SaveChanges();
                beleg.Korrigiert = _Journ_Beleg[zuJourn.Value];
                DT.ASEntities.SaveChanges();
                beleg.Korrigiert.KorrigiertVon = beleg;
                DT.ASEntities.SaveChanges();
                beleg.ReorgFlag = false;
                DT.ASEntities.SaveChanges();
            }
            return true;            
        }



        /// <summary>
        /// Creates an unsaved receipt from a journal row. Year, type, number, date and Journ_Id
        /// come from the row, the partner comes from the old Lf_Id through the key maps, and both
        /// signatures are SignaturBenutzer with the current time.
        /// </summary>
        private Beleg CreateBeleg(DbDataRecord record)
        {
            Beleg result = EntityObjectFactory.CreateBeleg();
            int? crrProteus_Lf_Nr = record.GetInt32("Lf_Id");

            result.Jahr = record.GetInt16("Jahr").Value;
            result.BelegArt = record.GetByte("BA").Value;
            result.BelegNummer = record.GetInt32("BNr").Value;
            result.Datum = record.GetDateTime("Dat").Value;
            // The receipt's AltbestandKey is the Journ_Id of its first row.
            result.AltbestandKey = record.GetInt32("Journ_Id").Value;

            // A null Lf_Id leaves both supplier and customer empty.
            if (crrProteus_Lf_Nr.HasValue)
            {
                if (_LieferantKeyMapping.Keys.Contains(crrProteus_Lf_Nr.Value))
                {
                    int LieferantNr = _LieferantKeyMapping[crrProteus_Lf_Nr.Value];

                    var queryLieferanten = DT.ASEntities.Lieferant.Where(l => l.LieferantNr == LieferantNr);
                    // FirstOrDefault gives null when no supplier with that number exists in the
                    // store.
                    result.Lieferant = queryLieferanten.FirstOrDefault();
                }
                else
                {
                    // Any id missing from the supplier map must be in the customer map. Otherwise
                    // the indexer throws KeyNotFoundException and the import stops.
                    int KundeNr = _KundeKeyMapping[crrProteus_Lf_Nr.Value];

                    var queryKunden = DT.ASEntities.Kunde.Where(k => k.KundeNr == KundeNr);
                    result.Kunde = queryKunden.FirstOrDefault();
                }
            }

            // The capture date equals the receipt date, while the signature times are the moment
            // of import.
            result.ErfassungsDatum = result.Datum;
            result.Erfasser = this.SignaturBenutzer;
            result.Signator = this.SignaturBenutzer;
            result.Sig_Erfasser_Datum = DateTime.Now;
            result.Sig_Signator_Datum = DateTime.Now;

            return result;
        }


        /// <summary>
        /// Creates an unsaved position from a journal row. The strength entry comes from the
        /// substance map, and quantities are encoded for the receipt type. For receipt types 1 and
        /// 4 the full piece count is derived from stk and einh.
        /// </summary>
        private Position CreatePosition(DbDataRecord record, int belegArt)
        {
            Position result = EntityObjectFactory.CreatePosition();
            
            int Proteus_Sm_Nr_Key = record.GetInt32("Sm_Id").Value;
            int MappingId = 0;
            // An old sm_id without a mapped strength entry raises SuchtmittelNichtGefunden with
            // the row's Journ_Id and date.
            if (!this._SuchtmittelKeyMapping.TryGetValue(Proteus_Sm_Nr_Key, out MappingId))
            {
                int Journ_Id = record.GetInt32("Journ_Id").Value;
                DateTime dat = record.GetDateTime("Dat").Value;
                throw new SuchtmittelNichtGefunden(Journ_Id, dat);
            }


            result.StaerkeStueck = DT.ASEntities.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == MappingId);            
            result.JournalNummer = record.GetInt32("Journ_Id").Value;
            result.AltbestandKey = record.GetInt32("Journ_Id").Value;
            decimal crrMenge = record.GetDecimal("Mng").Value;
            // Quantities are stored in the form LagerstandUmrechnung.EncodeMenge returns for the
            // receipt type. zaehl_mng is encoded the same way when present and is left unset when
            // null.
            result.Menge = LagerstandUmrechnung.EncodeMenge(crrMenge, (BelegArt) belegArt, false);
            result.AbgabeStueck = record.GetInt32("Abg_Stk");
            decimal? crrLagMengeSG3 = record.GetDecimal("zaehl_mng");
            if (crrLagMengeSG3.HasValue)
            {
                result.LagerstandSG3 = LagerstandUmrechnung.EncodeMenge(crrLagMengeSG3.Value, (BelegArt)belegArt, false);
            }
            
            // StueckVoll is set only when stk has a value, the type is 1 or 4, and einh starts
            // with "st" ignoring case. Example: Mng 2.5 with stk 20 gives 50.
            int? crrStk = record.GetInt16("stk");
            if (crrStk.HasValue)
            {                
                if (belegArt == 1)
                {
                    string crrEinh = record.GetStringOrEmptyIfNull("einh");
                    if (crrEinh.ToLower().StartsWith("st"))
                    {
                        // The cast truncates. Example: Mng 2.55 with stk 10 gives 25.5, which is
                        // stored as 25.
                        result.StueckVoll = (int)(crrMenge * (decimal)crrStk);
                    }
                }
                else if (belegArt == 4)
                {
                    string crrEinh = record.GetStringOrEmptyIfNull("einh");
                    if (crrEinh.ToLower().StartsWith("st"))
                    {
                        result.StueckVoll = (int)(crrMenge * (decimal)crrStk);
                    }
                }
            }

            // A null remark is stored as an empty string.
            result.Bemerkung = record.GetStringOrEmptyIfNull("Bem");


            return result;
        }

        /// <summary>
        /// Copies the old partner table into suppliers or customers and fills both partner key
        /// maps. Partners are matched by name, so rows with a name that already exists reuse that
        /// record. New records are saved immediately.
        /// </summary>
        private void PerformGeschaeftsPartnerTransfer()
        {
            int cntMax, onePercent, cnt = 0;

            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Lieferant");

            onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);
            if (onePercent == 0)
            {
                onePercent = 1;
            }

            this._KundeKeyMapping = new Dictionary<int, int>();
            this._LieferantKeyMapping = new Dictionary<int, int>();

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Geschäftspartner", 0.0, ListenArt.Unbekannt));
            }

            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT * FROM Lieferant"))
            {
                // Check auf Dublettentyp
                string name = record.GetStringOrEmptyIfNull("Bez");
                int? OldLieferantKey;

                // Typ decides the branch. Only the supplier type becomes a Lieferant; every other
                // value, including a null Typ, becomes a customer.
                OldLieferantKey = record.GetByte("Typ");
                
                if (OldLieferantKey == (int)LieferantArt.Lieferant)
            	{
                	// Suppliers are matched by exact Name. An existing supplier is reused, so
                	// several old rows can map to one LieferantNr.
                	var queryLief = DT.ASEntities.Lieferant.Where(l => l.Name == name);
                    Lieferant lief;
                    if (!queryLief.Any())
                    {
                        lief = EntityObjectFactory.CreateLieferant();
                        lief.Name = name;
                        lief.Anschrift = record.GetStringOrEmptyIfNull("Anschr");
                        lief.Telefon = record.GetStringOrEmptyIfNull("Tel");
                        lief.Mail = record.GetStringOrEmptyIfNull("Mail");
                        lief.DD_Eigenpflege = true;
                        lief.DD_Exportiert = false;
                        
                        DT.ASEntities.AddToLieferant(lief);
                        // Saved at once so LieferantNr is available for the map, and a later row
                        // with the same name finds this supplier through the query.
                        DT.ASEntities.SaveChanges();
                    }
                    else
                    {
                        lief = queryLief.First();
                    }
                
                    ++cnt;
                    double fortschritt = ((double)cnt / (double)cntMax) * 100;

                    // Add throws on a repeated Lf_Id, which stops the import.
                    this._LieferantKeyMapping.Add(record.GetInt32("Lf_Id").Value, lief.LieferantNr);
                    if (DatensatzChanged != null)
                    {
                        DatensatzChanged(this, new StatusChangedEventArgs(lief.Name, fortschritt, ListenArt.Unbekannt));
                    }
				}
                else
                {
                	// Customers are matched by Nachname. Only a newly created customer gets the
                	// old Lf_Id as AltbestandKey.
                	var queryKunde = DT.ASEntities.Kunde.Where(k => k.Nachname == name);
                    Kunde kunde;
                    if (!queryKunde.Any())
                    {
                        kunde = EntityObjectFactory.CreateKunde();
                        kunde.Nachname = name;
                        kunde.Strasse = record.GetStringOrEmptyIfNull("Anschr");
                        kunde.Telefon = record.GetStringOrEmptyIfNull("Tel");
                        kunde.Mail = record.GetStringOrEmptyIfNull("Mail");
                        kunde.AltbestandKey = record.GetInt32("Lf_Id");

                        DT.ASEntities.AddToKunde(kunde);
                        DT.ASEntities.SaveChanges();
                    }
                    else
                    {
                        kunde = queryKunde.First();
                    }

                    ++cnt;
                    double fortschritt = ((double)cnt / (double)cntMax) * 100;

                    this._KundeKeyMapping.Add(record.GetInt32("Lf_Id").Value, kunde.KundeNr);
                    if (DatensatzChanged != null)
                    {
                        DatensatzChanged(this, new StatusChangedEventArgs(kunde.NameDisplay, fortschritt, ListenArt.Unbekannt));
                    }
                }
                // The progress test runs after either branch, because both increment cnt.
                if (cnt % onePercent == 0 && TabelleChanged != null)
                {
                    TabelleChanged(this, new StatusChangedEventArgs("Geschäftspartner", ((double)cnt / (double)cntMax) * 100, ListenArt.Unbekannt));
                }
            }

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Geschäftspartner", 100.0, ListenArt.Unbekannt));
            }
        }

        /// <summary>
        /// Creates a year closing for each Abschluss row whose year has none in the store yet. It
        /// runs the closing procedures for that year and adds the year's opening stock as positions
        /// on the receipt the procedure returns. Rows are handled in ascending year order, and one
        /// SaveChanges follows each new closing.
        /// </summary>
        private void PerformJahresAbschlussTransfer()
        {
            int cntMax, onePercent, cnt = 0;

            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Abschluss");
            onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);

            if (onePercent == 0)
            {
                onePercent = 1;
            }

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Jahresabschluss", 0.0, ListenArt.Unbekannt));
            }

            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT * FROM Abschluss ORDER BY Jahr"))
            {
                int Jahr = record.GetInt16("Jahr").Value;

                // A year that already has a JahresAbschluss in the store is skipped, apart from
                // progress reporting.
                Abschluss abschluss = DT.ASEntities.Abschluss.Where(a => a.Jahr == Jahr && a.Typ == (int)AbschlussTyp.JahresAbschluss).FirstOrDefault();
                
                if (abschluss == null)
                {
                    abschluss = EntityObjectFactory.CreateAbschluss();

                    abschluss.Jahr = record.GetInt16("Jahr").Value;
                    // The closing's reference date is 31 December of the closing's year.
                    abschluss.DatumStichtag = new DateTime(abschluss.Jahr, 12, 31);
                    abschluss.DatumErfassung = record.GetDateTime("Dat").Value;                                        
                    abschluss.AbschlussNummer = record.GetInt16("Zaehler").Value;
                    // The old status flag maps true to Abgeschlossen and false to Offen.
                    abschluss.Status = record.GetBoolean("Status").Value ? (byte)AbschlussStatus.Abgeschlossen : (byte)AbschlussStatus.Offen;
                    abschluss.Typ = (byte) DAL.AbschlussTyp.JahresAbschluss;
                    abschluss.Bemerkung = record.GetStringOrEmptyIfNull("Bem");
                    abschluss.Erfasser = this.SignaturBenutzer;
                    abschluss.Sig_Erfasser_Datum = DateTime.Now;
                    abschluss.Signator = this.SignaturBenutzer;
                    abschluss.Sig_Signator_Datum = DateTime.Now;
                    abschluss.AltbestandKey = record.GetInt16("Jahr").Value;
                    abschluss.ReorgFlag = true;

                    // The closing is only added to the context here. It is saved together with the
                    // opening-stock positions below.
                    DT.ASEntities.AddToAbschluss(abschluss);

                    // The check procedure runs first. Its result is not read, so it can stop this
                    // step only by raising an error, which then surfaces as an exception.
                    DT.ASEntities.ExecuteStoreCommand("spCheckCanDoJahresabschluss @Jahr", new SqlParameter { ParameterName = "@Jahr", Value = abschluss.Jahr });
                    // Hier den Jahresabschluss durchführen
                    var abschlussResult = DT.ASEntities.ExecuteStoreQuery<Int32>("spDoJahresAbschluss @Jahr, @Sig_Erfasser, @Sig_Erfasser_Datum, @Sig_Signator, @Sig_Signator_Datum, @InsertSums, @AltbestandKey",
                                new SqlParameter { ParameterName = "@Jahr", Value = abschluss.Jahr },
                                new SqlParameter { ParameterName = "@Sig_Erfasser", Value = abschluss.Erfasser != null ? abschluss.Erfasser.BenutzerNr : (object)DBNull.Value},
                                new SqlParameter { ParameterName = "@Sig_Erfasser_Datum", Value = abschluss.Sig_Erfasser_Datum.HasValue ?  (object)abschluss.Sig_Erfasser_Datum.GetValueOrDefault() : DBNull.Value },
                                new SqlParameter { ParameterName = "@Sig_Signator", Value = abschluss.Signator != null ? abschluss.Signator.BenutzerNr  :(object)DBNull.Value},
                                new SqlParameter { ParameterName = "@Sig_Signator_Datum", Value = abschluss.Sig_Signator_Datum.HasValue ?  (object)abschluss.Sig_Signator_Datum.GetValueOrDefault() : DBNull.Value },
                                new SqlParameter { ParameterName = "@InsertSums", Value = false },
                                new SqlParameter { ParameterName = "@AltbestandKey", Value = (int)record.GetInt16("Jahr").Value });
                    // The closing procedure returns a number that is used as BelegNr of its
                    // opening-stock receipt. With no result row, FirstOrDefault gives 0.
                    int iBelegNr = abschlussResult.FirstOrDefault();
                    abschlussResult.Dispose();

                    // First throws InvalidOperationException when no receipt with that number
                    // exists.
                    Beleg belegEroeffnungsBestand = DT.ASEntities.Beleg.First(n => n.BelegNr == iBelegNr);

            		
                   // Alle Positionen mit 
                   // Jahr = AltbestandKey = Jahr

                   foreach (DbDataRecord recordBestand in this._MSAccessConnector.GetData("SELECT sm_id, bstd FROM Bestand WHERE Jahr = " + abschluss.Jahr.ToString() + " ORDER BY sm_id "))
                   {
                        // Creates one position per Bestand row of the same year, all on the
                        // opening-stock receipt with JournalNummer 0 and PositionsNummer 1000. The
                        // quantity bstd is stored as it is, without the EncodeMenge step used for
                        // journal rows.
                        Position pos = new Position();
                        pos.JournalNummer = 0;
                        pos.Beleg = belegEroeffnungsBestand;
                        pos.Storniert = false;
                        pos.PositionsNummer = 1000;

                        int Proteus_Sm_Nr = recordBestand.GetInt32("sm_id").Value;
                        int akkSsNr = -1;

                        // A missing mapping becomes Bestanduebernahme_SuchtmittelNichtGefunden,
                        // keyed by the year and the sm_id joined with an underscore.
                        try
                        {
                            akkSsNr = _SuchtmittelKeyMapping[Proteus_Sm_Nr];
                        }
                        catch (KeyNotFoundException)
                        {                        
                            throw new Bestanduebernahme_SuchtmittelNichtGefunden(abschluss.Jahr.ToString() + "_" + Proteus_Sm_Nr.ToString(), abschluss.Jahr, Proteus_Sm_Nr); 
                        }
                        pos.StaerkeStueck = DT.ASEntities.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == akkSsNr);

                        pos.Menge = recordBestand.GetDecimal("bstd").Value;
                        pos.Bemerkung = "Eröffnungsbestand";
                        pos.Sig_Erfasser_Datum = abschluss.Sig_Erfasser_Datum;
                        pos.Sig_Signator_Datum = abschluss.Sig_Signator_Datum;
                        pos.Signator = abschluss.Signator;
                        pos.Erfasser = abschluss.Erfasser;
                        // The opening-stock positions carry the closing's year as their
                        // AltbestandKey.
                        pos.AltbestandKey = record.GetInt16("Jahr").Value;
                        DT.ASEntities.AddToPosition(pos);
                   }
                   DT.ASEntities.SaveChanges();
                }

                
                ++cnt;
                double fortschritt = ((double)cnt / (double)cntMax) * 100;
                if (DatensatzChanged != null)
                {
                    DatensatzChanged(this, new StatusChangedEventArgs("Jahresabschluss " + abschluss.Jahr, fortschritt, ListenArt.Unbekannt));
                }
                if (cnt % onePercent == 0 && TabelleChanged != null)
                {
                    TabelleChanged(this, new StatusChangedEventArgs("Jahresabschluss", fortschritt, ListenArt.Unbekannt));
                }
            }
            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Jahresabschluss", 100.0, ListenArt.Unbekannt));
            }
            DT.ASEntities.SaveChanges();
        }


        /// <summary>
        /// Copies old log rows as user-action entries, skipping rows whose timestamp already exists
        /// in the store. All additions are saved at the end.
        /// </summary>
        private void PerformProtokollTransfer()
        {
            int cntMax, onePercent, cnt = 0;

            cntMax = (int)this._MSAccessConnector.GetScalar<Int32>("SELECT COUNT(*) FROM Protokoll");
            onePercent = Convert.ToInt32((double)cntMax * (double)this.PercentNotify / 100);

            if (onePercent == 0)
            {
                onePercent = 1;
            }

            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Protokoll", 0.0, ListenArt.Unbekannt));
            }

            foreach (DbDataRecord record in this._MSAccessConnector.GetData("SELECT * FROM Protokoll"))
			{  
                DateTime Zeitpunkt = record.GetDateTime("Dat").Value;

                // The timestamp is the only duplicate test; the text of an existing entry is not
                // compared.
                if (!DT.ASEntities.Protokoll.Where(p => p.Zeitpunkt == Zeitpunkt).Any())
                {
                    Protokoll prot = EntityObjectFactory.CreateProtokoll();
                    prot.Zeitpunkt = record.GetDateTime("Dat").Value;
                    prot.Detailtext = record.GetStringOrEmptyIfNull("Daten");
                    // Every imported entry gets the same type, whatever the old row held.
                    prot.Typ = (int) ProtokollTyp.Benutzeraktion;
                    DT.ASEntities.AddToProtokoll(prot);
                }
            
            
                ++cnt;
                double fortschritt = ((double)cnt / (double)cntMax) * 100;
                if (DatensatzChanged != null)
                {
                    DatensatzChanged(this, new StatusChangedEventArgs("ProtokollNr " + cnt, fortschritt, ListenArt.Unbekannt));
                }
                if (cnt % onePercent == 0 && TabelleChanged != null)
                {
                    TabelleChanged(this, new StatusChangedEventArgs("Protokoll", fortschritt, ListenArt.Unbekannt));
                }
            }
            if (TabelleChanged != null)
            {
                TabelleChanged(this, new StatusChangedEventArgs("Protokoll", 100.0, ListenArt.Unbekannt));
            }
            DT.ASEntities.SaveChanges();
        }

        /// <summary>
        /// A position whose Anbruch target row was not read yet, together with its receipt and the
        /// Journ_Id it points to.
        /// </summary>
        class LateReferencePositionInfo
        {
            public Position Pos { get; set; }
            public Beleg Bel { get; set; }
            public int JournNr { get; set; }
        }
        /// <summary>
        /// A receipt whose correction or Anbruch target was not ready yet, together with the
        /// Journ_Id it points to.
        /// </summary>
        class LateReferenceBelegInfo
        {
            public Beleg Bel { get; set; }
            public int JournNr { get; set; }
        }
    }


}
