/*
 * Extends the WPF document viewer with printing, a document-changed event, scroll-position
 * tracking and keeping the view in place across zoom steps. Printing checks for a document, lets
 * the user pick printer and pages in a dialog seeded from the enclosing viewer's print ticket, and
 * passes the choice to the static DoPrint. GetScrollViewer finds the inner scroll viewer and hooks
 * its ScrollChanged once. That handler keeps Left and Top current and, after a zoom command has
 * stored the old offsets through StoreZoom, restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;

namespace BelveDex
{
    public class TDocumentViewerControl : DocumentViewer
    {
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
        public VisualHost _VisualHost { get; set; }

        protected override void OnDocumentChanged()
        {
            base.OnDocumentChanged();
            // The event fires only when a document is present, not when the document is cleared.
            if (Document != null)
                if (DocumentChanged != null)
                    DocumentChanged(this, new EventArgs());
        }

        public event EventHandler DocumentChanged;

        protected override void OnPrintCommand()
        {
            if (this.Document == null)
            {
                TMessageBox.ShowError("Die Vorschau ist derzeit leer und kann deshalb nicht gedruckt werden!",
                    "Fehler beim Drucken");
                return;
            }

            try
            {
                var dialog = new PrintDialog();
                dialog.UserPageRangeEnabled = true;
                // The dialog starts from the print settings of the enclosing TDocumentViewer.
                dialog.PrintTicket = Helper.FindVisualParent<TDocumentViewer>(this).DefaultPrintTicket;
                var b = dialog.ShowDialog();
                this.Focus();
                if (b.HasValue && b.Value)
                    DoPrint(dialog.PrintTicket, dialog.PageRange, dialog.PrintQueue, dialog.PageRangeSelection, this.Document.DocumentPaginator, Helper.FindVisualParent<TDocumentViewer>(this).JobName);
            }
            catch (Exception ex)
            {
                TMessageBox.Show("Fehler beim Drucken!" + "\r\n" + "\r\n" + ex.Message, ControlHelper.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void DoPrint(PrintTicket pt, PageRange pr, PrintQueue pq, PageRangeSelection prs,
            DocumentPaginator pagi, string JobName)
        {
            var xpsdw = PrintQueue.CreateXpsDocumentWriter(pq);
            // The job name is set on the queue before writing so the spooled job carries it; a
            // null name becomes a fixed default.
            pq.CurrentJobSettings.Description = JobName ?? "Dokument";
            // With a user page selection, the paginator is wrapped so that only the pages in the
            // one chosen range are written; otherwise every page goes out.
            if (prs == PageRangeSelection.UserPages)
                xpsdw.Write(new PageRangePaginator(pagi, new List<PageRange>() { pr }), pt);
            else
                xpsdw.Write(pagi, pt);
        }

        /// <summary>
        /// Runs when an asynchronous page request finishes. For an uncancelled fixed page that does
        /// not yet hold the current visual host, it records the page size truncated to whole units
        /// and adds a fresh VisualHost to the page. Any exception is swallowed.
        /// </summary>
        private void DocumentPaginator_GetPageCompleted(object sender,
                                              GetPageCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled == false)
                {
                    // Get FixedPage.
                    var fixedPage =
                        e.DocumentPage.Visual as FixedPage;

                    // Add visual host to FixedPage.
                    if (fixedPage != null)
                        if (_VisualHost.Parent != fixedPage)
                        {
                            this.PageWidth = (int)fixedPage.Width;
                            this.PageHeight = (int)fixedPage.Height;

                            _VisualHost = new VisualHost();
                            fixedPage.Children.Add(_VisualHost);
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        private bool _bEventsNotSet = true;

        public ScrollViewer GetScrollViewer()
        {
            // Of all scroll viewers in the visual tree, the one with the largest extent height is
            // taken as the main document scroll area; the result is null when none exists yet.
            var sv = Helper.FindVisualChildren<ScrollViewer>(this).ToList().OrderByDescending(n => n.ExtentHeight)
                .
                FirstOrDefault();
            // The flag keeps ScrollChanged from being hooked more than once, however often this
            // method is called.
            if (sv != null && _bEventsNotSet)
            {
                _bEventsNotSet = false;
                sv.ScrollChanged += sv_ScrollChanged;
            }

            return sv;
        }

        /// <summary>
        /// Holds -1 until the first scroll event records a real offset.
        /// </summary>
        private double _Left = -1;

        public double Left
        {
            get { return (_Left); }
            set { _Left = value; }
        }

        private double _Top = -1;

        public double Top
        {
            get { return (_Top); }
            set { _Top = value; }
        }

        void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _Top = e.VerticalOffset;
            _Left = e.HorizontalOffset;
            if (e.VerticalChange != 0)
                if (VerticalChanged != null)
                    VerticalChanged(sender, null);

            // After a zoom step the viewer resets to the origin; when that reset arrives, the
            // stored offsets are divided by the zoom ratio. For example, a zoom from 100 to 125
            // gives a ratio of 0.8, so a stored vertical offset of 1000 becomes 1250 and the same
            // content stays in view.
            if (_bIgnoreZoom && e.VerticalOffset == 0 && e.HorizontalOffset == 0)
            {
                this._bIgnoreZoom = false;
                (sender as ScrollViewer).ScrollToHorizontalOffset(_OrigHorizontal / _ZoomFactor);
                (sender as ScrollViewer).ScrollToVerticalOffset(_OrigVertical / _ZoomFactor);
            }
        }

        private bool _bIgnoreZoom = false;

        public bool IgnoreZoom
        {
            get { return _bIgnoreZoom; }
            set { _bIgnoreZoom = value; }
        }

        private double _ZoomFactor = 1;
        private double _OrigHorizontal = 0;
        private double _OrigVertical = 0;

        protected override void OnDecreaseZoomCommand()
        {
            double zoomBefore = this.Zoom;
            base.OnDecreaseZoomCommand();
            double zoomAfter = this.Zoom;
            StoreZoom(zoomBefore, zoomAfter);
        }

        private void StoreZoom(double zoomBefore, double zoomAfter)
        {
            // The ratio is old zoom over new zoom, so zooming in gives a value below 1 and the
            // restored offsets grow. The base command must already have run so that Zoom holds the
            // new value.
            this._ZoomFactor = zoomBefore / zoomAfter;
            this._OrigHorizontal = this.GetScrollViewer().HorizontalOffset;
            this._OrigVertical = this.GetScrollViewer().VerticalOffset;
            this._bIgnoreZoom = true;
        }

        protected override void OnIncreaseZoomCommand()
        {
            double zoomBefore = this.Zoom;
            base.OnIncreaseZoomCommand();
            double zoomAfter = this.Zoom;
            StoreZoom(zoomBefore, zoomAfter);
        }

        public event System.ComponentModel.PropertyChangedEventHandler VerticalChanged;
    }
}
