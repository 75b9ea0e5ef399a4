using DraleRia;
using DAL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using ScanDAL;
namespace BelveDex
{
    public partial class TDocumentViewer : UserControl
    {
        string _InternalGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Last zoom written to txtZoom. DisplayZoomImpl compares it with Zoom to skip redundant
        /// text updates. Starting at 99 makes the first refresh write the label unless the zoom
        /// happens to be exactly 99.
        /// </summary>
        double _LastDisplayedZoom = 99;

        /// <summary>
        /// Supplies the printer name for PrintOnDefaultPrinter. That method invokes it directly
        /// inside its try block, so an unset delegate surfaces as the generic printing error
        /// message box.
        /// </summary>
        public dlgGetString GetDefaultPrinterName { get; set; }

        public TDocumentViewer()
        {
            InitializeComponent();
            // Zoom-label timer with a 300 ms interval on this control's dispatcher. DisplayZoom
            // stops and restarts it and DisplayZoomImpl stops it on its tick, so a burst of
            // DisplayZoom calls updates txtZoom once, 300 ms after the last call.
            dtZoom = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 300), DispatcherPriority.Normal, DisplayZoomImpl, this.Dispatcher);
            // These mouse handlers are registered with handledEventsToo = true. They still run
            // after elements inside docViewer, or TDocumentViewer_PreviewMouseDown, have marked
            // the event handled, which is what lets the selection drag work over the page.
            this.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(MyOnMouseDown), true);
            this.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(MyOnMouseUp), true);
            this.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(MyOnMouseMove), true);
            this.PreviewMouseDown += TDocumentViewer_PreviewMouseDown;
            this.Loaded += TDocumentViewer_Loaded;
            // Art still has its registered default "0" here unless something set it during
            // InitializeComponent, so the overlay and both red lines normally start hidden.
            if (Art == "0" || Art == "1")
            {
                nichtZugeordnet.Visibility = System.Windows.Visibility.Hidden;
                redLine1.Visibility = System.Windows.Visibility.Hidden;
                redLine2.Visibility = System.Windows.Visibility.Hidden;
            }
            // Page-view changes, document swaps and vertical scrolling all feed UpdatePaging, and
            // DocumentChanged also starts the zoom/offset restore sequence.
            docViewer.PageViewsChanged += docViewer_PageViewsChanged;
            docViewer.DocumentChanged += docViewer_DocumentChanged;
            docViewer.VerticalChanged += docViewer_HorizontalChanged;
            // The preview wheel event tunnels before docViewer handles the wheel. DisplayZoomImpl
            // is called directly, bypassing the 300 ms timer, and shows the zoom as it stands at
            // that moment.
            this.PreviewMouseWheel += TDocumentViewer_PreviewMouseWheel;
        }

        #region Art

        /// <summary>
        /// Selects toolbar variants: "0" and "1" hide the overlays in the constructor, and "2"
        /// makes CheckToolbar add the three rotate buttons and collapse PART_FindToolBarHost. The
        /// default is "0".
        /// </summary>
        public static readonly DependencyProperty ArtProperty =
            DependencyProperty.Register("Art", typeof(string), typeof(TDocumentViewer), new PropertyMetadata("0"));

        public string Art
        {
            get { return (string)GetValue(ArtProperty); }
            set { SetValue(ArtProperty, value); }
        }

        #endregion

        #region events


        /// <summary>
        /// Raised by cmdRecognizeBarcode_Click with this control as sender and empty arguments.
        /// </summary>
        public event EventHandler RecognizeBarcodeClicked;
        #endregion events

        /// <summary>
        /// Key of the control template that AllowSelection looks up in
        /// Application.Current.Resources when selection is switched on.
        /// </summary>
        private static readonly ResourceKey _ControlTemplateKey = new ComponentResourceKey(typeof(TDocumentViewer), "TDocumentViewerOCRControlTemplate");
  
        public bool AllowSelection
        {
            get
            {
                return _AllowSelection;
            }
            set
            {
                // Switching selection on swaps in the template found under _ControlTemplateKey,
                // and the cast yields null if no ControlTemplate is stored there. Switching it off
                // assigns null to Template. The flag is stored after the template change.
                this.Template = (value ? Application.Current.Resources[_ControlTemplateKey] as ControlTemplate : null);
                _AllowSelection = value;
            }

        }

        /// <summary>
        /// Last completed selection in _VisualHost coordinates, set on mouse up. GetSelection
        /// rescales it to bitmap units and reads .Value, so it must be non-null by then.
        /// </summary>
        private Rect? Selection { get; set; }

        public BitmapImage BitmapImage { get; private set; }

        public byte[] ImageData { get; private set; }
        public byte[] ImageDataShow { get; private set; }
        public DraleRia.ScanDataAttached CurrentDocument { get; set; }
        /// <summary>
        /// Restores the vertical offset that MyOnMouseMove recorded, so a scroll that happened
        /// between the last move and this press is undone before anything else. A drag starts only
        /// with the left button and only when the press lies inside the FixedPage that hosts
        /// _VisualHost. For example, on a page 810 wide a press at X = -5 or X = 900 starts
        /// nothing.
        /// </summary>
        protected void MyOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            docViewer.VerticalOffset = _tempVerticalOffset;
            if (AllowSelection && e.LeftButton == MouseButtonState.Pressed)
            {
                // _VisualHost is assigned in TDocumentViewer_Loaded, so it is in place once the
                // control has loaded.
                _StartPoint = e.GetPosition(docViewer._VisualHost);
                FixedPage _page = docViewer._VisualHost.Parent as FixedPage;
                if (_page != null && _StartPoint.X >= 0 && _StartPoint.Y >= 0 && _StartPoint.X <= _page.Width && _StartPoint.Y <= _page.Height)
                    _IsUserDrawing = true;
            }
        }

        protected void MyOnMouseMove(object sender, MouseEventArgs e)
        {
            // Every move records the current offset for the next MyOnMouseDown, whether or not a
            // drag is running.
            _tempVerticalOffset = docViewer.VerticalOffset;
            if (AllowSelection && _IsUserDrawing)
            {
                Point hitPoint = e.GetPosition(docViewer._VisualHost);
                // The host is cleared before each redraw, so only one dashed preview rectangle
                // exists at a time. The rectangle is rebuilt from the fixed start point and the
                // current pointer position.
                Rect rect = new Rect(GetRectangleUpperLeftCorner(_StartPoint, hitPoint), GetRectangleSize(_StartPoint, hitPoint));
                docViewer._VisualHost.Clear();
                docViewer._VisualHost.AddVisual(CreateDrawingVisual(rect, DashStyles.Dash));
            }
        }

        /// <summary>
        /// Finishes the drag: stores the normalized rectangle in Selection, replaces the dashed
        /// preview with a solid one, and ends drawing mode so further moves no longer redraw.
        /// </summary>
        protected void MyOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AllowSelection && _IsUserDrawing)
            {
                Point hitPoint = e.GetPosition(docViewer._VisualHost);
                Selection = new Rect(GetRectangleUpperLeftCorner(_StartPoint, hitPoint), GetRectangleSize(_StartPoint, hitPoint));
                docViewer._VisualHost.Clear();
                docViewer._VisualHost.AddVisual(CreateDrawingVisual(Selection.Value, DashStyles.Solid));
                _IsUserDrawing = false;
            }
        }

        /// <summary>
        /// Works out a corner of the rectangle spanned by two points. When the points differ in
        /// both X and Y the result is (min X, min Y). For example, p1 = (10,50) and p2 = (40,20)
        /// hit the third case and give (10,20).
        /// </summary>
        private static Point GetRectangleUpperLeftCorner(Point p1, Point p2)
        {
            if (p1.X < p2.X && p1.Y < p2.Y)
                return p1;
            if (p1.X > p2.X && p1.Y > p2.Y)
                return p2;
            if (p1.X < p2.X && p1.Y > p2.Y)
                return new Point(p1.X, p2.Y);
            return new Point(p2.X, p1.Y);
        }

        /// <summary>
        /// Width and height are absolute differences, so drag direction doesn't matter: (10,50) and
        /// (40,20) give 30 × 30.
        /// </summary>
        private static Size GetRectangleSize(Point p1, Point p2)
        {
            return new Size(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }

        /// <summary>
        /// Draws an unfilled rectangle with a red pen 2 units wide. The dash style passed in tells
        /// the dashed drag preview (MyOnMouseMove) from the solid final selection (MyOnMouseUp).
        /// </summary>
        private Visual CreateDrawingVisual(Rect rect, DashStyle ds)
        {
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                //drawing mapped selection in red
                Pen pen = new Pen(Brushes.Red, 2);
                pen.DashStyle = ds;
                dc.DrawRectangle(null, pen, rect);
            }

            return dv;
        }

        #region IsLoading
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool?), typeof(TDocumentViewer), new PropertyMetadata(null));

        public bool? IsLoading
        {
            get { return GetValue(IsLoadingProperty) as bool?; }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Used as the print job name in PrintOnDefaultPrinter and copied into DocumentShare when
        /// opening in a new window.
        /// </summary>
        public string JobName { get; set; }

        #endregion

        #region OriginalPaginatorSource

        public IDocumentPaginatorSource OriginalPaginatorSource { get; set; }

        #endregion

        #region DefaultPrintTicket
        /// <summary>
        /// Passed to XpsDocumentWriter.Write when DisplayImage generates the one-page XPS for an
        /// image.
        /// </summary>
        public PrintTicket DefaultPrintTicket { get; set; }
        #endregion

        #region CopyCount

        public int CopyCount { get; set; }
        #endregion

        #region Clear Display
        /// <summary>
        /// Current offsets go into the stores before the document is dropped, because the Left/Top
        /// getters return those stores while Document is null. Left and Top therefore keep
        /// reporting the last scroll position after clearing.
        /// </summary>
        public void Clear()
        {
            _TopOffsetStore = Top;
            _LeftOffsetStore = Left;

            // Only positive offsets are kept as restore targets in _tTop/_tLeft. A zero offset
            // leaves the previous target in place, matching the Top/Left setters, which ignore 0.
            if (Top > 0)
                _tTop = Top;
            if (Left > 0)
                _tLeft = Left;
            docViewer.Document = null;
            ImageData = null;
            ImageDataShow = null;
            _IsImage_CanRotate = false;
        }
        #endregion

        /// <summary>
        /// Returns false when the nichtZugeordnet overlay has the same Visibility as this control,
        /// and true otherwise. For example, a visible control with a Hidden overlay gives true.
        /// </summary>
        public bool GetSource_Zugeordnet()
        {
            return (nichtZugeordnet.Visibility == this.Visibility) ? false : true;
        }

        /// <summary>
        /// Toggles the nichtZugeordnet overlay and the two red lines from the flags and decides
        /// whether rotating is allowed. The source string is not read here.
        /// </summary>
        public void SetSource(string source, bool bNichtZugeordnet = false, bool bGeloescht = false, bool bOnlyViewing = false)
        {
            if (bNichtZugeordnet)
                nichtZugeordnet.Visibility = System.Windows.Visibility.Visible;
            else
                nichtZugeordnet.Visibility = System.Windows.Visibility.Hidden;


            if (bGeloescht)
            {
                redLine1.Visibility = System.Windows.Visibility.Visible;
                redLine2.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                redLine1.Visibility = System.Windows.Visibility.Hidden;
                redLine2.Visibility = System.Windows.Visibility.Hidden;
            }
            // Rotation is allowed when bNichtZugeordnet is set or the view is not read-only. For
            // example, bOnlyViewing = true with bNichtZugeordnet = false gives false, and
            // UpdateBarcodeRotate then disables the rotate and barcode buttons.
            _canRotate = bNichtZugeordnet || !bOnlyViewing;
            UpdateBarcodeRotate();
        }

        /// <summary>
        /// Hides all three overlays without changing _canRotate or the button states.
        /// </summary>
        public void ClearZugeordnet()
        {
            nichtZugeordnet.Visibility = System.Windows.Visibility.Hidden;
            redLine1.Visibility = System.Windows.Visibility.Hidden;
            redLine2.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// CheckToolbar needs the viewer's templated ToolBar to exist, and a size change is the
        /// trigger used to attempt the patch. CheckToolbar patches only once.
        /// </summary>
        private void docViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var w = this.ActualWidth;

            CheckToolbar();


        }

        /// <summary>
        /// The wheel may change the zoom, so the label is refreshed immediately.
        /// </summary>
        void TDocumentViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DisplayZoomImpl(null, null);
        }

        /// <summary>
        /// Printing is suppressed while the next/last buttons are blinking; see StartBlinking.
        /// </summary>
        public void Print()
        {
            if (_isBlinking)
                return;

            docViewer.Print();
        }

        /// <summary>
        /// Ctrl1 to Ctrl4 map to one page across, fit to width, fit to height and two pages across.
        /// CtrlMinus and CtrlPlus step the viewer's zoom.
        /// </summary>
        public void Ctrl1()
        {
            docViewer.FitToMaxPagesAcross(1);
        }
        public void Ctrl2()
        {
            docViewer.FitToWidth();
        }
        public void Ctrl3()
        {
            docViewer.FitToHeight();
        }
        public void Ctrl4()
        {
            docViewer.FitToMaxPagesAcross(2);
        }

        public void CtrlMinus()
        {
            docViewer.DecreaseZoom();
        }

        public void CtrlPlus()
        {
            docViewer.IncreaseZoom();
        }

        /// <summary>
        /// Swallows mouse presses below the toolbar that land on a Rectangle or Path. The scroll
        /// content presenter is hit-tested at the same point, taken relative to this control, and
        /// if that test hits something the event is marked handled so docViewer doesn't process the
        /// press. MyOnMouseDown still runs because it was registered with handledEventsToo.
        /// </summary>
        void TDocumentViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ToolBar toolbar = Helper.FindVisualChild<ToolBar>(docViewer);
            ScrollContentPresenter scp = Helper.FindVisualChild<ScrollContentPresenter>(docViewer);
            Point posInDocViewer = e.GetPosition(docViewer);
            // Presses at Y values less than the toolbar height are treated as toolbar clicks and
            // pass through untouched.
            if (toolbar != null && (posInDocViewer.Y >= toolbar.ActualHeight))
            {
                var screen = InputHitTest(e.GetPosition(this));
                if ((screen is Rectangle || screen is System.Windows.Shapes.Path)
                && scp != null)
                {
                    if (scp.InputHitTest(e.GetPosition(this)) != null)
                        e.Handled = true;
                }
            }
        }

        void docViewer_HorizontalChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdatePaging();
        }

        /// <summary>
        /// Restores zoom and offsets only after a document swap that the Document setter armed
        /// through bSetZoom. On a real DocumentChanged event it subscribes
        /// TDocumentViewer_LayoutUpdated and calls itself with null arguments. The null check makes
        /// that second call do nothing, so the chain stops after one round.
        /// </summary>
        void docViewer_DocumentChanged(object sender, EventArgs e)
        {
            if (bSetZoom && sender != null && e != null)
            {
                // The work runs on a new thread that immediately Invokes back onto the UI
                // dispatcher. The subscription therefore happens in a dispatcher operation queued
                // after the current event rather than inside it. Start2 is given a label.
                new Thread(new System.Threading.ThreadStart(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        docViewer.GetScrollViewer().LayoutUpdated += TDocumentViewer_LayoutUpdated;
                        docViewer_DocumentChanged(null, null);
                    }));
                })).Start2("docViewer_DocumentChanged");
            }
        }
        /// <summary>
        /// Set by TDocumentViewer_LayoutUpdated when the restored offsets didn't match yet, so that
        /// a later layout pass sets Top/Left again.
        /// </summary>
        bool bSetPos = false;
        public bool IsImage_CanRotate
        {
            get
            {
                return _IsImage_CanRotate;
            }
        }
      
        /// <summary>
        /// Returns false unless the PDF view is the one showing; otherwise it forwards to the
        /// WebView2 viewer.
        /// </summary>
        public bool TakeWebScreenshot(bool currentControlClipOnly)
        {
            if (pdfViewer.Visibility != Visibility.Visible)
                return false;
            return pdfViewer.TakeWebScreenshot(currentControlClipOnly);
        }


        /// <summary>
        /// Routes an attached scan. PDF entries without a high-resolution bitmap go to the lazily
        /// created PDF viewer and hide docViewer. PDF entries with one are shown as an image using
        /// BitmapHighRes for both display and data bytes. Everything else goes through the byte
        /// overload with the caller's bIsImage. CurrentDocument is not assigned here.
        /// </summary>
        public void SetDocument(DraleRia.ScanDataAttached sda, bool bIsImage)
        {
            if (sda.Typ == "PDF" || sda.Typ == "ePDF")
            {
                if (sda.BitmapHighRes == null)
                {
                    EnsurePDFViewer();
                    pdfViewContainer.Visibility = Visibility.Visible;
                    pdfViewer.Visibility = Visibility.Visible;

                    docViewer.Visibility = Visibility.Collapsed;
                    // Typ is rewritten to "ePDF". cmdOpenInNewWindow_Click checks for exactly that
                    // value to send the content as PDF, since a PDF shown here leaves _XpsDocument
                    // null and falls into the image branch there.
                    sda.Typ = "ePDF";
                    _XpsDocument = null;
                    pdfViewer.Document = null;
                    pdfViewer.Document = sda;
                    return;
                }
                else
                {
                    SetDocument(sda.BitmapHighRes, sda.BitmapHighRes, true);
                    return;
                }
            }
            SetDocument(sda.ImageBytesDisplay, sda.ImageBytes, bIsImage);
        }

        public void EnsurePDFViewer()
        {
            if (pdfViewer == null)
            {
                pdfViewer = new WebView2Viewer();
                pdfViewer.Margin = new Thickness(0, 2, 0, 0);
                pdfViewContainer.Children.Add(pdfViewer);
            }
        }
        /// <summary>
        /// Loads raw bytes into docViewer. imageDataShow is what gets decoded for display;
        /// imageData is kept as the data bytes and, for XPS, is opened as the package. The PDF view
        /// is hidden and XPSBytes and _XpsDocument are reset first. Null imageData clears the
        /// display through Clear, which keeps the last offsets. Button states and paging are
        /// refreshed on every path.
        /// </summary>
        public void SetDocument(byte[] imageDataShow, byte[] imageData, bool isImage)
        {
            // Only image content can be rotated. XPS content leaves this false, which keeps the
            // rotate buttons disabled through UpdateBarcodeRotate.
            _IsImage_CanRotate = isImage;
            XPSBytes = null;
            _XpsDocument = null;
            pdfViewContainer.Visibility = Visibility.Collapsed;
            if (pdfViewer != null)
                pdfViewer.Visibility = Visibility.Collapsed;
            docViewer.Visibility = Visibility.Visible;


            // For images, ImageDataShow is decoded into BitmapImage and DisplayImage builds the
            // page from it. The unrotated bitmap stays in BitmapImage for later rotations and for
            // GetSelection.
            if (imageData != null)
            {
                if (isImage)
                {
                    this.ImageData = imageData;
                    this.ImageDataShow = imageDataShow;
                    BitmapImage = XPSHelper.GetBitmapImageFromByteArray(imageDataShow);
                    DisplayImage();

                }
                else
                {
                    this.ImageData = imageData;
                    this.ImageDataShow = imageDataShow;
                    // The XPS bytes are registered in PackageStore under this instance's URI so
                    // the XpsDocument can resolve its parts by pack URI.
                    string uri = "pack://" + _InternalGuid + ".xps";
                    Uri packageUri = new Uri(uri);

                    // PackageStore.AddPackage throws if the URI is already registered, so a
                    // package left over from the previous document is removed first.
                    if (PackageStore.GetPackage(packageUri) != null)
                        PackageStore.RemovePackage(packageUri);

                    // The stream is held in _ms so the package keeps its backing bytes reachable
                    // while the document is displayed.
                    _ms = new MemoryStream(imageData);

                    Package fp = Package.Open(_ms);
                    PackageStore.AddPackage(packageUri, fp);

                    XpsDocument doc = new XpsDocument(fp, CompressionOption.NotCompressed, uri);
                    doc.GetFixedDocumentSequence();
                    _XpsDocument = doc;

                    // Going through the Document setter rather than docViewer directly captures
                    // the current zoom and offsets and arms their restore for the new content.
                    this.Document = (doc.GetFixedDocumentSequence());
                }
            }
            else
            {
                // Clear saves the current offsets into the stores before dropping the document and
                // image bytes.
                Clear();
            }
            UpdateBarcodeRotate();
            UpdatePaging();
        }

        /// <summary>
        /// Angle used by DisplayImage when CurrentDocument is null. Values other than 0, 90, 180
        /// and 270 are drawn unrotated, per GetRotation.
        /// </summary>
        public int RotateOverride
        {
            get; set;
        }

        /// <summary>
        /// Renders BitmapImage as a single fixed page in a fresh in-memory XPS package and hands it
        /// to the Document setter. It scales the image into the MAX_WIDTH × MAX_HEIGHT box, applies
        /// the rotation from CurrentDocument (or RotateOverride), and re-decodes the pixels at a
        /// resolution matched to the screen DPI. It returns without doing anything when no bitmap
        /// has been decoded.
        /// </summary>
        public void DisplayImage()
        {
            if (BitmapImage == null)
                return;


            // The 96 defaults are overwritten by the desktop's DPI, read through a GDI+ Graphics
            // created for the null window handle.
            double dpiScaleX = 96; double dpiScaleY = 96;

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiScaleX = graphics.DpiX;
                dpiScaleY = graphics.DpiY;
            }

            // This package URI differs from the one used for raw XPS bytes, so both kinds of
            // content can be registered for one instance. Any previous registration is removed
            // with errors ignored, because AddPackage fails on an existing URI.
            Uri uriPackage = new Uri("pack://beleg_" + _InternalGuid + ".xps");
            XpsDocument generatedXps = null;
            {
                MemoryStream ms = new MemoryStream();
                _ms = ms;
                Package package = Package.Open(ms, System.IO.FileMode.Create);
                try { PackageStore.RemovePackage(uriPackage); }
                catch { }
                PackageStore.AddPackage(uriPackage, package);
                generatedXps = new XpsDocument(package, CompressionOption.NotCompressed, uriPackage.AbsoluteUri);
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(generatedXps);

                FixedDocument fixedDoc = new FixedDocument();
                fixedDoc.DocumentPaginator.PageSize = new Size(BitmapImage.Width, BitmapImage.Height);

                FixedPage page = new FixedPage();
                System.Windows.Controls.Image imageControl = new System.Windows.Controls.Image();

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();

                if (CurrentDocument != null)
                    bitmap.Rotation = GetRotation(CurrentDocument.Rotation);
                else
                    bitmap.Rotation = GetRotation(RotateOverride);
                double w = BitmapImage.Width;
                double h = BitmapImage.Height;
                w = BitmapImage.Width;
                h = BitmapImage.Height;
                double hi = TDocumentViewer.MAX_HEIGHT;
                double wi = TDocumentViewer.MAX_WIDTH;
                double f, fh, fw, nh, nw;

                // Scale factor f fits the image into the box while keeping its aspect ratio. For
                // example, a 1700 × 2200 image gives fh = 1140/2200 ≈ 0.518 and fw = 810/1700 ≈
                // 0.476, so f ≈ 0.476 and the page is 810 × about 1048.
                fh = hi / (h);
                fw = wi / (w);

                f = Math.Min(fh, fw);
                nh = f * h;
                nw = f * w;

                // Images smaller than the box in both directions keep their natural size instead
                // of being enlarged. For example, 600 × 800 stays 600 × 800.
                if (h < hi && w < wi)
                {
                    nh = h;
                    nw = w;
                }

                // Width and Height are in device-independent units, so multiplying by the image
                // DPI and dividing by the screen DPI sets the decoded pixel count. For example, a
                // 2480-pixel-wide scan at 300 dpi is 793.6 units wide and fits unscaled; on a
                // 96-dpi screen that decodes at 793.6 × 300 / 96 = 2480 pixels, and on a 120-dpi
                // screen at 1984.
                bitmap.DecodePixelWidth = (int)((nw * BitmapImage.DpiX) / dpiScaleX);
                bitmap.DecodePixelHeight = (int)((nh * BitmapImage.DpiY) / dpiScaleY);

                // nw and nh were measured on the unrotated image, so a quarter turn swaps the
                // page's width and height to fit the turned bitmap.
                if (bitmap.Rotation == Rotation.Rotate90 || bitmap.Rotation == Rotation.Rotate270)
                {
                    page.Width = nh;
                    page.Height = nw;
                }
                else
                {
                    page.Width = nw;
                    page.Height = nh;
                }

                // The second decode reuses the stream behind BitmapImage, so it is rewound first;
                // otherwise it would start reading at the position the first decode left behind.
                BitmapImage.StreamSource.Seek(0, System.IO.SeekOrigin.Begin);
                bitmap.StreamSource = BitmapImage.StreamSource;
                bitmap.EndInit();

                imageControl.Source = bitmap;

                imageControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                imageControl.VerticalAlignment = VerticalAlignment.Center;

                page.Children.Add(imageControl);

                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);
                // DefaultPrintTicket travels with the generated page, so its settings apply when
                // this XPS is printed.
                writer.Write(fixedDoc, DefaultPrintTicket);

                // The fixed document sequence is taken before the package is closed, and the
                // Document setter then arms the zoom/offset restore as for any new content.
                Document = generatedXps.GetFixedDocumentSequence();
                generatedXps.Close();
            }

        }

        /// <summary>
        /// Maps degrees to the WPF Rotation enum. Only exact multiples 0, 90, 180 and 270 rotate;
        /// anything else, such as 45 or 360, falls back to Rotate0.
        /// </summary>
        private Rotation GetRotation(int rotation)
        {
            if (rotation == 0)
                return Rotation.Rotate0;
            else if (rotation == 90)
                return Rotation.Rotate90;
            else if (rotation == 180)
                return Rotation.Rotate180;
            else if (rotation == 270)
                return Rotation.Rotate270;
            else
                return Rotation.Rotate0;
        }

        public void FitToMaxPagesAcross(int i)
        {
            docViewer.FitToMaxPagesAcross(i);
        }

        /// <summary>
        /// Resets every remembered offset to 0 as well as scrolling, so a later document swap or
        /// layout pass doesn't jump back to an old position. The scroll viewer can be null before
        /// the template is applied, in which case only the stored values change.
        /// </summary>
        public void ScrollToTop()
        {
            _tTop = 0;
            _tLeft = 0;
            _TopOffsetStore = 0;
            _LeftOffsetStore = 0;
            var sv = docViewer.GetScrollViewer();
            if (sv != null)
                sv.ScrollToTop();
        }

        /// <summary>
        /// Converts the selection from page units to bitmap units by the ratio of bitmap size to
        /// viewer page size. For example, a 1600-wide bitmap on an 800-wide page gives xScale = 2,
        /// so X = 100 becomes 200. Selection.Value throws InvalidOperationException when no
        /// selection was drawn, and BitmapImage must be set.
        /// </summary>
        public Rect GetSelection()
        {
            double xScale = BitmapImage.Width / docViewer.PageWidth;
            double yScale = BitmapImage.Height / docViewer.PageHeight;
            return new Rect(Selection.Value.X * xScale, Selection.Value.Y * yScale,
                Selection.Value.Width * xScale, Selection.Value.Height * yScale);
        }

        /// <summary>
        /// Two-phase restore after a document swap. The first pass (bSetZoom) reapplies a
        /// non-default pages-across value and the saved zoom. If the offsets already match, it
        /// stops listening; otherwise it sets bSetPos. The next pass then writes _tTop/_tLeft and
        /// unsubscribes. Both phases end by refreshing the zoom label and paging.
        /// </summary>
        void TDocumentViewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (bSetZoom)
            {
                // Only values other than 1 are pushed back, so after the two-pages button the next
                // document opens two across, while 1 leaves the viewer's own layout alone.
                if (_maxPagesAcross != 1)
                {
                    docViewer.MaxPagesAcross = _maxPagesAcross;
                }
                Zoom = _tZoom;
                // Top and Left are reassigned even when equal, which also updates the offset
                // stores. Their setters ignore 0, so an unscrolled target of 0 needs no extra
                // pass.
                if (Top == _tTop && Left == _tLeft)
                {
                    Top = _tTop;
                    Left = _tLeft;
                    docViewer.GetScrollViewer().LayoutUpdated -= TDocumentViewer_LayoutUpdated;
                }
                else
                {
                    // The new content isn't laid out far enough for the offsets yet, so the
                    // position is applied on the following LayoutUpdated.
                    bSetPos = true;
                }
                bSetZoom = false;
            }
            else if (bSetPos)
            {
                // The handler detaches itself before writing the offsets, because the scrolling it
                // causes raises further layout passes.
                docViewer.GetScrollViewer().LayoutUpdated -= TDocumentViewer_LayoutUpdated;
                Top = _tTop;
                Left = _tLeft;
                // The _bSizeInit flags start true and are also raised by the first nonzero
                // Top/Left assignment. On that first restore they are cleared and bSetPos stays
                // true; on later restores bSetPos is cleared.
                if (_bSizeInitTop || _bSizeInitLeft)
                {
                    _bSizeInitLeft = false;
                    _bSizeInitTop = false;
                }
                else
                {
                    bSetPos = false;
                }
            }
            DisplayZoom();
            UpdatePaging();
        }

        /// <summary>
        /// Timer tick and direct refresh share this method. Stopping the timer makes each
        /// DisplayZoom produce a single refresh. txtZoom exists only after CheckToolbar has added
        /// it.
        /// </summary>
        void DisplayZoomImpl(object sender, EventArgs e)
        {
            dtZoom.Stop();
            if (_LastDisplayedZoom != Zoom && this.txtZoom != null)
            {
                // The zoom is rounded to one decimal and formatted in the current culture. For
                // example, 87.456 becomes 87.5 followed by a percent sign.
                txtZoom.Text = Math.Round(Zoom, 1) + "%";
                _LastDisplayedZoom = Zoom;
            }
        }

        /// <summary>
        /// Restarting the timer postpones the label update until 300 ms after the latest request.
        /// </summary>
        void DisplayZoom()
        {
            dtZoom.Stop();
            dtZoom.Start();
        }

        /// <summary>
        /// Toolbar zoom changes raise no event here, so any pointer movement over the control
        /// schedules a label refresh.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DisplayZoom();
        }

        void docViewer_PageViewsChanged(object sender, System.EventArgs e)
        {
            UpdatePaging();
        }


        /// <summary>
        /// A new VisualHost is created on every Loaded, so a control that is unloaded and loaded
        /// again starts with no drawn selection rectangles.
        /// </summary>
        void TDocumentViewer_Loaded(object sender, RoutedEventArgs e)
        {
            docViewer._VisualHost = new VisualHost();
        }
        /// <summary>
        /// Reads and writes docViewer's document. Before replacing it, the setter captures the
        /// current zoom and, if a document is showing, the scroll offsets as restore targets, then
        /// arms bSetZoom for docViewer_DocumentChanged and TDocumentViewer_LayoutUpdated.
        /// </summary>
        public IDocumentPaginatorSource Document
        {
            get
            {
                return docViewer.Document;
            }
            set
            {
                // The zoom target is captured unconditionally, so even the first document is
                // opened at whatever zoom the viewer currently has.
                this._tZoom = Zoom;
                if (docViewer != null && docViewer.Document != null)
                    this._tLeft = Left;
                if (docViewer != null && docViewer.Document != null)
                    this._tTop = Top;
                    // Despite the indentation, this line and the next run on every assignment;
                    // only the two offset captures above depend on an existing document.
                    docViewer.IgnoreZoom = false;
                    bSetZoom = true;
                if (docViewer != null)
                    docViewer.Document = value;
                UpdateBarcodeRotate();
                UpdatePaging();
            }
        }

        bool _IsUserDrawing;
        bool _AllowSelection;
        bool bSetZoom = false;
        /// <summary>
        /// Debounce timer for the zoom label; see the constructor and DisplayZoom.
        /// </summary>
        DispatcherTimer dtZoom;
        /// <summary>
        /// Restore targets for zoom and scroll offsets, written by the Document setter, Clear,
        /// ScrollToTop and the first Top/Left assignment, and read by
        /// TDocumentViewer_LayoutUpdated.
        /// </summary>
        double _tZoom;
        double _tLeft;
        double _tTop;
        /// <summary>
        /// True only while the content was loaded as an image through the byte overload of
        /// SetDocument. It gates RotateImpl and the rotate button states.
        /// </summary>
        bool _IsImage_CanRotate;

        /// <summary>
        /// Created on demand by EnsurePDFViewer. It stays null until the first PDF is shown, so
        /// members that touch it directly need that call to have happened.
        /// </summary>
        WebView2Viewer pdfViewer;
        /// <summary>
        /// Backing stream of the most recently registered package, from either the XPS branch or
        /// DisplayImage.
        /// </summary>
        MemoryStream _ms;
        /// <summary>
        /// Bounding box, in device-independent units, into which DisplayImage scales images.
        /// </summary>
        const int MAX_HEIGHT = 1140;
        const int MAX_WIDTH = 810;
        public Nullable<KeyValuePair<XpsDocument, Uri>> KVP;
        #region LeftTop

        private Point _StartPoint = new Point();

        /// <summary>
        /// Vertical offset at the last mouse move, restored at the next mouse press.
        /// </summary>
        private double _tempVerticalOffset = 0;

        /// <summary>
        /// Set by SetSource. It is ANDed with _IsImage_CanRotate and a loaded bitmap to enable the
        /// rotate and barcode buttons.
        /// </summary>
        bool _canRotate;

        /// <summary>
        /// Makes CheckToolbar's patching of the template's toolbar happen only once.
        /// </summary>
        bool ToolBarSet = false;






        Button cmdRecognizeBarcode;

        TextBox txtZoom;
        Button cmdRotate;
        Button cmdRotate90Left;
        Button cmdRotate90Right;

        Button cmdNextPage;
        TextBox txtPage;
        Button cmdPreviousPage;
        Button cmdFirstPage;
        Button cmdLastPage;

        Button cmdPrintDefault;

        Button cmdActualSizeButton;

        Button cmdPageWidthButton;

        Button cmdTwoPagesButton;
        Button cmdWholePageButton;
        Button cmdZoomInButton;
        Button cmdZoomOutButton;
        TextBox txtFindTextBox;
        Button cmdFindPreviousButton, cmdFindNextButton;
        /// <summary>
        /// Created once by CheckToolbar after the find text box has been found, with the find box
        /// and its two buttons registered.
        /// </summary>
        QUAVABEXFocusManager focusManager;


        Button cmdOpenInNewWindow;

        /// <summary>
        /// While true, both print paths and the print command are blocked and the print button is
        /// disabled.
        /// </summary>
        bool _isBlinking;

        /// <summary>
        /// Patches the DocumentViewer's own toolbar once it exists in the visual tree. It hooks the
        /// built-in zoom buttons by name, adds paging, zoom-text, rotate, print and new-window
        /// items taken from resources, and hides the options menu. The named template buttons must
        /// exist, because their results are dereferenced without checks. Items whose resource is
        /// missing are skipped.
        /// </summary>
        private void CheckToolbar()
        {
            if (!ToolBarSet)
            {
                // Until the template has produced a ToolBar this does nothing and leaves
                // ToolBarSet false, so a later size change tries again.
                if (this.FindVisualChildren<ToolBar>().Any())
                {
                    var toolBar = this.FindVisualChildren<ToolBar>().FirstOrDefault();


                    // Two-pages and whole-page clicks only record _maxPagesAcross;
                    // TDocumentViewer_LayoutUpdated and the new-window handoff read it later.
                    var twpbutton = (toolBar.FindName("TwoPagesButton") as Button);
                    var wpBtn = (toolBar.FindName("WholePageButton") as Button);
                    twpbutton.Click += cmdTwoPagesButton_Click;
                    wpBtn.Click += cmdWholePageButton_Click;


                    //Find toolbar controls
                    cmdActualSizeButton = toolBar.FindName("ActualSizeButton") as Button;
                    cmdPageWidthButton = toolBar.FindName("PageWidthButton") as Button;

                    cmdTwoPagesButton = toolBar.FindName("TwoPagesButton") as Button;
                    cmdWholePageButton = toolBar.FindName("WholePageButton") as Button;

                    cmdZoomInButton = toolBar.FindName("ZoomInButton") as Button;
                    cmdZoomOutButton = toolBar.FindName("ZoomOutButton") as Button;

                    // The find controls are searched in the whole control's visual tree rather
                    // than in the toolbar, and each may come back null.
                    txtFindTextBox = (from n in this.FindVisualChildren<TextBox>()
                                      where n.Name == "FindTextBox"
                                      select n).FirstOrDefault();
                    cmdFindPreviousButton = (from n in this.FindVisualChildren<Button>()
                                             where n.Name == "FindPreviousButton"
                                             select n).FirstOrDefault();
                    cmdFindNextButton = (from n in this.FindVisualChildren<Button>()
                                         where n.Name == "FindNextButton"
                                         select n).FirstOrDefault();

                    //Keep them out of tab navigation
                    cmdActualSizeButton.Focusable = false;
                    cmdPageWidthButton.Focusable = false;
                    cmdTwoPagesButton.Focusable = false;
                    cmdWholePageButton.Focusable = false;
                    cmdZoomInButton.Focusable = false;
                    cmdZoomOutButton.Focusable = false;

                    //Attact handlers
                    cmdActualSizeButton.Click += cmdZoom_Click;
                    cmdPageWidthButton.Click += cmdZoom_Click;
                    cmdTwoPagesButton.Click += cmdZoom_Click;
                    cmdWholePageButton.Click += cmdZoom_Click;
                    cmdZoomInButton.Click += cmdZoom_Click;
                    cmdZoomOutButton.Click += cmdZoom_Click;

                    //Create our own toolbar items

                    cmdFirstPage = TryFindResource("cmdFirst") as Button;
                    if (cmdFirstPage != null)
                    {
                        cmdFirstPage.Click += cmdFirstPage_Click;
                        cmdFirstPage.ToolTip = GetTooltip("Zur ersten Seite blättern");
                        toolBar.Items.Add(cmdFirstPage);
                    }
                    cmdPreviousPage = TryFindResource("cmdPrev") as Button;
                    if (cmdFirstPage != null)
                    {
                        cmdPreviousPage.Click += cmdPreviousPage_Click;
                        cmdPreviousPage.ToolTip = GetTooltip("Zur vorigen Seite blättern");
                        toolBar.Items.Add(cmdPreviousPage);
                    }
                    // txtZoom goes two positions after ZoomInButton. For example, with
                    // ZoomInButton at index 5 it is inserted at index 7.
                    txtZoom = TryFindResource("txtZoom") as TextBox;
                    if (txtZoom != null)
                    {

                        txtZoom.KeyDown += txtZoom_KeyDown;
                        txtZoom.LostFocus += txtZoom_LostFocus;
                        txtZoom.GotFocus += txtZoom_GotFocus;
                        toolBar.Items.Insert(toolBar.Items.IndexOf(toolBar.FindName("ZoomInButton")) + 2, txtZoom);
                    }
                    txtPage = TryFindResource("txtPage") as TextBox;
                    if (txtPage != null)
                    {
                        txtPage.PreviewKeyDown += cmdNextPage_PreviewKeyDown;
                        txtPage.GotFocus += txtPage_GotFocus;
                        txtPage.KeyDown += txtPage_KeyDown;
                        toolBar.Items.Add(txtPage);
                    }
                    cmdNextPage = TryFindResource("cmdNext") as Button;
                    if (cmdNextPage != null)
                    {
                        cmdNextPage.Click += cmdNextPage_Click;
                        cmdNextPage.ToolTip = GetTooltip("Zur nächsten Seite blättern");
                        toolBar.Items.Add(cmdNextPage);
                    }


                    cmdLastPage = TryFindResource("cmdLast") as Button;
                    if (cmdLastPage != null)
                    {
                        cmdLastPage.Click += cmdLastPage_Click;
                        cmdLastPage.ToolTip = GetTooltip("Zur letzten Seite blättern");
                        toolBar.Items.Add(cmdLastPage);
                    }



                    // Only Art "2" gets the rotate buttons. PART_FindToolBarHost is expected in
                    // the template, because its visibility is set without a null check.
                    if (Art == "2")
                    {
                        cmdRotate = TryFindResource("cmdRotate") as Button;
                        if (cmdRotate != null)
                        {
                            cmdRotate.Click += cmdRotate_Click;
                            cmdRotate.ToolTip = GetTooltip("Bild um 180° drehen");
                            toolBar.Items.Add(cmdRotate);
                        }

                        cmdRotate90Right = TryFindResource("cmdRotate90Right") as Button;
                        if (cmdRotate90Right != null)
                        {
                            cmdRotate90Right.Click += cmdRotate90Right_Click;
                            cmdRotate90Right.ToolTip = GetTooltip("Bild um 90° im Uhrzeigersinn drehen");
                            toolBar.Items.Add(cmdRotate90Right);
                        }

                        cmdRotate90Left = TryFindResource("cmdRotate90Left") as Button;
                        if (cmdRotate90Left != null)
                        {
                            cmdRotate90Left.Click += cmdRotate90Left_Click;
                            cmdRotate90Left.ToolTip = GetTooltip("Bild um 90° gegen den Uhrzeigersinn drehen");
                            toolBar.Items.Add(cmdRotate90Left);
                        }
                        var sch = (from n in this.FindVisualChildren<ContentControl>()
                                   where n.Name == "PART_FindToolBarHost"
                                   select n).FirstOrDefault();
                        sch.Visibility = System.Windows.Visibility.Collapsed;

                    }

                    // The print button is built once, with a 22 × 22 image inside a 24 × 24
                    // button, and the missing resource is not checked for.
                    if (cmdPrintDefault == null)
                    {
                        cmdPrintDefault = TryFindResource("cmdPrintDefault") as Button;

                        cmdPrintDefault.Click += cmdPrintDefault_Click;
                        cmdPrintDefault.ToolTip = GetTooltip("Auf Standarddrucker ausdrucken");

                        Image imgButton = new Image();
                        imgButton.Width = 22;
                        imgButton.Height = 22;

                        BitmapImage bmpImg = new BitmapImage();
                        bmpImg.BeginInit();
                        bmpImg.UriSource = new Uri("pack://application:,,,/Images/DefaultPrinter.png");
                        bmpImg.EndInit();

                        imgButton.Source = bmpImg;
                        cmdPrintDefault.Content = imgButton;
                        cmdPrintDefault.Padding = new Thickness(2, 2, 0, 0);
                        cmdPrintDefault.Height = 24;
                        cmdPrintDefault.Width = 24;
                    }
                    // Inserted at index 0 after all other additions, so the print button ends up
                    // first in the toolbar.
                    toolBar.Items.Insert(0, cmdPrintDefault);

                    //Find form parent window is none
                    if (this.FindVisualParent<TDocumentViewerWindow>() == null)
                    {
                        Image imgButtonClip = new Image();
                        imgButtonClip.Width = 17;
                        imgButtonClip.Height = 17;

                        BitmapImage bmpImg2 = new BitmapImage();
                        bmpImg2.BeginInit();
                        bmpImg2.UriSource = new Uri("pack://application:,,,/Images/AppWindow.png");
                        bmpImg2.EndInit();

                        imgButtonClip.Source = bmpImg2;
                        cmdOpenInNewWindow = TryFindResource("cmdOpenInNewWindow") as Button;
                        if (cmdOpenInNewWindow != null)
                        {
                            cmdOpenInNewWindow.Content = imgButtonClip;
                            cmdOpenInNewWindow.ToolTip = GetTooltip("Aktuelles Bild/Dokument in neuem Fenster öffnen ...");
                            cmdOpenInNewWindow.Click += new RoutedEventHandler(cmdOpenInNewWindow_Click);

                            toolBar.Items.Add(cmdOpenInNewWindow);

                        }
                    }


                    var menu = (from n in this.FindVisualChildren<Menu>()
                                where n.Name == "OptionsMenu"
                                select n).FirstOrDefault();

                    if (menu != null)
                        menu.Visibility = System.Windows.Visibility.Collapsed;

                    ToolBarSet = true;

                    UpdateBarcodeRotate();
                    UpdatePaging();
                }
            }


            // Runs on every call, outside the one-time block, so the focus manager is created on
            // the first call where the find text box has been found.
            if (focusManager == null)
            {

                if (txtFindTextBox != null)
                {
                    focusManager = QUAVABEXFocusManager.CreateManager(false);
                    focusManager.MainWindow = this.FindVisualParent<Window>();
                    focusManager.Add(txtFindTextBox);
                    focusManager.Add(cmdFindPreviousButton);
                    focusManager.Add(cmdFindNextButton);

                }
            }

        }

        /// <summary>
        /// Return leaves the page box by moving focus on. The navigation itself already happened in
        /// cmdNextPage_PreviewKeyDown, which lets Return through unhandled.
        /// </summary>
        void txtPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtPage.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        void txtPage_GotFocus(object sender, RoutedEventArgs e)
        {
            txtPage.SelectAll();
        }

        void txtZoom_GotFocus(object sender, RoutedEventArgs e)
        {
            txtZoom.SelectAll();
        }

        void txtZoom_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtZoom.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// Parses the typed zoom after stripping everything except digits, '.' and ','. For
        /// example, "125 %" becomes 125. The parse uses the current culture, so "87,5" is 87.5
        /// where the comma is the decimal separator and 875 where it groups thousands. When parsing
        /// fails, TryParse writes 0 into zoom and that value is assigned.
        /// </summary>
        void txtZoom_LostFocus(object sender, RoutedEventArgs e)
        {
            string zoomAsText = txtZoom.Text;
            double zoom = 100;
            double.TryParse(string.Join("", (from n in zoomAsText.ToCharArray()
                                             where Char.IsNumber(n) || n == '.' || n == ','
                                             select n)), out zoom);
            Zoom = zoom;
            DisplayZoom();
        }

        void cmdZoom_Click(object sender, EventArgs e)
        {
            DisplayZoom();
        }

        /// <summary>
        /// Flags the viewer as busy, disables the print button, and starts the resource storyboards
        /// on the TextBlocks named txtNextBlink and txtLastBlink inside the next and last page
        /// buttons, animating their Opacity. FindResource throws if a storyboard resource is
        /// missing.
        /// </summary>
        public void StartBlinking()
        {
            _isBlinking = true;
            if (cmdPrintDefault != null)
                cmdPrintDefault.IsEnabled = false;

            if (cmdNextPage != null)
            {
                Storyboard stb = this.FindResource("storyboardBlinkingNext") as Storyboard;

                var tbl = (from n in cmdNextPage.FindAllVisualChildren()
                           where n is TextBlock
                           && (n as TextBlock).Name == "txtNextBlink"
                           select n).FirstOrDefault() as TextBlock;


                Storyboard.SetTarget(stb, tbl);
                Storyboard.SetTargetProperty(stb, new PropertyPath("Opacity"));

                stb.Begin();
            }

            if (cmdLastPage != null)
            {
                Storyboard stb = this.FindResource("storyboardBlinkingLast") as Storyboard;

                var tbl = (from n in cmdLastPage.FindAllVisualChildren()
                           where n is TextBlock
                           && (n as TextBlock).Name == "txtLastBlink"
                           select n).FirstOrDefault() as TextBlock;


                Storyboard.SetTarget(stb, tbl);
                Storyboard.SetTargetProperty(stb, new PropertyPath("Opacity"));

                stb.Begin();
            }
        }

        /// <summary>
        /// The print command is unavailable while blinking. Marking the event handled keeps outer
        /// command bindings from overriding that decision.
        /// </summary>
        private void CommandBinding_CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = !_isBlinking;
        }

        /// <summary>
        /// Clears the busy flag, re-enables printing, and stops the same two storyboards that
        /// StartBlinking began.
        /// </summary>
        public void StopBlinking()
        {

            _isBlinking = false;
            if (cmdPrintDefault != null)
                cmdPrintDefault.IsEnabled = true;

            if (cmdNextPage != null)
            {
                Storyboard stb = this.FindResource("storyboardBlinkingNext") as Storyboard;

                stb.Stop();
            }

            if (cmdLastPage != null)
            {
                Storyboard stb = this.FindResource("storyboardBlinkingLast") as Storyboard;

                stb.Stop();
            }
        }

        /// <summary>
        /// Keeps the page box numeric by letting through only digit keys from both the main row and
        /// the numeric pad plus Left, Right, Back, Delete and Tab. Return jumps to the typed page
        /// and is left unhandled, so txtPage_KeyDown still moves focus. Every other key, letters
        /// included, is swallowed.
        /// </summary>
        void cmdNextPage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int ky = KeyInterop.VirtualKeyFromKey(e.Key);

            if (e.Key == Key.NumPad0 ||
                e.Key == Key.NumPad1 ||
                e.Key == Key.NumPad2 ||
                e.Key == Key.NumPad3 ||
                e.Key == Key.NumPad4 ||
                e.Key == Key.NumPad5 ||
                e.Key == Key.NumPad6 ||
                e.Key == Key.NumPad7 ||
                e.Key == Key.NumPad8 ||
                e.Key == Key.NumPad9 ||
                e.Key == Key.D0 ||
                e.Key == Key.D1 ||
                e.Key == Key.D2 ||
                e.Key == Key.D3 ||
                e.Key == Key.D4 ||
                e.Key == Key.D5 ||
                e.Key == Key.D6 ||
                e.Key == Key.D7 ||
                e.Key == Key.D8 ||
                e.Key == Key.D9 ||
                e.Key == Key.Left ||
                e.Key == Key.Right ||
                e.Key == Key.Back ||
                e.Key == Key.Delete ||
                e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key == Key.Return || e.Key == Key.Return)
            {

                GoToPage();
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Text that doesn't parse as an integer, such as an empty box, leaves the view where it
        /// is.
        /// </summary>
        private void GoToPage()
        {
            int pageno = 1;
            if (int.TryParse(this.txtPage.Text, out pageno))
            {
                docViewer.GoToPage(pageno);
            }
        }

        /// <summary>
        /// Wraps the text in the application's TToolTip type.
        /// </summary>
        ToolTip GetTooltip(string sContent)
        {
            return new TToolTip() { Content = sContent };
        }

        void cmdPrintDefault_Click(object sender, RoutedEventArgs e)
        {
            if (_isBlinking)
                return;

            PrintOnDefaultPrinter();
        }

        /// <summary>
        /// Prints the current Document to the printer named by GetDefaultPrinterName. It shows a
        /// message and stops when no name is set or nothing is displayed. Every exception from
        /// lookup or printing, including the explicit "printer not found" one, ends in a single
        /// error message box instead of propagating.
        /// </summary>
        public void PrintOnDefaultPrinter()
        {
            if (_isBlinking)
                return;

            try
            {
                string defaultPrinterName = this.GetDefaultPrinterName();
                if (string.IsNullOrEmpty(defaultPrinterName))
                {

                    TMessageBox.Show("Sie haben keinen Standarddrucker gewählt. Dies können Sie links oben im Menüpunkt \"Parameter\" erledigen!", MessageBoxImage.Stop);
                    return;
                }

                if (Document == null)
                {
                    TMessageBox.Show("Die Vorschau ist leer - Sie können momentan nichts ausdrucken!", MessageBoxImage.Stop);
                    return;
                }

                PrintQueue pq = null;

                // A name containing a backslash is treated as server plus queue. For example,
                // \\srv\Laser queries print server \\srv and compares each queue's FullName
                // case-insensitively.
                if (defaultPrinterName.Contains("\\"))
                {
                    PrintServer ps = new PrintServer(defaultPrinterName.Substring(0, defaultPrinterName.LastIndexOf('\\')));
                    var pQueues = ps.GetPrintQueues();
                    foreach (var q in pQueues)
                    {
                        if (string.Compare(q.FullName, defaultPrinterName, true) == 0)
                        {
                            pq = q;
                        }
                    }
                }
                // When the remote lookup found nothing, or the name had no backslash, the local
                // print server's queues are searched the same way. With several matches the last
                // one wins.
                if (pq == null)
                {
                    PrintServer ps2 = new PrintServer();
                    PrintQueueCollection pQueues2 = ps2.GetPrintQueues();
                    foreach (var q in pQueues2)
                    {
                        if (string.Compare(q.FullName, defaultPrinterName, true) == 0)
                        {
                            pq = q;
                        }
                    }
                }

                if (pq != null)
                {
                    // The queue's current ticket is set to one copy before printing.
                    pq.CurrentJobSettings.CurrentPrintTicket.CopyCount = 1;
                    PrintQueue.CreateXpsDocumentWriter(pq);
                }
                else
                {
                    throw new Exception("Überprüfen Sie ob der gewählte Drucker korrekt und eingeschaltet ist!\r\n");
                }


                // Optional callback, given the owning window, that runs before the print job is
                // submitted.
                if (ShowWirdGedruckt != null)
                    ShowWirdGedruckt(this.FindVisualParent<Window>());



                // All pages are printed with a fresh PrintTicket and JobName through
                // TDocumentViewerControl.DoPrint.
                TDocumentViewerControl.DoPrint(new PrintTicket(), new PageRange(), pq, PageRangeSelection.AllPages, Document.DocumentPaginator, JobName);

            }
            catch (Exception ex)
            {
                TMessageBox.Show("Fehler beim Drucken: \r\n" + ex.Message);
            }
        }

        /// <summary>
        /// True when an XPS document is loaded or image bytes are held.
        /// </summary>
        public bool IsDisplayingDocument()
        {
            return _XpsDocument != null || ImageData != null;
        }

        /// <summary>
        /// Shared by every viewer instance. The window list holds viewer windows registered by
        /// AddSubWindow, with closed ones nulled. The process list holds every process started by
        /// cmdOpenInNewWindow_Click.
        /// </summary>
        static List<Window> _lstDokViewerWindows = new List<Window>();
        static List<Process> _lstDokViewerProcesses = new List<Process>();

        /// <summary>
        /// Hands the displayed content to a new instance of the main executable. It fills a
        /// DocumentShare (Mode 1 for images and PDFs, Mode 2 for XPS), saves it through
        /// DocumentShareMgr, and starts the executable with /doc and the saved file name in quotes.
        /// Nothing happens when IsDisplayingDocument is false.
        /// </summary>
        void cmdOpenInNewWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDisplayingDocument())
                return;

            DocumentShare d = new DocumentShare();
            TDocumentViewerWindow w = new TDocumentViewerWindow();

            d.JobName = this.JobName;
            if (CurrentDocument != null)
                d.Rotation = CurrentDocument.Rotation;
            d.Zoom = docViewer.Zoom;

            // Any content without an XPS document counts as an image here, which includes PDFs
            // shown in the web view, hence the "ePDF" check below.
            if (_XpsDocument == null)
            {
                //Image
                d.Mode = 1;
                if (CurrentDocument == null)
                {
                    d.Data1 = ImageDataShow;
                    d.Data2 = ImageData;
                }
                else
                {
                    // A PDF is sent as its ImageBytes flagged with IsPDF; other attached scans
                    // send the high-resolution bitmap as display data and ImageBytes as the data
                    // bytes.
                    if (CurrentDocument.Typ == "ePDF")
                    {
                        d.IsPDF = true;
                        d.Data1 = CurrentDocument.ImageBytes;
                    }
                    else
                    {
                        d.Data1 = CurrentDocument.BitmapHighRes;
                        d.Data2 = CurrentDocument.ImageBytes;
                    }
                }
            }
            else
            {
                //XPS
                d.Mode = 2;
                // XPSBytes is preferred when set; otherwise the bytes the XPS was opened from are
                // sent. The scroll metrics and pages-across value go with them.
                if (XPSBytes != null)
                    d.Data1 = XPSBytes;
                else
                    d.Data1 = ImageData;

                var sv = docViewer.GetScrollViewer();
                d.HorizontalOffset = sv.HorizontalOffset;
                d.VerticalOffset = sv.VerticalOffset;
                d.ScrollableHeight = sv.ScrollableHeight;
                d.ScrollableWidth = sv.ScrollableWidth;
                d.ActualHeight = sv.ActualHeight;
                d.ActualWidth = sv.ActualWidth;
                d.MaxPagesAcross = _maxPagesAcross;
            }





            // Save returns the file name that the child process receives on its command line.
            string fullFilename = DocumentShareMgr.Save(d);

            Process p = new Process();
            p.StartInfo = new ProcessStartInfo();

            // The executable is looked up next to the entry assembly. Starting the process tracks
            // it in the static list that IsSubWindowOpen and CloseSubWindows use.
            string myExe = GetAssemblyPath() + "\\" + DAL.DALFixwerte.MAIN_EXE;

            p.StartInfo.FileName = myExe;
            p.StartInfo.Arguments = "/doc \"" + fullFilename + "\"";
            p.EnableRaisingEvents = true;
            _lstDokViewerProcesses.Add(p);
            p.Start();
        }

        /// <summary>
        /// Directory containing the entry assembly's file.
        /// </summary>
        public static string GetAssemblyPath()
        {

            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// Raised by RotateImpl with CurrentDocument as sender after the new angle has been stored.
        /// </summary>
        public event EventHandler OnRotateDone;

        void cmdRotate_Click(object sender, RoutedEventArgs e)
        {
            RotateImpl(180);
        }

        void cmdRotate90Right_Click(object sender, RoutedEventArgs e)
        {
            RotateImpl(90);
        }

        void cmdRotate90Left_Click(object sender, RoutedEventArgs e)
        {
            // A quarter turn to the left is added as 270, since angles accumulate clockwise modulo
            // 360.
            RotateImpl(270);
        }

        /// <summary>
        /// Rotation applies only to images. The angle builds up in CurrentDocument.Rotation modulo
        /// 360; for example 270 + 180 gives 90. OnRotateDone fires before the redraw so listeners
        /// can save the new angle. Without CurrentDocument there is no angle to build up, and
        /// nothing is rotated.
        /// </summary>
        internal void RotateImpl(int angle)
        {
            if (!_IsImage_CanRotate)
                return;
            if (ImageDataShow == null || BitmapImage == null || CurrentDocument == null)
                return;

            CurrentDocument.Rotation = (CurrentDocument.Rotation + angle) % 360;

            if (OnRotateDone != null)
                OnRotateDone(CurrentDocument, new EventArgs());

            DisplayImage();
        }

        /// <summary>
        /// Only the choice is recorded; the viewer's own button handles the layout, and
        /// TDocumentViewer_LayoutUpdated reapplies 2 after the next document swap.
        /// </summary>
        void cmdTwoPagesButton_Click(object sender, RoutedEventArgs e)
        {
            _maxPagesAcross = 2;
        }

        void cmdWholePageButton_Click(object sender, RoutedEventArgs e)
        {
            _maxPagesAcross = 1;
        }

        /// <summary>
        /// Pages-across choice from the toolbar or SetMaxPagesAcross. Only values other than 1 are
        /// pushed back to the viewer.
        /// </summary>
        int _maxPagesAcross = 1;

        /// <summary>
        /// -1 in the offset stores means no offset has been assigned yet. The first nonzero
        /// Top/Left assignment also copies its value into _tLeft/_tTop and raises the matching init
        /// flag.
        /// </summary>
        bool _bSizeInitLeft = true;
        double _LeftOffsetStore = -1;
        bool _bSizeInitTop = true;
        double _TopOffsetStore = -1;

        void cmdRecognizeBarcode_Click(object sender, RoutedEventArgs e)
        {
            if (RecognizeBarcodeClicked != null)
                RecognizeBarcodeClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each paging button refreshes the page box and button states right away; UpdatePaging
        /// also schedules a later pass.
        /// </summary>
        void cmdPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            docViewer.PreviousPage();
            UpdatePaging();
        }
        void cmdNextPage_Click(object sender, RoutedEventArgs e)
        {
            docViewer.NextPage();
            UpdatePaging();
        }

        void cmdFirstPage_Click(object sender, RoutedEventArgs e)
        {
            docViewer.FirstPage();
            UpdatePaging();
        }
        void cmdLastPage_Click(object sender, RoutedEventArgs e)
        {

            docViewer.LastPage();
            UpdatePaging();
        }

        /// <summary>
        /// Page number estimated by UpdatePagingImpl from the scroll position.
        /// </summary>
        public int CurrentPageNumber { get; set; }


        DispatcherTimer dtPaging;
        /// <summary>
        /// Computes the page state immediately, then restarts a one-second background-priority
        /// timer so a second pass runs once layout has settled. UpdatePagingHandler doesn't stop
        /// the timer, so after the first call the state is also recomputed every second.
        /// </summary>
        private void UpdatePaging()
        {
            UpdatePagingImpl();

            if (dtPaging == null)
            {
                dtPaging = new DispatcherTimer(new TimeSpan(0, 0, 0, 1, 0), DispatcherPriority.Background, UpdatePagingHandler, this.Dispatcher);
            }
            dtPaging.Stop();
            dtPaging.Start();
        }

        /// <summary>
        /// Timer tick for the delayed paging pass.
        /// </summary>
        void UpdatePagingHandler(object sender, EventArgs e)
        {
            UpdatePagingImpl();
        }


        /// <summary>
        /// Derives the current page from the vertical scroll position and updates the page box and
        /// the four paging buttons. It does nothing until CheckToolbar has created the previous and
        /// next buttons, and it expects the first/last buttons and page box to exist with them. It
        /// always schedules a zoom label refresh.
        /// </summary>
        void UpdatePagingImpl()
        {


            if (cmdPreviousPage != null && cmdNextPage != null)
            {
                var sv = docViewer.GetScrollViewer();
                if (sv != null)
                {
                    double offset = sv.VerticalOffset;
                    double height = sv.Height;
                    // Pages are assumed to take equal shares of the extent. For example,
                    // ExtentHeight 3300 over 3 pages is 1100 per page; offset 950 gives 1 + (950 +
                    // 200) / 1100 = 2, so a page counts as current once its top is within 200
                    // units below the viewport top.
                    double scrollableHeight = sv.ExtentHeight / docViewer.PageCount;
                    int currentPage = 1 + (int)((offset + 200) / scrollableHeight);
                    // A computed page outside 1..PageCount falls back to page 1, with backward
                    // navigation off and forward navigation on only for multi-page documents.
                    if (currentPage > 0 && currentPage <= docViewer.PageCount)
                    {
                        CurrentPageNumber = currentPage;
                        txtPage.Text = currentPage.ToString();
                        cmdPreviousPage.IsEnabled = currentPage > 1;
                        cmdFirstPage.IsEnabled = currentPage > 1;
                        cmdNextPage.IsEnabled = currentPage < docViewer.PageCount;
                        cmdLastPage.IsEnabled = currentPage < docViewer.PageCount;
                    }
                    else
                    {
                        CurrentPageNumber = 1;
                        txtPage.Text = "1";
                        cmdPreviousPage.IsEnabled = false;
                        cmdFirstPage.IsEnabled = false;
                        cmdNextPage.IsEnabled = docViewer.PageCount > 1;
                        cmdLastPage.IsEnabled = docViewer.PageCount > 1;
                    }
                }
                else
                {
                    // Without a scroll viewer the position is unknown, so all four paging buttons
                    // stay enabled.
                    cmdNextPage.IsEnabled = true;
                    cmdPreviousPage.IsEnabled = true;
                    cmdFirstPage.IsEnabled = true;
                    cmdLastPage.IsEnabled = true;
                }
            }

            DisplayZoom();
        }

        /// <summary>
        /// Barcode and all three rotate buttons share one rule: a decoded bitmap, content loaded as
        /// an image, and rotation allowed by SetSource. Buttons not created by CheckToolbar are
        /// skipped.
        /// </summary>
        private void UpdateBarcodeRotate()
        {
            if (cmdRecognizeBarcode != null)
                cmdRecognizeBarcode.IsEnabled = BitmapImage != null && _IsImage_CanRotate && _canRotate;

            if (cmdRotate != null)
                cmdRotate.IsEnabled = BitmapImage != null && _IsImage_CanRotate && _canRotate;

            if (cmdRotate90Left != null)
                cmdRotate90Left.IsEnabled = BitmapImage != null && _IsImage_CanRotate && _canRotate;

            if (cmdRotate90Right != null)
                cmdRotate90Right.IsEnabled = BitmapImage != null && _IsImage_CanRotate && _canRotate;
        }

        /// <summary>
        /// Zoom passes straight through to docViewer and is used by the restore sequence and the
        /// zoom label.
        /// </summary>
        public double Zoom
        {
            get { return docViewer.Zoom; }
            set { docViewer.Zoom = value; }
        }
        /// <summary>
        /// The getter returns the stored offset when there is no scroll viewer, or when no document
        /// is loaded and an offset has been stored; otherwise it returns the live horizontal
        /// offset.
        /// </summary>
        public double Left
        {
            get
            {
                var sv = docViewer.GetScrollViewer();

                if (sv == null || (docViewer.Document == null && _LeftOffsetStore != -1))
                    return _LeftOffsetStore;

                return sv.HorizontalOffset;

            }
            set
            {
                // Assigning 0 does nothing at all, neither scrolling nor updating the store, so
                // scrolling back to the left edge has to go through ScrollToTop or the scroll
                // viewer.
                if (value == 0)
                    return;
                if (_LeftOffsetStore == -1)
                {
                    _tLeft = value;
                    _bSizeInitLeft = true;
                }

                _LeftOffsetStore = value;

                var sv = docViewer.GetScrollViewer();

                if (sv == null)
                    return;

                // The viewer is scrolled to the right end before the target offset is applied.
                sv.ScrollToRightEnd();
                sv.ScrollToHorizontalOffset(value);
            }
        }
        /// <summary>
        /// Same storage and fallback rules as Left, for the vertical offset.
        /// </summary>
        public double Top
        {
            get
            {
                var sv = docViewer.GetScrollViewer();
                if (sv == null || (docViewer.Document == null && _TopOffsetStore != -1))
                    return _TopOffsetStore;

                return sv.VerticalOffset;
            }
            set
            {
                // As with Left, 0 is ignored entirely.
                if (value == 0)
                    return;
                if (_TopOffsetStore == -1)
                {
                    _bSizeInitTop = true;
                    _tTop = value;


                }

                _TopOffsetStore = value;

                var sv = docViewer.GetScrollViewer();

                if (sv == null)
                    return;

                sv.ScrollToVerticalOffset(value);
            }
        }

        /// <summary>
        /// True when docViewer holds a document or image bytes are held.
        /// </summary>
        public bool CanSavePosition()
        {
            return Document != null || ImageData != null;
        }
        #endregion

        /// <summary>
        /// Thumbnail taken from the PDF viewer, which must already have been created by
        /// EnsurePDFViewer.
        /// </summary>
        public byte[] GetThumb()
        {
            return pdfViewer.Thumb;
        }

        /// <summary>
        /// The setter closes any previous document before storing the new one. The SetDocument
        /// paths write the field directly instead.
        /// </summary>
        public XpsDocument XpsDocument
        {
            get
            {
                return _XpsDocument;
            }
            set
            {
                if (_XpsDocument != null)
                    _XpsDocument.Close();
                _XpsDocument = value;
            }
        }
        XpsDocument _XpsDocument;

        /// <summary>
        /// Sets the pages-across value that TDocumentViewer_LayoutUpdated reapplies after the next
        /// document swap.
        /// </summary>
        internal void SetMaxPagesAcross(int MaxPagesAcross)
        {
            _maxPagesAcross = MaxPagesAcross;
        }

        #region DocumentViewerWindow

        /// <summary>
        /// True while any registered same-process viewer window is still open (non-null) or any
        /// launched viewer process hasn't exited. The window list is copied before it is searched.
        /// </summary>
        public static bool IsSubWindowOpen()
        {
            if (_lstDokViewerWindows.ToList().Any(n => n != null))
                return true;
            return _lstDokViewerProcesses.Any(n => n.HasExited == false);
        }

        public static bool IsSubWindowOpenSameProcess()
        {
            return _lstDokViewerWindows.ToList().Any(n => n != null);
        }

        /// <summary>
        /// Walks a copy of the window list, because Close raises w_Closed, which writes into the
        /// list while it is being walked. Launched processes only get a CloseMainWindow request.
        /// Failures, such as an already exited process, are ignored.
        /// </summary>
        public static void CloseSubWindows()
        {
            foreach (var w in _lstDokViewerWindows.ToList())
            {
                try
                {
                    if (w != null)
                        w.Close();
                }
                catch
                {

                }
            }
            foreach (var w in _lstDokViewerProcesses)
            {
                try
                {
                    w.CloseMainWindow();
                }
                catch { }
            }
        }

        /// <summary>
        /// Registers a window in the shared list and hooks its Closed event, so it stops counting
        /// as open once closed.
        /// </summary>
        static public void AddSubWindow(Window w)
        {
            _lstDokViewerWindows.Add(w);

            w.Closed += w_Closed;
        }

        /// <summary>
        /// A closed window's slot is set to null rather than removed, and IndexOf nulls the first
        /// slot holding that window.
        /// </summary>
        static void w_Closed(object sender, EventArgs e)
        {
            var i = _lstDokViewerWindows.IndexOf(sender as Window);
            _lstDokViewerWindows[i] = null;
        }
        #endregion
        /// <summary>
        /// Delegate type of GetDefaultPrinterName.
        /// </summary>
        public delegate string dlgGetString();

        public delegate void dlgShowWirdGedruckt(Window owner);
        /// <summary>
        /// Optional callback that PrintOnDefaultPrinter calls with the owning window before
        /// submitting the print job.
        /// </summary>
        public dlgShowWirdGedruckt ShowWirdGedruckt { get; set; }

        /// <summary>
        /// XPS bytes that cmdOpenInNewWindow_Click sends in preference to ImageData. The byte
        /// overload of SetDocument resets it to null.
        /// </summary>
        public byte[] XPSBytes { get; set; }
    }
}
