/*
 * Looks up position data in the connected WaWi for the prescription number, vignette number, date
 * and selected customer on the customer-document form, then matches the returned lines against
 * known Suchtmittel, books them and fills the form. QueryWawiData reads the form on the calling
 * thread, then runs the query on a background thread that holds AIT2Connection.JALVORA_lck and
 * touches controls only through Dispatcher.Invoke. DoWaWiQuery makes the connection call and
 * reports through ref parameters which connection and short name were used, and that connection is
 * then reused to create or update the customer. The Buchungsstatus for BelegArt.KundenBeleg is the
 * shared state: its SkipSearchERP flag suppresses one query, existing BelegPositionen stop a
 * query, and CheckAnbruchVerfuegbarkeit works over those positions at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FensaRex;
using BelveDex;
using BLL;
using DAL;
using System.Threading;
using DraleRia;
using System.Linq.Expressions;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Data.Entity;
using DAL.WaWi;
using DAL.ViewKlassen;
using System.Data;
using System.Windows.Threading;
using System.Drawing.Printing;
using System.Windows.Xps.Serialization;

namespace FensaRex
{
    /// <summary>
    /// Hauptfenster der Applikation
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        /// <summary>
        /// Gibt alle mgl. Kennzeichen so wie Kunden, SG-Eichel, Rezeptnr an das jeweilige WAWI
        /// </summary>
        /// <param name="bForce">Query ignoriert lokal gefunden Treffer</param>
        public void QueryWawiData(bool bForce = false)
        {
            // All later steps read and write the positions of the customer-document status found
            // here, and the background thread captures this same instance.
            Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.BelegArt == BelegArt.KundenBeleg);
            // SkipSearchERP works as a one-shot switch: it is reset as it is consumed, so exactly
            // one call is skipped and the next call queries normally.
            if(currState.SkipSearchERP)
            {
                currState.SkipSearchERP = false;
                return;
            }

            // Without bForce nothing that is already listed is overwritten: any row in the list
            // view or any position in the status ends the call before a query is built.
            if ((!bForce && lvKBPositionen.Items.Count > 0) || (!bForce && currState.BelegPositionen != null && currState.BelegPositionen.Count > 0))
                return;

            // With bForce the existing positions are dropped first. Invoke runs synchronously, so
            // the list is empty and refreshed before the new query starts.
            if(bForce)
            {
                Dispatcher.Invoke(() =>
                {
                    if (currState.BelegPositionen != null && currState.BelegPositionen.Count > 0)
                    {
                        currState.BelegPositionen.Clear();
                    }
                    lvKBPositionen.Items.Refresh();
                });
            }

            AnyParamData data = new AnyParamData();

            

            // A scanned e-prescription code is reduced to its 12-character number. The prefix has
            // 8 characters, so the text must be at least 21 characters long. For example
            // "eREZ^11^123456789012X" becomes "123456789012", the 12 characters after the prefix.
            // A text of exactly 20 characters is left as it is.
            if (txtKBRezeptNummer.Text is string strEREZBarCode && strEREZBarCode.StartsWith("eREZ^11^") == true && strEREZBarCode.Length > ("eREZ^11^".Length + 12))
            {
                txtKBRezeptNummer.Text = strEREZBarCode.Substring("eREZ^11^".Length, 12);

            }
            data.IN_Rezeptnummer = txtKBRezeptNummer.Text;

            data.IN_VignetteNummer = txtKBSGVignette.Text;

            // An unparsable or empty date field falls back to today's date at midnight, so the
            // query always has a date.
            if (DateTime.TryParse(txtKBDatum.Text, out DateTime dtParsed))
                data.IN_Date = dtParsed;
            else
                data.IN_Date = DateTime.Now.Date;

            // Without a prescription number, SVNr or vignette number there is no key to search by,
            // so no thread is started. The SVNr of the selected customer is only added after this
            // check.
            if (string.IsNullOrWhiteSpace(data.IN_Rezeptnummer) &&
                string.IsNullOrWhiteSpace(data.IN_SVNr) &&
                string.IsNullOrWhiteSpace(data.IN_VignetteNummer))
                return;

            // A selected customer adds its SVNr as a further search key. Without a selection the
            // SVNr stays as AnyParamData left it.
            Kunde kdSelected = acbKBKunde.SelectedItem.GetObject<Kunde>();
            if (kdSelected != null)
                data.IN_SVNr = kdSelected.SVNr;

            // The work runs off the UI thread, so every read or write of a control below goes
            // through Dispatcher.Invoke.
            Thread thQueryWawi = new Thread(delegate ()
            {
                // The whole query, booking and customer creation run under JALVORA_lck, so two
                // queries started one after another are processed in order. The second one then
                // sees the first one's positions and stops.
                lock (AIT2Connection.JALVORA_lck)
                {

                    bool bPos = false;
                    // If no WaWi connection type is found, the thread ends silently and the status
                    // text is not changed.
                    if (WaWiConnectionManager.GetMode(true, false) == WaWiConnectionType.NothingFound)
                        return;
                    // The flag is checked again because it can be set while this thread was
                    // waiting for the lock.
                    if (currState.SkipSearchERP)
                    {
                        currState.SkipSearchERP = false;
                        return;
                    }

                    // The positions are read on the UI thread so the check sees the state after
                    // any earlier query has finished. The status text is only set when this query
                    // will actually run.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        bPos = lvKBPositionen.Items.Count > 0 || currState.BelegPositionen.Count > 0;
                        if (!bPos)
                            txtAIT2Status.Text = "Rufe Daten ab...";
                    }));
                    if (bPos)
                        return;


                    // These locals are filled by DoWaWiQuery through ref parameters. cnFound keeps
                    // the connection after the using block so the customer helpers further down
                    // can call it.
                    string ShortName = "";
                    string ShortNameDoublePoint = "";
                    IAnyConnection cnFound = null;
                    string sRezNrWithEntries = null;
                    using (IAnyConnection cn = WaWiConnectionManager.GetCurrentWaWiConnection(true))
                    {
                        if (cn == null)
                            return;

                        // Only DRAMEVAN and AIT1 connections get extra parameters: DRAMEVAN takes
                        // mandant and TNS from Fixwerte.Parameter, and AIT1 a fixed TNS. Other
                        // connection types query with the defaults.
                        if (cn is DRAMEVANConnection)
                        {
                            data.IN_MandantID = Fixwerte.Parameter.DRAMEVANMandantId;
                            data.IN_TNS = Fixwerte.Parameter.AVSTNS;
                        }
                        else if (cn is AIT1Connection)
                        {
                            data.IN_TNS = "ait";
                        }

                        // On success IN_Rezeptnummer may have been narrowed by DoWaWiQuery to the
                        // single comma-separated number that returned rows. That value is kept so
                        // it can be written back to the form.
                        if (DoWaWiQuery(data, ref ShortName, ref ShortNameDoublePoint, ref cnFound, cn))
                        {
                            sRezNrWithEntries = data.IN_Rezeptnummer;
                        }
                    }


                    Dispatcher.Invoke(new Action(() =>
                    {

                        // The list view is bound to the status positions here, so positions booked
                        // further down show up after the refresh at the end.
                        if (lvKBPositionen.ItemsSource != currState.BelegPositionen)
                            lvKBPositionen.ItemsSource = currState.BelegPositionen;

                        if (!string.IsNullOrWhiteSpace(sRezNrWithEntries))
                            txtKBRezeptNummer.Text = data.IN_Rezeptnummer;

                        // The status shows the number of raw WaWi lines before grouping, for
                        // example "… 3 Zeilen" or "… 1 Zeile". A null result overwrites any
                        // earlier error text with "Fehler (2)".
                        if (data.OUT_Data != null)
                            txtAIT2Status.Text = ShortNameDoublePoint + data.OUT_Data.Count.ToString() + (data.OUT_Data.Count == 1 ? " Zeile" : " Zeilen");
                        else
                            txtAIT2Status.Text = ShortNameDoublePoint + "Fehler (2)";
                    }));

                    string strInfo = "";
                    string uneindeutig = "";


                    #region Bekannte Suchtmittel zematchen

                    int Done = 0;
                    Kunde kd = null;
                    {
                        // The Suchtmittel are split four ways, by IstDeaktiviert and then by
                        // DD_Eigenpflege. The booking cascade below tries these lists in that
                        // order.
                        List<Suchtmittel> lstSM_ALT = sbo.GetSuchtmittel().Where(n => n.IstDeaktiviert == false).ToList();
                        List<Suchtmittel> lstSMKDuDD_ALT = lstSM_ALT.Where(n => n.DD_Eigenpflege == false).ToList();
                        List<Suchtmittel> lstSMKKDD_ALT = lstSM_ALT.Where(n => n.DD_Eigenpflege == true).ToList();

                        List<Suchtmittel> lstSM_NEU = sbo.GetSuchtmittel().Where(n => n.IstDeaktiviert == true).ToList();
                        List<Suchtmittel> lstSMKDuDD_NEU = lstSM_NEU.Where(n => n.DD_Eigenpflege == false).ToList();
                        List<Suchtmittel> lstSMKKDD_NEU = lstSM_NEU.Where(n => n.DD_Eigenpflege == true).ToList();

                        // This list is only used to decide whether a WaWi line concerns a known
                        // Suchtmittel at all.
                        List<string> lstPZN = sbo.GetAllPZNs();

                        // An empty list stands in for a missing result, so grouping and the loop
                        // simply do nothing.
                        if (data.OUT_Data == null)
                        {
                            data.OUT_Data = new List<AnyLineData>();
                        }

                        List<AnyLineData> lstGrouped = new List<AnyLineData>();
                        // DistinctBy keeps the first line for each PZN and MagistralTyp pair.
                        // These are the same objects as in OUT_Data, so the sums below change
                        // those lines too.
                        lstGrouped.AddRange(data.OUT_Data.DistinctBy(n => (n.PZN + "[" + n.MagistralTyp.ToString() + "]")).ToList());

                        foreach (AnyLineData ldGroup in lstGrouped)
                        {
                            List<AnyLineData> lstFiltered = data.OUT_Data.Where(n => n.PZN == ldGroup.PZN && n.MagistralTyp == ldGroup.MagistralTyp).ToList();

                            // Each Sum is taken before its assignment, so it still includes the
                            // group line's own original amount. For example, two lines with the
                            // same PZN and type and Menge 2 and 3 become one line with Menge 5.
                            ldGroup.Menge = lstFiltered.Sum(n => n.Menge);
                            ldGroup.MengeStueck = lstFiltered.Sum(n => n.MengeStueck);
                        }
                        //Sortierung nach vorhandener Reihenfolge.
                        lstGrouped = lstGrouped.OrderBy((n) => data.OUT_Data.IndexOf(data.OUT_Data.First(it => it.PZN == n.PZN))).ToList();

                        foreach (AnyLineData line in lstGrouped)
                        {
                            // The log records the PZN as it came from the WaWi, before padding.
                            Logging.WriteMessage("ConnectResult", line.PZN + " " + line.KundeNr + " " + line.SVNr + " " + line.Nachname + " " + line.Vorname + " " + line.Datum.ToString());
                            // The padded PZN is written back into the line, so the lookup and
                            // VerbucheJALVORA both see the padded form.
                            line.PZN = DALH.PadPZN(line.PZN);
                            if (lstPZN.Contains(line.PZN))/*Falls die PZN in der Liste der Suchtmittel vorhanden ist wird weiter fortgefahren*/
                            {
                                // Customer lookup and creation run for each matching line until
                                // the first line has been booked, that is until Done becomes
                                // greater than zero.
                                if (Done == 0)
                                {


                                    //Kunde zu Nachweiskonto zuordnen

                                    /* Kundenanlage und -zuordnung */
                                    //Kunde finden
                                    if (!string.IsNullOrWhiteSpace(line.KundeNr) && line.KundeNr != "0")
                                        kd = gpbo.Kunden.FirstOrDefault(n => n.KundenNummer == line.KundeNr);
                                    // The SVNr is only used as a fallback when the customer number
                                    // is missing, "0" or not found.
                                    if (kd == null && !string.IsNullOrWhiteSpace(line.SVNr))
                                        kd = gpbo.Kunden.FirstOrDefault(n => BelveDex.Helper.TrimCompare(n.SVNr, line.SVNr));

                                    // Create or update only happens when the WaWi sends a customer
                                    // number. A KundeNr of "0" skips the lookup above but still
                                    // gets here, so it always creates a new customer unless one
                                    // was found by SVNr.
                                    if (!string.IsNullOrWhiteSpace(line.KundeNr)) //Nur bei gesetzer Kundennummer entsprechend updaten oder anlegen!
                                    {
                                        if (kd == null)
                                        {
                                            // Earlier temporary customers are cleared before a new
                                            // one is recorded in _lstTemporaereKunden.
                                            ClearTemporaereKunden();

                                            Kunde cm = cnFound.HelperCreateKunde(line);
                                            using (var db = BLL.DT.GetNewEntities())
                                            {
                                                db.AddToKunde(cm);
                                                db.SaveChanges();
                                            }
                                            _lstTemporaereKunden.Add(cm);
                                            // The saved customer is loaded again through bboKB, so
                                            // kd is the object that the form's customer list and
                                            // the bookings work with.
                                            kd = bboKB.GetKunde(cm);
                                            if (kd == null)
                                            {
                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    TMessageBox.ShowError("Fehler bei der Kundenanlage: Kunde nicht gefunden!", "JALVORA Suchtmittelnachweis");
                                                }));
                                            }

                                        }
                                        else
                                        {
                                            // The update runs on a freshly loaded entity in its
                                            // own context, and kd is reloaded afterwards so it
                                            // shows the saved values.
                                            using (var db = DT.GetNewEntities())
                                            {
                                                Kunde cm = db.Kunde.FirstOrDefault(n => n.KundeNr == kd.KundeNr);
                                                cnFound.HelperUpdateKunde(line, cm);
                                                db.SaveChanges();
                                            }
                                            kd = bboKB.GetKunde(kd);
                                        }
                                    }

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Prescription and vignette numbers from the WaWi only
                                        // fill empty fields and never replace what the user
                                        // entered.
                                        if (!string.IsNullOrWhiteSpace(line.Rezeptnummer) && string.IsNullOrWhiteSpace(txtKBRezeptNummer.Text))
                                            txtKBRezeptNummer.Text = line.Rezeptnummer;
                                        if (!string.IsNullOrWhiteSpace(line.SGVignetteNr) && string.IsNullOrWhiteSpace(txtKBSGVignette.Text))
                                            txtKBSGVignette.Text = line.SGVignetteNr;
                                    }));
                                }

                                // bs holds the count before this line. Each VerbucheJALVORA call
                                // returns the new count, and a change from bs means the line was
                                // booked against that list. For example, with Done at 1, a first
                                // call returning 1 moves on to the next list, and a second call
                                // returning 2 stops the cascade.
                                int bs = Done;
                                /*Hier wird die PZN Adm, KK-DuDD, KK-KDD überprüft*/
                                int iVerbucht = VerbucheJALVORA(ref strInfo, lstSMKDuDD_ALT, ref Done, ref uneindeutig, line);
                                if (bs == iVerbucht)
                                {
                                    iVerbucht = VerbucheJALVORA(ref strInfo, lstSMKKDD_ALT, ref Done, ref uneindeutig, line);
                                    if (bs == iVerbucht)
                                    {

                                        iVerbucht = VerbucheJALVORA(ref strInfo, lstSMKDuDD_NEU, ref Done, ref uneindeutig, line);
                                        if (bs == iVerbucht)
                                        {
                                            iVerbucht = VerbucheJALVORA(ref strInfo, lstSMKKDD_NEU, ref Done, ref uneindeutig, line);
                                        }
                                    }
                                }
                                // Done is set from the returned value, so the count used
                                // afterwards is always the last result of the cascade.
                                Done = iVerbucht;

                                // The form date only moves when this line was booked. Each
                                // qualifying line overwrites it, so the last such line in the
                                // order above decides the date.
                                if (bs != Done)
                                {
                                    // With no closing information at all the line date is always
                                    // taken. A null Abschlussdatum or a line date on or before
                                    // that date skips the update through continue.
                                    DAbschlussInfo dtLastAnyAbschluss = abo.GetDateOfLastAnyAbschluss(); //Abschlussdatum
                                    DateTime dtLine = line.Datum;           //Datum aus der WaWi zeile
                                    if (dtLastAnyAbschluss != null)
                                    {
                                        //bereits Datum noch nicht abgeschlossen
                                        if (dtLastAnyAbschluss.Abschlussdatum == null)
                                            continue;

                                        //WaWi Datum liegt vor dem bereits abgeschlossenen Datum. => Abschluss wird vereitelt.
                                        if (!(dtLastAnyAbschluss.Abschlussdatum.Value < dtLine))
                                            continue;

                                    }

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        //Anfangsdatum des Kundenbuches auf das Datum der WAWI-SG-Eichel-Abfrage setzen
                                        txtKBDatum.Text = dtLine.ToDateString();
                                        // ValidateAndFormat is called right after the text is set,
                                        // so the field shows the normalised date format.
                                        txtKBDatum.ValidateAndFormat();
                                    }));
                                }
                            }
                            else
                            {
                                Logging.WriteMessage("SuchmittelZuordnen", "\"" + line.PZN + "\" nicht gefunden!");
                            }

                        }
                    }
                    #endregion

                    #region JALVORA Quittungsprüfung

                    // The stock check only runs for DALTATRO2Connection mode and only when
                    // positions were booked. It works on _BuchungsstatusKB.
                    if (WaWiConnectionManager.GetMode(true, false) == WaWiConnectionType.DALTATRO2Connection && _BuchungsstatusKB.BelegPositionen.Count > 0)
                    {
                        string strVorschlag = "";
                        Dispatcher.Invoke(new Action(() =>
                        {
                            strVorschlag = txtKBDatum.Text;
                        }));
                        // If the form date cannot be parsed, the date is left unchanged and no
                        // stock is checked.
                        if (DateTime.TryParse(strVorschlag, out DateTime dtTryInit))
                        {
                            //Besorgungsdatum vlt noch knapp zuweit in der Vergangenheit. Bis zu vier weitere Tage durchprobieren.
                            //Datumsverringerung bedeutet Datumserhöhung beim Aufruf, da Quittungsdatum immer nach Besorgung,
                            //bzw Besorgung gleich Abgabe
                            for (int i = 0; i <= 3; i++)
                            {
                                // From a suggested day D the loop tries D, D+1, D+2 and D+3, but
                                // it stops before any day that lies after the current time. A
                                // suggestion of today can therefore only try today, because
                                // midnight is not later than now.
                                DateTime dtTry = dtTryInit.AddDays(i);
                                if (dtTry > DateTime.Now)
                                    break;


                                //nur eine Position, nur eine Stärke im Konto 
                                //200mg sowohl als auch 50mg sowohl als auch im Konto. Insgesamt kann der Lagerstand auch ausreichen, wenn die PZN bereits vorhanden ist: *.5 Stk will morgen abgegeben werden
                                List<DAL.ViewKlassen.VWLagerstand> lstAll = null;
                                // With a single position the stock query is narrowed to that
                                // position's StaerkeStueckNr. Otherwise -1 is passed and each
                                // position is looked up in the returned list.
                                if (_BuchungsstatusKB.BelegPositionen.Count == 1)
                                {
                                    lstAll = ViewAccess.GetLagerstand(dtTry, _BuchungsstatusKB.BelegPositionen[0].Position.StaerkeStueck.StaerkeStueckNr, -2);
                                }
                                else
                                {
                                    lstAll = ViewAccess.GetLagerstand(dtTry, -1, -2);
                                }
                                bool bAll = true;
                                foreach (var pos in _BuchungsstatusKB.BelegPositionen)
                                {
                                    VWLagerstand li = lstAll.FirstOrDefault(n => n.StaerkeStueckNr == pos.Position.StaerkeStueck.StaerkeStueckNr);
                                    // A strength missing from the stock list counts as zero. The
                                    // check fails when stock plus the position's Menge falls below
                                    // zero. For example, stock 10 and Menge -12 give -2, so this
                                    // day fails and the next one is tried.
                                    if ((li == null ? 0 : li.Anzahl) + pos.Position.Menge < 0)
                                    {
                                        Logging.WriteMessage("JALVORA.Besorger", "Negativ... " + pos.Position.StaerkeStueck.PZN + " per " + dtTry.ToDateString() + " : " + (li == null ? 0 : li.Anzahl));
                                        bAll = false;
                                        break;
                                    }
                                    else
                                    {
                                        Logging.WriteMessage("JALVORA.Besorger", "OK... " + pos.Position.StaerkeStueck.PZN + " per " + dtTry.ToDateString() + " : " + (li == null ? 0 : li.Anzahl));
                                    }
                                }

                                {
                                    // The first day on which every position passes is written to
                                    // the form. If no day passes, the date keeps its earlier
                                    // value.
                                    if (bAll)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            txtKBDatum.Text = dtTry.ToDateString();
                                        }));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Kunde setzen
                    // This block runs on the UI thread after all bookings, so the final customer,
                    // status text and positions are shown together.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (kd != null)
                        {
                            // The list is reloaded first so that a customer created above can be
                            // selected. The selected KundeNr is stored in Tag, or -1 if the
                            // selection did not take.
                            Reload_acbKBKunde();
                            acbKBKunde.SetSelectedItemContentByKey<Kunde, int>(n => n.KundeNr, kd.KundeNr);
                            Kunde kSel = acbKBKunde.SelectedItem.GetObject<Kunde>();
                            if (kSel != null)
                                acbKBKunde.Tag = kSel.KundeNr;
                            else
                                acbKBKunde.Tag = -1;
                        }
                        if (kd == null && Done > 0)
                        {
                            //Falls wir eine Sgeichel haben und gesucht haben, dann nach allen gefundenen PZNs
                            //wieder den Kunde löschen.
                            Kunde kSel = acbKBKunde.SelectedItem.GetObject<Kunde>();
                            // When lines were booked without a customer, the selection is only
                            // cleared if it still matches the KundeNr that a previous query stored
                            // in Tag. A customer the user picked by hand keeps its selection.
                            if (kSel != null && acbKBKunde.Tag is int && kSel.KundeNr == (int)acbKBKunde.Tag)
                            {
                                acbKBKunde.ResetSelection();
                                acbKBKunde.Tag = null;
                            }
                        }
                        // The count of recognised lines and the ambiguity text from
                        // VerbucheJALVORA are appended to the line count written earlier.
                        txtAIT2Status.Text += ", " + Done.ToString() + " erkannt" + uneindeutig;
                        CheckAnbruchVerfuegbarkeit(currState);
                        lvKBPositionen.Items.Refresh();
                        RefreshLagerstand(currState, true);
                    }));
                    #endregion

                }
            });
            thQueryWawi.Start();
        }

        /// <summary>
        /// Returns true when the connection calls finished without an exception, even if they
        /// returned no rows, and false after logging and showing an error. cnInst is assigned
        /// before the try block, so the caller has the connection even on failure.
        /// </summary>
        private bool DoWaWiQuery(AnyParamData data, ref string ShortName, ref string ShortNameDoublePoint, ref IAnyConnection cnInst, IAnyConnection cn)
        {
            ShortName = cn.GetShortName();
            ShortNameDoublePoint = cn.GetShortNameDoublePoint();
            // A copy is made because ref parameters cannot be captured by the lambda in the catch
            // block.
            string strShortNameDoublePoint = ShortNameDoublePoint.ToString();

            cnInst = cn;
            try
            {
                cn.Init();
                cn.SetSchreibeLog((string sMessage) => { DAL.Logging.WriteMessage("JALVORA", sMessage); });

                                // CR and LF are only removed at both ends, so a scanned number
                                // with a trailing line break matches.
                                data.IN_Rezeptnummer = data.IN_Rezeptnummer.Trim(new char[] { '\r', '\n' });
                                if (data.IN_Rezeptnummer.Contains(",") == true)
                                {
                                    // Each non-empty part is queried in turn until one returns
                                    // rows. IN_Rezeptnummer is left at that part, or at the last
                                    // part if none returned rows. For example, "A,,B" tries A and
                                    // then B.
                                    foreach (string strRezNr in data.IN_Rezeptnummer.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToArray())
                                    {
                                        data.IN_Rezeptnummer = strRezNr;
                                        cn.GetPositionData(data);
                                        if (data.OUT_Data.Count > 0)
                                            break;
                                    }
                                }
                                else
                                    cn.GetPositionData(data);
                
                // DeInit is only reached when the calls above did not throw.
                cn.DeInit();
                return true;
            }
            catch (Exception ex)
            {
                // The log keeps all search keys, including the prescription number as it was
                // narrowed when the error occurred.
                DAL.Logging.WriteError("Fehler beim Abfragen der " + ShortName + "-Positionsdaten. (" + data.IN_Date.ToString() + ", " + data.IN_Rezeptnummer + ", " + data.IN_SVNr + ", " + data.IN_VignetteNummer + ")\r\n\r\nErweiterte Fehlermeldung:\r\n" + ex.ToString());
                Dispatcher.Invoke(new Action(() =>
                {
                    txtAIT2Status.Text = strShortNameDoublePoint + "Fehler";
                }));
                return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread from the final Invoke in QueryWawiData and may add or remove rows
        /// in the status positions.
        /// </summary>
        private void CheckAnbruchVerfuegbarkeit(Buchungsstatus currState)
        {

            // Nothing is checked unless Fixwerte.Parameter.Anbruch equals 2.
            if (Fixwerte.Parameter.Anbruch != 2)
                return;

            // The positions are copied with ToList before the loop, so the placeholder rows added
            // inside the loop are not visited themselves and the source can change during the
            // loop. Each position gets its own new AnbruchsCheck.
            foreach (var data in currState.BelegPositionen.Select(n => new Tuple<TempPosition,AnbruchsCheck>(n.Position, new AnbruchsCheck())).ToList())
            {
                bool bCanSubstitute = false;
                bool bCanSubstitutePartial = false;
                // The dispensed piece count is preferred, and CalcStueckVoll is the fallback. When
                // both are null the amount stays null, which is passed on to FillAnbruchsMetaData
                // as false.
                int? iStkAmount = data.Item1.AbgabeStueck ?? data.Item1.CalcStueckVoll;
                // CheckCanSubstitute returns the partial substitution and sets both flags, which
                // are stored on the check and passed on to the ask and use steps.
                data.Item2.Teilersetzung = CheckCanSubstitute(currState, data.Item1.StaerkeStueck, iStkAmount, data.Item1, data.Item2.Teilersetzung, out bCanSubstitute, out bCanSubstitutePartial);
                data.Item2.bCanSubstitute = bCanSubstitute;
                data.Item2.bCanSubstitutePartial = bCanSubstitutePartial;


                bool bAsk = false;
                
                bool bMaySend = false;
                TempPosition tmpKill = null;
                PositionsEintrag kill = null;

                tmpKill = new TempPosition();
                // The placeholder is numbered after the current last row. For example, with 3
                // positions it gets number 4, and with a second position handled it follows the
                // first placeholder if that one was kept.
                tmpKill.PositionsNummer = currState.BelegPositionen != null ? currState.BelegPositionen.Count + 1 : 1;
                currState.BelegPositionen.Add(new PositionsEintrag(currState.BelegArtEcht, tmpKill));
                kill = currState.BelegPositionen.Last();

                //Anbruchsabfrage
                AskUseAnbruch(ref bAsk, ref bMaySend, data.Item1.StaerkeStueck, iStkAmount, data.Item2.Teilersetzung, bCanSubstitute, bCanSubstitutePartial, data.Item1);

                bool bUsed = UseAnbruch(currState, bAsk, bMaySend, data.Item1.StaerkeStueck, data.Item1, tmpKill, data.Item1.StaerkeStueck, data.Item2.Teilersetzung, iStkAmount);
                FillAnbruchsMetaData(currState, iStkAmount, data.Item1, bUsed, iStkAmount != null);

                // The placeholder is kept only when its StaerkeStueck was set during the calls
                // above. Otherwise it is removed, so no empty row remains in the list.
                if (tmpKill != null && tmpKill.StaerkeStueck == null)
                {
                    //Leere Zeile killen
                    currState.BelegPositionen.Remove(kill);
                }
            }


        }
    }
}
