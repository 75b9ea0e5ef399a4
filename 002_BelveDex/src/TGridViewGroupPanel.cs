/*
 * Runs the search bar and the group-description strip above a TListView, and lets group
 * descriptions be reordered or removed by dragging. It subscribes to the header presenter and the
 * owning list view to see column drags and Ctrl+F/F3/Esc keys, and it snapshots column settings so
 * they can be restored later. In auto-filter mode, key-ups restart a one-second timer whose tick
 * runs ExecuteSearch. ExecuteSearch pushes the search text into the collection view's CustomGroup
 * filter, refreshes it and restores the selection. _lastSearch links the search and the box
 * colouring: text equal to it counts as already applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Linq;
using DraleRia;
using System.Windows.Input;

namespace BelveDex
{
    /// <summary>
    /// A panel presenting the group descriptions and the search bar, if used.
    /// </summary>
    [TemplatePart(Name = "PART_SearchBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_SearchButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_DelSearchButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_LeisteSchließen", Type = typeof(Button))]
    public class TGridViewGroupPanel : ItemsControl
    {
        //PART_SearchBox
        public static readonly DependencyProperty PresenterProperty;
        public static readonly DependencyProperty IsGroupOverProperty;
        private TextBox PART_SearchBox;

        //PART_TextBox_Suche
        private TextBox PART_TextBox_Suche;
        /// <summary>
        /// Prefers the inner text box from the search box's own template and falls back to the
        /// outer PART_SearchBox, so every read and write of the search text goes through this one
        /// choice.
        /// </summary>
        public TextBox PART_SuchboxAccess { get { return PART_TextBox_Suche != null ? PART_TextBox_Suche : PART_SearchBox; } }
        //PART_SearchButton
        private Button PART_SearchButton;
        //PART_DelSearchButton
        private Button PART_DelSearchButton;
        //PART_LeisteSchließen
        private Button PART_LeisteSchließen;
        //PART_Icon_Suche
        private Button PART_Icon_Suche;
        //PART_DelGroupButton
        private Button PART_DelGroupButton;

        //Autosuche
        private System.Windows.Threading.DispatcherTimer timerFilter = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Starts as a value that is not empty, so the first ExecuteSearch with an empty box does
        /// not take the early return for unchanged text.
        /// </summary>
        private String _lastSearch = "<<<>>>";  //1225 - nur zur Sicherheit ein Wert, der verboten ist

        /// <summary>
        /// Listens to GotKeyboardFocus on the panel itself, so focus entering any TextBox inside
        /// it, including template parts, reaches the handler below.
        /// </summary>
        public TGridViewGroupPanel()
        {
            this.AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(GotTextBoxFocusHandler));
        }

        /// <summary>
        /// Selecting all text on focus lets the next keystroke replace the old search. In
        /// auto-filter mode the text is left alone so typing continues the current filter.
        /// </summary>
        private void GotTextBoxFocusHandler(object sender, InputEventArgs args)
        {
            if (args.OriginalSource is TextBox)
            {
                if (!IsAutoFilterEnabled)  // bei der Suche im RehaTerminMonitor
                {
                    (args.OriginalSource as TextBox).SelectAll();
                }
            }
        }

        /// <summary>
        /// Walks up to the nearest TListView on every read, so the result follows the panel's
        /// current placement. It is false while the panel has no such parent.
        /// </summary>
        public Boolean IsAutoFilterEnabled
        {
            get
            {
                var listview = Helper.FindParent<TListView>(this);
                if (listview == null)
                    return false;
                return listview.IsAutoFilterEnabled;
            }
        }
        /// <summary>
        /// Set when Ctrl is released in the search box. The next F key-up is then ignored once,
        /// because by that time Keyboard.Modifiers no longer reports Control.
        /// </summary>
        private Boolean _CtrlReminder = false;
        /// <summary>
        /// Returns null when there is no parent TListView or when its default view is not a
        /// TCollectionView. Callers must check for null before filtering or grouping.
        /// </summary>
        public TCollectionView CollectionView
        {
            get
            {
                var listview = Helper.FindParent<TListView>(this);
                if (listview == null)
                    return null;
                return CollectionViewSource.GetDefaultView(listview.ItemsSource) as TCollectionView;
            }
        }

        /// <summary>
        /// Looks the parent up again on each access and does no null check, so callers here assume
        /// the panel sits inside a TListView.
        /// </summary>
        public TListView ListView
        {
            get
            {
                var listview = Helper.FindParent<TListView>(this);
                return listview;
            }
        }

        #region Properties

        public TGridViewHeaderRowPresenter Presenter
        {
            get { return (TGridViewHeaderRowPresenter)GetValue(PresenterProperty); }
            set { SetValue(PresenterProperty, value); }
        }

        public bool IsGroupOver
        {
            get { return (bool)GetValue(IsGroupOverProperty); }
            set { SetValue(IsGroupOverProperty, value); }
        }

        #endregion

        /// <summary>
        /// Registers both dependency properties. It makes the panel itself unfocusable so keyboard
        /// focus goes to the search box. Group items are laid out in a horizontal, recycling,
        /// virtualizing stack panel.
        /// </summary>
        static TGridViewGroupPanel()
        {
            PresenterProperty = DependencyProperty.Register("Presenter", typeof(TGridViewHeaderRowPresenter), typeof(TGridViewGroupPanel),
                new PropertyMetadata(null, OnPresenterChanged));

            IsGroupOverProperty = DependencyProperty.Register("IsGroupOver", typeof(bool), typeof(TGridViewGroupPanel),
                    new FrameworkPropertyMetadata(false));

            UIElement.FocusableProperty.OverrideMetadata(typeof(TGridViewGroupPanel), new FrameworkPropertyMetadata(false));

            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            panelFactory.SetValue(VirtualizingStackPanel.IsVirtualizingProperty, true);
            panelFactory.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);
            panelFactory.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(TGridViewGroupPanel),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(panelFactory)));
        }

        /// <summary>
        /// Only replaces the text and does not search. The box colour and filter change on the next
        /// key-up, timer tick or explicit search.
        /// </summary>
        public void SetTextBoxContent(String Content)
        {
            PART_SuchboxAccess.Text = Content;
        }

        #region ItemsControl Overrides when setting properties on items inside

        /// <summary>
        /// Moves the PropertyChanged subscription from the old group-description source to the new
        /// one, so a replaced source stops updating this panel.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            if (oldValue is INotifyPropertyChanged)
                (oldValue as INotifyPropertyChanged).PropertyChanged -= OnItemSourcePropertyChanged;

            if (newValue is INotifyPropertyChanged)
                (newValue as INotifyPropertyChanged).PropertyChanged += OnItemSourcePropertyChanged;
        }

        /// <summary>
        /// An ObservableCollection raises "Count" when items are added or removed. This keeps the
        /// clear-groups button and the bar visibility in step with the number of groupings.
        /// </summary>
        private void OnItemSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count")
            {
                SetClearGroupPanelVisiblity();
                HideBar();
            }
        }

        /// <summary>
        /// Does nothing while there is no collection view. Otherwise the clear-groups button is
        /// shown only while at least one group description exists.
        /// </summary>
        private void SetClearGroupPanelVisiblity()
        {
            var collectionView = this.CollectionView;
            if (collectionView != null)
            {
                if (collectionView.GroupDescriptions.Count > 0)
                    this.PART_DelGroupButton.Visibility = System.Windows.Visibility.Visible;
                else
                    this.PART_DelGroupButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion
        #region PresenterProperty & Presenter поведение при изменении состояни€
        // ”становка PresenterProperty
        // ќбработчик вызываетс€, когда значение зависимого свойства Presenter измен€етс€ (например, когда устанавливают Presenter = какое-то новое значение).

        private static void OnPresenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback required by the dependency property; it forwards to the instance
            // handler only when the sender is this panel type.
            TGridViewGroupPanel source = d as TGridViewGroupPanel;
            if (source != null)
            {
                source.OnPresenterChanged(e);
            }
        }

        /// <summary>
        /// Runs on every Presenter change. It subscribes to the new presenter's property changes,
        /// records each column's starting state, and hooks the list view's KeyDown and the filter
        /// timer.
        /// </summary>
        private void OnPresenterChanged(DependencyPropertyChangedEventArgs e)
        {
            // ”дал€ем подписку со старого Presenter, если оно существовало
            if (e.OldValue is TGridViewHeaderRowPresenter)
                (e.OldValue as TGridViewHeaderRowPresenter).PropertyChanged -= OnPresenterPropertyChanged;
            // ѕодписываемс€ на новый Presenter
            if (e.NewValue is TGridViewHeaderRowPresenter)
                (e.NewValue as TGridViewHeaderRowPresenter).PropertyChanged += OnPresenterPropertyChanged;

            // —охран€ем данные о колонках, если Presenter содержит коллекцию Columns
            if (e.NewValue is TGridViewHeaderRowPresenter)
            {
                var presenter = e.NewValue as TGridViewHeaderRowPresenter;
                int origOrder = 0;
                // OrigOrder numbers columns 0, 1, 2… in their current order. Width, sort
                // direction, sort index and default-sort flags are saved so ResetColumnsToDefaults
                // can restore them.
                foreach (TGridViewColumn packet in presenter.Columns)
                {
                    packet.OrigOrder = origOrder++;
                    packet.OrigWidth = packet.Width;
                    packet.OrigSortDirection = packet.SortDirection;
                    packet.OrigSortIndex = packet.SortIndex;
                    packet.OrigDefaultSortDirection = packet.DefaultSortDirection;
                    packet.OrigIsDefaultSortColumn = packet.IsDefaultSortColumn;
                }
                CurrentTGridViewHeaderRowPresenter = presenter;
            }

            // Attaches to the list view's KeyDown, so Ctrl+F, F3, Esc and typed characters work
            // even while focus is in the list.
            TListView lv = Helper.FindVisualParent<TListView>(this);
            if (lv != null)
            {
                lv.KeyDown += new KeyEventHandler(OnKeyDown2);
            }

            //Für AutoFilter
            timerFilter.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            // The timer runs only when PART_SearchBox_KeyUp starts it. The one-second interval
            // means the filter is applied after typing has paused for that long.
            timerFilter.Tick += new EventHandler(timerFilter_Tick);

        }

        // Ќаше локальное св-во, которое хранит Presenter, из которого получаем данные о колонках
        public TGridViewHeaderRowPresenter CurrentTGridViewHeaderRowPresenter { get; private set; }

        // хранимые значени€  которые мы запомнили при загрузке
        public void ResetColumnsToDefaults()
        {
            // Restores the values captured in OnPresenterChanged, then rebuilds the column order.
            // Nothing happens if no presenter has been set yet.
            if (CurrentTGridViewHeaderRowPresenter != null)
            {
                foreach (TGridViewColumn x in CurrentTGridViewHeaderRowPresenter.Columns)
                {
                    x.Width = x.OrigWidth;
                    x.SortDirection = x.OrigSortDirection;
                    x.SortIndex = x.OrigSortIndex;
                    x.DefaultSortDirection = x.OrigDefaultSortDirection;
                    x.IsDefaultSortColumn = x.OrigIsDefaultSortColumn;
                }

                // The columns are copied before Clear, then re-added sorted by OrigOrder. For
                // example, columns dragged into the order Size(2), Name(0), Date(1) come back as
                // Name, Date, Size.
                List<TGridViewColumn> columnsnew = CurrentTGridViewHeaderRowPresenter.Columns.OfType<TGridViewColumn>().ToList();
                CurrentTGridViewHeaderRowPresenter.Columns.Clear();
                foreach (TGridViewColumn x in columnsnew.OrderBy(n => n.OrigOrder).ToList())
                    CurrentTGridViewHeaderRowPresenter.Columns.Add(x);

                // The refresh lets the restored sort settings take effect on the displayed rows.
                if (CurrentTGridViewHeaderRowPresenter.CollectionView != null)
                    CurrentTGridViewHeaderRowPresenter.CollectionView.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Only acts in auto-filter mode. Up, Down, PageUp and PageDown move focus to the list so
        /// the rows can be navigated without leaving the search.
        /// </summary>
        private void PART_SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)  //Nur Autofilter
        {
            if (IsAutoFilterEnabled)
            {
                // Bei der automatischen Suche
                // wird DOWN und UP weitergeleitet auf die Listview
                if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Next || e.Key == Key.Prior)
                {
                    ListView.Focus();  //LISTVIEW - FOKUS!!
                    // Example: with row 2 selected and 5 rows, Down selects row 3 and is handled.
                    // With the last row or no row selected, the key is left unhandled for the
                    // list.
                    int index = ListView.GetIndexOfSelectedItem();
                    if (index != -1 && ListView.Items.Count > index + 1) //irgendeine Zeile ist ausgewählt und es gibt eine weitere Zeile
                    {
                        if (e.Key == Key.Down)
                        {
                            ListView.SetSelectedItem_ex(ListView.Items[index + 1]);
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Auto-filter key-up handler. It filters out navigation, modifier, function and
        /// search-shortcut keys, then marks the text as pending and restarts the debounce timer.
        /// </summary>
        private void PART_SearchBox_KeyUp(object sender, KeyEventArgs e)  //Autofilter und ESC
        {
            if (IsAutoFilterEnabled)
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                    _CtrlReminder = true;

                if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl ||
                    e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Next || e.Key == Key.Prior ||
                    e.Key == Key.Home || e.Key == Key.End)
                    return;

                // Ctrl+F and F3 open the search in OnKeyDown2, so their key-up must not start a
                // filter run.
                if ((Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F) || e.Key == Key.F3)
                    return;

                if (e.Key == Key.Home || e.Key == Key.End || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LWin ||
                    e.Key == Key.RWin || (e.Key >= Key.F1 && e.Key <= Key.F24) || e.Key == Key.Apps)
                    return;

                // Catches the order Ctrl-down, F-down, Ctrl-up, F-up. The Ctrl key-up set the
                // flag, and this F key-up is skipped once.
                if (_CtrlReminder && e.Key == Key.F)
                {
                    _CtrlReminder = false;
                    return;
                }

                // Text now differs from _lastSearch, so the box turns yellow until the timer
                // applies it.
                SetSearchboxColor();

                // Stop then Start resets the interval, so each key-up pushes the search back by a
                // full second.
                timerFilter.Stop();
                timerFilter.Start();
                _LastKey = e.Key;

                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    ListView.Focus();
                }

            }
        }
        /// <summary>
        /// Remembered so the timer tick can tell whether the last key was Enter, which had already
        /// moved focus to the list.
        /// </summary>
        private Key _LastKey;

        /// <summary>
        /// Stops first so the tick fires once per typing pause. After filtering, focus goes back to
        /// the search box unless Enter was the last key, so typing can continue.
        /// </summary>
        private void timerFilter_Tick(object sender, EventArgs e)
        {
            timerFilter.Stop();
            if (IsAutoFilterEnabled)
            {
                ListView.DoNotScrollIntoView = true;
                ExecuteSearch(false, true);

                if (_LastKey != Key.Enter && _LastKey != Key.Return)
                    PART_SuchboxAccess.Focus();
            }
        }

        /// <summary>
        /// Looks up the template parts and wires their events. PART_SearchBox must be found,
        /// because its own template is searched for the inner text box before any null check.
        /// </summary>
        public override void OnApplyTemplate()  //Suche-GroupPanel aufbauen
        {
            base.OnApplyTemplate();

            PART_SearchBox = Template.FindName("PART_SearchBox", this) as TextBox;

            PART_SearchButton = Template.FindName("PART_SearchButton", this) as Button;
            PART_DelSearchButton = Template.FindName("PART_DelSearchButton", this) as Button;
            PART_LeisteSchließen = Template.FindName("PART_LeisteSchließen", this) as Button;
            PART_DelGroupButton = Template.FindName("PART_DelGroupButton", this) as Button;
            // The inner box is looked up in the search box's template. When it is missing here,
            // SetSearchboxColor retries the lookup later.
            PART_TextBox_Suche = PART_SearchBox.Template.FindName("PART_TextBox_Suche", PART_SearchBox) as TextBox;


            // Auto-filter handlers go on whichever box PART_SuchboxAccess resolves to.
            // PreviewKeyDown is removed before it is added so this handler is never attached twice
            // to that box.
            if (PART_SearchBox != null)
            {
                PART_SuchboxAccess.KeyUp += PART_SearchBox_KeyUp;
                PART_SuchboxAccess.PreviewKeyDown -= PART_SearchBox_PreviewKeyDown;
                PART_SuchboxAccess.PreviewKeyDown += PART_SearchBox_PreviewKeyDown;
                PART_SuchboxAccess.LostFocus += PART_SuchboxAccess_LostFocus;
            }

            if (PART_SearchBox != null)
            {
                // KeyUp from the inner box bubbles up to the outer PART_SearchBox, so Return or
                // Tab runs a search there. Leaving the outer box also applies the text.
                PART_SearchBox.KeyUp += OnPART_SearchBoxKeyUp;
                PART_SearchBox.LostFocus += PART_SearchBox_LostFocus;
            }
            if (PART_SearchButton != null)
            {
                PART_SearchButton.Click += OnPART_SearchButtonClick;
            }
            if (PART_DelSearchButton != null)
            {
                PART_DelSearchButton.Click += PART_DelSearchButton_Click;
            }
            if (PART_LeisteSchließen != null)
            {
                PART_LeisteSchließen.Click += PART_LeisteSchließen_Click;
            }

            if (PART_DelGroupButton != null)
            {
                PART_DelGroupButton.Click += PART_DelGroupButton_Click;
            }

            // Ends by setting the initial bar visibility from the group count, text and focus, or
            // by focusing the box in auto-filter mode.
            SetEventForDelSearchButton();
            HideBar();
        }

        /// <summary>
        /// Applies the typed text when focus leaves. It does nothing when the text already matches
        /// _lastSearch.
        /// </summary>
        private void PART_SearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ExecuteSearch(true, false);
        }

        private void PART_SuchboxAccess_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes every grouping. The refresh runs even when there were none, so the view is
        /// always rebuilt.
        /// </summary>
        private void PART_DelGroupButton_Click(object sender, RoutedEventArgs e)  //Gruppenfilter
        {
            var collectionView = this.CollectionView;

            if (collectionView != null)
            {
                if (collectionView.GroupDescriptions.Count > 0)
                {
                    collectionView.GroupDescriptions.Clear();
                }
                collectionView.Refresh();
            }
        }

        /// <summary>
        /// Lazily finds the icon button inside the search box template. It wires the button only
        /// once, because later calls skip the lookup once the field is set.
        /// </summary>
        private void SetEventForDelSearchButton()
        {

            if (PART_Icon_Suche == null)
            {
                PART_Icon_Suche = PART_SearchBox.Template.FindName("PART_Icon_Suche", PART_SearchBox) as Button;
                if (PART_Icon_Suche != null)
                {
                    PART_Icon_Suche.Click += PART_Icon_Suche_Click;
                }
            }
        }

        private void PART_Icon_Suche_Click(object sender, RoutedEventArgs e)
        {
            DelSearchBox();
        }

        /// <summary>
        /// Closes the bar and resets grouping, the CustomGroup filter string and the shown text.
        /// Nothing happens when there is no collection view.
        /// </summary>
        private void PART_LeisteSchließen_Click(object sender, RoutedEventArgs e)
        {
            var cv = this.CollectionView;
            if (cv != null)
            {
                //sollte gleichzeitig die Gruppierungen löschen
                if (cv.GroupDescriptions.Count > 0)
                    cv.GroupDescriptions.Clear();

                // The cast assumes CustomGroup implements IFilter. A null CustomGroup skips only
                // the filter reset, and the text is still cleared.
                IFilter customGroup = (IFilter)cv.CustomGroup;
                if (customGroup != null)
                {
                    if (customGroup.FilterStringAccess != "")
                        customGroup.FilterStringAccess = "";
                }
                //und den angezeigten Suchtext löschen
                PART_SuchboxAccess.Text = "";
                cv.Refresh();
                HideBar();
            }
        }

        private void PART_DelSearchButton_Click(object sender, RoutedEventArgs e)
        {
            DelSearchBox();
        }

        /// <summary>
        /// Empties the text, keeps focus in the box and applies the empty search, which clears the
        /// filter unless _lastSearch was already empty.
        /// </summary>
        private void DelSearchBox()
        {
            PART_SuchboxAccess.Text = string.Empty;
            PART_SuchboxAccess.Focus();
            ExecuteSearch(true, false);
        }

        private void OnPART_SearchButtonClick(object sender, RoutedEventArgs e)
        {
            ExecuteSearch(true, false);
        }

        /// <summary>
        /// Return or Tab applies the search immediately, without waiting for the timer.
        /// </summary>
        private void OnPART_SearchBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                ExecuteSearch(false, false);
            }
        }

        /// <summary>
        /// Also acts as a late hookup: when the inner text box was not available in
        /// OnApplyTemplate, it is found and wired here.
        /// </summary>
        private void SetSearchboxColor()
        {

            if (PART_TextBox_Suche == null)
            {
                PART_TextBox_Suche = PART_SearchBox.Template.FindName("PART_TextBox_Suche", PART_SearchBox) as TextBox;
                if (PART_TextBox_Suche != null)
                {
                    PART_TextBox_Suche.KeyUp += PART_SearchBox_KeyUp;
                    PART_TextBox_Suche.PreviewKeyDown -= PART_SearchBox_PreviewKeyDown;
                    PART_TextBox_Suche.PreviewKeyDown += PART_SearchBox_PreviewKeyDown;

                }

            }
            SetEventForDelSearchButton();

            // White when the applied search is empty, green when the shown text is the applied
            // filter, and yellow when the text differs from the last applied search and is still
            // pending.
            if (_lastSearch == PART_SuchboxAccess.Text)
                if (PART_SuchboxAccess.Text == "")
                    PART_SuchboxAccess.Background = System.Windows.Media.Brushes.White;
                else
                    PART_SuchboxAccess.Background = new SolidColorBrush(Color.FromRgb(173, 235, 189));
            else
                PART_SuchboxAccess.Background = new SolidColorBrush(Color.FromRgb(255, 235, 156));
        }

        /// <summary>
        /// Neither flag changes the flow below. Every call applies the text unless it equals
        /// _lastSearch. The selection is kept across the refresh as far as the filtered rows allow.
        /// </summary>
        private void ExecuteSearch(Boolean bForce, Boolean bFromTimer)
        {

            // An unchanged text only refreshes the colour. This stops repeated triggers, such as
            // LostFocus after Enter, from filtering again.
            if (_lastSearch == PART_SuchboxAccess.Text)
            {
                SetSearchboxColor();
                return;
            }
            _lastSearch = PART_SuchboxAccess.Text;

            var cv = this.CollectionView;

            // Selected items are copied before filtering, because refreshing the view can change
            // ListView.SelectedItems.
            var items = new List<Object>();
            foreach (Object obj in ListView.SelectedItems)
                items.Add(obj);

            if (cv != null)
            {
                // Filtering depends on CustomGroup being set. Without it only _lastSearch, the bar
                // and the colour are updated.
                IFilter customGroup = (IFilter)cv.CustomGroup;
                if (customGroup != null)
                {
                    customGroup.FilterStringAccess = "";  //set to empty-trigger refresh
                    cv.Refresh();
                    if (customGroup.FilterStringAccess != PART_SuchboxAccess.Text)
                    {
                        customGroup.FilterStringAccess = PART_SuchboxAccess.Text;
                        cv.Refresh();
                    }
                    var listView = ListView;
                    // Restores the selection. The first old item that can still be selected
                    // becomes SelectedItem, and the other old items still in the list are added to
                    // SelectedItems.
                    if (listView.Items.Count > 0)//prüft ob Ergebnisse gefunden wurden 
                    {
                        ListView.SetSelectedItem_ex(null);
                        listView.UpdateLayout();
                        foreach (Object locitem in items)
                        {
                            Boolean bSelected = false;
                            if (ListView.SelectedItem == null)
                            {
                                ListView.SetSelectedItem_ex(locitem);
                                bSelected = (ListView.SelectedItem == locitem);
                            }
                            if (ListView.Items.Contains(locitem) && !bSelected)
                                ListView.SelectedItems.Add(locitem);
                        }
                        // When no earlier selection survived the filter, the first result row is
                        // selected so keyboard navigation has a starting point.
                        if (ListView.SelectedItem == null)
                            ListView.SetSelectedItem_ex(ListView.Items[0]);

                        ListView.ScrollIntoView(listView.SelectedItem);
                    }
                    else
                    {
                        ListView.SetSelectedItem_ex(null);
                    }
                }
            }
            // Runs after the filter has changed so the bar reflects the new state. In auto-filter
            // mode this returns focus to the box.
            HideBar();

            SetSearchboxColor();
        }

        /// <summary>
        /// Shows the bar while a column header is being dragged, so it is visible as a drop target.
        /// When the drag ends, HideBar decides visibility again.
        /// </summary>
        private void OnPresenterPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == TGridViewHeaderRowPresenter.IsDraggingProperty)
            {
                if ((bool)e.NewValue)
                    this.Visibility = System.Windows.Visibility.Visible;
                else
                    HideBar();
            }
        }

        /// <summary>
        /// Dieser Aufruf ACHTUNG!!! geht nur vom TListView, wo hinter den horizontalen Punkten ein Lupe Glas vorhanden ist
        /// 1231 - von hier wird dann der rote Filter angezeigt
        /// </summary>
        public void HideAndDeleteSearch()
        {
            // Applying the empty text clears the filter. Visibility then depends only on whether
            // group descriptions remain, because the text is now empty.
            PART_SuchboxAccess.Text = string.Empty;  //das Löschen bedingt anschliessend auch das Schliessen der Leiste
            ExecuteSearch(true, false);
            this.Visibility = (Items.Count > 0 || (PART_SuchboxAccess != null && !string.IsNullOrEmpty(PART_SuchboxAccess.Text))) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the bar even when it would otherwise be collapsed and puts the cursor in the
        /// search box.
        /// </summary>
        public void ShowAndFocus()
        {
            this.Visibility = System.Windows.Visibility.Visible;  //1231
            PART_SuchboxAccess.Focus();
        }

        public Boolean IsSearchBoxFocused()
        {
            return PART_SuchboxAccess.IsFocused;
        }

        /// <summary>
        /// Handles keys pressed in the list view. Ctrl+F or F3 open and focus the search (selecting
        /// the text when the bar is already visible). Esc clears the search and returns focus to
        /// the list.
        /// </summary>
        private void OnKeyDown2(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (((e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) ||
                e.Key == Key.F3))
            {
                if (this.Visibility == Visibility.Visible)
                {
                    PART_SuchboxAccess.Focus();  //Textbox - FOKUS
                    PART_SuchboxAccess.SelectAll();
                }
                else
                {
                    this.Visibility = System.Windows.Visibility.Visible;
                    PART_SuchboxAccess.Focus();  //Textbox - FOKUS
                }
                return;
            }

            // Reuses the clear-button handler, so Esc clears the text and applies the empty search
            // before focus goes back to the list.
            if (e.Key == Key.Escape)
            {
                PART_DelSearchButton_Click(PART_DelSearchButton, new RoutedEventArgs(ButtonBase.ClickEvent));
                ListView.Focus();
                e.Handled = true;
                return;
            }

            if (IsAutoFilterEnabled)
            {

                // In auto-filter mode navigation, modifier, function and Alt/Ctrl chords stay with
                // the list. Only plain typing keys switch over to the search box.
                if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl ||
                    e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Next || e.Key == Key.Prior ||
                    e.Key == Key.Home || e.Key == Key.End || e.Key == Key.RightAlt ||
                    e.Key == Key.LWin || e.Key == Key.RWin || (e.Key >= Key.F1 && e.Key <= Key.F24) || e.Key == Key.Apps ||
                    Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control ||
                    Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                    return;

                if (e.Key == Key.C && (Keyboard.Modifiers == ModifierKeys.Control))
                    return;

                this.Visibility = System.Windows.Visibility.Visible;

                SetSearchboxColor();
                // Typing in the list while the box is unfocused starts a fresh search instead of
                // appending to the old text.
                if (!PART_SuchboxAccess.IsFocused)
                    PART_SuchboxAccess.Text = "";
                PART_SuchboxAccess.Focus();  //Textbox - FOKUS
            }
        }

        /// <summary>
        /// In auto-filter mode the bar keeps its current visibility and only takes focus. Otherwise
        /// it is collapsed only when there are no group descriptions and the box is empty and
        /// unfocused.
        /// </summary>
        private void HideBar()
        {
            if (IsAutoFilterEnabled)
            {
                PART_SuchboxAccess.Focus();
            }
            else
                this.Visibility = (Items.Count > 0 || (PART_SuchboxAccess != null && (!String.IsNullOrEmpty(PART_SuchboxAccess.Text) ||
                    PART_SuchboxAccess.IsFocused))) ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Group
        /// <summary>
        /// Each group description is shown in a TGridViewGroupItem, the type whose mouse events
        /// drive the drag handlers below.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TGridViewGroupItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Items that are already group items are used as their own containers, so no extra wrapper
        /// is created.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TGridViewGroupItem;
        }
        #endregion

        /// <summary>
        /// Hit-tests by comparing the point with each container's bounds in this panel's
        /// coordinates. Edges are excluded, so a point exactly on a border matches no item.
        /// </summary>
        private TGridViewGroupItem FindGroupItem(Point pos)
        {
            foreach (TGroupDescription gd in ItemsSource)
            {
                TGridViewGroupItem groupItem = this.ItemContainerGenerator.ContainerFromItem(gd) as TGridViewGroupItem;
                Point p = groupItem.TransformToAncestor(this).Transform(new Point(0, 0));
                if (pos.X > p.X && pos.Y > p.Y && pos.X < p.X + groupItem.ActualWidth && pos.Y < p.Y + groupItem.ActualHeight)
                {
                    return groupItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Records where the press happened. Dragging starts only when the mouse later moves more
        /// than 4 pixels from this point.
        /// </summary>
        internal void OnGroupItemMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            lastdown = e.GetPosition(this);
            down = true;
        }

        internal void OnGroupItemMouseMove(MouseEventArgs e)
        {
            // Handles a drag whose button release was missed. After twelve moves with the button
            // up (iUp counts 0 to 11), the adorners are removed and the drag ends.
            if ((down && adorner != null) && e.LeftButton == MouseButtonState.Released)
            {
                if (iUp > 10)
                {
                    RemoveItemFromAdornerLayer();
                    iUp = 0;
                }
                else
                    iUp++;
            }

            Point pos = e.GetPosition(this);
            // Dragging begins once the mouse has moved more than 4 pixels on either axis since the
            // press. The item under the point and the grab offset inside it are fixed on first
            // detection.
            if (Math.Abs(lastdown.X - pos.X) > 4 || Math.Abs(lastdown.Y - pos.Y) > 4)
            {
                if (down)
                {
                    if (item == null)
                    {
                        item = FindGroupItem(pos);
                        pInItem = e.GetPosition(item);
                    }
                    if (item != null && !dragging)
                    {
                        adorner = new TGridViewVisualBrushAdorner(item, item);
                        separator = new TGridViewSeparatorAdorner(item, item);
                        // Adorners go on the adorner layer of the window content, so the dragged
                        // image and separator can move freely over the whole window.
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this).Content as Visual);
                        layer.Add(adorner);
                        layer.Add(separator);
                        dragging = true;
                        item.SuppressClickEvent = true;
                    }
                }
            }
            if (adorner != null)
            {
                // The ghost follows the mouse relative to the grab point. Multiplying by the
                // combined scale keeps it under the cursor when ancestors are scaled.
                adorner.LeftOffset = (e.GetPosition(item).X - pInItem.X) * GetTotalTransformScale();
                adorner.TopOffset = (e.GetPosition(item).Y - pInItem.Y) * GetTotalTransformScale();

                // Over another group item, the separator marks the drop spot. EndSeparator is true
                // when dragging to the right, e.g. from index 0 onto index 2.
                TGridViewGroupItem groupItem = FindGroupItem(e.GetPosition(this));
                if (groupItem != null && groupItem != item)
                {
                    int iPos = ItemContainerGenerator.IndexFromContainer(item);
                    int iPosNew = ItemContainerGenerator.IndexFromContainer(groupItem);
                    separator.Visibility = Visibility.Visible;
                    separator.EndSeparator = iPos < iPosNew;
                    try   //wegen Geister - Exception
                    {
                        separator.LeftOffset = item.PointFromScreen(groupItem.PointToScreen(new Point(0, 0))).X * GetTotalTransformScale();
                        separator.TopOffset = item.PointFromScreen(groupItem.PointToScreen(new Point(0, 0))).Y * GetTotalTransformScale();
                    }
                    catch { }
                    separator.Width = groupItem.ActualWidth;
                }
                else if (groupItem == null && pos.X >= 0 && pos.X < this.ActualWidth && pos.Y >= 0 && pos.Y < this.ActualHeight)
                {
                    // Over empty space inside the panel, the separator goes at the last group
                    // item. It is hidden when that last item is the one being dragged.
                    ObservableCollection<GroupDescription> items = this.ItemsSource as ObservableCollection<GroupDescription>;
                    if (items != null)
                    {
                        groupItem = ItemContainerGenerator.ContainerFromItem(items.Last()) as TGridViewGroupItem;
                        separator.EndSeparator = true;
                        separator.Visibility = groupItem == item ? Visibility.Hidden : Visibility.Visible;
                        try   //wegen Geister - Exception
                        {
                            separator.LeftOffset = item.PointFromScreen(groupItem.PointToScreen(new Point(0, 0))).X * GetTotalTransformScale();
                            separator.TopOffset = item.PointFromScreen(groupItem.PointToScreen(new Point(0, 0))).Y * GetTotalTransformScale();
                        }
                        catch { }
                        separator.Width = groupItem.ActualWidth;
                    }
                }
                else
                {
                    separator.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Fügt die Transformationen der Eltern-Elemente zusammen um daraus den Skalierungsfaktor zurückgeben zu können.
        /// </summary>
        /// <returns>Der Zusammengefasste Skalierungsfaktor.</returns>
        private double GetTotalTransformScale()
        {
            // Multiplies the M11 values of every transform from this panel up to the visual root.
            // Example: scales of 1.5 and 2 give 3.
            double scale = 1.0;

            DependencyObject parent = this;
            do
            {
                Visual parentVisual = parent as Visual;
                if (parentVisual != null)
                {
                    Transform transform = VisualTreeHelper.GetTransform(parentVisual);
                    if (transform != null)
                    {
                        // Only uniform scales without rotation, skew or translation count. A
                        // transform that also has an offset is ignored entirely.
                        if (transform.Value.M12 == 0)
                            if (transform.Value.M21 == 0)
                                if (transform.Value.OffsetX == 0)
                                    if (transform.Value.OffsetY == 0)
                                        if (transform.Value.M11 == transform.Value.M22)
                                        {
                                            scale *= transform.Value.M11;
                                        }
                    }
                }
                // Climbs via the visual parent until the root is reached.
                parent = VisualTreeHelper.GetParent(parent);
            }
            while (parent != null);

            return scale;
        }

        /// <summary>
        /// Ends a drag. Nothing changes when no item is being dragged, but the press state is
        /// cleared in every case.
        /// </summary>
        internal void OnGroupItemMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (item != null)
            {
                Point pos = e.GetPosition(this);
                // Releasing outside the panel removes that grouping. For example, dropping below
                // the strip removes it and the view regroups without it.
                if (pos.X < 0 || pos.X > this.ActualWidth || pos.Y < 0 || pos.Y > this.ActualHeight)  //aus der Gruppierung ziehen
                {
                    ObservableCollection<GroupDescription> items = this.ItemsSource as ObservableCollection<GroupDescription>;
                    if (items != null)
                    {
                        items.Remove(ItemContainerGenerator.ItemFromContainer(item) as GroupDescription);
                        CollectionView.Refresh();
                    }
                }
                else  //Gruppierung verschieben
                {
                    ObservableCollection<GroupDescription> items = this.ItemsSource as ObservableCollection<GroupDescription>;
                    if (items != null)
                    {
                        TGridViewGroupItem groupItem = FindGroupItem(pos);
                        if (groupItem != item)  //Gruppierung verschieben
                        {
                            int iPos = ItemContainerGenerator.IndexFromContainer(item);
                            int iPosNew;
                            // With groups [A,B,C], dropping A onto C moves it from 0 to 2, giving
                            // [B,C,A]. Dropping on empty space inside the panel moves it to the
                            // last position.
                            if (groupItem == null)
                                iPosNew = items.Count - 1;
                            else
                                iPosNew = ItemContainerGenerator.IndexFromContainer(groupItem);
                            items.Move(iPos, iPosNew);
                            CollectionView.Refresh();
                        }
                    }
                }
                RemoveItemFromAdornerLayer();
            }
            down = false;
            item = null;
        }

        /// <summary>
        /// Removes both adorners and resets every drag field, so the next press starts clean. It
        /// uses item, so it must run while item is still set.
        /// </summary>
        private void RemoveItemFromAdornerLayer()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this).Content as Visual);
            layer.Remove(adorner);
            layer.Remove(separator);
            adorner = null;
            dragging = false;
            item.SuppressClickEvent = false;
            down = false;
            item = null;
        }

        internal void OnGroupItemLostMouseCapture(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Drag state: press point, grab offset within the item, the two adorners, the dragged
        /// container, drag flags and the released-button move counter.
        /// </summary>
        Point lastdown;
        Point pInItem;
        TGridViewVisualBrushAdorner adorner;
        TGridViewSeparatorAdorner separator;
        TGridViewGroupItem item;
        bool dragging = false;
        bool down = false;
        int iUp = 0;

        /// <summary>
        /// Clears and applies the empty search only when the inner text box exists and is not
        /// focused. It returns whether it did so.
        /// </summary>
        internal bool ClearSearchBoxIfNotFocused()
        {
            if ((PART_TextBox_Suche != null) && (!PART_TextBox_Suche.IsFocused))
            {
                PART_TextBox_Suche.Text = "";
                ExecuteSearch(true, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only empties the inner box. No search runs, so the filter and _lastSearch keep their
        /// previous values.
        /// </summary>
        internal void ClearSearchBox()
        {
            if (PART_TextBox_Suche != null)
            {
                PART_TextBox_Suche.Text = "";
            }
        }
    }
}
