/*
 * Reconciles delivery data from SAP with locally booked vouchers, uploads delivery confirmations,
 * and turns SAP delivery lines into booking positions. CheckSaldo maps each original SAP position
 * to a local PZN and quantity through the Suchtmittel master data (GetPZNMenge), then compares the
 * per-PZN sums with the booked positions. BestaetigeLieferung first calls LoadBelegData and
 * CheckSaldo, then builds the request lines, renders the booked voucher and attached documents
 * into one PDF, calls the web service and stores the resulting confirmation status.
 * VerbucheSAPSuchtmittel searches four master-data lists in a fixed order for each delivery line
 * and appends a TempPosition for each line it resolves. When a PZN matches several entries, it
 * asks the static ShowUneindeutigDialog callback to pick one.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Windows;
using DraleRia;
using DAL;
using DAL.ViewKlassen;
using ICSharpCode.SharpZipLib.Zip;
using ScanDAL;
using System.Linq;
using System.Windows.Xps.Packaging;
using System.Threading;
using System.Windows.Threading;
using Utils = BLL.Utils;
using WebDAL;

namespace BLL.BOs
{
    /// <summary>
    /// Stateless static helpers; the only shared state is the static ShowUneindeutigDialog
    /// callback.
    /// </summary>
    public class SAPBO
    {
        /// <summary>
        /// Translates original SAP positions into PZNMenge pairs. Each PZN found in the master data
        /// is looked up first among normally maintained Suchtmittel, then among self-maintained
        /// ones (DD_Eigenpflege). Unknown PZNs pass through with identical SAP and local values. A
        /// known PZN that matches in neither list adds no entry.
        /// </summary>
        private static List<PZNMenge> GetPZNMenge(List<BelegOrigPosition> lstBelegOrig)
        {
            List<PZNMenge> lstPZNMengeOrig = new List<PZNMenge>();

            // The context is taken from the first element, so an empty list must return before
            // that lookup.
            if (lstBelegOrig.Count == 0)
                return lstPZNMengeOrig;

            TORVANOREntities Context = DALExtension.GetContext( lstBelegOrig.FirstOrDefault() ) as TORVANOREntities;
            SuchtmittelBO sbo = new SuchtmittelBO(Context);
            TList<Suchtmittel> lstSM = sbo.GetSuchtmittel();
            // Unlike ErmittleSuchtmittelAusStamm, no IstDeaktiviert filter is applied here, so
            // deactivated Suchtmittel take part in the translation.
            List<Suchtmittel> lstSMNormalAktiv = lstSM.Where(n => !n.DD_Eigenpflege).ToList();
            List<Suchtmittel> lstSMEigengepflegtAktiv  = lstSM.Where(n => n.DD_Eigenpflege).ToList();
            var lstKnownPZNs = sbo.GetAllPZNs();

            // Done is used only to detect change: when FindMatchingSuchtmittel returns the value
            // it was given, nothing was added and the next list is tried.
            int Done = 0;
            foreach (var bop in lstBelegOrig)
            {
                if ( lstKnownPZNs.Contains( bop.PZN))
                {
                    // Example: a known PZN with exactly one normally maintained match adds one
                    // entry and raises Done from 0 to 1, so the self-maintained list is not
                    // consulted.
                    var Done2 = FindMatchingSuchtmittel(lstPZNMengeOrig, Context, lstSMNormalAktiv, Done, bop);
                    if (Done2 == Done)
                    {
                        Done = FindMatchingSuchtmittel(lstPZNMengeOrig, Context, lstSMEigengepflegtAktiv, Done, bop);
                    }
                    else
                    {
                        Done = Done2;
                    }
                }
                else
                {
                    // PZNs absent from the master data keep their SAP PZN and quantity on both
                    // sides, so CheckSaldo compares them directly against booked positions with
                    // the same formatted PZN.
                    lstPZNMengeOrig.Add( new PZNMenge { MengeLokal=bop.Menge, MengeSAP=bop.Menge, PZNLokal=bop.PZN, PZNSAP=bop.PZN });
                }
            }
            return lstPZNMengeOrig;
        }

        /// <summary>
        /// Returns Done+1 when an entry was added, otherwise Done unchanged. If exactly one
        /// Suchtmittel owns a StaerkeStueck with the PZN, the quantity is taken over 1:1. If none
        /// does, a SubstanzUmrechnung row with that PZN converts the quantity. Two or more matches
        /// add nothing.
        /// </summary>
        private static int FindMatchingSuchtmittel(List<PZNMenge> lstPZNMengeOrig, TORVANOREntities en, List<Suchtmittel> lstSM, int Done, BelegOrigPosition bop)
        {
            var lstSMMatch=lstSM.Where(n => n.StaerkeStueck.Any(m => m.PZNFormatted == bop.PZN)).ToList();
            if (lstSMMatch.Count == 1)
            {
                var sm = lstSMMatch.FirstOrDefault();
                sm.StaerkeStueck.Load(); //Unverständlicherweise ist .StaerkeStueck.Count immer 0, die Aufrufe der Funktion mit unterschiedlichen Kontexten habe ich protokolliert und die Ergebnisse waren immer richtig...
                // StoreWins reloads the StaerkeStueck rows from the database and overwrites
                // unsaved local values before the PZN is searched again.
                en.Refresh(RefreshMode.StoreWins, sm.StaerkeStueck);
                // If the refreshed collection no longer contains the PZN, no entry is added and
                // Done stays unchanged.
                var ss = sm.StaerkeStueck.FirstOrDefault(n => n.PZNFormatted == bop.PZN);
                if (ss != null)
                {
                    var pznm = new PZNMenge();
                    pznm.PZNSAP = bop.PZN;
                    pznm.MengeSAP = bop.Menge;
                    pznm.PZNLokal = ss.PZNFormatted;
                    pznm.MengeLokal = bop.Menge;
                    lstPZNMengeOrig.Add(pznm);
                    Done++;
                }
            }
            else if (lstSMMatch.Count <= 0)
            {
                // The whole SubstanzUmrechnung set is refreshed from the store and then filtered
                // in memory after ToList.
                en.Refresh(RefreshMode.StoreWins, en.SubstanzUmrechnung);
                var su = en.SubstanzUmrechnung.ToList().FirstOrDefault(n => n.PZNFormatted == bop.PZN);
                if (su != null)
                {
                    if (!su.SuchtmittelReference.IsLoaded)
                        su.SuchtmittelReference.Load();
                    // The first StaerkeStueck of the converted Suchtmittel supplies the local PZN
                    // that the booked side is compared against.
                    var ss = su.Suchtmittel.StaerkeStueck.FirstOrDefault();
                    en.Refresh(RefreshMode.StoreWins, ss);

                    var pznm = new PZNMenge();
                    pznm.PZNSAP = bop.PZN;
                    pznm.MengeSAP = bop.Menge;

                    // Mengeninhalt must have a value, because .Value on an empty nullable throws.
                    // Example: SAP quantity 2 and Mengeninhalt 50 give a local quantity of 100.
                    decimal dMenge = bop.Menge*su.Mengeninhalt.Value;

                    pznm.PZNLokal = ss.PZNFormatted;
                    pznm.MengeLokal = dMenge;
                    lstPZNMengeOrig.Add(pznm);
                    Done++;
                }
            }
            return Done;
        }

        /// <summary>
        /// Returns true only when every local PZN has the same quantity sum on the original and
        /// booked side. Mismatching rows on both sides get Status 'e'. The out list holds the
        /// booked Position entities whose Status was set, so callers can display the marks.
        /// </summary>
        public static bool CheckSaldo(BelegConf beleg, List<BelegOrigPosition> lstBelegOrig, out List<Position> lstBelegGebucht)
        {
            //Die Arrays sind die Permanente Gesamtliste
            lstBelegGebucht = beleg.Beleg.Position.ToList();
            List<PZNMenge> lstPZNMengeOrig = GetPZNMenge(lstBelegOrig);
            List<PZNMenge> lstPZNMengeGebucht = GetPZNMengeGebucht(lstBelegGebucht);
            // Statuses are cleared first so only marks from this run remain.
            lstBelegOrig.ForEach(n => n.Status = ' ');
            lstBelegGebucht.ForEach(n => n.Status = ' ');

            // When no original position could be translated, every booked position is marked as an
            // error.
            if (lstPZNMengeOrig.Count == 0)
            {
                lstBelegGebucht.ForEach(n => n.Status = 'e');
                return false;
            }

            // The compared PZN set is the distinct union of local PZNs from both sides, so a PZN
            // booked but never delivered is also compared, with an original sum of 0.
            var lstPZN = lstPZNMengeOrig.Select(n=>n.PZNLokal).Distinct().ToList();
            var lstPZN2 = lstPZNMengeGebucht.Select(n=>n.PZNLokal).Distinct().ToList();
            lstPZN.AddRange(lstPZN2);
            lstPZN=lstPZN.Distinct().ToList();
            bool bOK = true;
            foreach (var sPZN in lstPZN)
            {
                // Example: translated originals give 100 for a PZN and the booked positions 60 and
                // 40 also give 100, so nothing is marked. With only 60 booked, the sums differ and
                // rows are marked.
                var dMengeOrig = lstPZNMengeOrig.Where(n => n.PZNLokal==sPZN).Sum(m=>m.MengeLokal);
                var dMengeGebucht = lstPZNMengeGebucht.Where(n => n.PZNLokal == sPZN).Sum(m=>m.MengeLokal);
                if (dMengeOrig != dMengeGebucht)
                {
                    // The first translated entry gives the SAP PZN behind this local PZN, so
                    // original rows carrying the SAP PZN and booked rows with that formatted PZN
                    // are marked too.
                    var uebersetzt = lstPZNMengeOrig.Where(n => n.PZNLokal == sPZN).FirstOrDefault();
                    if (uebersetzt != null)
                    {
                        lstBelegOrig.Where(n => n.PZN == uebersetzt.PZNSAP).ToList().ForEach(n=>n.Status='e');
                        lstBelegGebucht.Where(n => n.StaerkeStueck != null && n.StaerkeStueck.PZNFormatted == uebersetzt.PZNSAP).ToList().ForEach(n => n.Status = 'e');
                    }

                    // Rows keyed by the local PZN itself are marked as well; this covers
                    // pass-through entries and booked-only PZNs that have no translated entry.
                    lstBelegOrig.Where(n=>n.PZN==sPZN).ToList().ForEach(n=>n.Status='e');
                    lstBelegGebucht.Where(n=>n.StaerkeStueck != null && n.StaerkeStueck.PZNFormatted==sPZN).ToList().ForEach(n=>n.Status='e');
                    bOK = false;
                }
            }
            var lstPZNAusserOrig=lstPZNMengeGebucht.Select(n=>n.PZNLokal).Distinct().ToList().Any(n => !lstPZN.Contains(n));
            if (lstPZNAusserOrig)
            {
                lstBelegGebucht.Where(n => !lstPZN.Contains(n.StaerkeStueck.PZNFormatted)).ToList().ForEach(n => n.Status = 'e');
                bOK = false;
            }
            return bOK;
        }

        /// <summary>
        /// Sends the delivery confirmation for one BelegConf and persists the outcome in its status
        /// fields. The flow is: load data, check the balance, pick the lines to send, render
        /// documents into a PDF, call the service, then save once at the end. Two paths return
        /// early without calling SAP: the upload switch and a missing Beleg.
        /// </summary>
        public static void BestaetigeLieferung(BelegConf beleg)
        {
            // With uploading switched off, the confirmation is marked as an error and saved
            // without contacting SAP.
            if (Fixwerte.NoSAPConfUpload)
            {
                beleg.ConfStatus = (int)Sonstige.BelConfStatus.Fehler;
                beleg.ConfStatusChanged();
                beleg.GetContext().SaveChanges();
                return;
            }

            beleg.BelegReference.Load();
            if (beleg.Beleg == null)
            {
                beleg.ConfStatus = (int)Sonstige.BelConfStatus.Fehler;
                beleg.ConfStatusChanged();
                beleg.GetContext().SaveChanges();
                return;
            }

            beleg.Beleg.Position.Load();
            // The using block disposes the connection on every path, including the early returns
            // further down.
            using (SAPConnection sapCon = new SAPConnection())
            {
                sapCon.Init(Fixwerte.Parameter.WebserviceIDF, Fixwerte.Parameter.WebserviceUser, Fixwerte.Parameter.WebservicePassword);

                //WS-Aufruf Vorbereiten
                SAPDeliveryData sapDel = new SAPDeliveryData();
                sapDel.IN_DeliveryNumber = beleg.DeliveryNumber;
                sapDel.IN_WarehouseJobNumber = beleg.WarehouseJobNumber;
                beleg.BelegText = Beleg.BelegTextEx(beleg.Beleg.BelegArt, beleg.Beleg.BelegNummer, false); //BelegText
                sapDel.IN_BelegNummer_SGBuch = beleg.BelegText;
                sapDel.OUT_Data = new List<SAPDeliveryLineData>();

                //Dokument anfügen etc. wenn Belegorig == Beleg und kein Saldo und Dokumente dran
                bool bCreateDocument;
                
                //Saldo ok?
                List<Position> lstBelegGebucht;
                // LoadBelegData loads the StaerkeStueck references that CheckSaldo needs and may
                // fetch missing original positions from SAP. Beleg was checked above, so it does
                // not return null here.
                var lstBelegOrig = LoadBelegData(beleg);

                // The result is kept on the entity; it decides which lines are sent and which
                // success status is set later.
                beleg.AllPositionsOk = CheckSaldo(beleg, lstBelegOrig, out lstBelegGebucht);

                List<byte[]> lstGebuchterBelegAsGIF = null;
                beleg.BelegReference.Load();
                beleg.Beleg.DokumentZuordnungReference.Load();
                if (beleg.Beleg.DokumentZuordnung != null)
                {
                    beleg.Beleg.DokumentZuordnung.Dokument.Load();
                }
                // The printed booking voucher is rendered only when no mapping exists or all
                // mapped documents are deleted. A failed balance forces it below.
                bCreateDocument = (beleg.Beleg.DokumentZuordnung == null) || (beleg.Beleg.DokumentZuordnung.Dokument.Where(n => !n.IstGeloescht).Count() == 0);

                // Balanced: the original SAP positions are echoed back, both as request lines and
                // as stored BelegConfPosition rows.
                if (beleg.AllPositionsOk == true)
                {
                    if (!beleg.BelegOrigPosition.IsLoaded) beleg.BelegOrigPosition.Load();
                    foreach (BelegOrigPosition bop in beleg.BelegOrigPosition)
                    {
                        sapDel.OUT_Data.Add(new SAPDeliveryLineData { Menge = bop.Menge, PZN = bop.PZN });
                        beleg.BelegConfPosition.Add(new BelegConfPosition { Menge = bop.Menge, PZN = bop.PZN, Bezeichnung = bop.Bezeichnung });
                    }
                }
                else
                {
                    // Not balanced: the booked positions are sent instead, so SAP receives the
                    // quantities actually booked.
                    foreach (var pos in beleg.Beleg.Position)
                    {
                        if (!pos.StaerkeStueckReference.IsLoaded)
                            pos.StaerkeStueckReference.Load();
                        // Positions whose formatted PZN carries this prefix are sent with an empty
                        // PZN and keep their description locally.
                        if (pos.StaerkeStueck.PZNFormatted.StartsWith("NOPZN_____"))
                        {
                            sapDel.OUT_Data.Add(new SAPDeliveryLineData { Menge = pos.Menge, PZN="" });
                            beleg.BelegConfPosition.Add(new BelegConfPosition { Menge = pos.Menge, PZN = "", Bezeichnung = pos.StaerkeStueck.GesamtBezeichnung });
                        }
                        else
                        {
                            sapDel.OUT_Data.Add(new SAPDeliveryLineData { Menge = pos.Menge, PZN = pos.StaerkeStueck.PZNFormatted });
                            beleg.BelegConfPosition.Add(new BelegConfPosition { Menge = pos.Menge, PZN = pos.StaerkeStueck.PZNFormatted, Bezeichnung = pos.StaerkeStueck.GesamtBezeichnung });
                        }
                    }
                    // A failed balance always attaches the printed voucher.
                    bCreateDocument = true;
                }
           
                if (bCreateDocument)
                {
                    // Builds a BelegDruck list from the journal rows of the voucher's year,
                    // supplier and month, filtered to this BelegNr, and renders it into an XPS
                    // document.
                    ListenBO lbo = new ListenBO(beleg.Beleg.Jahr, null);
                    if (!beleg.Beleg.LieferantReference.IsLoaded)
                        beleg.Beleg.LieferantReference.Load();
                    var gewaehlteZeilen = new List<Tuple<VWJournal, List<string>>>();
                    DAL.ViewAccess.GetJournal(beleg.Beleg.Jahr, -1,
                            beleg.Beleg.Lieferant.LieferantNr, beleg.Beleg.Datum.Month, null).Where(n => n.BelegNr == beleg.Beleg.BelegNr).ToList().
                            ForEach(n => gewaehlteZeilen.Add(new Tuple<VWJournal, List<string>>(n, new List<string>())));

                    lbo.AktuelleListe = ListenArt.BelegDruck;
                    lbo.JournalPositionen = gewaehlteZeilen;
                    lbo.CreateSelektivesJournal_OR_CreateBeleg(false);
                    lbo.GetDocumentBytes();

                    // WPF rendering needs an STA thread, so the XPS pages are converted to GIF on
                    // a dedicated STA thread with its own dispatcher. Join blocks until
                    // lstGebuchterBelegAsGIF is assigned.
                    Thread thrGIF = new Thread(() =>
                    {
                        lstGebuchterBelegAsGIF =
                            ScanDAL.XPSHelper.GetAllPagesAsGIFFromXPS(lbo.GetXpsDocument(),
                                System.Windows.Threading.Dispatcher.CurrentDispatcher);
                    });
                    thrGIF.SetApartmentState(ApartmentState.STA);
                    thrGIF.Start();
                    thrGIF.Join();
                }

                //Dokumente
                List<ScanDataAttached> lstSDAs = new List<ScanDataAttached>();
                
                Tuple<bool?, string> bRes =null;
                // Invoke on the current dispatcher runs GetDocuments synchronously, so bRes is set
                // before it is checked.
                Dispatcher.CurrentDispatcher.Invoke((System.Action)(() =>
                                                                          {
                                                                              bRes = GetDocuments(beleg, lstSDAs);
                                                                          }));

                // A null result means a PDF is not ready yet. The method returns without changing
                // the status or saving, leaving the confirmation in its previous state.
                if (bRes.Item1==null)
                {
                    Logging.WriteError("Temporäres überspringen aufgrund von PDF-Konvertierung: " + sapDel.IN_DeliveryNumber + ", " + sapDel.IN_BelegNummer_SGBuch + "\r\n" + bRes.Item2);
                    return;
                }
                // A load failure sets ConfStatusSet 1, saves and logs, without calling SAP.
                if (bRes.Item1 == false)
                {
                    beleg.ConfStatusSet = 1;
                    beleg.ConfStatusChanged();
                    beleg.GetContext().SaveChanges();
                    Logging.WriteError("Fehlermeldung beim Hochladen der Rückbestätigung. Auftrag: " + sapDel.IN_DeliveryNumber + ", " + sapDel.IN_BelegNummer_SGBuch + "\r\n" + bRes.Item2);
                    return;
                }

                //Dokumente und gebuchten Beleg ins PDF wandeln und an String hängen
                byte[] bCompleteDoc = DocumentManager.GetPDFFromScanData(lstSDAs, lstGebuchterBelegAsGIF, Dispatcher.CurrentDispatcher);
                // The scanned documents and, if rendered, the voucher GIFs are merged into one PDF
                // and sent as Base64; lstGebuchterBelegAsGIF is null when no voucher was rendered.
                sapDel.IN_DOKUMENT = ScanDALUtils.EncodeTo64(bCompleteDoc);

                try
                {
                    // Result mapping: true gives 3 when balanced or 4 otherwise, null gives 10,
                    // and false gives 2. The null and false cases are also written to the database
                    // log with different event ids.
                    Tuple<bool?, string> sapRes = sapCon.ConfPositionData(sapDel);
                    if (sapRes.Item1 == true)
                    {
                        if (beleg.AllPositionsOk == true)
                            beleg.ConfStatusSet = 3;
                        else
                            beleg.ConfStatusSet = 4;

                        beleg.ConfStatusChanged();
                    }
                    else if (sapRes.Item1 == null)
                    {
                        beleg.ConfStatusSet = 10;
                        beleg.ConfStatusChanged();
                        string sMsg = "Endgültige Fehlermeldung beim Hochladen der Rückbestätigung. Auftrag: " + sapDel.IN_DeliveryNumber +
                                        ", " + sapDel.IN_BelegNummer_SGBuch + "\r\n" + sapRes.Item2;
                        Logging.WriteError(sMsg);
                        Utils.LogWithNewEntities(sMsg, (int)DBLogEventID.ErrorSAP);
                    }
                    else if (sapRes.Item1 == false)
                    {
                        beleg.ConfStatusSet = 2;
                        beleg.ConfStatusChanged();
                        string sMsg = "Fehlermeldung beim Hochladen der Rückbestätigung. Auftrag: " + sapDel.IN_DeliveryNumber + ", " + sapDel.IN_BelegNummer_SGBuch + "\r\n" + sapRes.Item2;
                        Logging.WriteError(sMsg);
                        Utils.LogWithNewEntities(sMsg, (int)DBLogEventID.Exception);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the call sets the error status; execution still reaches
                    // the SaveChanges below.
                    beleg.ConfStatus = (int)Sonstige.BelConfStatus.Fehler;
                    beleg.ConfStatusChanged();
                    string sMsg = "Fehler beim Hochladen der Rückbestätigung. Auftrag: " + sapDel.IN_DeliveryNumber + ", " + sapDel.IN_BelegNummer_SGBuch + "\r\n\r\nErweiterte Fehlermeldung:\r\n" + ex.ToString();
                    Logging.WriteError(sMsg);
                    Utils.LogWithNewEntities(sMsg, (int)DBLogEventID.Exception);
                }

                // One save persists the status, BelegText and the added BelegConfPosition rows
                // from all non-early-return paths.
                beleg.GetContext().SaveChanges();
            }
        }
        /// <summary>
        /// Pairs an SAP PZN and quantity with the local PZN and quantity used for comparison;
        /// entries built from booked positions fill only the local side.
        /// </summary>
        private class PZNMenge
        {
            public string PZNSAP { get; set; }
            public decimal MengeSAP { get; set; }
            public string PZNLokal { get; set; }
            public decimal MengeLokal { get; set; }
        }

        /// <summary>
        /// Positions without a loaded StaerkeStueck are skipped. No aggregation happens here;
        /// CheckSaldo sums per PZN. StaerkeStueck references must be loaded beforehand, as
        /// LoadBelegData does.
        /// </summary>
        private static List<PZNMenge> GetPZNMengeGebucht(List<Position> lstBelegGebucht)
        {
            List<PZNMenge> lstPZNMengeGebucht = new List<PZNMenge>();

            foreach (var pos in lstBelegGebucht)
            {
                if (pos.StaerkeStueck != null)
                {
                    PZNMenge pzm = new PZNMenge();
                    pzm.PZNLokal = pos.StaerkeStueck.PZNFormatted;
                    pzm.MengeLokal = pos.Menge;
                    lstPZNMengeGebucht.Add(pzm);
                }
            }
            return lstPZNMengeGebucht;
        }

        /// <summary>
        /// Ensures all navigation data used by CheckSaldo and BestaetigeLieferung is loaded and
        /// returns the original positions. It returns null when no Beleg is linked. If no original
        /// positions exist, it fetches them from SAP, stores them, saves and rereads them.
        /// </summary>
        public static List<BelegOrigPosition> LoadBelegData(BelegConf beleg)
        {
            if (!beleg.BelegOrigPosition.IsLoaded)
                beleg.BelegOrigPosition.Load();
            if (!beleg.BelegReference.IsLoaded)
                beleg.BelegReference.Load();
            if (beleg.Beleg == null)
                return null;
            if (!beleg.Beleg.Position.IsLoaded)
                beleg.Beleg.Position.Load();
			// Each position's StaerkeStueck is loaded so GetPZNMengeGebucht and CheckSaldo can
			// read its formatted PZN.
			foreach (var pos in beleg.Beleg.Position)
			{
				if (!pos.StaerkeStueckReference.IsLoaded)
					pos.StaerkeStueckReference.Load();
			}
            if (!beleg.Beleg.DokumentZuordnungReference.IsLoaded)
                beleg.Beleg.DokumentZuordnungReference.Load();
            if (beleg.Beleg.DokumentZuordnung!=null)
                if (!beleg.Beleg.DokumentZuordnung.Dokument.IsLoaded)
                    beleg.Beleg.DokumentZuordnung.Dokument.Load();

            var ret = beleg.BelegOrigPosition.ToList();
            //Falls aus irgendeinem Grunde noch nicht in der Tabelle (Belege 1.-3. APR): nochmal versuchen und dann speichern:
            if (ret.Count == 0)
            {
                try
                {
                    using (SAPConnection sapCon = new SAPConnection())
                    {
                        SAPDeliveryData SelectedDelivery = new SAPDeliveryData();
                        sapCon.Init(Fixwerte.Parameter.WebserviceIDF, Fixwerte.Parameter.WebserviceUser,
                                    Fixwerte.Parameter.WebservicePassword);
                        SelectedDelivery.IN_DeliveryNumber = beleg.DeliveryNumber;
                        SelectedDelivery.IN_WarehouseJobNumber = beleg.WarehouseJobNumber;
                        beleg.BelegText = Beleg.BelegTextEx(beleg.Beleg.BelegArt, beleg.Beleg.BelegNummer, false); //BelegText
                        SelectedDelivery.IN_BelegNummer_SGBuch = beleg.BelegText;

                        // The lines actually stored are read afterwards from the request history
                        // for this delivery and job number, not from SelectedDelivery.
                        sapCon.GetPositionData(SelectedDelivery);

                        List<Tuple<string, decimal, string, int>> lstPZNMengeSchlicht = new List<Tuple<string, decimal, string, int>>();
                        SAPDeliveryData selectedDeliveryHistory = SAPConnection.GetRequestFromHistory(beleg.DeliveryNumber, beleg.WarehouseJobNumber);
                        if (sapCon != null && selectedDeliveryHistory.OUT_Data != null)
                        {
                            // Tuple order is PZN, quantity, description, position number, as
                            // expected by AddBelegConfOrigPositionenOnly.
                            lstPZNMengeSchlicht.AddRange(selectedDeliveryHistory.OUT_Data.Select(n => new Tuple<string, decimal, string, int>(n.PZN, n.Menge, n.Bezeichnung, n.PosNr)).ToArray());
                        }
                        BelegBO bbo = new BelegBO((TORVANOREntities)beleg.GetContext(), "BelegConf.LoadBelegData");
                        bbo.AddBelegConfOrigPositionenOnly(lstPZNMengeSchlicht, beleg);
                        // Saving before rereading makes the new rows part of the returned list.
                        beleg.GetContext().SaveChanges();
                        ret = beleg.BelegOrigPosition.ToList();
                        sapCon.DeInit();
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the empty list is returned, so CheckSaldo
                    // then marks every booked position as an error.
                    Utils.LogWithNewEntities("Fehler beim Nachladen der Positionsdaten. Auftrag: " + beleg.DeliveryNumber + " - " + beleg.WarehouseJobNumber + "\r\n\r\nErweiterte Fehlermeldung:\r\n" + ex.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// Opens a connection with an explicit URL, fetches the supplier delivery notes for the
        /// date range and disposes the connection before returning them.
        /// </summary>
        public static List<DALieferscheinInfo> LadeLieferantebelege(string idf, string user, string pwd, string url, SAPConnection.dlgTestPZN testPZNFunc, System.Data.SqlClient.SqlConnection cn, System.Data.SqlClient.SqlTransaction st, DateTime? dtSMDatendienst, Action<string, string> dlgLog, DateTime dtFrom, DateTime dtTo)
        {
            List<DALieferscheinInfo> lstResult;
            using (SAPConnection sapCon = new SAPConnection())
            {
                sapCon.Init(idf, user, pwd, url);
                lstResult = sapCon.GetSGScheine(testPZNFunc, cn, st, dtSMDatendienst, dlgLog, dtFrom,dtTo);
            }
            return lstResult;
        }

        /// <summary>
        /// UI callback for ambiguous matches: a choice counts only when bShowDialog is true and
        /// Selected is non-null.
        /// </summary>
        public delegate void dlgShowShowUneindeutigDialog(List<StaerkeStueck> lstMatches, out bool? bShowDialog, out StaerkeStueck Selected);

        /// <summary>
        /// Must be assigned before VerbucheSAPSuchtmittel meets more than one match, because it is
        /// invoked without a null check.
        /// </summary>
        public static dlgShowShowUneindeutigDialog ShowUneindeutigDialog { get; set; }

        /// <summary>
        /// Returns true as soon as any line matches any of the four lists, deactivated Suchtmittel
        /// included; lines are checked with the PZN as delivered, without padding.
        /// </summary>
        public static bool PruefeObSuchtmittel(SuchtmittelBO sbo, SAPDeliveryData sdd)
        {
            List<Suchtmittel> lstSMDDAktiv, lstSMEigengepflegtAktiv, lstSMDDINAktiv, lstSMEigengepflegtINAktiv;

            ErmittleSuchtmittelAusStamm(sbo, out lstSMDDAktiv, out lstSMEigengepflegtAktiv, out lstSMDDINAktiv, out lstSMEigengepflegtINAktiv);

            foreach (var line in sdd.OUT_Data)
            {
                var lstStaerkeStuecke = FindSuchtmittelMatch(lstSMDDAktiv, line);
                if (lstStaerkeStuecke.Count > 0)
                    return true;
                lstStaerkeStuecke = FindSuchtmittelMatch(lstSMEigengepflegtAktiv, line);
                if (lstStaerkeStuecke.Count > 0)
                    return true;
                lstStaerkeStuecke = FindSuchtmittelMatch(lstSMDDINAktiv, line);
                if (lstStaerkeStuecke.Count > 0)
                    return true;
                lstStaerkeStuecke = FindSuchtmittelMatch(lstSMEigengepflegtINAktiv, line);
                if (lstStaerkeStuecke.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Books each known delivery line against the first of four lists that resolves it: active
        /// normal, active self-maintained, inactive normal, then inactive self-maintained.
        /// DoneGesamt counts resolved lines. Example: the first line resolves in the first list
        /// (Done 1); the second resolves only in the fourth, so three tries return 1 and the fourth
        /// returns 2.
        /// </summary>
        public static string VerbucheSAPSuchtmittel(SuchtmittelBO sbo, SAPDeliveryData sdd, BelegBO bboLB, BelegArt _BelegArt, List<PositionsEintrag> _BelegPositionen, string Status, out int DoneGesamt, out string uneindeutig)
        {
            var lstKnownPZNs = sbo.GetAllPZNs();

            List<Suchtmittel> lstSMDDAktiv, lstSMEigengepflegtAktiv, lstSMDDINAktiv, lstSMEigengepflegtINAktiv;
            ErmittleSuchtmittelAusStamm(sbo, out lstSMDDAktiv, out lstSMEigengepflegtAktiv, out lstSMDDINAktiv, out lstSMEigengepflegtINAktiv);

            DoneGesamt = 0;
            uneindeutig = "";
            
            int Done;
            foreach (var line in sdd.OUT_Data)
            {
                // PZNs are padded before the lookup, so comparisons with the known PZNs and
                // PZNFormatted use the padded form; the padded value is also written back into the
                // line.
                if (line.PZN != null)
                    line.PZN = DALH.PadPZN(line.PZN);
                if (lstKnownPZNs.Contains(line.PZN))
                {
                    Done = VerbucheSAPSuchtmittelImpl(bboLB, _BelegArt, _BelegPositionen, ref Status, DoneGesamt, ref uneindeutig, lstSMDDAktiv, line);
                    if (Done == DoneGesamt)
                    {
                        Done = VerbucheSAPSuchtmittelImpl(bboLB, _BelegArt, _BelegPositionen, ref Status, DoneGesamt, ref uneindeutig, lstSMEigengepflegtAktiv, line);
                        if (Done == DoneGesamt)
                        {
                            Done = VerbucheSAPSuchtmittelImpl(bboLB, _BelegArt, _BelegPositionen, ref Status, DoneGesamt, ref uneindeutig, lstSMDDINAktiv, line);
                            if (Done == DoneGesamt)
                            {
                                Done = VerbucheSAPSuchtmittelImpl(bboLB, _BelegArt, _BelegPositionen, ref Status, DoneGesamt, ref uneindeutig, lstSMEigengepflegtINAktiv, line);
                            }
                        }
                    }
                    // DoneGesamt takes whatever the last try returned; when an unresolved
                    // ambiguity returned 0, the count becomes 0.
                    DoneGesamt = Done;
                }
            }
            return Status;
        }

        /// <summary>
        /// Reads the master data twice and splits it by IstDeaktiviert and DD_Eigenpflege into four
        /// lists; the caller's search priority depends on this split.
        /// </summary>
        private static void ErmittleSuchtmittelAusStamm(SuchtmittelBO sbo, 
                                                        out List<Suchtmittel> lstSMDDAktiv, out List<Suchtmittel> lstSMEigengepflegtAktiv,
                                                        out List<Suchtmittel> lstSMDDINAktiv, out List<Suchtmittel> lstSMEigengepflegtINAktiv)
        {
            var lstSuchtmittel = sbo.GetSuchtmittel().Where(n => !n.IstDeaktiviert).ToList();
            lstSMDDAktiv = lstSuchtmittel.Where(n => !n.DD_Eigenpflege).ToList();
            lstSMEigengepflegtAktiv = lstSuchtmittel.Where(n => n.DD_Eigenpflege).ToList();

            lstSuchtmittel = sbo.GetSuchtmittel().Where(n => n.IstDeaktiviert).ToList();
            lstSMDDINAktiv = lstSuchtmittel.Where(n => !n.DD_Eigenpflege).ToList();
            lstSMEigengepflegtINAktiv = lstSuchtmittel.Where(n => n.DD_Eigenpflege).ToList();
        }

        //Untere "Ebene des Algo f. Suchtmittelsuche": Finde einen PZN in STammsätzen Suchtmittel!
        private static int VerbucheSAPSuchtmittelImpl(BelegBO bboLB, BelegArt _BelegArt, List<PositionsEintrag> _BelegPositionen, ref string Status, int Done, ref string uneindeutig, List<Suchtmittel> lstSM, SAPDeliveryLineData line)
        {
            // One match is booked directly. Several matches go to the selection dialog. No match
            // returns Done unchanged, so the caller tries the next list.
            var lstStaerkeStuecke = FindSuchtmittelMatch(lstSM, line);
            if (lstStaerkeStuecke.Count == 1)
            {
                var ss = lstStaerkeStuecke.First();
                if (ss != null)
                {
                    return VerbucheZeile(bboLB, _BelegArt, _BelegPositionen, Done, line, ss);
                }
            }
            else if (lstStaerkeStuecke.Count > 0)
            {
                //Methode zeigt Auswahldialog (mit die ss's im Grid) - out bool? bShowDialog, out StaerkeStueck Selected
                bool? bShowDialog;
                StaerkeStueck selected;
                // The callback decides through its out parameters; the returned values alone
                // choose between booking the selected entry and flagging the line as ambiguous.
                ShowUneindeutigDialog(lstStaerkeStuecke, out bShowDialog, out selected);
                if (bShowDialog == true && selected != null)
                {
                    return VerbucheZeile(bboLB, _BelegArt, _BelegPositionen, Done, line, selected);
                }
                else
                {
                    // Without a selection, the texts returned to the caller are overwritten and 0
                    // is returned instead of Done.
                    uneindeutig = " (uneindeutig)";
                    Status = "zu viele Übereinstimmungen!";
                    return 0;
                }
            }
            return Done;
        }

        /// <summary>
        /// Collects the StaerkeStueck candidates for a line. Suchtmittel match through an active,
        /// orderable StaerkeStueck or an active SubstanzUmrechnung with the PZN, and DistinctBy
        /// SuchtmittelNr removes duplicates found both ways. A substance contributes its first
        /// StaerkeStueck; any other Suchtmittel contributes every active, orderable StaerkeStueck
        /// carrying the PZN.
        /// </summary>
        private static List<StaerkeStueck> FindSuchtmittelMatch(List<Suchtmittel> lstSM, SAPDeliveryLineData line)
        {
            var lstAllMatches = (lstSM.Where(n => n.StaerkeStueck.Any(m => m.PZNFormatted == line.PZN && m.IstAktiv && m.IstBestellbar))).ToList();
            var lstAllMatchesSU = (lstSM.Where(n => n.SubstanzUmrechnung.Any(m => m.PZNFormatted == line.PZN && m.IstAktiv))).ToList();
            var lst = lstAllMatches.Union(lstAllMatchesSU).DistinctBy(n => n.SuchtmittelNr).ToList();
            var lstStaerkeStuecke = new List<StaerkeStueck>();
            foreach (var sm in lst)
            {
                if (sm.IsSubstanz)
                {
                    if (sm.StaerkeStueck.Count>0)
                        lstStaerkeStuecke.Add(sm.StaerkeStueck.First());
                }
                else
                {
                    // A non-substance found only through SubstanzUmrechnung contributes nothing
                    // here. Two matching StaerkeStueck of one Suchtmittel yield two candidates and
                    // thus an ambiguity.
                    foreach (var ss in sm.StaerkeStueck)
                    {
                        if (ss.PZNFormatted == line.PZN && ss.IstAktiv && ss.IstBestellbar)
                        {
                            lstStaerkeStuecke.Add(ss);
                        }
                    }
                }
            }
            return lstStaerkeStuecke;
        }

        /// <summary>
        /// Returns Done+1 when a position was appended, else Done. For substances, a conversion row
        /// for the line's PZN takes precedence over the StaerkeStueck itself. Non-substances are
        /// booked with the given StaerkeStueck without further checks.
        /// </summary>
        private static int VerbucheZeile(BelegBO bboLB, BelegArt _BelegArt, List<PositionsEintrag> _BelegPositionen, int Done, SAPDeliveryLineData line, StaerkeStueck ss)
        {
            if (ss.Suchtmittel.IsSubstanz)
            {
                var su = ss.Suchtmittel.SubstanzUmrechnung.FirstOrDefault(n => n.PZNFormatted == line.PZN);
                if (su != null)
                {
                    DoUmrechnen(bboLB, _BelegArt, _BelegPositionen, Done, line, su);
                    return Done+1;
                }
                else
                {
                    // A substance without a conversion row is booked directly only if the
                    // candidate itself carries the PZN and is active and orderable.
                    if (ss.PZNFormatted == line.PZN && ss.IstAktiv && ss.IstBestellbar)
                    {
                        VerbucheMitSS(bboLB, _BelegArt, _BelegPositionen, Done, line, ss);
                        return Done + 1;
                    }
                    return Done;
                }
            }
            else
            {
                VerbucheMitSS(bboLB, _BelegArt, _BelegPositionen, Done, line, ss);
                return Done + 1;
            }
        }

        /// <summary>
        /// Appends a TempPosition numbered after the existing entries (three entries give number
        /// 4). It resolves the StaerkeStueck through bboLB and stores the quantity encoded for the
        /// voucher type. line.Done marks the delivery line as handled.
        /// </summary>
        private static int VerbucheMitSS(BelegBO bboLB, BelegArt _BelegArt, List<PositionsEintrag> _BelegPositionen, int Done, SAPDeliveryLineData line, StaerkeStueck ss)
        {
            var tp = new TempPosition();
            tp.PositionsNummer = _BelegPositionen.Count + 1;
            _BelegPositionen.Add(new PositionsEintrag(_BelegArt, tp));
            var posEintrag = _BelegPositionen.Last();
            tp.StaerkeStueck = bboLB.GetStaerkeStueck(ss,false);
            tp.Menge = LagerstandUmrechnung.EncodeMenge(Convert.ToDecimal(line.Menge), _BelegArt, false);
            line.Done = true;
            Done++;
            return Done;
        }

        /// <summary>
        /// Books through a conversion row: the first StaerkeStueck of the converted Suchtmittel is
        /// used, and the quantity is scaled before encoding. Example: line quantity 3 with
        /// Mengeninhalt 20 books 60.
        /// </summary>
        private static int DoUmrechnen(BelegBO bboLB, BelegArt BelegArt, List<PositionsEintrag> _BelegPositionen, int Done, SAPDeliveryLineData line, SubstanzUmrechnung su)
        {
            if (!su.SuchtmittelReference.IsLoaded)
                su.SuchtmittelReference.Load();
            var ss = su.Suchtmittel.StaerkeStueck.FirstOrDefault();
            var tp = new TempPosition();
            tp.PositionsNummer = _BelegPositionen.Count + 1;
            _BelegPositionen.Add(new PositionsEintrag(BelegArt, tp));
            var posEintrag = _BelegPositionen.Last();
            tp.StaerkeStueck = bboLB.GetStaerkeStueck(ss, false);

            //20150116: Menge ist immer in Packungen.
            tp.Menge = LagerstandUmrechnung.EncodeMenge(Convert.ToDecimal(line.Menge) * su.Mengeninhalt.Value, BelegArt, false); 

            line.Done = true;
            return Done + 1;
        }

        /// <summary>
        /// Fills lstSDAs with every non-deleted document mapped to the voucher. It returns false on
        /// a load error or missing image bytes, leaving the list partly filled, and null when a PDF
        /// document lacks its high-res bitmap. In all other cases, including no mapping at all, it
        /// returns true.
        /// </summary>
        public static Tuple<bool?, string> GetDocuments(BelegConf beleg, List<ScanDataAttached> lstSDAs)
        {
            beleg.Beleg.DokumentZuordnungReference.Load();
            if (beleg.Beleg.DokumentZuordnung != null)
            {
                beleg.Beleg.DokumentZuordnung.Dokument.Load();
            }
            if (beleg.Beleg.DokumentZuordnung != null)
            {
                bool bHaveLocked = false; //höchstwahrscheinlich ist das fertige (alle Seiten vorhanden) PDF noch nicht vom Dienst erzeugt worden
                foreach (var dok in beleg.Beleg.DokumentZuordnung.Dokument)
                {
                    // StoreWins reloads each document from the database so IstGeloescht and the
                    // data id reflect the current stored values.
                    dok.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, dok);
                    dok.DokumentDBInfoReference.Load();
                    if (!dok.IstGeloescht)
                    {
                        ScanDataAttached sda = new ScanDataAttached();
                        sda.DBDokument = dok;
                        sda.DBDokumentZuordnung = beleg.Beleg.DokumentZuordnung;
                        //Laden
                        try
                        {
                            sda.FillImage(DocumentManager.GetDocument(dok.DokumentDBInfo, dok.DokumentdatenId));
                        }
                        catch(Exception ex)
                        {
                            return new Tuple<bool?, string>(false, "Fehler beim Öffnen der Dokumentendatenbank! {" + Getkey( dok) + "}");
                        }
                        if (sda.ImageBytes == null)
                        {
                            return new Tuple<bool?, string>(false, "Dokument nicht gefunden! {" + Getkey( dok) + "}");
                        }
                        sda.Typ = dok.Typ;
                        sda.Pages = dok.Seiten;

                        byte[] b1 = null;
                        byte[] b2 = null;
                        // Resizable image types are scaled into a low- and a high-resolution
                        // bitmap.
                        if (DocumentManager.IsResizeType(sda.Typ))
                        {
                            ScanDAL.DocumentScan.Scale(sda.ImageBytes, ref b1, ref b2);
                            sda.BitmapLowRes = b1;
                            sda.BitmapHighRes = b2;
                        }
                        else if ((sda.Typ == "ePDF") || (sda.Typ == "PDF"))
                        {
                            // A PDF without a high-res bitmap flags the set as not ready; the loop
                            // continues so the remaining documents are still loaded.
                            if ( sda.BitmapHighRes == null)
                                bHaveLocked = true;                            
                        }
                        else
                        {
                            //other types denke ich mal sind heute nicht mehr im Umlauf
                            sda.BitmapLowRes = sda.ImageBytes;
                            // Other types are read as XPS; one thumbnail serves as both
                            // resolutions, and the temporary package URI is released afterwards.
                            KeyValuePair<XpsDocument, Uri> xps = XPSHelper.GetXpsFromByteArray(sda.ImageBytes);
                            sda.BitmapLowRes = XPSHelper.GetDocumentBitmapThumbFromXPS(xps.Key);
                            sda.BitmapHighRes = sda.BitmapLowRes;
                            XPSHelper.ReleaseUri(xps.Value);
                        }
                        sda.Rotation = dok.Rotation;
                        DocumentManager.GetDocument(dok.DokumentDBInfo, dok.DokumentdatenId); //unload
 
                        lstSDAs.Add(sda);
                    }
                }
                // Checked only after all documents were processed, so one unready PDF makes the
                // whole result null.
                if (bHaveLocked)
                {                    
                    return new Tuple<bool?, string>(null, "Dokument noch nicht bereit!");
                }
            }
            return new Tuple<bool?, string>( true, null);
        }

        /// <summary>
        /// Builds a document key from the database GUID, database name and data id, used in error
        /// messages.
        /// </summary>
        public static string Getkey(DAL.Dokument dok)
        {
            return dok.DokumentDBInfo.DBGuid.ToString() + ": " + dok.DokumentDBInfo.Name + ", " +
                   dok.DokumentdatenId.ToString();
        }
    }
}
