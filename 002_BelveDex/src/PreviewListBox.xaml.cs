using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DraleRia;

namespace BelveDex
{
    /// <summary>
    /// Thumbnail lists of a booking mask: the documents of the receipt (Dokumente), the scan queue
    /// (DokumenteQueue) and a trash bin for each. Entries are moved by drag and drop through the
    /// RemoveItem/AddOneItem callbacks of the TListBoxes; files dropped from outside are handed on
    /// through FilesDropped.
    /// </summary>
    public partial class PreviewListBox : UserControl
    {
        public delegate void FilesDroppedEventHandler(object o, int iQueue, List<string> newFiles);
        public delegate void MoveDocumentHandler(object sender, List<ScanDataAttached> lstObjects, int iToQueue);
        public delegate void DeleteEventHandler(object sender, object arg1, EventArgs e);
        public delegate void DocumentChangedEventHandler(object sender, EventArgs e);
        public delegate bool dlgGetBool(object o);

        private const string DragFormat = "BelveDex.PreviewListBox.Item";

        /// <summary>
        /// Every preview list created, so that queue entries can be moved to the queue of another
        /// one, also of a page that is not shown.
        /// </summary>
        private static readonly List<PreviewListBox> _All = new List<PreviewListBox>();

        private Point _DragStart;
        private TListBox _DragSource;
        private DropPreviewAdorner _Adorner;

        /// <summary>
        /// Raised with the TListBox whose selection changed as sender.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        public event FilesDroppedEventHandler FilesDropped;
        public event MoveDocumentHandler MoveDocument;
        /// <summary>
        /// Raised with (document, null) for a queue entry, or (list, document) for an entry of the receipt list.
        /// </summary>
        public event DeleteEventHandler DeleteDokument;
        /// <summary>
        /// Raised with the queue TListBox as sender when the whole queue is to be deleted.
        /// </summary>
        public event EventHandler DeleteQueue;
        /// <summary>
        /// Raised after the documents of the receipt changed (dropped, removed, marked valid or invalid).
        /// </summary>
        public event DocumentChangedEventHandler DocumentChanged;

        public dlgGetBool dlgGetGueltig { get; set; }
        public dlgGetBool dlgGetUngueltig { get; set; }
        public dlgGetBool dlgGetCanRotate { get; set; }

        /// <summary>
        /// Viewer that shows the selected document.
        /// </summary>
        public TDocumentViewer DocViewer { get; set; }

        /// <summary>
        /// Index of this list's queue in the program's list of queues; -1 when it has none.
        /// </summary>
        public int QueueId { get; set; } = -1;

        /// <summary>
        /// Queue entries can neither be moved to another queue nor receive entries of another queue.
        /// </summary>
        public bool MoveQueueDisabled { get; set; }

        /// <summary>
        /// False while the receipt can only be viewed (e.g. signed): its documents cannot be changed.
        /// </summary>
        public bool IsEnabledForEdit { get; set; } = true;

        public bool IsDragDropActive { get; private set; }
        public bool IsContextMenuOpen { get; private set; }
        public bool IsContextMenuQueueOpen { get; private set; }

        public PreviewListBox()
        {
            InitializeComponent();
            _All.Add(this);
        }

