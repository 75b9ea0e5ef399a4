/*
 * A WPF list view that shows a TCollectionView through a TGridView, with virtualized and recycled
 * row containers. When ItemsSource changes, the control copies sort, group and filter settings
 * from the old view to the new one. It also connects the new view's callbacks to its own selection
 * and scrolling, then sizes columns and selects the first item once it is visible and has a
 * height. Keyboard and wheel input replace the base navigation with line-based scrolling that
 * treats the vertical scroll offset as an item index, and arrow and plus/minus keys fold and
 * unfold groups. Each container it creates joins a linked tracking list, so property and column
 * changes can reach live rows, and Ctrl+C puts the selected rows on the clipboard as tab-separated
 * text.
 */
using DraleRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace BelveDex
{
    /// <summary>
    /// This ListView implements the "virtualization" mode.
    /// </summary>
    public class TListView : ListView
    {
        /// <summary>
        /// Only this class can write MaxGroupLevel through this key. In the shown code,
        /// UpdateMaxGroupLevel writes it, storing ten width units per group level, and FreeWidth
        /// subtracts it as the group indent.
        /// </summary>
        private static readonly DependencyPropertyKey MaxGroupLevelPropertyKey = DependencyProperty.RegisterReadOnly("MaxGroupLevel", typeof(int), typeof(TListView), new PropertyMetadata(0));

        #region Public properties and events

        #region AutoResizeColumns
        /// <summary>Identifies the AutoResizeColumn dependency property.</summary>
        public static readonly DependencyProperty AutoResizeColumnsProperty = DependencyProperty.Register("AutoResizeColumns", typeof(bool), typeof(TListView), new PropertyMetadata(true));

        /// <summary>Gets or sets whether to resize the column when parent ListView's view port is changed.</summary>
        public bool AutoResizeColumns
        {
            get => (bool)GetValue(AutoResizeColumnsProperty);
            set => SetValue(AutoResizeColumnsProperty, value);
        }

        #endregion

        #region AutoWidth
        /// <summary>Identifies the AutoWidth dependency property.</summary>
        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TListView), new PropertyMetadata(false));

        /// <summary>Gets or sets whether to resize the column when parent ListView's view port is changed.</summary>
        public bool AutoWidth
        {
            get => (bool)GetValue(AutoWidthProperty);
            set => SetValue(AutoWidthProperty, value);
        }
        #endregion

        #region AutoSelectFirstItem

        /// <summary>Identifies the AutoSelectFirstItem dependency property.</summary>
        public static readonly DependencyProperty AutoSelectFirstItemProperty = DependencyProperty.Register("AutoSelectFirstItem", typeof(bool), typeof(TListView), new PropertyMetadata(true));

        /// <summary>Gets or sets whether to select the first item in the list if the control gets visible.</summary>
        public bool AutoSelectFirstItem
        {
            get => (bool)GetValue(AutoSelectFirstItemProperty);
            set => SetValue(AutoSelectFirstItemProperty, value);
        }

        #endregion

        #region CopySingleField

        /// <summary>Identifies the CopySingleField dependency property.</summary>
        public static readonly DependencyProperty CopySingleFieldProperty = DependencyProperty.Register("CopySingleField", typeof(string), typeof(TListView), new PropertyMetadata(null));

        /// <summary>Gets or sets the name of the content presenter to copy to clipboard if the list view is visible and Shift+C is pressed.</summary>
        public string CopySingleField
        {
            get => (string)GetValue(CopySingleFieldProperty);
            set => SetValue(CopySingleFieldProperty, value);
        }

        #endregion

        #region MaxGroupLevel
        /// <summary>Identifies the MaxGroupLevelProperty dependency property.</summary>
        public static readonly DependencyProperty MaxGroupLevelProperty = MaxGroupLevelPropertyKey.DependencyProperty;

        /// <summary>Gets the maximum group level and total group indent.</summary>
        public int MaxGroupLevel
        {
            get => (int)GetValue(MaxGroupLevelProperty);
            private set => SetValue(MaxGroupLevelPropertyKey, value);
        }
        #endregion

        #region TemplateSelector

        /// <summary>Identifies the TemplateSelector dependency property.</summary>
        public static readonly DependencyProperty TemplateSelectorProperty =
            DependencyProperty.Register("TemplateSelector", typeof(TControlTemplateSelector), typeof(TListView), new PropertyMetadata(null, OnTemplateSelectorChanged));

        /// <summary>Gets or sets the template selector for the ListView.</summary>
        public TControlTemplateSelector TemplateSelector
        {
            get => GetValue(TemplateSelectorProperty) as TControlTemplateSelector;
            set => SetValue(TemplateSelectorProperty, value);
        }

        /// <summary>
        /// Runs when TemplateSelector changes and passes the change, aimed at the item, to each
        /// container in the tracking list, so live rows can take up the new selector. Containers
        /// created later get the selector directly in GetContainerForItemOverride.
        /// </summary>
        private static void OnTemplateSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TListView listView = d as TListView;
            if (listView != null)
                listView.NotifyPropertyChanged(d, e, NotificationTarget.Item);
        }

        /// <summary>
        /// Routes a property change to the parts named by the target flags. Grid view, column and
        /// header targets go to the View when it is a TGridView, and cell presenter, item and cell
        /// targets go to each container in the tracking list. Containers that are no longer tracked
        /// receive nothing.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            // An auto-width column (Width is NaN) that is not relatively resized changes the width
            // left for the relative columns, so a new ActualWidth on it triggers a fresh split.
            // The property is tested first, so d is a TGridViewColumn whenever the casts run.
            if (e.Property == TGridViewColumn.ActualWidthProperty && !(d as TGridViewColumn).RelativeResize && double.IsNaN((d as TGridViewColumn).Width))
                RecalcColumnSize();

            if (TListViewHelper.ShouldNotifyGridView(target) || TListViewHelper.ShouldNotifyColumn(target) || TListViewHelper.ShouldNotifyColumnHeader(target))
            {
                if (View is TGridView)
                    (View as TGridView).NotifyPropertyChanged(d, e, target);
            }

            if (TListViewHelper.ShouldNotifyCellPresenter(target) || TListViewHelper.ShouldNotifyItem(target) || TListViewHelper.ShouldNotifyCells(target))
            {
                for (ContainerTracking<TListViewItem> tracking = this._lviTrackingRoot; tracking != null; tracking = tracking.Next)
                    tracking.Container.NotifyPropertyChanged(d, e, target);
            }
        }
        #endregion

        #region IsAutoFilterEnabled

        /// <summary>Identifies the IsAutoFilterEnabled dependency property.</summary>
        public static readonly DependencyProperty IsAutoFilterEnabledProperty =
            DependencyProperty.Register("IsAutoFilterEnabled", typeof(bool), typeof(TListView), new PropertyMetadata(false));

        /// <summary>Gets or sets whether to enable auto filtering or not.</summary>
        public bool IsAutoFilterEnabled
        {
            get => (bool)GetValue(IsAutoFilterEnabledProperty);
            set => SetValue(IsAutoFilterEnabledProperty, value);
        }

        #endregion

        #region VerticalCellAlignment

        /// <summary>Identifies the VerticalCellAlignment dependency property.</summary>
        public static readonly DependencyProperty VerticalCellAlignmentProperty =
                    DependencyProperty.Register("VerticalCellAlignment", typeof(VerticalAlignment), typeof(TListView), new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>Gets or sets the VerticalAlignment for the content in cells.</summary>
        public VerticalAlignment VerticalCellAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalCellAlignmentProperty);
            set => SetValue(VerticalCellAlignmentProperty, value);
        }

        #endregion

        #region GotDataUpdate event

        /// <summary> Occurs when the data is updated.</summary>
        public event GotDataUpdateEvent GotDataUpdate;

        /// <summary>Invokes the GotDataUpdate event.</summary>
        public void OnDataUpdated()
        {
            if (GotDataUpdate != null)
                GotDataUpdate();
        }

        #endregion

        #region ItemSourceChanged event

        /// <summary>Occurs when the items source is changed.</summary>
        public event RoutedEventHandler ItemSourceChanged
        {
            add { AddHandler(ItemSourceChangedEvent, value); }
            remove { RemoveHandler(ItemSourceChangedEvent, value); }
        }

        #endregion

        /// <summary>
        /// When false, mouse moves made with the left button down and mouse-capture changes skip
        /// the base ListBox handling; see OnMouseMove and OnIsMouseCapturedChanged.
        /// </summary>
        public bool AllowAutoScrollWhileMouseDown
        {
            get { return _AllowAutoScrollWhileMouseDown; }
            set { _AllowAutoScrollWhileMouseDown = value; }
        }

        /// <summary>
        /// When true, a Reset of the collection view no longer queues ScrollSelectedItemIntoView.
        /// </summary>
        public bool DoNotScrollIntoView
        {
            get { return _doNotScrollIntoView; }
            set { _doNotScrollIntoView = value; }
        }

        #endregion

        #region private data fields

        /// <summary>identifies the ItemSourceChanged routed event.</summary>
        public static readonly RoutedEvent ItemSourceChangedEvent = EventManager.RegisterRoutedEvent("ItemSourceChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TListView));

        /// <summary>identifies the OnClearChildrenOverride routed event.</summary>
        public static readonly RoutedEvent OnClearChildrenOverrideEvent = EventManager.RegisterRoutedEvent("OnClearChildrenOverride", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TListView));

        private bool _AllowAutoScrollWhileMouseDown = true;

        /// <summary>
        /// Head of a linked list of the containers created by GetContainerForItemOverride.
        /// NotifyPropertyChanged, OnColumnsChanged and ItemCount walk it to reach the live rows,
        /// and OnClearChildrenOverride empties it.
        /// </summary>
        private ContainerTracking<TListViewItem> _lviTrackingRoot;
        private bool _doNotScrollIntoView;

        public static readonly DependencyProperty FocusedItemProperty = DependencyProperty.Register("FocusedItem", typeof(object), typeof(TListView));
        #endregion

        /// <summary>
        /// Last value ScrollIntoView computed as the last visible index minus one. It is reused
        /// when no container can be found at the last visible position.
        /// </summary>
        private int _lastI = -1;
        /// <summary>
        /// _temp holds filter text set while no TCollectionView was reachable, and _tempInvisible
        /// holds the invisible filter. Together with the _tempSet and _tempInvisibleSet flags,
        /// TListView_IsVisibleChanged uses them to apply the filters later.
        /// </summary>
        private string _temp = "";
        private string _tempInvisible = "";
        /// <summary>
        /// Starts true and is set false on each items source change. UpdateColumnsAndSelectFirst
        /// sets it back once its setup has run, so that setup happens once per source.
        /// </summary>
        private bool _isInitialized = true;

        #region ctor

        /// <summary>Initializes the <see cref="TListView" /> class.</summary>
        static TListView()
        {
            // These are registered as class defaults: the default style key, a synchronized
            // current item, and a vertical TVirtualizingStackPanel as the items panel. A style or
            // a local value on an instance can still override each of them.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata(typeof(TListView)));
            Selector.IsSynchronizedWithCurrentItemProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata((object)true));
            FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(TVirtualizingStackPanel));
            frameworkElementFactory.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Vertical);
            ItemsControl.ItemsPanelProperty.OverrideMetadata(typeof(TListView), new FrameworkPropertyMetadata(new ItemsPanelTemplate(frameworkElementFactory)));
        }
        public TListView()
            : base()
        {
            AddHandler(OnClearChildrenOverrideEvent, new RoutedEventHandler(OnClearChildrenOverride));
            // Recycling mode reuses row containers for other items while scrolling; because of
            // this, PrepareContainerForItemOverride resets the focus marker on each container it
            // prepares.
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            IsVisibleChanged += TListView_IsVisibleChanged;
            IsKeyboardFocusedChanged += TListView_IsKeyboardFocusedChanged;
            // Preview handlers run before the base ListView sees keys and wheel input, which lets
            // them take over arrow navigation and wheel scrolling.
            PreviewKeyDown += TListView_PreviewKeyDown;
            PreviewMouseWheel += TListView_PreviewMouseWheel;
        }

        private void TListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            // WPF reports 120 per standard wheel notch; only the sign of the delta is used
            // afterwards, so smaller steps scroll as well.
            int numEntries = Math.Sign(e.Delta);
            // Each wheel event scrolls three lines in its direction, or one line when
            // ViewportHeight is 3 or less. With item-based scrolling, a viewport of 10 rows moves
            // 3 rows per event and a viewport of 2 rows moves one. Marking the event handled stops
            // the ScrollViewer from scrolling a second time.
            if (numEntries < 0)
            {
                scrollViewer.LineDown();
                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineDown();
                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineDown();
            }
            else if (numEntries > 0)
            {
                scrollViewer.LineUp();
                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineUp();
                if (scrollViewer.ViewportHeight > 3)
                    scrollViewer.LineUp();
            }
            e.Handled = true;
        }

        private void TListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsAutoFilterEnabled)
            {
                // Modifier, page and Home/End keys go straight on to the base navigation, and
                // Ctrl+C is left for OnKeyDown to copy, so none of them reaches the auto-filter
                // handling below.
                if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.Next || e.Key == Key.Prior || e.Key == Key.Home || e.Key == Key.End)
                    return;
                if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    return;
                // While the group panel's search box has focus, the arrow keys belong to it.
                // Otherwise Left and Right fold groups, and Up and Down move the selection here.
                // Up and Down are marked handled so that neither the base ListView nor OnKeyDown
                // moves the selection a second time.
                TGridViewGroupPanel panel = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                if (panel == null || !panel.IsSearchBoxFocused())
                {
                    if (e.Key == Key.Left)
                    {
                        CloseGroup(e);
                        return;
                    }
                    else if (e.Key == Key.Right)
                    {
                        ExpandGroup(e);
                        return;
                    }
                    else if (e.Key == Key.Down)
                    {
                        MoveDown();
                        e.Handled = true;
                        return;
                    }
                    else if (e.Key == Key.Up)
                    {
                        MoveUp();
                        e.Handled = true;
                        return;
                    }
                }
                // Backspace and Delete go to the group panel, whose return value decides whether
                // the key counts as handled. Any other key is left unhandled here.
                if ((e.Key == Key.Back || e.Key == Key.Delete) && panel != null)
                {
                    e.Handled = panel.ClearSearchBoxIfNotFocused();
                    return;
                }
            }
            else
            {
                // Without auto filtering only Up and Down are intercepted, again only while the
                // search box is not focused.
                TGridViewGroupPanel panel = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                if (panel == null || !panel.IsSearchBoxFocused())
                {
                    if (e.Key == Key.Down)
                    {
                        MoveDown();
                        e.Handled = true;
                        return;
                    }
                    else if (e.Key == Key.Up)
                    {
                        MoveUp();
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Restores the group panel's column defaults when a panel exists, then forces the default
        /// sort, which first clears the current sort descriptions.
        /// </summary>
        public void ResetColumnsToDefaults()
        {
            TGridViewGroupPanel grp = Helper.FindVisualChild<TGridViewGroupPanel>(this);
            if (grp != null)
            {
                grp.ResetColumnsToDefaults();
            }
            SetDefaultSort(true);
        }
        /// <summary>
        /// Focus moving into or out of the list updates FocusedItem from whatever element now has
        /// keyboard focus.
        /// </summary>
        private void TListView_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SelectionChangedEx();
        }

        string _filterString;
        string _invisiblefilterString;


        bool _tempSet = false; // bugfix: Presettings from XAML not visible
        bool _tempInvisibleSet = false; // bugfix: Presettings from XAML not visible
        /// <summary>
        /// Applies filters that were stored while no collection view was reachable, and only when
        /// _temp or the current invisible filter string is non-empty. Pending filter text is
        /// applied once and its flag cleared. The pending invisible filter is applied on each
        /// visibility change while its flag is set, because that flag is not cleared here.
        /// </summary>
        private void TListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_temp) || !string.IsNullOrEmpty(_invisiblefilterString))
            {
                TCollectionView tv = GetCollectionView();
                if (tv != null)
                {
                    if (_tempSet)
                    {
                        tv.SetFilter(_temp);
                        _tempSet = false;
                    }

                    if (_tempInvisibleSet)
                    {
                        tv.SetInvisibleFilter(_tempInvisible);
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion

        /// <summary>
        /// Holds semicolon-separated key=value entries. Null or empty clears it, and a value
        /// assigned to an empty string is taken as is. Otherwise each entry whose key (text before
        /// '=') equals the new value's key is dropped, and the new value is appended. Example: with
        /// "a=1;b=2", assigning "a=3" keeps "b=2;" and yields "b=2;a=3".
        /// </summary>
        public string InvisiblefilterString
        {
            get { return _invisiblefilterString; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    _invisiblefilterString = "";
                else
                {
                    // Key = Wert
                    if (string.IsNullOrEmpty(_invisiblefilterString))
                        _invisiblefilterString = value;
                    else
                    {
                        string oldstring = "";
                        foreach (var elem in _invisiblefilterString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Entries with a different key are kept in their original order, each
                            // followed by ';', so the new value always ends up last.
                            if (elem.Split(new char[] { '=' })[0] != value.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[0])
                                oldstring += elem + ";";
                        }
                        oldstring += value;
                        _invisiblefilterString = oldstring;
                    }
                }
            }
        }

        #region Filter

        /// <summary>
        /// Stores the filter and applies it at once when a collection view exists, clearing any
        /// pending text. Without a view it keeps the text in _temp as pending for
        /// TListView_IsVisibleChanged.
        /// </summary>
        public void SetFilterString(string Filter)
        {
            _filterString = Filter;
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                tv.SetFilter(Filter);
                _temp = "";
                _tempSet = false;
            }
            else
            {
                _temp = Filter;
                _tempSet = true;
            }
        }

        /// <summary>
        /// Merges Filter into InvisiblefilterString by key first, then applies the merged string
        /// when a view exists. The merged string and its flag are recorded as pending in both
        /// branches.
        /// </summary>
        public void SetInvisibleFilterString(string Filter)
        {
            InvisiblefilterString = Filter;
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                _tempInvisible = InvisiblefilterString;
                _tempInvisibleSet = true;
                tv.SetInvisibleFilter(InvisiblefilterString);
            }
            else
            {
                _tempInvisible = InvisiblefilterString;
                _tempInvisibleSet = true;
            }
        }

        /// <summary>
        /// Joins Filter to the current filter with one space, e.g. "abc" then "def" gives "abc
        /// def". Without a collection view the text is added to the pending _temp instead, and
        /// _filterString stays unchanged.
        /// </summary>
        public void AddFilterString(string Filter)
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                if (string.IsNullOrEmpty(_filterString))
                    _filterString = Filter;
                else
                    _filterString = _filterString + " " + Filter;
                _temp = "";
                _tempSet = false;
                tv.SetFilter(_filterString);
            }
            else
            {
                if (string.IsNullOrEmpty(_temp))
                    _temp = Filter;
                else
                    _temp = _temp + " " + Filter;
                _tempSet = true;
            }
        }

        public string GetFilterString()
        {
            return _filterString;
        }

        /// <summary>
        /// Prefers the filter string the collection view reports and falls back to the stored one
        /// when no view is reachable.
        /// </summary>
        public string GetFilterStringView()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return tv.GetFilterString();
            return _filterString;
        }

        public string GetInvisibleFilterStringView()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return tv.GetInvisibleFilterString();
            return _invisiblefilterString;
        }

        public void ClearInvisibleFilterString()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                tv.SetInvisibleFilter("");
            _invisiblefilterString = "";
        }

        /// <summary>
        /// Clears both the view's filter and the stored one. Unlike ClearInvisibleFilterString, it
        /// also empties the group panel's search box.
        /// </summary>
        public void ClearFilterString()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                tv.SetFilter("");
            _filterString = "";
            TGridViewGroupPanel panel = Helper.FindVisualChild<TGridViewGroupPanel>(this);
            if (panel != null)
                panel.ClearSearchBox();
        }

        #endregion

        #region overriden properties form base

        /// <summary>
        /// Replays the items source change with no old value. Nothing is copied from a previous
        /// view, and only the new-view wiring, the default sort and the first-time setup run again.
        /// </summary>
        public void UpdateSource()
        {
            OnItemsSourceChanged(null, ItemsSource);
        }

        public event EventHandler FilterChangedEventHandler;

        /// <summary>
        /// Relays the current view's filter-change event to FilterChangedEventHandler subscribers,
        /// passing the view as sender.
        /// </summary>
        private void view_FilterChangedEventHandler(object sender, EventArgs e)
        {
            if (FilterChangedEventHandler != null)
                FilterChangedEventHandler(sender, e);
        }

        /// <summary>
        /// Copies taken from the old view in OnItemsSourceChanged; they are used, then set to null,
        /// when the new view is set up.
        /// </summary>
        private List<TSortDescription> _sortDescriptions;
        private List<TGroupDescription> _groupDescriptions;
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            TCollectionView newsource = CollectionViewSource.GetDefaultView(newValue) as TCollectionView;
            TCollectionView oldsource = CollectionViewSource.GetDefaultView(oldValue) as TCollectionView;

            // The old view stops reporting filter changes and loses its callbacks into this
            // control, so it can no longer change the selection or scroll here.
            if (oldsource != null)
            {
                oldsource.FilterChangedEventHandler -= view_FilterChangedEventHandler;
                oldsource.TrySetCurrentItem = null;
                oldsource.SyncViewPosition = null;
            }

            // The new view gets callbacks to set the current item through SetSelectedItem_ex and
            // to sync its position through ScrollIntoView.
            if (newsource != null)
            {
                newsource.FilterChangedEventHandler += view_FilterChangedEventHandler;
                newsource.TrySetCurrentItem = new TCollectionView.dlgTrySetCurrentItem(SetSelectedItem_ex);
                newsource.SyncViewPosition = new TCollectionView.dlgSyncViewPos(SyncViewPosition);
            }
            // Clearing the flag lets UpdateColumnsAndSelectFirst run its setup again for the new
            // source.
            _isInitialized = false;


            if (oldsource != null)
            {
                oldsource.CollectionChanged -= OnICollectionViewChanged;
                if (oldsource != null)
                {
                    // Group and sort descriptions are cloned, so the new view receives its own
                    // objects rather than the ones in the old view's collections.
                    _groupDescriptions = new List<TGroupDescription>();
                    foreach (TGroupDescription x in oldsource.GroupDescriptions)
                    {
                        _groupDescriptions.Add(x.Clone() as TGroupDescription);
                    }
                    _sortDescriptions = new List<TSortDescription>();
                    foreach (var x in oldsource.TSortDescriptions)
                    {
                        _sortDescriptions.Add(x.Clone() as TSortDescription);
                    }
                    // Filter text comes from the old view's custom filter object. The invisible
                    // filter is assigned through its setter, which merges key=value entries into
                    // the current value instead of replacing it.
                    if (oldsource.CustomFilterGroupSort == null)
                        _filterString = "";
                    else
                    {
                        _filterString = oldsource.CustomFilterGroupSort.FilterStringAccess ?? "";
                        InvisiblefilterString = oldsource.CustomFilterGroupSort.InvisibleFilterStringAccess ?? "";
                    }
                }
            }


            if (newsource != null)
            {
                newsource.CollectionChanged += OnICollectionViewChanged;
                // The transfer needs all three copies, which exist after a TCollectionView has
                // been replaced. Afterwards they are reset, so a later source change does not
                // reuse them; setting InvisiblefilterString to null clears it to an empty string.
                if (_filterString != null && _sortDescriptions != null && _groupDescriptions != null)
                {
                    if (newsource.CustomFilterGroupSort != null)
                    {
                        // When the filter strings differ, the new view takes over the old filters
                        // and its own groups are cleared; the old groups are added back just
                        // below.
                        if (newsource.CustomFilterGroupSort.FilterStringAccess != _filterString || newsource.CustomFilterGroupSort.InvisibleFilterStringAccess != InvisiblefilterString)
                        {
                            newsource.CustomFilterGroupSort.FilterStringAccess = _filterString;
                            newsource.CustomFilterGroupSort.InvisibleFilterStringAccess = InvisiblefilterString;
                            newsource.GroupDescriptions.Clear();
                        }
                    }

                    // Groups and sorts are replaced only when either side has some, so two empty
                    // lists leave the new view's collections untouched.
                    if (newsource.GroupDescriptions.Count != 0 || _groupDescriptions.Count != 0)
                    {
                        newsource.GroupDescriptions.Clear();
                        foreach (var x in _groupDescriptions)
                            newsource.GroupDescriptions.Add(x);
                    }

                    if (newsource.TSortDescriptions.Count != 0 || _sortDescriptions.Count != 0)
                    {
                        newsource.TSortDescriptions.Clear();
                        foreach (var x in _sortDescriptions)
                            newsource.TSortDescriptions.Add(x);
                    }

                    _filterString = null;
                    InvisiblefilterString = null;
                    _sortDescriptions = null;
                    _groupDescriptions = null;
                }

                // Adds sorting by default columns only when the new view has no sort descriptions,
                // so transferred sorts are kept.
                SetDefaultSort(false);
            }


            // Does the first-time setup now if the control is already visible, has a height and a
            // view; otherwise a later IsVisible change or DoInit runs it.
            UpdateColumnsAndSelectFirst();
        }

        /// <summary>
        /// Callback handed to the collection view; it scrolls with this class's own ScrollIntoView
        /// rather than the base one.
        /// </summary>
        private void SyncViewPosition(object item)
        {
            ScrollIntoView(item);
        }

        public void Refresh()
        {
            TCollectionView view = GetCollectionView();
            if (view != null)
            {
                view.Refresh();
            }
        }
        private void UpdateColumnsAndSelectFirst()
        {
            TCollectionView view = GetCollectionView();
            // Runs once per items source, and only when a TCollectionView exists, the control is
            // visible, and it has a non-zero height.
            if (view != null && IsVisible && ActualHeight > 0 && !_isInitialized)
            {
                _isInitialized = true;
                if (View is TGridView)
                {
                    foreach (TGridViewColumn col in (View as TGridView).Columns)
                    {
                        // Each column's sort arrow is rebuilt from the view's sort descriptions. A
                        // column whose SortProperty matches a description shows that direction and
                        // the others show none; if several descriptions match, the last one wins.
                        col.SortDirection = null;
                        foreach (var sort in view.TSortDescriptions)
                        {
                            if (sort.PropertyName == col.SortProperty)
                                col.SortDirection = sort.Direction;
                        }
                        // Setting an auto-sized column to its current ActualWidth and back to NaN
                        // makes the grid view measure the column again for the new data.
                        if (double.IsNaN(col.Width))
                        {
                            col.Width = col.ActualWidth;
                            col.Width = double.NaN;
                        }

                    }
                    RecalcColumnSize();
                }
                if (view != null)
                {
                    // A view that needs a refresh is refreshed; otherwise it only raises its
                    // refresh events. The first item is then selected when AutoSelectFirstItem is
                    // set, and the selection is cleared when it is not set or the view is empty.
                    if (view.NeedsRefresh)
                        view.Refresh();
                    else
                        view.RaiseRefreshEvents();

                    var t = view.GetEnumerator();
                    if (t.MoveNext() && AutoSelectFirstItem)
                    {
                        SetSelectedItem_ex(t.Current);
                    }
                    else
                    {
                        SetSelectedItem_ex(null);
                    }
                }

                // Scrolling is queued at Loaded priority, so it runs after the layout pass has
                // created the row containers.
                Dispatcher.BeginInvoke(new Action(ScrollSelectedItemIntoView), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        #endregion
        #region Sorting

        public event TGridViewSortingEventHandler Sorting;

        /// <summary>Called when the Sorting event is raised.</summary>
        /// <param name="e">TGridViewSortingEventArgs instance containing the event data.</param>
        protected virtual void OnSorting(object sender, TGridViewSortingEventArgs e)
        {
            // Forwards the grid view's Sorting event to this control's subscribers, with the list
            // view as sender.
            if (Sorting != null)
                Sorting(this, e);
        }

        #endregion

        #region Internal data

        /// <summary>
        /// Invoked when the view is changed in any mean. 
        /// </summary>
        /// <param name="_columns"></param>
        internal void OnColumnsChanged(GridViewColumnCollection _columns, NotifyCollectionChangedEventArgs e)
        {
            // Column changes alter the width left for relative columns, and each tracked row is
            // told about them so it can update its cells.
            RecalcColumnSize();
            for (ContainerTracking<TListViewItem> tracking = this._lviTrackingRoot; tracking != null; tracking = tracking.Next)
                tracking.Container.OnColumnsChanged(_columns, e);
        }

        #endregion
        #region Methods

        /// <summary>Invoked when a derived System.Windows.Controls.ItemsControl emphasizes a particular container.</summary>
        /// <param name="element">The element whose container is emphasized.</param>
        /// <param name="item">The item value for the element.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Containers are recycled, so one may arrive still marked as focused for its previous
            // item. The marker is cleared before the base prepares the container and is set again
            // only when FocusedItem later names its item.
            TListViewItem e = (TListViewItem)ItemContainerGenerator.ContainerFromItem(item);
            e.IsTFocused = false;
            base.PrepareContainerForItemOverride(element, item);
        }

        private bool RootContains(DependencyObject element)
        {
            // Walks the tracking list from its head; this is a linear search that compares
            // containers by reference.
            for (ContainerTracking<TListViewItem> tracking = this._lviTrackingRoot; tracking != null; tracking = tracking.Next)
            {
                if (tracking.Container == element)
                    return true;
            }
            return false;
        }

        /// <summary>Called when the System.Windows.Controls.ItemContainerGenerator for this System.Windows.Controls.ItemsControl decides to release a particular container.</summary>
        /// <param name="element">The item container object to remove or potentially recycle.</param>
        /// <param name="item">The item for the item container.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// The item, not its container, that carries the focus marker. Setting it clears IsTFocused
        /// on the previous item's container and sets it on the new one; an item without a realized
        /// container gets no marker. The value is first reset to null, so setting the same item
        /// again still registers as a change.
        /// </summary>
        public object FocusedItem
        {
            get
            {
                return GetValue(FocusedItemProperty);
            }
            private set
            {
                object item = GetValue(FocusedItemProperty);
                if (item != null)
                {
                    TListViewItem lvi = ItemContainerGenerator.ContainerFromItem(item) as TListViewItem;
                    if (lvi != null)
                        lvi.IsTFocused = false;

                }
                base.SetValue(FocusedItemProperty, null);
                SetValue(FocusedItemProperty, value);
                if (value != null)
                {
                    TListViewItem lvi = ItemContainerGenerator.ContainerFromItem(value) as TListViewItem;
                    if (lvi != null)
                        lvi.IsTFocused = true;

                }
            }
        }

        /// <summary>
        /// FocusedItem follows keyboard focus. A focused row container gives its item, a focused
        /// group gives null, and focus on any other element leaves FocusedItem as it was.
        /// </summary>
        private void SelectionChangedEx()
        {
            object fe = Keyboard.FocusedElement;
            if (fe is TListViewItem)
            {
                FocusedItem = ItemContainerGenerator.ItemFromContainer(fe as TListViewItem);
            }
            else if (fe is TCollectionViewGroup)
            {
                FocusedItem = null;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // FocusedItem is updated before the base raises SelectionChanged, so handlers of that
            // event already see the new focus item.
            SelectionChangedEx();
            base.OnSelectionChanged(e);
        }

        public new void SetSelectedItems(IEnumerable items)
        {
            // Makes the protected multi-item selection of ListBox callable from outside.
            base.SetSelectedItems(items);
        }

        /// <summary>
        /// Also serves as the view's TrySetCurrentItem callback. In multi-select modes the other
        /// selected items are dropped. Setting SelectedItem to null first makes reselecting the
        /// same item still raise a selection change, and the focus marker then follows the
        /// selection.
        /// </summary>
        public void SetSelectedItem_ex(object selectedItem)
        {
            if (SelectionMode != SelectionMode.Single)
                this.SelectedItems.Clear();

            SelectedItem = null;
            SelectedItem = selectedItem;

            FocusedItem = selectedItem;
        }

        /// <summary>Invoked when an unhandled <see cref="E:System.Windows.Input.Keyboard.KeyDown" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.</summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs" /> that contains the event data. The event data reports that one or more keyboard keys were pressed.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up and Down skip the base handling so ListView's own navigation does not also move
            // the selection; other keys go through the base first.
            if (e.Key != Key.Down && e.Key != Key.Up)
                base.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.Right:
                case Key.Add:
                    ExpandGroup(e);
                    break;
                case Key.Subtract:
                case Key.Left:
                    CloseGroup(e);
                    break;
                case Key.C:
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        CopyClipboard((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
                    break;
                // When a move succeeds, the event stays unhandled; when it fails, for example at
                // the last row, it is marked handled. MoveUp reports success at the top row, so
                // that key press stays unhandled.
                case Key.Down:
                    e.Handled = !MoveDown();
                    break;

                case Key.Up:
                    e.Handled = !MoveUp();
                    break;
            }

        }

        private bool MoveDown(int? scrollTo = null)
        {
            // With no argument the target is the row after the selection, e.g. selected index 4
            // gives 5, and no selection (-1) gives row 0.
            scrollTo = scrollTo == null ? SelectedIndex + 1 : scrollTo + 1;
            if (scrollTo >= 0 && scrollTo < Items.Count)
            {
                ScrollViewer sv = GetScrollViewer();
                if (sv != null)
                {
                    // MoveUpImpl runs first because the selected row may have been scrolled below
                    // the view, which makes the target lie above the first visible row. If it does
                    // nothing, MoveDownImpl handles a target at or past the last visible row.
                    if (!MoveUpImpl(scrollTo, sv))
                        MoveDownImpl(scrollTo, sv);
                }
                else
                    return false;

                SelectedIndex = scrollTo.Value;
                FocusedItem = SelectedItem;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Scrolls one line when the target is at or past the last visible index, and jumps with
        /// ScrollIntoView if one line is not enough. Example: last visible 20 and target 20 gives
        /// one LineDown, returning false; target 30 gives a LineDown and then a jump, returning
        /// true.
        /// </summary>
        private bool MoveDownImpl(int? scrollTo, ScrollViewer sv)
        {
            int lastVisible = GetLastVisibleIndex();

            if (scrollTo >= lastVisible)
            {
                sv.LineDown();
                lastVisible++;
                if (scrollTo >= lastVisible)
                {
                    ScrollIntoView(Items[scrollTo.Value]);
                    return true;
                }

            }
            return false;
        }

        private bool MoveUp(int? scrollTo = null)
        {
            // With no argument the target is the row before the selection. A negative target means
            // the top row is already selected, so nothing moves and true is returned.
            scrollTo = scrollTo == null ? SelectedIndex - 1 : scrollTo + 1;
            if (scrollTo < 0)
                return true;

            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                if (!MoveUpImpl(scrollTo, sv))
                    MoveDownImpl(scrollTo, sv);

                SelectedIndex = scrollTo.Value;
                FocusedItem = SelectedItem;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of MoveDownImpl for the top edge. Example: first visible 10 and target 9 scrolls
        /// one line and returns false; target 3 scrolls one line and then jumps with
        /// ScrollIntoView, returning true.
        /// </summary>
        private bool MoveUpImpl(int? scrollTo, ScrollViewer sv)
        {
            if (scrollTo >= 0 && scrollTo < Items.Count)
            {
                int firstVisible = GetFirstVisibleIndex();
                if (scrollTo < firstVisible)
                {
                    sv.LineUp();
                    firstVisible--;
                    if (scrollTo < firstVisible)
                    {
                        ScrollIntoView(Items[scrollTo.Value]);
                        return true;
                    }

                }
            }
            return false;
        }

        private void ExpandGroup(KeyEventArgs e)
        {
            if (SelectedItem != null)
            {
                TCollectionViewGroup group = SelectedItem as TCollectionViewGroup;
                var tcw = GetCollectionView();

                if (group == null)
                {
                    // Right expands only when a group row is selected. Add also works from a data
                    // row, expanding the group that contains that row.
                    if (e.Key == Key.Right)
                        return;
                    group = tcw.FindGroupFromItem(SelectedItem);
                }

                if (group != null)
                {
                    // With Ctrl, each collapsed group on the same level as the target is expanded
                    // without per-group events, and the flattened list is rebuilt once afterwards.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        var grps = tcw.GetNotExpandedGroups();
                        foreach (var v in grps)
                        {
                            if (v.Level == group.Level)
                                v.IsExpandedNoEvent = true;
                        }
                        tcw.RebuildFlattened();
                    }
                    else
                        group.SetIsExpandedProgrammatically(true);
                }

                // The selection moves to the group row, which is scrolled into view. If no group
                // was found, this clears the selection.
                SetSelectedItem_ex(group);
                ScrollIntoView(group);
                e.Handled = true;
            }
        }

        private void CloseGroup(KeyEventArgs e)
        {
            if (SelectedItem != null)
            {

                TCollectionViewGroup group = SelectedItem as TCollectionViewGroup;
                var tcw = GetCollectionView();

                if (group == null)
                {
                    // From a data row the containing group is collapsed; Left on an ungrouped row
                    // does nothing. Subtract continues and only marks the key handled.
                    group = tcw.FindGroupFromItem(SelectedItem);
                    if (group == null && e.Key == Key.Left)
                        return;
                }
                else if (group != null && !group.IsExpanded)
                    group = group.GetParent();

                if (group != null)
                {

                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        var grps = tcw.GetExpandedGroups();
                        foreach (var v in grps)
                        {
                            if (v.Level == group.Level)
                                v.IsExpandedNoEvent = false;
                        }
                        tcw.RebuildFlattened();
                    }
                    else
                        group.SetIsExpandedProgrammatically(false);
                }
                // Only a group that has a parent becomes selected; collapsing a top-level group
                // keeps the current selection.
                if (group != null && group.GetParent() != null)
                    SetSelectedItem_ex(group);
                e.Handled = true;
            }
        }

        internal TCollectionView Source
        {
            // Items.SourceCollection is the ItemsSource itself, so this is non-null only when
            // ItemsSource is a TCollectionView. GetCollectionView, by contrast, asks for the
            // default view.
            get { return Items.SourceCollection as TCollectionView; }
        }

        private delegate string GetString();

        private void CopyClipboard(bool bShiftPressed)
        {
            // Shift chooses single-field mode only when CopySingleField is set; otherwise
            // Ctrl+Shift+C copies the same as Ctrl+C.
            bShiftPressed &= CopySingleField != null;
            try
            {
                StringBuilder sb = new StringBuilder();
                TGridView gv = View as TGridView;
                ContentControl cc = new ContentControl();
                List<int> correctOrder = new List<int>();

                //Header
                if (!bShiftPressed)
                {
                    // The header row lists only columns that can be copied, meaning those with a
                    // DisplayMemberBinding or a CopyProperty. A plain header uses its ToString. A
                    // TextBlock header uses its tooltip text or else its own text, and a
                    // StackPanel header uses its tooltip, or "?" without one. Each ", " becomes a
                    // tab, so a header naming several values spans several cells.
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        if (gv.Columns[i].DisplayMemberBinding != null || (gv.Columns[i] as TGridViewColumn).CopyProperty != null)
                        {
                            if (!(gv.Columns[i].Header is TextBlock || gv.Columns[i].Header is StackPanel))
                            {
                                if (gv.Columns[i].Header != null)
                                    sb.Append(gv.Columns[i].Header.ToString());
                                AppendTabIfNotEnd(i, gv.Columns.Count, sb);
                            }
                            else
                            {
                                TextBlock txt = gv.Columns[i].Header as TextBlock;
                                StackPanel sp = gv.Columns[i].Header as StackPanel;
                                if (txt != null)
                                {
                                    if (txt.ToolTip != null)
                                    {
                                        if (txt.ToolTip is ToolTip)
                                        {
                                            TextBlock txttip = (txt.ToolTip as ToolTip).Content as TextBlock;
                                            if (txttip != null)
                                                sb.Append(txttip.Text.Replace(", ", "\t"));
                                            else
                                                sb.Append(txt.ToolTip.ToString().Replace(", ", "\t"));
                                        }
                                        else
                                            sb.Append(txt.ToolTip.ToString().Replace(", ", "\t"));
                                    }
                                    else
                                        sb.Append(txt.Text.Replace(", ", "\t"));
                                }
                                else if (sp != null)
                                {
                                    if (sp.ToolTip != null)
                                        sb.Append(sp.ToolTip.ToString().Replace(", ", "\t"));
                                    else
                                        sb.Append("?");
                                }
                                AppendTabIfNotEnd(i, gv.Columns.Count, sb);
                            }
                        }
                    }
                    sb.AppendLine();
                }

                // Sammle alle nur Datenobjekte ein -> SelectedItems enthält alle selektierten Datenobjekte
                // einschl. der expandierten Gruppen
                List<object> SelectedItems = new List<object>(this.SelectedItems.OfType<object>().Where(n => !(n is TCollectionViewGroup)));

                // Each selected group row contributes all the items GetItemsRecursive returns for
                // it, and Distinct below drops items that were both selected and inside a selected
                // group.
                foreach (TCollectionViewGroup grp in this.SelectedItems.OfType<TCollectionViewGroup>())
                    SelectedItems.AddRange(grp.GetItemsRecursive().OfType<object>());

                // Stelle die Reihenfolge der in der View selektierten Datenobjekte wieder her.
                SelectedItems = new List<object>(SelectedItems.Distinct());
                // Each item is paired with its index in Items, and the list is sorted by that
                // index. OrderBy is stable, so items not found in Items all get -1 and come first,
                // in the order they were collected.
                List<KeyValuePair<int, object>> s = new List<KeyValuePair<int, object>>();
                foreach (object item in SelectedItems)
                    s.Add(new KeyValuePair<int, object>(Items.IndexOf(item), item));
                SelectedItems = s.OrderBy(n => n.Key).Select(n => n.Value).ToList();

                if (bShiftPressed)
                {
                    // correctOrder collects the indexes of columns whose binding path or
                    // CopyProperty equals CopySingleField; in single-field mode only these columns
                    // are written.
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        Binding gridViewBinding = gv.Columns[i].DisplayMemberBinding as Binding;
                        if (gridViewBinding != null && gridViewBinding.Path != null && gridViewBinding.Path.Path == CopySingleField)
                            correctOrder.Add(i);
                        else if (gv.Columns[i] is TGridViewColumn && (gv.Columns[i] as TGridViewColumn).CopyProperty == CopySingleField)
                            correctOrder.Add(i);
                    }
                }
                //Zeile + Inhalt
                foreach (object item in SelectedItems)
                {
                    // A detached ContentControl serves as scratch target. With the row item as
                    // DataContext, binding a column's DisplayMemberBinding to its Content
                    // evaluates that binding for the row.
                    cc.DataContext = item;
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        if (!bShiftPressed || correctOrder.Contains(i))
                        {
                            if ((gv.Columns[i] as TGridViewColumn).CopyProperty != null)
                            {
                                try
                                {
                                    bool bDelim = false; // hier ;
                                    // CopyProperty lists one or more dotted property paths,
                                    // separated by spaces or by ';', whichever split gives more
                                    // parts. Parts are written with a space between them. After
                                    // the last part comes a tab in the ';' form or a space
                                    // otherwise, so "Name;City" writes both values and then a tab,
                                    // while "First Last" writes both values and a trailing space.
                                    string[] columns = (gv.Columns[i] as TGridViewColumn).CopyProperty.Split(' ');
                                    string[] a0 = (gv.Columns[i] as TGridViewColumn).CopyProperty.Split(';');
                                    if (a0.Length > columns.Length)
                                    {
                                        bDelim = true;
                                        columns = a0;
                                    }
                                    for (int j = 0; j < columns.Length; j++)
                                    {
                                        var props = columns[j].Split('.');
                                        var replaceItem = item;
                                        foreach (var p in props)
                                        {
                                            // Each path segment is read by reflection on the
                                            // current object's runtime type, and a null value
                                            // becomes an empty string so the next segment still
                                            // has an object. Any exception ends this column, which
                                            // keeps the text already written.
                                            replaceItem = new DynamicAccessor(replaceItem.GetType().GetProperty(p)).Get(replaceItem) ?? "";
                                        }
                                        // Outside single-field mode, line breaks inside values are
                                        // flattened so that one item stays on one line of the
                                        // copied text.
                                        AppendContent(sb, replaceItem.ToString(), !bShiftPressed);
                                        if (j == columns.Length - 1)
                                        {
                                            if (bDelim)
                                                sb.Append("\t");
                                            else
                                                sb.Append(" ");
                                        }
                                        else
                                            sb.Append(" ");

                                    }

                                }
                                catch { }
                                // Outside single-field mode, a tab separates this column from the
                                // next; the last column gets none.
                                if (!bShiftPressed && i + 1 < gv.Columns.Count)
                                    sb.Append("\t");
                            }
                            else if (gv.Columns[i].DisplayMemberBinding != null)
                            {
                                BindingOperations.SetBinding(cc, ContentControl.ContentProperty, gv.Columns[i].DisplayMemberBinding);
                                // A binding that yields null writes nothing, but the separating
                                // tab below is still added, so the cells stay aligned.
                                if (cc.Content != null)
                                    AppendContent(sb, cc.Content.ToString(), !bShiftPressed);
                                if (!bShiftPressed && i + 1 < gv.Columns.Count)
                                    sb.Append("\t");
                            }
                        }
                    }
                    sb.AppendLine();
                }

                string str = sb.ToString();
                // In single-field mode, trailing line breaks and spaces are trimmed so that a
                // single value pastes without a newline.
                if (bShiftPressed && str.EndsWith("\r\n"))
                    str = str.TrimEnd('\r', '\n', ' ');
                Clipboard.SetText(str);
            }
            catch (Exception e)
            {
                // Failures are shown in a message box on the control's dispatcher, which runs the
                // call directly when it is already on that thread.
                Dispatcher.Invoke((Action)(() =>
                {
                    TMessageBox.Show("Fehler beim Kopieren der Elemente:\r\n" + e.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error, true);
                }));
            }
        }

        /// <summary>
        /// With replaceCR, "a\r\nb" becomes "a b": carriage returns are removed and each line feed
        /// becomes a space.
        /// </summary>
        private void AppendContent(StringBuilder sb, string content, bool replaceCR)
        {
            if (replaceCR)
                sb.Append(content.Replace("\r", "").Replace('\n', ' '));
            else
                sb.Append(content);
        }

        private void AppendTabIfNotEnd(int iCurrent, int iCount, StringBuilder sb)
        {
            // Adds a tab after a header cell unless it is the last column; with 4 columns only
            // indexes 0 to 2 get one.
            if (iCurrent + 1 < iCount)
                sb.Append("\t");
        }

        private VirtualizingStackPanel Panel
        {
            get
            {
                return Helper.FindVisualChild<VirtualizingStackPanel>(this);
            }
        }

        private void OnICollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Reset reacts here: column widths and the group indent are recalculated, and
            // unless DoNotScrollIntoView is set, scrolling to the selection is queued for after
            // the reset.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RecalcColumnSize();
                UpdateMaxGroupLevel();
                if (!DoNotScrollIntoView)
                    Dispatcher.BeginInvoke(new Action(ScrollSelectedItemIntoView), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void ScrollSelectedItemIntoView()
        {
            try
            {
                if (SelectedItem != null)
                {
                    // UpdateLayout first, so the selected row's container exists before scrolling
                    // and focusing.
                    UpdateLayout();
                    bool notFocus = false;

                    TGridViewGroupPanel grpPanel = Helper.FindVisualChild<TGridViewGroupPanel>(this);
                    // If the group panel's search box has focus, the row is scrolled to but not
                    // focused, so typing in the box is not interrupted.
                    if (grpPanel != null && grpPanel.PART_SuchboxAccess != null)
                        notFocus = grpPanel.PART_SuchboxAccess.IsFocused;
                    ScrollIntoView(SelectedItem);
                    TListViewItem lvi = ItemContainerGenerator.ContainerFromItem(SelectedItem) as TListViewItem;
                    if (lvi != null)
                    {
                        // The row takes focus only when the list or one of its children already
                        // has it, so focus is never pulled in from elsewhere.
                        if (IsFocused || IsKeyboardFocusWithin)
                        {
                            if (!notFocus)
                                lvi.Focus();
                        }
                    }
                }
            }
            catch (System.Exception)
            { }
        }
        #endregion

        #region public methods/properties

        public delegate void GotDataUpdateEvent();
        /// <summary>
        /// Lets callers run the first-time setup explicitly; it still does nothing unless the
        /// control is visible, has a height and has not been set up for the current source.
        /// </summary>
        public void DoInit()
        {
            UpdateColumnsAndSelectFirst();
        }

        /// <summary>
        /// Counts tracked row containers, not data items; GetCurrentItemCount and GetAllItemCount
        /// report the view's item counts.
        /// </summary>
        public int ItemCount
        {
            get
            {
                int count = 0;
                for (ContainerTracking<TListViewItem> tracking = this._lviTrackingRoot; tracking != null; tracking = tracking.Next)
                {
                    ++count;
                }
                return count;
            }
        }

        private ScrollViewer GetScrollViewer()
        {
            return Helper.FindVisualChild<ScrollViewer>(this);
        }

        private TCollectionView GetCollectionView()
        {
            return CollectionViewSource.GetDefaultView(ItemsSource) as TCollectionView;
        }

        public object GetFirstVisibleItem()
        {
            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                // With item-based scrolling the vertical offset counts rows, so its integer part
                // is the index of the top row; an offset of 12.4 gives row 12. The result is null
                // when that row has no container.
                DependencyObject container = ItemContainerGenerator.ContainerFromIndex((int)sv.VerticalOffset);
                if (container == null)
                    return null;
                return ItemContainerGenerator.ItemFromContainer(container);
            }
            return null;
        }

        public int GetFirstVisibleIndex()
        {
            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                // Returns -1 when there is no scroll viewer or the top row has no realized
                // container.
                DependencyObject container = ItemContainerGenerator.ContainerFromIndex((int)sv.VerticalOffset);
                if (container == null)
                    return -1;
                return ItemContainerGenerator.IndexFromContainer(container);
            }
            return -1;
        }

        public object GetLastVisibleItem()
        {
            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                // Top row plus the viewport's row count, e.g. offset 40 and viewport 15.6 give row
                // 55. Past the end of the list no container exists, so the last item's container
                // is used instead.
                DependencyObject container = ItemContainerGenerator.ContainerFromIndex((int)sv.VerticalOffset + (int)sv.ViewportHeight);
                if (container == null)
                    container = ItemContainerGenerator.ContainerFromIndex(Items.Count - 1);
                if (container == null)
                    return null;
                return ItemContainerGenerator.ItemFromContainer(container);
            }
            return null;
        }

        public int GetLastVisibleIndex()
        {
            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                // Same position as GetLastVisibleItem, returned as an index; -1 when neither
                // position has a container.
                DependencyObject container = ItemContainerGenerator.ContainerFromIndex((int)sv.VerticalOffset + (int)sv.ViewportHeight);
                if (container == null)
                    container = ItemContainerGenerator.ContainerFromIndex(Items.Count - 1);
                if (container == null)
                    return -1;
                return ItemContainerGenerator.IndexFromContainer(container);
            }
            return -1;
        }

        public int GetIndexOfSelectedItem()
        {
            if (SelectedItem == null)
                return -1;
            if (GetScrollViewer() != null)
            {
                // Returns SelectedIndex only while its row has a realized container, and -1
                // otherwise.
                DependencyObject container = ItemContainerGenerator.ContainerFromIndex(SelectedIndex);
                if (container == null)
                    return -1;
                return ItemContainerGenerator.IndexFromContainer(container);
            }
            return -1;
        }

        public void ScrollToItem(int ItemNr)
        {
            ScrollViewer sv = GetScrollViewer();
            // Under item-based scrolling the offset is a row number, so ScrollToItem(25) puts row
            // 25 at the top.
            if (sv != null)
                sv.ScrollToVerticalOffset(ItemNr);
        }

        public new void ScrollIntoView(object item)
        {
            if (Items.Count > 0 && item != null)
            {
                // The last index is taken one row above the last visible position. When that
                // position has no container (-1 becomes -2), the value cached in _lastI is used
                // instead.
                int first = GetFirstVisibleIndex();
                int last = GetLastVisibleIndex() - 1;
                if (last == -2)
                    last = _lastI;
                else
                    _lastI = last;
                // The visible span is at least two rows and is used below to centre the target.
                int range = Math.Max(2, last - first);
                // If the item is already within the visible range, the offset is set to 0 and then
                // back to the current top row.
                if (ControlHelper.Between(Items.IndexOf(item), first, last))
                {
                    ScrollToItem(0);
                    if (first != 0)
                        ScrollToItem(first);
                }
                else
                {
                    ScrollToItem(0);
                    int index = Items.IndexOf(item);
                    // Otherwise the item is centred when enough rows follow it. Example: first 0,
                    // last 19, range 19, item 100 of 500: 119 < 500, so the offset becomes 100 - 9
                    // = 91. Item 490 gives 509, which is not below 500, so the offset is set to
                    // 490.
                    if (Items.Count > range + index)
                    {
                        if (range + index > Items.Count)
                            ScrollToItem(last - range);
                        else
                            ScrollToItem(Math.Max(0, index - range / 2));
                    }
                    else
                        ScrollToItem(index);
                }
            }
        }

        public void ClearGroup()
        {
            if (View is TGridView)
                (View as TGridView).DoNoGroup();
        }

        public void NoGroup()
        {
            ClearGroup();
        }

        /// <summary>
        /// Groups by each named column in list order, matching the names against each header's
        /// ToString; a name without a matching column passes null to the grid view.
        /// </summary>
        public void DoGroupForColumn(List<string> GruppenName)
        {
            if (View is TGridView)
            {
                TGridView gv = View as TGridView;
                foreach (string group in GruppenName)
                {
                    gv.DoGroupForColumn((TGridViewColumn)gv.Columns.Where(n => n.Header.ToString() == group).FirstOrDefault());
                }
            }
        }

        public void ExpandAllGroups()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                // Every group is first marked expanded without events; then each leaf group is
                // expanded through SetIsExpandedProgrammatically.
                foreach (TCollectionViewGroup group in tv.GetAllGroups())
                {
                    if (!group.IsExpandedNoEvent)
                        group.IsExpandedNoEvent = true;
                }
                foreach (TCollectionViewGroup.LevelGroup leaf in tv.GetAllGroupsLeaves())
                    leaf.Group.SetIsExpandedProgrammatically(true);
            }
        }

        public string GetGroupDescriptions()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return string.Join(", ", tv.GroupDescriptions.Select(n => n.GroupNames).ToList());
            return "";
        }

        public string GetSortDescriptions()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return string.Join(", ", tv.TSortDescriptions.Select(n => n.UIName).ToList());
            return "";
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ListView.ViewProperty)
            {

                // A View swap moves the parent link and the Sorting subscription to the new
                // TGridView, and adds the default sort if the view has none. The method returns
                // afterwards, so nothing below runs for this change.
                if (e.OldValue != null && e.OldValue is TGridView)
                {
                    TGridView oldView = e.OldValue as TGridView;
                    oldView.ParentListView = null;
                    oldView.Sorting -= OnSorting;

                }
                if (e.NewValue != null && e.NewValue is TGridView)
                {
                    TGridView newView = e.NewValue as TGridView;
                    newView.ParentListView = this;
                    newView.Sorting += OnSorting;
                    SetDefaultSort(false);

                }

                return;
            }
            if (e.Property == IsVisibleProperty)
            {
                // Becoming visible runs the first-time setup, but only when AutoSelectFirstItem is
                // set.
                if (AutoSelectFirstItem)
                    UpdateColumnsAndSelectFirst();
            }
            // ScrollViewer.ActualWidthProperty is the inherited
            // FrameworkElement.ActualWidthProperty, so this fires when the list view's own width
            // changes, and the relative columns are resized.
            if (e.Property == ScrollViewer.ActualWidthProperty)
            {
                RecalcColumnSize();
                return;
            }
            // This likewise resolves to FrameworkElement.ActualHeightProperty. When the list first
            // gets a height before setup has run, the view is refreshed and the first item
            // selected. _isInitialized is not set here, so UpdateColumnsAndSelectFirst can still
            // run later.
            if (e.Property == ScrollViewer.ActualHeightProperty)
            {
                if (!_isInitialized)
                {
                    if ((double)e.OldValue == 0)
                    {
                        if ((double)e.NewValue > 0)
                        {
                            TCollectionView view = GetCollectionView();
                            if (view != null)
                            {
                                if (view.NeedsRefresh)
                                    view.Refresh();
                                else
                                    view.RaiseRefreshEvents();

                                var t = view.GetEnumerator();
                                if (t.MoveNext() && AutoSelectFirstItem)
                                {
                                    SetSelectedItem_ex(t.Current);
                                }
                                else
                                {
                                    SetSelectedItem_ex(null);
                                }
                            }
                        }
                    }
                }
            }
        }

        public double FreeWidth
        {
            get
            {
                ScrollViewer scroll1 = GetScrollViewer();
                if (scroll1 != null)
                {

                    // Only the vertical scroll bar that belongs directly to this ScrollViewer
                    // counts; bars nested deeper in the visual tree are ignored.
                    List<ScrollBar> sb = new List<ScrollBar>(Helper.FindVisualChildren<ScrollBar>(scroll1));
                    ScrollBar scrollBar = sb.Where(n => n.Orientation == Orientation.Vertical && n.TemplatedParent == scroll1).FirstOrDefault();


                    // Width left for the columns: viewer width minus the scroll bar and 2, or 25
                    // when no bar is found, minus the group indent, minus 10. Example: 800 wide, a
                    // 17-wide bar and two group levels (indent 20) give 800 - 19 - 20 - 10 = 751.
                    // Without a scroll viewer the result is 0.
                    return scroll1.ActualWidth - (scrollBar != null ? Math.Max(scrollBar.ActualWidth, scrollBar.Width) + 2 : 25) - MaxGroupLevel - 10;
                }
                return 0;
            }
        }
        private void RecalcColumnSize()
        {
            TGridView gv = View as TGridView;
            if (GetScrollViewer() != null && gv != null && ItemsSource != null)
            {
                // Fixed columns take their current width out of the free space, and the relative
                // columns share the rest in proportion to their current widths. Example: free 751,
                // fixed 151, relative columns of 100 and 300 give 600 split into 150 and 450.
                double free = FreeWidth;
                double sum = 0.0;
                foreach (TGridViewColumn col in gv.Columns)
                {
                    if (col.RelativeResize)
                        sum += col.ActualWidth;
                    else
                        free -= col.ActualWidth;
                }
                foreach (TGridViewColumn col in gv.Columns)
                {
                    if (col.RelativeResize)
                        col.Width = Math.Max(0, col.ActualWidth / sum * free);
                }
            }
        }

        public void SetDefaultSort(bool bForce = false)
        {
            TGridView tgv = View as TGridView;
            var view = GetCollectionView();

            // Sort descriptions are added only when the view has none or bForce is set; bForce
            // clears the existing ones first.
            if (tgv != null && view != null && (view.TSortDescriptions.Count == 0 || bForce))
            {
                if (bForce)
                    view.TSortDescriptions.Clear();
                // Default sort columns are added in SortIndex order, so the column with the lowest
                // SortIndex becomes the primary sort, and each such column shows its default
                // direction.
                foreach (TGridViewColumn col in tgv.Columns.OrderBy(n => (n as TGridViewColumn).SortIndex))
                {
                    if (col.IsDefaultSortColumn && !string.IsNullOrEmpty(col.SortProperty))
                    {
                        view.TSortDescriptions.Add(new TSortDescription(col.SortProperty, col.GetHeaderText(), col.DefaultSortDirection, col.SortIndex));
                        col.SortDirection = col.DefaultSortDirection;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 without a view, while GetCurrentItemCount returns 0 for the same count;
        /// GetAllElementsFromCollectionView and GetAllItemCount differ the same way.
        /// </summary>
        public int GetElementsFromCollectionView()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                return tv.ItemCount;
            }
            return -1;
        }

        public ArrayList GetFlattenedList()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                return tv.FlattenedList;
            }
            return null;
        }

        public int GetAllElementsFromCollectionView()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
            {
                return tv.AllItemCount;
            }
            return -1;
        }

        public int GetCurrentItemCount()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return tv.ItemCount;
            return 0;
        }

        public int GetAllItemCount()
        {
            TCollectionView tv = GetCollectionView();
            if (tv != null)
                return tv.AllItemCount;
            return 0;
        }

        public TCollectionView GetTCollectionView()
        {
            return GetCollectionView();
        }

        private void UpdateMaxGroupLevel()
        {
            int max = 0;
            var tcw = GetCollectionView();
            if (tcw != null)
                max = tcw.GetMaxGroupLevel();
            // The group indent is ten units per level, e.g. three nested levels give 30, which
            // FreeWidth subtracts.
            MaxGroupLevel = max * 10;
        }


        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            // When auto-scroll is off, mouse moves with the left button down skip the base ListBox
            // handling, so dragging does not extend the selection or scroll the list.
            if (_AllowAutoScrollWhileMouseDown || e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                base.OnMouseMove(e);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Only TListViewItem objects are used as their own rows; any other item gets a
            // container from GetContainerForItemOverride.
            return item is TListViewItem;
        }

        protected override bool ShouldApplyItemContainerStyle(DependencyObject container, object item)
        {
            // Returns false because GetContainerForItemOverride already assigns ChildTemplate or
            // ItemContainerStyle to each new container.
            return false;
        }

        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            // With auto-scroll off, capture changes also skip the base handling, matching
            // OnMouseMove.
            if (_AllowAutoScrollWhileMouseDown)
                base.OnIsMouseCapturedChanged(e);
        }

        public ControlTemplate ChildTemplate { get; set; }
        protected override DependencyObject GetContainerForItemOverride()
        {

            // Each container gets the current TemplateSelector and a back link to this list.
            // ChildTemplate, when set, is used instead of ItemContainerStyle, and the container
            // joins the tracking list once.
            var lvi = new TListViewItem() { TemplateSelector = TemplateSelector };
            if (ChildTemplate != null)
                lvi.Template = ChildTemplate;
            else
                lvi.Style = ItemContainerStyle;
            lvi.ParentListView = this;
            if (!RootContains(lvi))
            {
                lvi.Tracker.StartTracking(ref this._lviTrackingRoot);
            }
            return lvi;
        }
        private void OnClearChildrenOverride(object sender, RoutedEventArgs e)
        {
            ContainerTracking<TListViewItem> next;
            // The next link is read before StopTracking, which removes the current node from the
            // list.
            for (ContainerTracking<TListViewItem> next2 = this._lviTrackingRoot; next2 != null; next2 = next)
            {
                next = next2.Next;
                next2.StopTracking(ref this._lviTrackingRoot);
            }
        }
        #endregion
    }
}
