/*
 * Builds the printable list documents as XPS and hands them to listeners. The Deckblatt and
 * Signaturvereinbarung methods draw their pages into drawing contexts, close them and pass them to
 * CreatePackage. MergeXPS joins already rendered XPS results into one package: MergePages copies
 * the pages in group order while carrying a running page number, and CreateMasterDocument then
 * writes the FixedDocument that lists those pages. DisplayXPS registers the finished bytes in the
 * PackageStore under a pack URI built from GetPrintTicketName, then raises DocumentEvent. Status
 * events report progress to the caller during these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using DraleRia;
using DraleRia.Sorter;
using System.Windows;
using System.Windows.Media;
using BLL.BOs;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Packaging;
using BLL.Events;
using System.Windows.Xps.Packaging;
using System.Threading;
using static DraleRia.Fixwerte;
using DAL.ViewKlassen;
using System.Windows.Annotations;
using BLL.XPSOpt;
using System.Windows.Threading;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        private bool _IsNotCreating = true;
        /// <summary>
        /// A public object that other code can lock on. Nothing in these methods locks it.
        /// </summary>
        public Object lck_Rezeptkontrolle = new Object();

        private List<Tuple<ListenArt, string>> ListenStatus = new List<Tuple<ListenArt, string>>();

        private string _CurrentFilter = "";

        private List<Dokument> lstDokumenteAppend = new List<Dokument>();

        public ListenBO(int _jahr, Dispatcher disp)
        {
            var bo = BusinessObjectFactory.CreateJournalBO();
            Monat = Monate.None;
            Sortierung = 1;
            // Sortierung 1 is the key of "Erfassungsreihenfolge" in Sortierungen, so new instances
            // start in entry order.
            Stichtag = DateTime.Now;
            Jahr = _jahr;
            _docPath = "";
            // The dispatcher is stored at construction, so work can later be routed back to the
            // thread that created this object.
            PercentNotify = 1.0;
            
            _disp = disp;
        }
        
        public event CreatedDocumentEvent DocumentEvent;
        public double PercentNotify { get; set; }
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<StatusChangedEventArgs> StatusAdd;
        public event EventHandler<StatusChangedEventArgs> StatusInit;
        /// <summary>
        /// Public field that sets how many pages a preview shows, 4 by default.
        /// </summary>
        public int PREVIEW_PAGECOUNT = 4;

        /// <summary>
        /// Draws the image in data scaled to fit below iPosY and returns the drawn height. The fit
        /// box is 670 wide and reaches y = 930. Example: iPosY 130 and an image 1340 wide and 800
        /// high give scaleY 800/800 = 1 and scaleX 670/1340 = 0.5. The smaller value, 0.5, gives
        /// 670 × 400, drawn at x = 40 + (680 − 670) / 2 = 45, y = 150. Smaller images are enlarged
        /// the same way. The 20 offset is not included in the returned height.
        /// </summary>
        public static double DrawImageToXPS(byte[] data, int Rotation, int iPosY, TDrawingContext cx, Pen pBlack)
        {
            MemoryStream ms = new MemoryStream(data);
            BitmapImage bi = new BitmapImage();

            bi.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            bi.StreamSource = ms;
            // Rotation values other than 90, 180 and 270 leave the image unrotated. The rotation
            // is applied before Width and Height are read, so a 90 or 270 turn swaps them for the
            // fit calculation.
            if (Rotation == 180)
            {
                bi.Rotation = System.Windows.Media.Imaging.Rotation.Rotate180;
            }
            else if (Rotation == 90)
            {
                bi.Rotation = System.Windows.Media.Imaging.Rotation.Rotate90;
            }
            else if (Rotation == 270)
            {
                bi.Rotation = System.Windows.Media.Imaging.Rotation.Rotate270;
            }

            bi.EndInit();
            // Freezing makes the bitmap read-only, so WPF can use it from threads other than the
            // one that created it.
            bi.Freeze();

            double maxYheight = 930 - iPosY;
            double maxboxwidth = 680 - 10;

            double scaleY = maxYheight / bi.Height;
            double scaleX = maxboxwidth / bi.Width;

            double maxImgScale = Math.Min(scaleY, scaleX);

            double newheight = maxImgScale * bi.Height;
            double newwidth = maxImgScale * bi.Width;

            Rect doorRectangle = new Rect(40 + (680 - newwidth) / 2, iPosY + 20, newwidth, newheight);

            cx.c.DrawRectangle(null, pBlack, doorRectangle);
            cx.c.DrawImage(bi, doorRectangle);

            return newheight;
        }

        /// <summary>
        /// The MemoryStream and the Package are kept in fields and not disposed, because the
        /// registered package must stay readable for as long as the shown document uses it.
        /// </summary>
        private void DisplayXPS(byte[] bCurrentDok, bool bPartOnly = false)
        {
            _ms = new MemoryStream(bCurrentDok);
            _package = Package.Open(_ms, FileMode.Open);
            _docPath = "pack://" + this.GetPrintTicketName() + ".xps";

            Uri p2 = new Uri(_docPath);
            try
            {
                // PackageStore.AddPackage throws if the URI is already registered. An earlier
                // registration under the same name is therefore removed first, and the error
                // raised when none exists is ignored.
                PackageStore.RemovePackage(p2);
            }
            catch { }
            PackageStore.AddPackage(p2, _package);

            // The XpsDocument is only built when someone is subscribed. The event carries it
            // together with the current list type and the bPartOnly flag.
            if (DocumentEvent != null)
            {
                XpsDocument xpsDocument = this.GetXpsDocument();
                DocumentEvent(this, new ListenEventArgs(xpsDocument, AktuelleListe, bPartOnly, this));
            }
            return;
        }

        /// <summary>
        /// Seite and bFirstDocument are passed by reference into every MergeXPS call, so page
        /// numbering and first-document handling run on across all results of all groups. The
        /// returned Seite is whatever value the last call leaves.
        /// </summary>
        private int MergePages(string sDruckdatum, List<PrintGroup> lstGrouped, String SeitenBis, MemoryStream msOut, ZipManager zipOut)
        {
            int Seite = 1;
            bool bFirstDocument = true;
            for (int i = 0; i < lstGrouped.Count; i++)
            {
                foreach (XPSResult res in lstGrouped[i].lstXPSRes)
                {
                    using (MemoryStream msIn = new MemoryStream(res.ResultBytes))
                        using (ZipInManager zipIn = new ZipInManager(msIn))
                        {
                            XPSOpt.XPSOptimization.MergeXPS(msOut, zipIn, zipOut, ref Seite, ref bFirstDocument, SeitenBis, sDruckdatum, res.IstDemo);
                        }
                }
                // StatusAdd fires once per group, which matches the group count announced through
                // StatusInit.
                if (this.StatusAdd != null)
                    this.StatusAdd(this, new StatusChangedEventArgs(this.AktuelleListe));
            }
            return Seite;
        }

        /// <summary>
        /// Writes FixedDocument.fdoc under Documents\1 with one PageContent entry for each number
        /// from 1 to PageCount − 1. For example, PageCount 4 lists Pages/1, 2 and 3, so the caller
        /// passes the next unused page number.
        /// </summary>
        private static void CreateMasterDocument(ZipManager zipOut, int PageCount)
        {
            #region CreateFixedDokument
            string s1 = "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\">";
            string s2 = "<PageContent Source=\"Pages/";
            string s3 = ".fpage\" />";
            string s4 = "</FixedDocument>";
            StringBuilder sbDocOut = new StringBuilder();
            sbDocOut.Append(s1);
            for (int iP = 1; iP < PageCount; iP++)
            {
                sbDocOut.Append(s2 + iP.ToString() + s3);
            }
            sbDocOut.Append(s4);
            using (MemoryStream msDocPage1 = new MemoryStream())
            {
                using (StreamWriter swDocPage1 = new StreamWriter(msDocPage1))
                {
                    swDocPage1.Write(sbDocOut.ToString());
                    swDocPage1.Flush();
                    // The stream is rewound after flushing so that AddFileFromStream reads the XML
                    // from the start.
                    msDocPage1.Seek(0, SeekOrigin.Begin);
                    zipOut.AddFileFromStream("FixedDocument.fdoc", @"Documents\1", msDocPage1);
                }
            }

            #endregion CreateFixedDokument
        }

        /// <summary>
        /// Draws the grey diagonal notice when the program is not registered or is in exercise
        /// mode. In exercise mode the notice is always drawn with the exercise text. Otherwise it
        /// is drawn unless NoTestversionWasserzeichen is set on pLBO.
        /// </summary>
        private static void DrawDemo(TDrawingContext cx, ListenBO pLBO, bool bNoJahresabschluss)
        {
            if (!Fixwerte.IsRegistered() || DALFixwerte.UebungsModus)
            {
                if (!pLBO.NoTestversionWasserzeichen || DALFixwerte.UebungsModus)
                {
                    // The text is drawn in a coordinate system rotated by −45 degrees, so the
                    // negative x places it on the page. The transform is removed by the Pop that
                    // follows.
                    cx.PushTransform(new RotateTransform(-45));
                    Typeface tf = new Typeface(new FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                    FormattedText ft = null;
                    
                    if (DALFixwerte.UebungsModus)
                        ft = new FormattedText("Übungsmodus - Ungültig!", R.Ci, FlowDirection.LeftToRight, tf, 28, Brushes.LightGray);
                    else
                        ft = new FormattedText("Testversion - nicht lizenziert", R.Ci, FlowDirection.LeftToRight, tf, 28, Brushes.LightGray);
                    
                    ft.MaxTextWidth = 800;
                    ft.TextAlignment = TextAlignment.Center;

                    double x = 21 * 100 / 240.0 * 96;
                    double y = 30 * 100 / 240.0 * 96;
                    x = -520;
                    y = 570;
                    cx.DrawText(ft, new Point(x, y));
                    cx.Pop();
                }
            }
        }

        /// <summary>
        /// An empty Wasserzeichen draws nothing. Otherwise the text is centred in an 800-wide box
        /// in the rotated system and drawn over a white rectangle that hides whatever lies behind
        /// it.
        /// </summary>
        private static void DrawWasserzeichen(string Wasserzeichen, TDrawingContext cx, bool bNoJahresabschluss)
        {
            if (Wasserzeichen != "")
            {
                cx.PushTransform(new RotateTransform(-45));
                Typeface tf = new Typeface(new FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                FormattedText ft = new FormattedText(Wasserzeichen, R.Ci, FlowDirection.LeftToRight, tf, 28, Brushes.Gray);
                ft.MaxTextWidth = 800;
                ft.TextAlignment = TextAlignment.Center;
                double x = 21 * 100 / 240.0 * 96;
                double y = 30 * 100 / 240.0 * 96;
                x = -520;
                y = 600;
                // The rectangle's left edge matches the centred text. Example: text 300 wide gives
                // (800 − 300) / 2 + (−520) = −270.
                cx.c.DrawRectangle(Brushes.White, null, new Rect(((ft.MaxTextWidth - ft.WidthIncludingTrailingWhitespace) / 2) + x, y, ft.WidthIncludingTrailingWhitespace, ft.Height));
                cx.DrawText(ft, new Point(x, y));
                cx.Pop();
            }
        }

        private String GetMonthName(Monate m)
        {
            String s = "";
            switch (m)
            {
                case Monate.Jan:
                    // The Austrian month name "Jänner" is used. Every name ends with a space so it
                    // can be put directly before a year, and an unknown value such as None gives
                    // an empty string.
                    s = "Jänner ";
                    break;
                case Monate.Feb:
                    s = "Februar ";
                    break;
                case Monate.Mar:
                    s = "März ";
                    break;
                case Monate.Apr:
                    s = "April ";
                    break;
                case Monate.Mai:
                    s = "Mai ";
                    break;
                case Monate.Jun:
                    s = "Juni ";
                    break;
                case Monate.Jul:
                    s = "Juli ";
                    break;
                case Monate.Aug:
                    s = "August ";
                    break;
                case Monate.Sep:
                    s = "September ";
                    break;
                case Monate.Okt:
                    s = "Oktober ";
                    break;
                case Monate.Nov:
                    s = "November ";
                    break;
                case Monate.Dez:
                    s = "Dezember ";
                    break;
                default:
                    break;
            }
            return s;
        }

        /// <summary>
        /// Heading text shown in the document for the current list type. Any type not listed, such
        /// as a later added one, becomes "Dokument".
        /// </summary>
        public String GetDokumentUeberschrift()
        {
            String sDok = "";
            switch (this.AktuelleListe)
            {
                case ListenArt.Bestand:
                    sDok = "Suchtmittelbestand";
                    break;

                case ListenArt.Lieferantenkonto:
                    sDok = "Suchtmittel-Lieferantenkonto";
                    break;

                case ListenArt.Journal:
                    sDok = "Suchtmitteljournal";
                    break;

                case ListenArt.SelektiverJournalDruck:
                    sDok = "Selektiver Journaldruck";
                    break;

                case ListenArt.Kontrollliste:
                    sDok = "Kontrollliste";
                    break;

                case ListenArt.BelegDruck:
                    sDok = "Belegdruck";
                    break;

                case ListenArt.Kundenkonto:
                    sDok = "Suchtmittel-Kundenkonto";
                    break;

                case ListenArt.Suchtmittelkonto:
                    sDok = "Suchtmittelkonto";
                    break;

                case ListenArt.Deckblatt:
                    sDok = "Deckblatt";
                    break;

                case ListenArt.Rezeptkontrolle:
                    sDok = "Rezeptkontrolle";
                    break;

                case ListenArt.Signaturvereinbarung:
                    sDok = "Signaturvereinbarung";
                    break;

                case ListenArt.Importfehlerbericht:
                    sDok = "Importfehlerbericht";
                    break;

                default:
                    sDok = "Dokument";
                    break;
            }
            return sDok;
        }

        /// <summary>
        /// Same mapping as GetDokumentUeberschrift, but without spaces or hyphens, because
        /// DisplayXPS puts this name into the pack URI.
        /// </summary>
        public String GetPrintTicketName()
        {
            String sDok = "";
            switch (this.AktuelleListe)
            {
                case ListenArt.Bestand:
                    sDok = "Suchtmittelbestand";
                    break;

                case ListenArt.Lieferantenkonto:
                    sDok = "Suchtmittel_Lieferantenkonto";
                    break;

                case ListenArt.Journal:
                    sDok = "Suchtmitteljournal";
                    break;

                case ListenArt.SelektiverJournalDruck:
                    sDok = "Selektiver_Journaldruck";
                    break;

                case ListenArt.Kontrollliste:
                    sDok = "Kontrollliste";
                    break;

                case ListenArt.BelegDruck:
                    sDok = "Belegdruck";
                    break;

                case ListenArt.Kundenkonto:
                    sDok = "Suchtmittel_Kundenkonto";
                    break;

                case ListenArt.Suchtmittelkonto:
                    sDok = "Suchtmittelkonto";
                    break;

                case ListenArt.Deckblatt:
                    sDok = "Deckblatt";
                    break;

                case ListenArt.Rezeptkontrolle:
                    sDok = "Rezeptkontrolle";
                    break;

                case ListenArt.Signaturvereinbarung:
                    sDok = "Signaturvereinbarung";
                    break;

                case ListenArt.Importfehlerbericht:
                    sDok = "Importfehlerbericht";
                    break;

                default:
                    sDok = "Dokument";
                    break;
            }
            return sDok;
        }

        private int ComparePG(StaerkeStueck pg, StaerkeStueck other)
        {
            return pg.CompareTo(other);
        }

        /// <summary>
        /// WPF visuals and bitmaps need a single-threaded apartment thread. The thread also runs at
        /// the lowest priority so the user interface stays responsive.
        /// </summary>
        private void SetThreadSettingsAndStart(Thread t)
        {
            t.SetApartmentState(ApartmentState.STA);
            t.Priority = ThreadPriority.Lowest;
            t.Start();
        }

        /// <summary>
        /// Blocks the caller until the started thread has finished.
        /// </summary>
        private void SetThreadSettingsAndJoin(Thread t)
        {
            SetThreadSettingsAndStart(t);
            t.Join();
        }

        public void InitConsts()
        {
        }

        /// <summary>
        /// Each read queries every Suchtmittel row again. Refresh with StoreWins overwrites
        /// entities the context already tracks with the database values.
        /// </summary>
        public List<Suchtmittel> SuchtmittelListe
        {
            get
            {
                var iq = from s in DT.ASEntities.Suchtmittel
                         select s;
                List<Suchtmittel> listSuchtmittel = iq.ToList();
                DT.ASEntities.Refresh(System.Data.Objects.RefreshMode.StoreWins, listSuchtmittel);
                return listSuchtmittel;
            }
        }

        /// <summary>
        /// The StaerkeStueck rows of one Suchtmittel are filtered in the database. In memory, only
        /// the first row per StaerkeDisplay is kept and the rest are sorted with CompareStaerken.
        /// ToDictionary throws if two remaining rows share a StaerkeNr.
        /// </summary>
        public Dictionary<int, string> GetStaerkeListe(int SuchtmittelNr)
        {
            var sttIq = DT.ASEntities.StaerkeStueck.Where(st => st.Suchtmittel.SuchtmittelNr == SuchtmittelNr).ToList<StaerkeStueck>()
                .DistinctBy(n => n.StaerkeDisplay).ToList<StaerkeStueck>();
            sttIq.Sort(StaerkeStueckFGS.CompareStaerken);

            return sttIq.ToDictionary(d => d.StaerkeNr, d => d.StaerkeDisplay);
        }

        public string DocPath
        {
            get { return _docPath; }
        }

        List<TCollectionViewGroup> _PositionsGruppe;
        public List<TCollectionViewGroup> PositionsGruppen
        {
            get
            {
                return _PositionsGruppe;
            }
            set
            {
                _PositionsGruppe = value;
            }
        }

        List<Tuple<VWJournal, List<string>>> _JournalPositionen;
        public List<Tuple<VWJournal, List<string>>> JournalPositionen
        {
            get
            {
                return _JournalPositionen;
            }
            set
            {
                _JournalPositionen = value;
            }
        }

        /// <summary>
        /// The dictionary is rebuilt on every read. Its keys are the values used for Sortierung.
        /// </summary>
        public Dictionary<int, string> Sortierungen
        {
            get
            {
                _sortierungen = new Dictionary<int, string>() { { 1, "Erfassungsreihenfolge" }, { 2, "Datum" }, { 3, "Beleg" } };
                return _sortierungen;
            }
        }

        public void CreateSignaturvereinbarung(Benutzer b)
        {
            // A null user produces no document.
            if (b == null)
                return;

            // Titel, Vorname and Nachname are joined with spaces, so an empty Titel leaves a
            // leading space, which the Trim calls in the other overload remove. Without a
            // Nachname, the name is passed as empty and only the user name is shown.
            if (!String.IsNullOrEmpty(b.Nachname))
                this.CreateSignaturvereinbarung(b.Titel + " " + b.Vorname + " " + b.Nachname, b.BenutzerName, PermissionManager.GetCurrentUsernameFullname(), PermissionManager.GetCurrentUsername());
            else
                this.CreateSignaturvereinbarung("", b.BenutzerName, PermissionManager.GetCurrentUsernameFullname(), PermissionManager.GetCurrentUsername());
        }

        public void CreateSignaturvereinbarung(string Signator, string Signator_Kurz, string Zertifikator, string Zertifikator_Kurz)
        {
            // AktuelleListe is set first so that the status heading and the pack URI name used
            // later match this document.
            this.AktuelleListe = ListenArt.Signaturvereinbarung;
            List<TDrawingVisual> lstVisuals = new List<TDrawingVisual>();
            List<TDrawingContext> lstCx = new List<TDrawingContext>();
            TDrawingVisual currentVisual = null;
            TDrawingContext currentCx = null;

            // The whole agreement is a single page, drawn into the one visual and context created
            // here.
            CreateNewEmptyVisual(lstVisuals, lstCx, ref currentVisual, ref currentCx);

            currentCx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16), new Point(680, 0));

            R.DrawDebugRaster(currentCx);

            BitmapImage bi = new BitmapImage(new Uri("pack://application:,,,/Images/TORVANOR.png", UriKind.RelativeOrAbsolute));
            var r = new Rect(new Point(105, 100), new Point(305, 160));
            currentCx.c.DrawImage(bi, r);

            double iPosY = 100;
            iPosY += 4;

            // R.DrawText moves iPosY down by the height of what it drew, so each block starts
            // below the previous one.
            R.DrawText(currentCx, ref iPosY, 275, true, false, 12.5, "- Benutzeranlage gemäß österreichischem Signaturgesetz", true);

            iPosY += 20;
            R.DrawText(currentCx, ref iPosY, 80, true, true, 14.5, "Signaturvereinbarung");
            iPosY += 20;
            R.DrawText(currentCx, ref iPosY, 80, false, false, 12.5, "Die Signaturen eines elektronisch geführten Suchtmittelnachweises müssen die Bestimmungen des österreichischen Signaturgesetzes hinsichtlich einfacher elektronischer Signaturen erfüllen. Dies bedeutet insbesondere, dass signierte Daten nicht veränderbar und Signaturen nicht verfälschbar sowie ausschließlich durch den Signator selbst aufhebbar sein dürfen.");
            iPosY += 20;

            // The paragraph number is drawn using a copy of the y position. It then sits level
            // with the paragraph text at x = 105, and only that text moves iPosY.
            double PosYList = iPosY;
            R.DrawText(currentCx, ref PosYList, 80, false, false, 12.5, "(1)");

            String Anzeige = "";
            // If no full name is given, only the user name appears in the labels.
            if (String.IsNullOrEmpty(Signator.Trim()))
                Anzeige = "Signator (Benutzername '" + Signator_Kurz + "')";
            else
                Anzeige = "Signator (" + Signator.Trim() + ", Benutzername '" + Signator_Kurz + "')";

            String Anzeige_Zert = "";
            if (String.IsNullOrEmpty(Zertifikator.Trim()))
                Anzeige_Zert = "Zertifikator (Benutzername '" + Zertifikator_Kurz + "')";
            else
                Anzeige_Zert = "Zertifikator (" + Zertifikator.Trim() + ", Benutzername '" + Zertifikator_Kurz + "')";

            R.DrawText(currentCx, ref iPosY, 105, false, false, 12.5, "Der " + Anzeige + " nimmt zur Kenntnis, dass das vom System automatisch vergebene Kennwort ('123') unmittelbar nach Benutzerneuanlage zu ändern ist und dass das neue Kennwort anderen Personen nicht zugänglich gemacht werden darf.");
            iPosY += 20;
            PosYList = iPosY;
            R.DrawText(currentCx, ref PosYList, 80, false, false, 12.5, "(2)");
            R.DrawText(currentCx, ref iPosY, 105, false, false, 12.5, "Der " + Anzeige_Zert + " nimmt zur Kenntnis, dass das Kennwort des Signators nur auf dessen Verlangen und in dessen Beisein zurückgesetzt werden darf. Der Signator muss sein Kennwort unmittelbar nach Rücksetzung durch den Zertifikator verändern. Hierzu gelten die Bestimmungen gemäß Absatz (1).");
            iPosY += 20;
            R.DrawText(currentCx, ref iPosY, 105, false, false, 12.5, "Kennwort-Rücksetzungen werden vom System protokolliert und sind auf der vorliegenden Signaturvereinbarung durch den Signator zu bestätigen.");
            iPosY += 20;

            PosYList = iPosY;
            R.DrawText(currentCx, ref PosYList, 80, false, false, 12.5, "(3)");
            R.DrawText(currentCx, ref iPosY, 105, false, false, 12.5, "Zertifikator und Signator nehmen zur Kenntnis, dass bei Entfall der Signaturberechtigung der Signator in dessen Beisein in der Benutzerverwaltung des Systems zu deaktivieren ist.");
            iPosY += 20;
            R.DrawText(currentCx, ref iPosY, 105, false, false, 12.5, "Die Deaktivierung des Benutzers wird vom System protokolliert und ist auf der vorliegenden Signaturvereinbarung durch den Signator oder einen Zeugen zu bestätigen.");

            iPosY += 20;
            iPosY += 20;

            Pen pBlack = new Pen(Brushes.Black, 1);
            currentCx.DrawLine(pBlack, new Point(80, iPosY), new Point(230, iPosY));

            iPosY += 2;
            R.DrawText(currentCx, ref iPosY, 80, false, false, true, 12.5, "Ort/Datum");

            iPosY += 20;
            iPosY += 20;
            currentCx.DrawLine(pBlack, new Point(80, iPosY), new Point(360, iPosY));
            currentCx.DrawLine(pBlack, new Point(380, iPosY), new Point(660, iPosY));
            iPosY += 2;

            PosYList = iPosY;
            // The two signature captions share a starting y value. The left one uses the copy and
            // the right one advances iPosY.
            R.DrawText(currentCx.c, ref PosYList, 80, false, false, true, 12.5, Anzeige_Zert, true, 295, 100);
            R.DrawText(currentCx.c, ref iPosY, 380, false, false, true, 12.5, Anzeige, true, 295, 100);

            // The confirmation lines for password resets and deactivation are placed at a fixed
            // height of 800, however long the text above is.
            iPosY = 800;
            PosYList = iPosY;
            R.DrawText(currentCx, ref iPosY, 80, false, false, true, 12.5, "Kennwort-Rücksetzungen:");
            currentCx.DrawLine(pBlack, new Point(255, iPosY), new Point(355, iPosY));
            currentCx.DrawLine(pBlack, new Point(405, iPosY), new Point(660, iPosY));

            iPosY += 30;
            currentCx.DrawLine(pBlack, new Point(255, iPosY), new Point(355, iPosY));
            currentCx.DrawLine(pBlack, new Point(405, iPosY), new Point(660, iPosY));

            iPosY += 30;
            currentCx.DrawLine(pBlack, new Point(255, iPosY), new Point(355, iPosY));
            currentCx.DrawLine(pBlack, new Point(405, iPosY), new Point(660, iPosY));

            iPosY += 2;
            PosYList = iPosY;
            R.DrawText(currentCx.c, ref PosYList, 255, false, false, true, 12.5, "Datum");
            R.DrawText(currentCx.c, ref iPosY, 405, false, false, true, 12.5, Anzeige, true, 295, 100);

            iPosY += 20;
            R.DrawText(currentCx, ref iPosY, 80, false, false, true, 12.5, "Benutzer-Deaktivierung:");
            currentCx.DrawLine(pBlack, new Point(255, iPosY), new Point(355, iPosY));
            currentCx.DrawLine(pBlack, new Point(405, iPosY), new Point(660, iPosY));

            iPosY += 2;
            PosYList = iPosY;
            R.DrawText(currentCx.c, ref PosYList, 255, false, false, true, 12.5, "Datum");
            R.DrawText(currentCx.c, ref iPosY, 405, false, false, true, 12.5, Anzeige, true, 295, 100);

            // The context is closed before CreatePackage, so the drawing is complete when it is
            // packaged.
            currentCx.Close();

            if (StatusChanged != null)
                this.StatusChanged(this, new StatusChangedEventArgs(this.GetDokumentUeberschrift(), 100, ListenArt.Deckblatt));

            this.CreatePackage(lstVisuals, lstCx, "", false, null);
        }

        public void CreateDeckblatt()
        {
            // The Abschluss year is used when an Abschluss is set, otherwise Jahr. The resulting
            // value is stored through SaveStatus once the package is built.
            string sCreateCS = DAL.ViewAccess.GetAbschlussCS(this.Abschluss == null ? this.Jahr : Abschluss.Jahr);

            List<TDrawingVisual> lstVisuals = new List<TDrawingVisual>();
            List<TDrawingContext> lstCx = new List<TDrawingContext>();
            TDrawingVisual currentVisual = null;
            TDrawingContext currentCx = null;

            CreateNewEmptyVisual(lstVisuals, lstCx, ref currentVisual, ref currentCx);

            currentCx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16), new Point(720, 0));

            FormattedText ft = null;
            // The notice from DrawDemo is drawn before the content. Without an Abschluss, the page
            // carries only the address, that notice and the watermark saying no Jahresabschluss
            // exists.
            DrawDemo(currentCx, this, this.Abschluss == null);
            if (Abschluss == null)
            {
                DrawWasserzeichen("Es ist kein Jahresabschluss evident!", currentCx, this.Abschluss == null);
            }
            else
            {
                ft = R.GetText("Suchtmittelnachweis " + Abschluss.Jahr.ToString(), true, false, 40, Brushes.Black, false, false);
                currentCx.DrawText(ft, new Point(60, 290));

                ft = R.GetText("Jahresabschluss " + Abschluss.AbschlussNummer.ToString(), true, false, 40, Brushes.Black, false, false);
                currentCx.DrawText(ft, new Point(60, 340));

                double y = 440;
                // The weekday name follows the current culture. A time of exactly midnight is
                // removed, leaving only the date.
                ft = R.GetText("Durchgeführt am " + Abschluss.DatumErfassung.ToString("dddd") + ", den " + Abschluss.DatumErfassung.ToString("dd.MM.yyyy HH:mm:ss").Replace(" 00:00:00", ""), false, false, 13);
                ft.SetFontWeight(FontWeights.SemiBold);
                currentCx.DrawText(ft, new Point(60, y));
                y += 25;
                ft = R.GetText(Abschluss.Bemerkung, false, false, 11);
                // Long remarks wrap at 500 units.
                ft.MaxTextWidth = 500;
                currentCx.DrawText(ft, new Point(60, y));
                y += 25;

            }

            currentCx.Close();

            if (StatusChanged != null)
                this.StatusChanged(this, new StatusChangedEventArgs("Deckblatt", 100, ListenArt.Deckblatt));

            this.CreatePackage(lstVisuals, lstCx, "", false, null);
            this.SaveStatus(ListenArt.Deckblatt, sCreateCS);
            this.SaveFilter();
        }

        /// <summary>
        /// Returns null without doing any work when creation was cancelled. Otherwise the total
        /// page count across all results becomes the " von N" suffix passed to every page.
        /// </summary>
        private byte[] MergeXPS(string sDruckdatum, List<PrintGroup> lstGrouped)
        {
            byte[] bOutData = null;
            if (!this._bCancelCreateJournal)
            {
                int PageCount = lstGrouped.Sum(n => n.lstXPSRes.Sum(m => m.Pages));
                String SeitenBis = " von " + PageCount.ToString();

                if (this.StatusInit != null)
                    this.StatusInit(this, new StatusChangedEventArgs("Druckaufbereitung... ", AktuelleListe, lstGrouped.Count));

                // Frees memory before the large merge. It is called on the thread that is running
                // the merge.
                CollectMemory();
                
                using (MemoryStream msOut = new MemoryStream())
                {
                    ZipManager zipOut = new ZipManager(msOut);
                    int Seite = this.MergePages(sDruckdatum, lstGrouped, SeitenBis, msOut, zipOut);
                    CreateMasterDocument(zipOut, Seite);
                    // The archive is closed before ToArray, so the copied bytes contain the
                    // complete zip.
                    zipOut.Close();
                    bOutData = msOut.ToArray();
                }
            }

            return bOutData;
        }

        /// <summary>
        /// Uses reflection to call WPF's internal ContextLayoutManager for the current dispatcher
        /// and run its pending layout pass. It then waits for finalizers and forces a garbage
        /// collection.
        /// </summary>
        private static void CollectMemory()
        {
            Type contextLayoutManager = System.Reflection.Assembly.GetAssembly(typeof(UIElement)).GetType("System.Windows.ContextLayoutManager");
            Object contextLayoutManagerInstance = contextLayoutManager.InvokeMember("From", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, null, new Object[] { Dispatcher.CurrentDispatcher });
            contextLayoutManager.InvokeMember("UpdateLayout", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, contextLayoutManagerInstance, null);
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static void WriteDebugDokument(byte[] bCurrentDok)
        {
        }
    }
}