        #region Selection

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);
        }

        #endregion

        #region Drag and drop

        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _DragSource = sender as TListBox;
            _DragStart = e.GetPosition(_DragSource);
        }

        private void List_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            TListBox source = sender as TListBox;
            if (e.LeftButton != MouseButtonState.Pressed || source == null || source != _DragSource || IsDragDropActive)
                return;

            Vector diff = _DragStart - e.GetPosition(source);
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            ListBoxItem container = source.GetCurrentItem(_DragStart);
            if (container == null)
                return;
            object item = source.ItemContainerGenerator.ItemFromContainer(container);

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                _Adorner = new DropPreviewAdorner(this, container);
                layer.Add(_Adorner);
            }
            IsDragDropActive = true;
            try
            {
                DragDrop.DoDragDrop(source, new DataObject(DragFormat, new Tuple<TListBox, object>(source, item)), DragDropEffects.Move);
            }
            finally
            {
                IsDragDropActive = false;
                _DragSource = null;
                if (_Adorner != null)
                {
                    layer.Remove(_Adorner);
                    _Adorner = null;
                }
            }
        }

        private Tuple<TListBox, object> GetDraggedEntry(IDataObject data)
        {
            Tuple<TListBox, object> entry = data.GetData(DragFormat) as Tuple<TListBox, object>;
            // Entries are only moved between the lists of one preview list.
            return entry != null && entry.Item1.plbParent == this ? entry : null;
        }

        private bool IsDropAllowed(TListBox source, TListBox target)
        {
            // Lists of the receipt (documents and their trash) change only while it can be edited.
            if (!IsEnabledForEdit && (source == Dokumente || source == DokumenteTrash || target == Dokumente || target == DokumenteTrash))
                return false;
            return source.RemoveItem != null && source.AddOneItem != null;
        }

        /// <summary>
        /// Insert position from the mouse position: the list shows items side by side, ItemWidth
        /// wide, scrolled by GetPoint() items.
        /// </summary>
        private int GetInsertPos(TListBox target, Point p)
        {
            double offset = target.GetPoint();
            int pos = (int)Math.Round(p.X / target.ItemWidth + offset);
            return Math.Max(0, Math.Min(pos, target.Items.Count));
        }

        private void List_DragOver(object sender, DragEventArgs e)
        {
            TListBox target = sender as TListBox;
            Point p = e.GetPosition(target);
            if (_Adorner != null)
            {
                Point pa = e.GetPosition(this);
                _Adorner.LeftOffset = pa.X + 8;
                _Adorner.TopOffset = pa.Y + 8;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = QueueId >= 0 ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
            {
                Tuple<TListBox, object> entry = GetDraggedEntry(e.Data);
                if (entry == null || !IsDropAllowed(entry.Item1, target))
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                    target.InsertPos = GetInsertPos(target, p);
                    double x = (target.InsertPos - target.GetPoint()) * target.ItemWidth;
                    target.SetPoints(new Point(x, 0), new Point(x, target.ActualHeight));
                }
            }
            e.Handled = true;
        }

        private void List_DragLeave(object sender, DragEventArgs e)
        {
            (sender as TListBox).ClearPoints();
        }

        private void List_Drop(object sender, DragEventArgs e)
        {
            TListBox target = sender as TListBox;
            target.ClearPoints();
            e.Handled = true;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null && files.Length > 0 && QueueId >= 0)
                    FilesDropped?.Invoke(this, QueueId, files.ToList());
                return;
            }

            Tuple<TListBox, object> entry = GetDraggedEntry(e.Data);
            if (entry == null || !IsDropAllowed(entry.Item1, target))
                return;

            TListBox source = entry.Item1;
            object item = entry.Item2;
            target.InsertPos = GetInsertPos(target, e.GetPosition(target));
            target.OrigPos = source == target ? source.Items.IndexOf(item) : -1;
            try
            {
                // Both callbacks are the source list's: RemoveItem decides whether the entry may leave
                // it, AddOneItem then puts it into the target list (as the program's callbacks expect).
                if (source.RemoveItem(source.ItemsSource, item, source, this, target, Dispatcher))
                {
                    source.AddOneItem(target.ItemsSource, item, target, this, source, Dispatcher);
                    if (source == Dokumente || target == Dokumente)
                        DocumentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                target.OrigPos = -1;
            }
        }

        #endregion

        #region Context menus

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            IsContextMenuOpen = true;
            object item = Dokumente.SelectedItem;
            ScanDataAttached sda = item as ScanDataAttached;
            cmiGueltig.IsEnabled = IsEnabledForEdit && item != null && dlgGetGueltig != null && dlgGetGueltig(item);
            cmiUngueltig.IsEnabled = IsEnabledForEdit && item != null && dlgGetUngueltig != null && dlgGetUngueltig(item);
            cmiDrehen.IsEnabled = CanRotate(item);
            // Documents already booked are marked invalid instead of being deleted.
            cmiLoeschen.IsEnabled = IsEnabledForEdit && sda != null && sda.DBDokument == null;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            IsContextMenuOpen = false;
        }

        private void ContextMenuQueue_Opened(object sender, RoutedEventArgs e)
        {
            IsContextMenuQueueOpen = true;
            object item = DokumenteQueue.SelectedItem;
            cmiQueueDrehen.IsEnabled = CanRotate(item);
            cmiQueueLoeschen.IsEnabled = item != null;
            cmiQueueLeeren.IsEnabled = DokumenteQueue.Items.Count > 0;

            cmiQueueVerschieben.Items.Clear();
            if (!MoveQueueDisabled && QueueId >= 0 && item is ScanDataAttached)
            {
                foreach (PreviewListBox other in _All.Where(n => n != this && n.QueueId >= 0 && !n.MoveQueueDisabled).OrderBy(n => n.QueueId))
                {
                    MenuItem mi = new MenuItem() { Header = other.PageName, Tag = other.QueueId };
                    mi.Click += cmiQueueVerschiebenZiel_Click;
                    cmiQueueVerschieben.Items.Add(mi);
                }
            }
            cmiQueueVerschieben.IsEnabled = cmiQueueVerschieben.Items.Count > 0;
        }

        private void ContextMenuQueue_Closed(object sender, RoutedEventArgs e)
        {
            IsContextMenuQueueOpen = false;
        }

        /// <summary>
        /// Header of the page (tab) that holds this list, which names its queue in the menu.
        /// </summary>
        private string PageName
        {
            get
            {
                DependencyObject d = this;
                while (d != null && !(d is TabItem))
                    d = LogicalTreeHelper.GetParent(d);
                return d == null ? txtBelegLabel.Text : ((TabItem)d).Header.ToString();
            }
        }

        private bool CanRotate(object item)
        {
            // The viewer rotates the document it shows.
            return item != null && dlgGetCanRotate != null && dlgGetCanRotate(item) && DocViewer != null && DocViewer.CurrentDocument == item;
        }

        private void SetGeloescht(bool bGeloescht)
        {
            ScanDataAttached sda = Dokumente.SelectedItem as ScanDataAttached;
            if (sda == null || sda.DBDokument == null)
                return;
            sda.DBDokument.IstGeloescht = bGeloescht;
            Dokumente.Items.Refresh();
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void cmiGueltig_Click(object sender, RoutedEventArgs e)
        {
            SetGeloescht(false);
        }

        private void cmiUngueltig_Click(object sender, RoutedEventArgs e)
        {
            SetGeloescht(true);
        }

        private void cmiDrehen_Click(object sender, RoutedEventArgs e)
        {
            DocViewer.RotateImpl(90);
        }

        private void cmiLoeschen_Click(object sender, RoutedEventArgs e)
        {
            object item = Dokumente.SelectedItem;
            if (item == null)
                return;
            DeleteDokument?.Invoke(Dokumente.ItemsSource, item, EventArgs.Empty);
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void cmiQueueLoeschen_Click(object sender, RoutedEventArgs e)
        {
            object item = DokumenteQueue.SelectedItem;
            if (item != null)
                DeleteDokument?.Invoke(item, null, EventArgs.Empty);
        }

        private void cmiQueueLeeren_Click(object sender, RoutedEventArgs e)
        {
            DeleteQueue?.Invoke(DokumenteQueue, EventArgs.Empty);
        }

        private void cmiQueueVerschiebenZiel_Click(object sender, RoutedEventArgs e)
        {
            List<ScanDataAttached> lst = DokumenteQueue.SelectedItems.OfType<ScanDataAttached>().ToList();
            if (lst.Count > 0)
                MoveDocument?.Invoke(this, lst, (int)((MenuItem)sender).Tag);
        }

        #endregion
    }
}
