/*
 * Builds generated report documents (stock list, cover sheet, year-end lists) as XPS content and
 * puts them into the main window's document queue. It also loads the stored documents of a booking
 * record into that record's document list. Generated queue entries are flagged
 * IsTemporaryGenerated so a later load can remove them, and dvAbschluss is cleared when it shows a
 * removed entry. AddXPS is the shared step that turns a filled ListenBO into a ScanDataAttached.
 * The file also sends unassigned documents from a record back to the queue and sets which record
 * fields are editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using DraleRia;
using BelveDex;
using BelveDex.PflegeControls;
using DAL;
using BLL;
using BLL.BOs;
using System.Windows.Controls;
using System.Printing;
using Ribbon.Ribbon;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Xps;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using ScanDAL;

namespace FensaRex
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main
    {
        /// <summary>
        /// Swaps any earlier generated entries in the queue for a fresh stock list at the given key
        /// date and then displays it.
        /// </summary>
        private void LoadBestandslisteXPSIntoQueue(DateTime stichtag)
        {
            BLL.ListenBO lbo = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo.AktuelleListe = ListenArt.Bestand;
            lbo.Stichtag = stichtag;
            lbo.CreateBestandsliste();
            TObservableCollection<ScanDataAttached> lstSDs = InitBelegQueue();
            ScanDataAttached sd;
            // ToList snapshots the matches first, since removing from lstSDs while enumerating it
            // directly would break the enumeration.
            foreach (ScanDataAttached sdTemp in lstSDs.Where(n => n.IsTemporaryGenerated).ToList())
            {
                lstSDs.Remove(sdTemp);

                // Clearing the viewer keeps it from still showing an entry that is no longer in
                // the queue.
                if (dvAbschluss.CurrentDocument == sdTemp)
                {
                    dvAbschluss.Clear();
                }
            }

            sd = null;
            // AddXPS does not read the incoming sd; it builds a new entry, appends it to lstSDs
            // and returns it.
            sd = AddXPS(lstSDs, sd, lbo);
            sd.IsTemporaryGenerated = true;
            ShowScanData(sd);
        }

        /// <summary>
        /// Passing a null list makes AddXPS return the cover sheet entry without queuing it, and
        /// the entry is not flagged as temporary.
        /// </summary>
        private ScanDataAttached LoadDeckblattXPS(Abschluss a)
        {
            BLL.ListenBO lbo = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo.AktuelleListe = ListenArt.Deckblatt;
            lbo.Abschluss = a;
            lbo.CreateDeckblatt();

            return AddXPS(null, null, lbo);
        }

        /// <summary>
        /// Appends five lists in fixed order (stock, journal, substance account, supplier account,
        /// customer account), so the queue shows them in that order. Only the stock list uses the
        /// full key date; the other four use just its year.
        /// </summary>
        private void LoadAbschlussListenXPSIntoQueue(DateTime stichtag)
        {
            TObservableCollection<ScanDataAttached> lstSDs = InitBelegQueue();
            ScanDataAttached sd = null;
            // Removing earlier generated entries first keeps repeated calls from stacking
            // duplicate sets in the queue.
            ClearTemporaryGeneratedFromQueue(lstSDs);

            BLL.ListenBO lbo = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo.AktuelleListe = ListenArt.Bestand;
            lbo.Stichtag = stichtag;
            lbo.CreateBestandsliste(true);
            sd = AddXPS(lstSDs, sd, lbo);
            sd.IsTemporaryGenerated = true;

            BLL.ListenBO lbo1 = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo1.AktuelleListe = ListenArt.Journal;
            lbo1.Jahr = stichtag.Year;
            // Journal, supplier and customer lists all come from this same call and differ only in
            // AktuelleListe, so that property must be set before each call.
            lbo1.CreateLiefKtoORKundenKtoORJournal(true);
            sd = AddXPS(lstSDs, sd, lbo1);
            sd.IsTemporaryGenerated = true;

            BLL.ListenBO lbo2 = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo2.AktuelleListe = ListenArt.Suchtmittelkonto;
            lbo2.Jahr = stichtag.Year;
            lbo2.CreateSuchtmittelkonto(true);
            sd = AddXPS(lstSDs, sd, lbo2);
            sd.IsTemporaryGenerated = true;

            BLL.ListenBO lbo3 = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo3.AktuelleListe = ListenArt.Lieferantenkonto;
            lbo3.Jahr = stichtag.Year;
            lbo3.CreateLiefKtoORKundenKtoORJournal(true);
            sd = AddXPS(lstSDs, sd, lbo3);
            sd.IsTemporaryGenerated = true;

            BLL.ListenBO lbo4 = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            lbo4.AktuelleListe = ListenArt.Kundenkonto;
            lbo4.Jahr = stichtag.Year;
            lbo4.CreateLiefKtoORKundenKtoORJournal(true);
            sd = AddXPS(lstSDs, sd, lbo4);
            sd.IsTemporaryGenerated = true;

            // Only the last added entry, the customer account list, is displayed; the others wait
            // in the queue.
            ShowScanData(sd);
        }

        private void ClearTemporaryGeneratedFromQueue(TObservableCollection<ScanDataAttached> lst)
        {
            foreach (ScanDataAttached sdTemp in lst.Where(n => n.IsTemporaryGenerated).ToList())
            {
                lst.Remove(sdTemp);

                if (dvAbschluss.CurrentDocument == sdTemp)
                {
                    dvAbschluss.Clear();
                }
            }
        }

        /// <summary>
        /// Copies the thumbnail, document bytes and page count out of the ListenBO into a new
        /// entry. When lst is null the entry is only returned.
        /// </summary>
        private static ScanDataAttached AddXPS(TObservableCollection<ScanDataAttached> lst, ScanDataAttached sd, ListenBO pLbo)
        {
            sd = new ScanDataAttached();
            sd.Typ = "XPS";
            sd.BitmapLowRes = pLbo.GetDocumentBitmapThumb();
            sd.BitmapHighRes = pLbo.GetDocumentBytes();
            // Array assignment copies the reference, so ImageBytes and BitmapHighRes point at the
            // same byte array.
            sd.ImageBytes = sd.BitmapHighRes;
            sd.Pages = pLbo.PageCount;

            if (lst != null)
            {
                lst.Add(sd);
            }

            return sd;
        }

        /// <summary>
        /// Loads each document of the assignment in SortIndex order, fills its display images
        /// according to its type and appends it to lst. The first item of lst is then shown in the
        /// record's viewer. A document that fails to load is reported and skipped, so the others
        /// still load, and the result becomes false. A null zuordnung adds nothing and returns
        /// true.
        /// </summary>
        private bool EnsureLoadDocumentsFromBeleg(Buchungsstatus currState, DokumentZuordnung zuordnung, TObservableCollection<ScanDataAttached> lst)
        {
            bool bSGSchein;
            // The setting is read once before the loop and is passed on to every PDF rendering
            // below.
            using (System.Data.SqlClient.SqlConnection sqlconn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlconn.Open();
                bSGSchein = ScanDAL.ScanDataAccess.GetDisableSGScheinSharp(sqlconn);
            }

            bool bOk = true;
            if (zuordnung != null)
            {
                // The related collection and references are loaded on demand before they are read.
                if (!zuordnung.Dokument.IsLoaded)
                {
                    zuordnung.Dokument.Load();
                }

                foreach (DAL.Dokument doc in zuordnung.Dokument.OrderBy(n => n.SortIndex).ToList())
                {
                    if (!doc.DokumentDBInfoReference.IsLoaded)
                    {
                        doc.DokumentDBInfoReference.Load();
                    }
                    ScanDataAttached sd = new ScanDataAttached();
                    sd.DBDokument = doc;
                    sd.DBDokumentZuordnung = zuordnung;
                    // The message is built before the try block so the catch can use it.
                    string sErr = "Dokument nicht gefunden! {" + doc.DokumentDBInfo.DBGuid + ": " + doc.DokumentDBInfo.Name + ", " + doc.DokumentdatenId + "}";
                    try
                    {
                        sd.FillImage(DocumentManager.GetDocument(doc.DokumentDBInfo, doc.DokumentdatenId));
                        // A null image is pushed into the same catch, so the user sees the same
                        // error and the document is skipped.
                        if (sd.ImageBytes == null)
                        {
                            throw new Exception("...");
                        }
                    }
                    catch (Exception ex)
                    {
                        bOk = false;
                        TMessageBox.ShowError(sErr + "\r\n" + "Bitte wenden Sie sich an den Kundendienst!" + "\r\n\r\n" + ex, "JALVORA Suchtmittelnachweis");
                        continue;
                    }
                    sd.Typ = doc.Typ;
                    sd.Pages = doc.Seiten;
                    // For resize types the raw image is scaled into separate low and high
                    // resolution arrays.
                    if (DocumentManager.IsResizeType(sd.Typ))
                    {
                        byte[] abyLowRes = null;
                        byte[] abyHighRes = null;
                        DocumentScan.Scale(sd.ImageBytes, ref abyLowRes, ref abyHighRes);
                        sd.BitmapLowRes = abyLowRes;
                        sd.BitmapHighRes = abyHighRes;
                    }
                    else if (sd.Typ == "ePDF" || sd.Typ == "PDF")
                    {
                        // A PDF is rendered to PNG only when FillImage left no high resolution
                        // image.
                        if (sd.BitmapHighRes == null)
                        {
                            sd.BitmapHighRes = TDocumentViewerWindow.PDF2PNG(Dispatcher, sd, bSGSchein, SAPBO.Getkey(doc));
                        }
                    }
                    else
                    {
                        // Any other type is treated as XPS: one thumbnail serves as both images,
                        // and the loaded XPS is released once the thumbnail exists.
                        sd.BitmapLowRes = sd.ImageBytes;
                        var a = XPSHelper.GetXpsFromByteArray(sd.ImageBytes);
                        sd.BitmapLowRes = XPSHelper.GetDocumentBitmapThumbFromXPS(a.Key);
                        sd.BitmapHighRes = sd.BitmapLowRes;
                        XPSHelper.ReleaseUri(a.Value);
                    }
                    sd.Rotation = doc.Rotation;
                    lst.Add(sd);
                }

                // lst can already hold entries from before this call, so the entry shown is lst's
                // first item and may not come from this assignment.
                if (lst.Any())
                {
                    ScanDataAttached first = lst.First();
                    currState.lstDokumente.Dokumente.SelectedItem = first;
                    currState.docBelegViewer.CurrentDocument = first;
                    currState.docBelegViewer.SetDocument(first, DocumentManager.IsResizeType(first.Typ));
                    currState.docBelegViewer.SetSource("", false, first.DBDokument.IstGeloescht, currState.StateIsViewing);
                }
            }

            return bOk;
        }

        /// <summary>
        /// Moves every entry that has no assignment and was not generated from the record's
        /// document list to the top of the queue. After that the record list is emptied completely.
        /// </summary>
        private TObservableCollection<ScanDataAttached> Documents_BackToQueue(Buchungsstatus currState)
        {
            TObservableCollection<ScanDataAttached> observableCollectionDokumente = currState.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
            TObservableCollection<ScanDataAttached> observableCollectionQueue = currState.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>;

            using (System.Data.SqlClient.SqlConnection sqlconn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
            {
                sqlconn.Open();

                // Counts down from the last index. The sorted copy only supplies the count, while
                // indexing uses the unsorted collection. Because each item is inserted at index 0,
                // walking backwards keeps their order: items A and B at indices 0 and 1 insert B
                // first, then A, which gives A, B.
                for (int iCount = observableCollectionDokumente.OrderBy(n => n.TemporaryOrder).ToList().Count - 1; iCount >= 0; iCount--)
                {
                    if (observableCollectionDokumente[iCount].DBDokumentZuordnung == null && !observableCollectionDokumente[iCount].IsTemporaryGenerated)
                    {
                        // The entry is handed back with its order set to 9.
                        observableCollectionDokumente[iCount].TemporaryOrder = 9;
                        DocumentManager.ClientAliveSystem_GiveBackTemporaryScanWithThread(observableCollectionDokumente[iCount].TemporaryReference, observableCollectionDokumente[iCount].TemporaryOrder);
                        // Insertion and the key renumbering by mcb.ReOrderKeys happen under one
                        // lock on the queue collection.
                        lock (observableCollectionQueue)
                        {
                            observableCollectionQueue.Insert(0, observableCollectionDokumente[iCount]);
                            mcb.ReOrderKeys(observableCollectionQueue);
                        }
                    }
                }
            }

            // Assigned and generated entries are not returned to the queue and are simply dropped
            // here.
            observableCollectionDokumente.Clear();
            CheckNoDocument(false);
            return observableCollectionDokumente;
        }

        /// <summary>
        /// Enables or disables the booking record's input controls from the edit flag, booking
        /// permission and signed state.
        /// </summary>
        private void SetBelegFieldsForEdit(Buchungsstatus currState, BelegArt ba, bool bEdit, bool bJahresAbschlussDahinter, bool bSigniert)
        {
            // The flag is inverted here, so a caller passing true disables the fields and false
            // enables them.
            bEdit = !bEdit;

            // Editiersperren
            currState.txtBelegDatum.IsEnabled = bEdit;
            currState.cboBelegSuchtmittel.IsEnabled = bEdit;
            currState.cboBelegStaerke.IsEnabled = bEdit;
            currState.txtBelegMenge.IsEnabled = bEdit;

            // The tablet count applies to both customer record kinds, but the SG2 count only to
            // the plain customer record.
            if (currState.BelegArtEcht == BelegArt.KundenBeleg ||
                currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
            {
                currState.txtTablettenZahl.IsEnabled = bEdit;
                if (currState.BelegArtEcht == BelegArt.KundenBeleg)
                    currState.txtZaehlMengeSG2.IsEnabled = bEdit;
            }
            // The remark does not depend on bEdit. It stays writable only with booking permission
            // and while the record is unsigned.
            currState.txtBelegBemerkung.IsReadOnly = !PermissionManager.GetPermissionBuchen() || bSigniert;

            if (currState.txtBelegBemerkung.IsReadOnly)
            {
                // A light grey background marks the remark as read-only.
                currState.txtBelegBemerkung.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 244, 244));
            }
            else
            {
                currState.txtBelegBemerkung.Background = Brushes.White;
            }

            // The position OK button follows the remark's editability.
            currState.cmdPositionOK.IsEnabled = !currState.txtBelegBemerkung.IsReadOnly;

            currState.cmdBelegOK.IsEnabled = PermissionManager.GetPermissionBuchen() && !currState.StateIsViewing;
            // Every Button in the position grid follows bEdit, except those whose name contains
            // "PositionLeft". Non-button elements are left alone.
            foreach (FrameworkElement btn in currState.gridPositionsbearbeitung.FindAllVisualChildren())
            {
                if (!btn.Name.Contains("PositionLeft"))
                {
                    if (btn is Button)
                    {
                        btn.IsEnabled = bEdit;
                    }
                }
            }
            // Je nach ArtDesBelegs Kunde bzw. Lieferant freigeben
            if (ba == BelegArt.KundenBeleg) //Kunde
            {
                // Customer fields are only changed for customer records; for other kinds they keep
                // their previous state.
                acbKBKunde.IsEnabled = PermissionManager.GetPermissionBuchen() && !bSigniert;
                txtKBSGVignette.IsEnabled = PermissionManager.GetPermissionBuchen() && !bSigniert;
                txtKBRezeptNummer.IsEnabled = PermissionManager.GetPermissionBuchen() && !bSigniert;
            }

            if (ba == BelegArt.LieferantenBeleg) //Lieferant
            {
                acbLBLieferant.IsEnabled = PermissionManager.GetPermissionBuchen() && !bSigniert;
                txtLBBelegNummer.IsEnabled = PermissionManager.GetPermissionBuchen() && !bSigniert;
            }

            // Enabled only for correction kinds, as judged by IsNotKorrBeleg, other than plain
            // KorrekturBeleg; otherwise the button is left unchanged.
            if (!Beleg.IsNotKorrBeleg((int)ba) &&
                ba != BelegArt.KorrekturBeleg)
            {
                cmdKorrBZeilestornieren.IsEnabled = bEdit;
            }

            // The null check lets states that have no reference combo skip this step.
            if (currState.cboBelegReferenz != null)
            {
                currState.cboBelegReferenz.IsEnabled = bEdit;
            }

            // Editing the document list depends only on booking permission and the signed state,
            // not on bEdit.
            currState.lstDokumente.IsEnabledForEdit = PermissionManager.GetPermissionBuchen() && !bSigniert;
        }
    }
}
