/*
 * Implements a searchable drop-down: text typed into acbTextBox filters the items of acbListBox,
 * which is shown in acbPopup, and the control tentatively selects the best match. All selection
 * changes go through SetSelectedItem, which resolves the given object to a PflegeListBoxItem. It
 * treats arrow-key, click-in-list and filter moves as temporary, and mouse-up, Tab, Enter and
 * public setters as committing. A committing change clears the filter, validates, raises
 * SelectionChanged and can move focus, and on the create element it may call CreateNewElement.
 * Guard fields (_inSetSelectedItem, _inSetText, _inRefreshView, _inAddRemoveSpecialElements) keep
 * the control's own updates to text, view and items from being handled again as user input. The
 * class also keeps an undo snapshot and a default value, and repositions or closes the popup when
 * the host window moves, changes state or zooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Ribbon;
using Ribbon.Ribbon;

namespace BelveDex.PflegeControls
{
    /// <summary>
    /// Interaction logic for TExtendedAutoCompleteBox.xaml
    /// </summary>
    public partial class TExtendedAutoCompleteBox : UserControl, INotifyPropertyChanged, IUndoable, IDefaultable, IFocusOverrideable
    {
        /// <summary>
        /// Called with the current text box text when the create element is committed. A non-null
        /// return counts as a created element. A null return means nothing was created, and focus
        /// goes back to the text box.
        /// </summary>
        public delegate Object CreateNewEventHandler(Object sender, String SearchText);
        
        /// <summary>
        /// Only TemporaryMouseOrKeyboardMove and TemporaryFilter count as temporary. MouseUp, Tab
        /// and Enter additionally close the popup and move focus after the event is raised.
        /// </summary>
        public enum SelectedItemChangeType
        {
            TemporaryMouseOrKeyboardMove, TemporaryFilter, MouseUp, Tab, Enter, LostFocus, PublicSetFirstItem, PublicSetSelectedItem, PublicResetSelection, PublicSetUndoValue, PublicSetDefaultValue
        }

        /// <summary>
        /// This is the event arguments used for the SelectionChanged event of the
        /// ExtendedAutoCompleteBox.
        /// </summary>
        public class AcbSelectionChangedEventArgs : HandledEventArgs
        {
            /// <summary>
            /// Only the control builds these arguments. FocusAlreadyChanged starts false, and a
            /// handler sets it to true to stop MoveFocusImpl from running afterwards.
            /// </summary>
            internal AcbSelectionChangedEventArgs(PflegeListBoxItem selectedItem, bool isTemporary, SelectedItemChangeType selectedItemChangeType)
            {
                SelectedItem = selectedItem;
                IsTemporary = isTemporary;
                SelectedItemChangeType = selectedItemChangeType;
            }

            /// <summary>
            /// Returns the current selected item.
            /// </summary>
            public PflegeListBoxItem SelectedItem { get; private set; }

            /// <summary>
            /// Indicates wether this selection-change is a temporary one, 
            /// for example with arrow-keys or from this filtering.
            /// </summary>
            public Boolean IsTemporary { get; private set; }

            /// <summary>
            /// Indicates the reason of this selection-change.
            /// </summary>
            public SelectedItemChangeType SelectedItemChangeType { get; private set; }

            /// <summary>
            /// Indicates that the focus was already changed and no more 
            /// focus-changing is neccessary.
            /// </summary>
            public Boolean FocusAlreadyChanged { get; set; }
        }

        /// <summary>
        /// Sorts the items by order and description or by description only.
        /// </summary>
        public class OrderComparer : IComparer
        {
            /// <summary>
            /// Any value other than SORTMODE_ORDER_AND_DESCRIPTION sorts by description, with
            /// special elements placed last.
            /// </summary>
            private Int32 _mode = SORTMODE_ORDER_AND_DESCRIPTION;

            public OrderComparer(Int32 mode)
            {
                _mode = mode;
            }

            /// <summary>
            /// In order mode, OrderOverride replaces Order when set. For example, an item with
            /// Order 10 and override 5 sorts before one with Order 7, and equal orders fall back to
            /// DisplayMember. In description mode, special elements go after every ordinary item.
            /// </summary>
            public int Compare(object o1, object o2)
            {
                PflegeListBoxItem item1 = o1 as PflegeListBoxItem;
                PflegeListBoxItem item2 = o2 as PflegeListBoxItem;
                // Objects that are not PflegeListBoxItem compare as equal, so their relative
                // position is left to the sort.
                if (item1 == null || item2 == null)
                {
                    return 0;
                }

                if (_mode == SORTMODE_ORDER_AND_DESCRIPTION)
                {
                    int order1 = item1.OrderOverride ?? item1.Order;
                    int order2 = item2.OrderOverride ?? item2.Order;
                    int result = order1.CompareTo(order2);
                    if (result == 0)
                    {
                        return item1.DisplayMember.CompareTo(item2.DisplayMember);
                    }
                    return result;
                }

                // Reached for SORTMODE_DESCRIPTION and any unknown mode.
                TheBaseSpecialElement special1 = item1 as TheBaseSpecialElement;
                TheBaseSpecialElement special2 = item2 as TheBaseSpecialElement;
                if (special1 != null && special2 != null)
                {
                    return special1.Order.CompareTo(special2.Order);
                }
                // Only the first item is special, so returning 1 puts it after the ordinary item;
                // the next branch mirrors this.
                if (special1 != null)
                {
                    return 1;
                }
                if (special2 != null)
                {
                    return -1;
                }
                return item1.DisplayMember.CompareTo(item2.DisplayMember);
            }
        }

        /// <summary>
        /// SelectionChanged event
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// SelectionChangedEventHandler
        /// </summary>
        public delegate Boolean SelectionChangedEventHandler(Object sender, AcbSelectionChangedEventArgs e);

        /// <summary>
        /// CreateNewElement event
        /// </summary>
        public event CreateNewEventHandler CreateNewElement;

        #region props
        /// <summary>
        /// Null when nothing is selected or the list's selection is not a PflegeListBoxItem.
        /// </summary>
        public PflegeListBoxItem SelectedItem => this.acbListBox.SelectedItem as PflegeListBoxItem;

        public void SelectFirstItem()
        {
            // Items is the filtered and sorted view, so this picks the first visible row, not the
            // first entry of ItemsSource. As a committing change it also clears the filter and
            // raises SelectionChanged.
            if (this.acbListBox.Items.Count > 0)
            {
                this.SetSelectedItem(this.acbListBox.Items[0], SelectedItemChangeType.PublicSetFirstItem);
            }
        }

        public void SetSelectedItemContentByKey<T, T1>(Func<T, T1> f, T1 Key, bool bForceSelection = false)
        {
            // Ignored while the popup is open, so the user's browsing is not overridden, unless
            // bForceSelection is set.
            if ((!this.IsPopupOpen || bForceSelection) && this.ItemsSource != null)
            {
                // Each non-null Content is cast to T and passed to f. When no key matches, item is
                // null and the selection is cleared, which SetSelectedItem refuses while filter
                // text is typed.
                var item = this.acbListBox.ItemsSource.OfType<PflegeListBoxItem>().ToList().Where(n => n.Content != null &&
                                                                                                      ((T)n.Content) != null &&
                                                                                                      f((T)n.Content).Equals(Key)).FirstOrDefault();
                this.SetSelectedItem(item);
            }
        }

        public void ResetSelection()
        {
            // The filter is cleared first because SetSelectedItem rejects a null selection while
            // _filterText is non-empty. The text is then written through SetTextBoxText so
            // TextChanged does not filter again.
            this.ResetFilter();
            this.SetSelectedItem(null, SelectedItemChangeType.PublicResetSelection);
            this.SetTextBoxText(null);
            if (this.acbListBox.Items.Count > 0)
            {
                this.acbListBox.Items.Refresh();
                this.ScrollToItem(0);
            }
        }

        public void ScrollToItem(int ItemNr)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                // The item number is passed unchanged as the vertical offset, which means an item
                // index only when the list scrolls by items.
                scrollViewer.ScrollToVerticalOffset(ItemNr);
            }
        }

        public void SetSelectedItem(object item)
        {
            this.SetSelectedItem(item, SelectedItemChangeType.PublicSetSelectedItem);
        }

        #endregion

        #region constructors

        public TExtendedAutoCompleteBox()
            : base()
        {
            // Until an ItemsSource arrives, SetNoElementsTextVisibility(null) collapses the list
            // and shows the no-elements message.
            this.InitializeComponent();

            // Defines that this control will show up as an ACB in the UI
            this.DefaultStyleKey = typeof(TExtendedAutoCompleteBox);

            Loaded += new RoutedEventHandler(TExtendedAutoCompleteBox_Loaded);

            SetNoElementsTextVisibility(null);
        }

        void TExtendedAutoCompleteBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached to the window found through the logical tree. Without such
            // a window, no repositioning, deactivation handling or zoom handling happens.
            Window win = Helper.FindLogicalParent<Window>(this);
            if (win != null)
            {
                win.LocationChanged += new EventHandler(this.Parent_LocationChanged);
                win.StateChanged += new EventHandler(this.Parent_StateChanged);
                win.Deactivated += new EventHandler(this.Parent_Deactivated);

                RibbonWindow rw = win as RibbonWindow;
                if (rw != null)
                {
                    rw.OnZoomChanged += new RibbonWindow.ZoomChangedEventHandler(rw_OnZoomChanged);
                }
            }
        }

        #region Guard-Variables
        /// <summary>
        /// Set by a nested SetSelectedItem that really changes the selection. This lets the outer
        /// call see that a CreateNewElement handler has already selected its new item.
        /// </summary>
        bool _inCreateNewElementSelectedItemSetted = false;
        /// <summary>
        /// Nesting depth of SetSelectedItem. While it is above zero, the list's SelectionChanged
        /// handler and SaveUndo/ResetUndo do nothing, and only the outermost call validates and
        /// raises events.
        /// </summary>
        int _inSetSelectedItem = 0;
        /// <summary>
        /// True after temporary changes were raised without a later committing one. Losing focus
        /// then raises one final LostFocus event and clears the flag.
        /// </summary>
        bool _needLostFocusChangedEvent = false;
        /// <summary>
        /// True while the control writes the text itself, so acbTextBox_TextChanged does not treat
        /// it as typing.
        /// </summary>
        bool _inSetText = false;
        /// <summary>
        /// Cached row height for GetPageSize, read once from the item container style.
        /// </summary>
        double? elementHeight = null;
        /// <summary>
        /// True during view.Refresh, so selection changes caused by refreshing are not taken as
        /// user moves.
        /// </summary>
        bool _inRefreshView = false;
        #endregion

        #endregion

        /// <summary>
        /// With this property you are able to change the behavior of the AutoCompleteBox.
        /// </summary>
        public Int32 SortMode
        {
            set
            {
                // The comparer is rebuilt right away, so the view is re-sorted on assignment.
                _SortMode = value;
                ResetOrderComparer();
            }

            get
            {
                return _SortMode;
            }
        }

        /// <summary>
        /// The value for a mode where the items are sorted by their order-property and description.
        /// With this mode, an element with order 10 and description 'b' is shown before an element
        /// with order 20 and description 'a'.
        /// </summary>
        public const Int32 SORTMODE_ORDER_AND_DESCRIPTION = 1;
        /// <summary>
        /// The value for a mode where the items are sorted by their description only.
        /// With this mode, an element with order 10 and description 'b' is shown after an element
        /// with order 20 and description 'a'.
        /// </summary>
        public const Int32 SORTMODE_DESCRIPTION = 2;

        #region Admin-Informations / Private-Fields
        /// <summary>
        /// Single instances, added to and removed from the items list by reference in
        /// AddRemoveSpecialElements and identified by reference or by type elsewhere.
        /// </summary>
        private TheEmptyElement _TheEmptyElement = new TheEmptyElement();
        private TheCreateElement _TheCreateElement = new TheCreateElement();

        #region for special-behavior-solution
        /// <summary>
        /// Filled by FilterItem during each filter pass and cleared in RefreshFilter. DoFiltering
        /// prefers bestMatch, then startMatch, then firstMatch.
        /// </summary>
        Object firstMatch = null, bestMatch = null, startMatch = null;
        /// <summary>
        /// Score of the recorded match, where -1 means none. A higher score from a later item
        /// replaces the recorded one.
        /// </summary>
        Int32 firstMatchFilterErg = -1, bestMatchFilterErg = -1, startMatchFilterErg = -1;
        #endregion

        #region for textfield-behavior (set item in the best time)
        /// <summary>
        /// Null means no filtering, so every item passes. It is set from the text box by
        /// DoFilteringAndSelectItem and nulled by ResetFilter.
        /// </summary>
        String _filterText = null;
        #endregion

        /// <summary>
        /// Describes how the items should be sorted.
        /// </summary>
        private Int32 _SortMode = SORTMODE_ORDER_AND_DESCRIPTION;

        #region Is-Valid
        /// <summary>
        /// Captured on the first Validate, before any red border is applied, and restored when the
        /// control is valid again or reset.
        /// </summary>
        private System.Windows.Media.Brush _DefaultBrush = null;
        /// <summary>
        /// Null means no validation since the last outermost SetSelectedItem; the IsValid getter
        /// then validates on demand.
        /// </summary>
        Nullable<Boolean> _IsValid = null;
        #endregion
        #endregion

        #region PropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }

            // Toggling a special element rebuilds the item list and reattaches filter and sort to
            // the new list's view.
            if (info == "HasEmptyElement" || info == "HasCreateElement")
            {
                AddRemoveSpecialElements();
                ResetOrderComparer();
                return;
            }

            // Skipped while AddRemoveSpecialElements assigns its own list, which would otherwise
            // re-enter here. For example, with three items and HasCreateElement true, a new
            // ItemsSource becomes a four-item list and is then filtered with the current text.
            if (info == "ItemsSource" && !this._inAddRemoveSpecialElements)
            {
                AddRemoveSpecialElements();
                ResetOrderComparer();
                DoFilteringAndSelectItem();
            }
        }

        /// <summary>
        /// Registered as the change callback for most properties below; DisplayMemberPath has none,
        /// so changing it causes no reaction.
        /// </summary>
        private static void DependencyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((TExtendedAutoCompleteBox)o).NotifyPropertyChanged(e.Property.Name);
        }

        #endregion

        #region properties and notification

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public bool AutoSelectBuchen
        {
            get { return (bool)GetValue(AutoSelectBuchenProperty); }
            set { SetValue(AutoSelectBuchenProperty, value); }
        }

        public bool HasCreateElement
        {
            get { return (bool)GetValue(HasCreateElementProperty); }
            set { SetValue(HasCreateElementProperty, value); }
        }

        public bool HasEmptyElement
        {
            get { return (bool)GetValue(HasEmptyElementProperty); }
            set { SetValue(HasEmptyElementProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        public int AutoPopupAfterChars
        {
            get { return (int)GetValue(AutoPopupAfterCharsProperty); }
            set { SetValue(AutoPopupAfterCharsProperty, value); }
        }

        public double ListHeight
        {
            get { return (double)GetValue(ListHeightProperty); }
            set { SetValue(ListHeightProperty, value); }
        }

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(DependencyPropertyChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(DependencyPropertyChanged));

        public static readonly DependencyProperty SelectedItemTemplateProperty =
    DependencyProperty.Register("SelectedItemTemplate", typeof(DataTemplate), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(DependencyPropertyChanged));

        public static readonly DependencyProperty AutoPopupAfterCharsProperty =
            DependencyProperty.Register("AutoPopupAfterChars", typeof(int), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(0, DependencyPropertyChanged));

        public static readonly DependencyProperty ListHeightProperty =
            DependencyProperty.Register("ListHeight", typeof(double), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(388d, DependencyPropertyChanged));

        public static readonly DependencyProperty HasEmptyElementProperty =
            DependencyProperty.Register("HasEmptyElement", typeof(bool), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(false, DependencyPropertyChanged));

        public static readonly DependencyProperty HasCreateElementProperty =
            DependencyProperty.Register("HasCreateElement", typeof(bool), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(false, DependencyPropertyChanged));

        public static readonly DependencyProperty AutoSelectBuchenProperty =
            DependencyProperty.Register("AutoSelectBuchen", typeof(bool), typeof(TExtendedAutoCompleteBox), new PropertyMetadata(false, DependencyPropertyChanged));

        #endregion

        #region Selection

        private bool IsTemporarySelectedItemChangeType(SelectedItemChangeType changeType)
        {
            return changeType == SelectedItemChangeType.TemporaryFilter || changeType == SelectedItemChangeType.TemporaryMouseOrKeyboardMove;
        }

        /// <summary>
        /// Resolves item to a PflegeListBoxItem. A FrameworkElement resolves through its
        /// DataContext, a PflegeListBoxItem by reference in ItemsSource, and any other object by
        /// matching Content. The return value means accepted or handled by the create handler;
        /// callers use it as e.Handled.
        /// </summary>
        private bool SetSelectedItem(object item, SelectedItemChangeType changeType)
        {
            bool isTemporary = IsTemporarySelectedItemChangeType(changeType);
            // Only the outermost call resets validation and raises events, so changes made by
            // handlers do not fire a second round.
            bool isNested = this._inSetSelectedItem > 0;
            if (!isNested)
            {
                ResetIsValid();
            }

            bool? createResult = null;
            bool accepted = true;
            try
            {
                this._inSetSelectedItem++;
                PflegeListBoxItem newItem = null;
                if (ItemsSource != null && item != null)
                {
                    FrameworkElement element = item as FrameworkElement;
                    if (element != null)
                    {
                        if (element.DataContext is PflegeListBoxItem)
                        {
                            newItem = element.DataContext as PflegeListBoxItem;
                        }
                        else if (changeType == SelectedItemChangeType.MouseUp && !(item is ScrollViewer))
                        {
                            newItem = this.acbListBox.SelectedItem as PflegeListBoxItem;
                        }
                    }
                    else if (item is PflegeListBoxItem)
                    {
                        newItem = ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => (object)n == item);
                    }
                    else
                    {
                        newItem = ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => n.Content == item);
                    }

                    // Creation runs only for committing changes with a handler attached, and never
                    // while restoring an undo value.
                    if (newItem is TheCreateElement && !isTemporary && CreateNewElement != null && changeType != SelectedItemChangeType.PublicSetUndoValue)
                    {
                        // Shift+Tab on the create element skips creation. createResult false still
                        // raises the event and moves focus backwards, without changing the
                        // selection.
                        if (changeType == SelectedItemChangeType.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                        {
                            createResult = false;
                        }
                        else
                        {
                            this._inCreateNewElementSelectedItemSetted = false;
                            if (CreateNewElement(this, this.acbTextBox.Text) != null)
                            {
                                // If the handler already selected its new item through a nested
                                // call, createResult is false, so the event is raised and focus
                                // moves. Otherwise createResult is true and no event is raised.
                                createResult = !this._inCreateNewElementSelectedItemSetted;
                            }
                            else
                            {
                                createResult = true;
                                this.acbTextBox.Focus();
                            }
                        }
                    }
                }

                if (!createResult.HasValue)
                {
                    // An object that matches no item is rejected. The selection stays untouched,
                    // no event is raised, and false is returned.
                    if (newItem == null && item != null)
                    {
                        accepted = false;
                    }

                    // A null selection is refused while filter text is typed, unless filtering
                    // itself clears it. For example, Enter after text that matched nothing keeps
                    // the text and returns false, and the key handler then moves focus itself.
                    if (accepted && newItem == null && newItem != this._TheCreateElement && !String.IsNullOrEmpty(this._filterText) && changeType != SelectedItemChangeType.TemporaryFilter)
                    {
                        accepted = false;
                    }

                    if (accepted)
                    {
                        // Committing changes drop the filter so the full list shows again;
                        // temporary ones keep the user's filter.
                        if (!isTemporary)
                        {
                            ResetFilter();
                        }

                        // The list is assigned only when the item differs, which avoids an extra
                        // list SelectionChanged.
                        if (this.acbListBox.SelectedItem != newItem)
                        {
                            this.acbListBox.SelectedItem = newItem;
                            if (isNested && newItem != null)
                            {
                                this._inCreateNewElementSelectedItemSetted = true;
                            }
                        }

                        // While the user is typing a filter, temporary moves leave the typed text
                        // alone; otherwise the text box shows the item's display text.
                        if (!isTemporary || String.IsNullOrEmpty(this._filterText))
                        {
                            SetSelectionText();
                        }
                    }
                }
            }
            finally
            {
                // Decremented in finally so an exception from the create handler does not leave
                // the control treating everything as nested.
                this._inSetSelectedItem--;
            }

            if (!isNested && accepted)
            {
                // createResult true means the create handler dealt with the input, so no
                // SelectionChanged is raised.
                if (!createResult.HasValue || !createResult.Value)
                {
                    bool focusAlreadyChanged = RaiseSelectionChangedEvent(changeType);
                    if (changeType == SelectedItemChangeType.MouseUp || changeType == SelectedItemChangeType.Tab || changeType == SelectedItemChangeType.Enter)
                    {
                        ClosePopup();
                        if (!focusAlreadyChanged)
                        {
                            MoveFocusImpl(changeType);
                        }
                    }
                }
            }

            // Shift+Tab on the create element returns true through accepted, even though
            // createResult is false.
            return accepted || (createResult.HasValue && createResult.Value);
        }

        private void MoveFocusImpl(SelectedItemChangeType changeType)
        {
            // Focus moves backwards only for Shift+Tab; Shift+Enter still moves forward.
            bool forward = !((Keyboard.Modifiers & ModifierKeys.Shift) > 0 && changeType == SelectedItemChangeType.Tab);
            bool handled = false;
            if (MoveFocusEx != null)
            {
                MoveFocusEx(this, forward, out handled);
            }

            // The standard traversal from the text box runs when no MoveFocusEx delegate is set or
            // the delegate reports it did not handle the move.
            if (MoveFocusEx == null || !handled)
            {
                this.acbTextBox.MoveFocus(new TraversalRequest(forward ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous));
            }
        }

        /// <summary>
        /// Reached for user moves in the list, including SelectedIndex changes made by the
        /// arrow-key handling. Changes made inside SetSelectedItem or during a refresh are ignored.
        /// </summary>
        private void acbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._inSetSelectedItem > 0 || this._inRefreshView)
            {
                return;
            }
            SetSelectedItem(this.acbListBox.SelectedItem, SelectedItemChangeType.TemporaryMouseOrKeyboardMove);
        }

        /// <summary>
        /// Returns the handler's FocusAlreadyChanged, or false when no event was raised. For
        /// example, two arrow-key moves raise two temporary events; losing focus afterwards raises
        /// one final event with LostFocus.
        /// </summary>
        private bool RaiseSelectionChangedEvent(SelectedItemChangeType changeType)
        {
            bool isTemporary = IsTemporarySelectedItemChangeType(changeType);
            if (!isTemporary)
            {
                // Validation runs only for committing changes, so the border does not turn red
                // while the user is still browsing.
                Validate();
            }

            if (changeType == SelectedItemChangeType.LostFocus)
            {
                ClosePopup();
                // If filter text remains but a real item is selected, the full list is restored
                // and the item's text replaces the typed text.
                if (!String.IsNullOrEmpty(this._filterText) && SelectedItem != null && SelectedItem != this._TheCreateElement)
                {
                    ResetFilter();
                    SetSelectionText();
                }

                if (!this._needLostFocusChangedEvent)
                {
                    return false;
                }
                this._needLostFocusChangedEvent = false;
            }
            else if (isTemporary)
            {
                this._needLostFocusChangedEvent = true;
            }
            else
            {
                this._needLostFocusChangedEvent = false;
            }

            if (SelectionChanged != null)
            {
                AcbSelectionChangedEventArgs args = new AcbSelectionChangedEventArgs(this.acbListBox.SelectedItem as PflegeListBoxItem, isTemporary, changeType);
                SelectionChanged(this, args);
                return args.FocusAlreadyChanged;
            }
            return false;
        }

        private void SetTextBoxText(String text)
        {
            try
            {
                // The flag is cleared in finally so a failing text assignment does not leave
                // TextChanged muted.
                this._inSetText = true;
                this.acbTextBox.Text = text;
            }
            finally
            {
                this._inSetText = false;
            }
        }

        private void SetSelectionText()
        {
            PflegeListBoxItem item = this.acbListBox.SelectedItem as PflegeListBoxItem;
            if (item != null)
            {
                SetTextBoxText(item.DisplayMember);
                // All text is selected so the next keystroke replaces the item text and starts a
                // new filter.
                this.acbTextBox.SelectAll();
                return;
            }
            SetTextBoxText("");
        }

        private void acbListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // The original source is the clicked visual inside the row; SetSelectedItem maps it to
            // its item through the DataContext.
            e.Handled = SetSelectedItem(element, SelectedItemChangeType.MouseUp);
        }

        private void txtNoElementsFound_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the no-elements message commits an empty selection, which is refused while
            // filter text is typed.
            SetSelectedItem(null, SelectedItemChangeType.MouseUp);
        }

        #endregion

        #region Keyboard and focus

        private double GetPageSize()
        {
            if (!this.elementHeight.HasValue)
            {
                // The row height comes from a Height setter in the list's ItemContainerStyle, or
                // 16 when there is none, and is cached after the first call.
                IEnumerable<Setter> heightSetters = this.acbListBox.ItemContainerStyle.Setters.OfType<Setter>().Where(s => s.Property.Name == "Height");
                if (heightSetters.Any())
                {
                    this.elementHeight = double.Parse(heightSetters.First().Value.ToString());
                }
                else
                {
                    this.elementHeight = 16;
                }
            }
            // For example, a list 320 high with 16-high rows gives a page of 20 rows. The result
            // can be fractional and is floored by the callers.
            return this.acbListBox.ActualHeight / this.elementHeight.Value;
        }

        /// <summary>
        /// Handled on the preview event, so the text box does not also act on arrows, paging, Tab
        /// or Enter.
        /// </summary>
        private void acbTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool scrollIntoView = true;
            // With the popup closed and filter text present, Up or Down first restores the full
            // list and the selected item's text, so the arrows move through all items.
            if (!IsPopupOpen && !String.IsNullOrEmpty(this._filterText))
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    ResetFilter();
                    SetSelectionText();
                }
            }

            switch (e.Key)
            {
                // Alt+Up and Alt+Down arrive as Key.System with the real key in SystemKey.
                case Key.System:
                    if (e.SystemKey == Key.Up || e.SystemKey == Key.Down)
                    {
                        TogglePopup();
                    }
                    break;
                case Key.Down:
                    // This works with the popup closed too. From -1 it selects index 0, and the
                    // index change reaches acbListBox_SelectionChanged as a temporary move.
                    if (this.acbListBox.SelectedIndex != this.acbListBox.Items.Count - 1)
                    {
                        this.acbListBox.SelectedIndex++;
                    }
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (this.acbListBox.SelectedIndex > 0)
                    {
                        this.acbListBox.SelectedIndex--;
                    }
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    if (IsPopupOpen)
                    {
                        double pageSize = GetPageSize();
                        // Example: 100 items with a page of 20.5. From index 10, 10+20.5 < 99, so
                        // the index grows by 20-1 to 29, the last row of the page. From -1 it
                        // becomes 19, and from 85 it clamps to 99.
                        if (this.acbListBox.SelectedIndex + pageSize >= this.acbListBox.Items.Count - 1)
                        {
                            this.acbListBox.SelectedIndex = this.acbListBox.Items.Count - 1;
                        }
                        else
                        {
                            this.acbListBox.SelectedIndex += (int)decimal.Floor((decimal)pageSize) - (this.acbListBox.SelectedIndex == -1 ? 0 : 1);
                        }
                    }
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    if (IsPopupOpen)
                    {
                        double pageSize = GetPageSize();
                        // Example: with a page of 20.5, index 29 gives 8.5, which is not below 0,
                        // so the index becomes 29-19 = 10. Index 15 gives -5.5 and jumps to 0.
                        if (this.acbListBox.SelectedIndex - pageSize < 0d)
                        {
                            this.acbListBox.SelectedIndex = 0;
                        }
                        else
                        {
                            this.acbListBox.SelectedIndex -= (int)decimal.Floor((decimal)pageSize) - 1;
                        }
                    }
                    e.Handled = true;
                    break;
                case Key.Home:
                    // Only Ctrl alone jumps in the list. Plain Home and End fall through to the
                    // text box caret, and the key is consumed even with the popup closed.
                    if (Keyboard.Modifiers != ModifierKeys.Shift && Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (IsPopupOpen)
                        {
                            this.acbListBox.SelectedIndex = 0;
                        }
                        e.Handled = true;
                    }
                    break;
                case Key.End:
                    if (Keyboard.Modifiers != ModifierKeys.Shift && Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (IsPopupOpen)
                        {
                            this.acbListBox.SelectedIndex = this.acbListBox.Items.Count - 1;
                        }
                        e.Handled = true;
                    }
                    break;
                case Key.Tab:
                case Key.Enter:
                    {
                        SelectedItemChangeType keyChangeType = e.Key == Key.Tab ? SelectedItemChangeType.Tab : SelectedItemChangeType.Enter;
                        // The current list selection is committed. When that is rejected, focus
                        // still moves and the key is consumed, so Tab and Enter always leave the
                        // control.
                        e.Handled = SetSelectedItem(this.acbListBox.SelectedItem, keyChangeType);
                        if (!e.Handled)
                        {
                            MoveFocusImpl(keyChangeType);
                            e.Handled = true;
                        }
                        // Focus has left or the popup has closed, so scrolling is skipped.
                        scrollIntoView = false;
                    }
                    break;
            }

            if (scrollIntoView && IsPopupOpen)
            {
                this.acbListBox.ScrollIntoView(this.acbListBox.SelectedItem);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Focus returning from the control's own list is ignored, so clicking a row does not
            // reopen the popup or refilter.
            bool comesFromList = e.OldFocus != null && Helper.FindVisualParent<ListBox>(e.OldFocus as DependencyObject) == this.acbListBox;
            base.OnGotKeyboardFocus(e);
            if (comesFromList)
            {
                return;
            }

            // The popup opens on entry when AutoPopupAfterChars is 0 and nothing is chosen yet, or
            // when leftover text sits on the create element.
            if ((AutoPopupAfterChars == 0 && SelectedItem == null && ControlHelper.IsNullOrEmpty(this.acbTextBox.Text)) ||
                (!ControlHelper.IsNullOrEmpty(this.acbTextBox.Text) && SelectedItem == this._TheCreateElement))
            {
                OpenPopup();
            }

            // After a failed validation, the leftover text is filtered again so the candidates
            // show up on return.
            if (this._IsValid.HasValue && !this._IsValid.Value && !ControlHelper.IsNullOrEmpty(this.acbTextBox.Text))
            {
                DoFiltering(this.acbTextBox.Text, true);
            }

            if (!ControlHelper.IsNullOrEmpty(this.acbTextBox.Text))
            {
                this.acbTextBox.SelectAll();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Moving into the control's own list is not leaving the control, so no LostFocus event
            // is raised.
            bool goesToList = e.NewFocus != null && Helper.FindVisualParent<ListBox>(e.NewFocus as DependencyObject) == this.acbListBox;
            base.OnLostKeyboardFocus(e);
            if (goesToList)
            {
                return;
            }
            RaiseSelectionChangedEvent(SelectedItemChangeType.LostFocus);
        }

        private void acbTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._inSetText)
            {
                return;
            }

            // Every user edit refilters and may tentatively select the best match. For example,
            // with AutoPopupAfterChars 3, typing "ab" keeps the popup closed and "abc" opens it.
            DoFilteringAndSelectItem();
            if (AutoPopupAfterChars == 0 || (!String.IsNullOrEmpty(this._filterText) && this._filterText.Length >= AutoPopupAfterChars))
            {
                if (!IsPopupOpen)
                {
                    OpenPopup();
                }
            }
        }

        /// <summary>
        /// Sets the focus into the textfield
        /// </summary>
        public void SetFocus()
        {
            this.acbTextBox.Focus();
        }

        #endregion

        #region Filtering

        private void RefreshView(ListCollectionView view)
        {
            try
            {
                // Refreshing can drop the selected item from the view; the guard keeps that list
                // selection change from being taken as a user move.
                this._inRefreshView = true;
                if (view != null)
                {
                    view.Refresh();
                }
            }
            finally
            {
                this._inRefreshView = false;
            }
        }

        public void ReSortList()
        {
            // Public entry to re-run filter and sort, for example after items changed their order
            // or display text.
            if (this.acbListBox.ItemsSource != null)
            {
                ListCollectionView view = CollectionViewSource.GetDefaultView(this.acbListBox.ItemsSource) as ListCollectionView;
                RefreshView(view);
            }
        }

        private void RefreshFilter(ListCollectionView view)
        {
            // The trackers must be cleared before the refresh, because FilterItem fills them while
            // the view re-evaluates each item.
            firstMatch = null;
            bestMatch = null;
            startMatch = null;
            firstMatchFilterErg = -1;
            bestMatchFilterErg = -1;
            startMatchFilterErg = -1;
            RefreshView(view);
            SetNoElementsTextVisibility(view);
        }

        /// <summary>
        /// Called once per item by the view's Filter during a refresh. Besides deciding visibility,
        /// it records the highest-scoring item within each of the three match ranges.
        /// </summary>
        private bool FilterItem(object obj)
        {
            if (this._filterText == null)
            {
                return true;
            }

            // The create element always stays visible. It becomes firstMatch only when nothing is
            // recorded yet, and its score stays -1, so any later match range hit replaces it.
            if (obj is TheCreateElement)
            {
                if (firstMatch == null)
                {
                    firstMatch = obj as PflegeListBoxItem;
                }
                return true;
            }

            // The empty element always stays visible but is never proposed as a match.
            if (obj is TheEmptyElement)
            {
                return true;
            }

            PflegeListBoxItem item = obj as PflegeListBoxItem;
            if (item == null)
            {
                return false;
            }

            int filterResult = item.Filter(this._filterText);
            // The ranges are tested in this order and the first range containing the score
            // decides. A score outside all three hides the item.
            if (ControlHelper.Between(filterResult, PflegeListBoxItem.MATCH_RANGESTART, PflegeListBoxItem.MATCH_RANGEEND))
            {
                if (firstMatch == null || firstMatchFilterErg < filterResult)
                {
                    // firstMatch is recorded only for non-empty filter text.
                    if (this._filterText != "")
                    {
                        firstMatch = item;
                        firstMatchFilterErg = filterResult;
                    }
                }
                return true;
            }

            if (ControlHelper.Between(filterResult, PflegeListBoxItem.START_MATCH_RANGESTART, PflegeListBoxItem.START_MATCH_RANGEEND))
            {
                if (startMatch == null || startMatchFilterErg < filterResult)
                {
                    startMatch = item;
                    startMatchFilterErg = filterResult;
                }
                return true;
            }

            if (ControlHelper.Between(filterResult, PflegeListBoxItem.EXACT_MATCH_RANGESTART, PflegeListBoxItem.EXACT_MATCH_RANGEEND))
            {
                if (bestMatch == null || bestMatchFilterErg < filterResult)
                {
                    bestMatch = item;
                    bestMatchFilterErg = filterResult;
                }
                return true;
            }

            return false;
        }

        private void DoFilteringAndSelectItem()
        {
            DoFiltering(this.acbTextBox.Text, true);
        }

        private void ResetFilter()
        {
            DoFiltering(null, false);
        }

        private void DoFiltering(String filter, bool selectItem)
        {
            // The filter text is stored before the early returns so later checks in
            // SetSelectedItem see it even when no view exists.
            this._filterText = filter;
            if (this.acbListBox.ItemsSource == null || ItemsSource == null)
            {
                SetNoElementsTextVisibility(null);
                return;
            }

            ListCollectionView view = CollectionViewSource.GetDefaultView(this.acbListBox.ItemsSource) as ListCollectionView;
            if (view == null)
            {
                return;
            }

            RefreshFilter(view);
            if (!selectItem)
            {
                return;
            }

            // A selected create element is cleared first so a real match can be proposed for the
            // new text.
            if (this.acbListBox.SelectedItem == this._TheCreateElement)
            {
                SetSelectedItem(null, SelectedItemChangeType.TemporaryFilter);
            }

            if (!String.IsNullOrEmpty(filter))
            {
                // An existing real selection is kept even when it no longer matches; only an empty
                // selection or the empty element is replaced. For example, if one item scores in
                // the exact range and another in the start range, the exact one is chosen.
                Object match = bestMatch ?? startMatch ?? firstMatch;
                if ((this.acbListBox.SelectedItem == null || this.acbListBox.SelectedItem == this._TheEmptyElement) && match != null)
                {
                    SetSelectedItem(match, SelectedItemChangeType.TemporaryFilter);
                }
            }
            else if (this.acbListBox.SelectedItem != null)
            {
                SetSelectedItem(null, SelectedItemChangeType.TemporaryFilter);
            }

            if (this.acbListBox.SelectedItem != null)
            {
                this.acbListBox.ScrollIntoView(this.acbListBox.SelectedItem);
                return;
            }

            // With nothing selected, the list is scrolled back to its first visible row.
            if (this.acbListBox.Items.Count > 0)
            {
                this.acbListBox.ScrollIntoView(this.acbListBox.Items[0]);
            }
        }

        private void SetNoElementsTextVisibility(ListCollectionView view)
        {
            // The list and the message swap visibility. The message distinguishes items that exist
            // but are all filtered out from having no items at all.
            bool hasElements = view != null && view.Count > 0;
            this.acbListBox.Visibility = hasElements ? Visibility.Visible : Visibility.Collapsed;
            this.borderNoElementsFound.Visibility = hasElements ? Visibility.Collapsed : Visibility.Visible;
            if (!hasElements)
            {
                int itemCount = ItemsSource != null ? ItemsSource.OfType<PflegeListBoxItem>().Count() : 0;
                if (itemCount > 0)
                {
                    this.txtNoElementsFound.Text = "(keine Elemente gefunden)";
                    return;
                }
                this.txtNoElementsFound.Text = "(keine Elemente vorhanden)";
            }
        }

        #endregion

        #region Undo

        /// <summary>
        /// _UndoValueSet separates "nothing saved" from a saved snapshot whose item is null.
        /// </summary>
        bool _UndoValueSet = false;
        object _UndoValue = null;
        public void SaveUndo()
        {
            // Snapshots of the selected item and text are skipped while SetSelectedItem runs, so a
            // SelectionChanged handler cannot save a half-applied state.
            if (this._inSetSelectedItem == 0)
            {
                this.UndoValue = new Tuple<object, string>(this.SelectedItem, acbTextBox.Text);
                this._UndoValueSet = true;
            }
        }

        public bool DoUndo()
        {
            if (!this._UndoValueSet)
            {
                return false;
            }

            Object ItemToSave = null;
            String Text = null;
            Tuple<Object, String> UndoValTmp = this.UndoValue as Tuple<Object, String>;
            if (UndoValTmp != null)
            {
                ItemToSave = UndoValTmp.Item1;
                Text = UndoValTmp.Item2;
            }

            // True only when both item and text differ from the snapshot. For example, a different
            // item with the same text returns false, although it is still restored.
            Boolean ret = (this.SelectedItem != ItemToSave && this.acbTextBox.Text != Text);
            // PublicSetUndoValue keeps the create handler from running while the saved item is
            // restored.
            this.SetSelectedItem(ItemToSave, SelectedItemChangeType.PublicSetUndoValue);
            // With no real saved item, the saved text is restored and the list filtered to it,
            // without picking a match.
            if (ItemToSave == null || ItemToSave == this._TheCreateElement)
            {
                if (this.acbTextBox.Text != Text)
                {
                    this.SetTextBoxText(Text);
                    this.acbTextBox.SelectAll();
                    this.DoFiltering(Text, false);
                }
            }
            this.acbListBox.ScrollIntoView(this.acbListBox.SelectedItem);
            return ret;
        }

        public void ResetUndo()
        {
            // Like SaveUndo, this is ignored during SetSelectedItem.
            if (this._inSetSelectedItem == 0)
            {
                this.UndoValue = null;
                this._UndoValueSet = false;
            }
        }

        public bool ChangedSinceLastReset()
        {
            // Reports only whether a snapshot exists, not whether the value differs from it.
            return this._UndoValueSet;
        }

        /// <summary>
        /// Returns the undo value.
        /// </summary>
        public object UndoValue
        {
            get
            {
                return this._UndoValue;
            }
            set
            {
                this._UndoValue = value;
            }
        }

        #endregion

        #region Default

        /// <summary>
        /// While true, IsValue_DefaultValue reports true whatever is selected.
        /// </summary>
        bool _InDefaultValueChange = false;

        public object GetCurrentValue()
        {
            return SelectedItem;
        }

        public object GetPreviousValue()
        {
            // Without a snapshot, the current item counts as the previous value. A snapshot that
            // is not a Tuple<object, string> yields null.
            if (UndoValue == null)
                return SelectedItem;

            Tuple<Object, String> UndoValueAsTuple = UndoValue as Tuple<Object, String>;
            if (UndoValueAsTuple != null)
                return UndoValueAsTuple.Item1;

            return null;
        }

        /// <summary>
        /// Returns the DefaultValue
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Goes to IDefaultable interface
        /// </summary>
        /// <returns></returns>
        public object GetDefault()
        {
            return DefaultValue;
        }

        public void ResetValue_ToDefaultValue()
        {
            // DefaultValue is resolved like any public set: as an item by reference, or as an
            // item's Content.
            SetSelectedItem(DefaultValue, SelectedItemChangeType.PublicSetDefaultValue);
        }

        /// <summary>
        /// if Value == DefaultValue return true;
        /// </summary>
        /// <returns></returns>
        public bool IsValue_DefaultValue()
        {
            if (_InDefaultValueChange)
                return true;
            // This is a reference comparison with the selected PflegeListBoxItem, so a
            // DefaultValue given as Content does not equal the item it selected.
            return DefaultValue == SelectedItem;
        }

        public void BeginDefaultValueChange()
        {
            _InDefaultValueChange = true;
        }

        public void EndDefaultValueChange()
        {
            _InDefaultValueChange = false;
        }

        #endregion

        #region Focus

        /// <summary>
        /// The delegate for properties that want to move Focus Extended
        /// </summary>
        public dlgMoveFocus MoveFocusEx { get; set; }

        #endregion

        /// <summary>
        /// Returns the current visibility of the popup
        /// </summary>
        /// <returns></returns>
        public bool IsPopupOpen => acbPopup.IsOpen;
        /// <summary>
        /// Opens the popup
        /// </summary>
        public void OpenPopup()
        {
            // The toggle button's checked state is kept in step with the popup; the call does
            // nothing if the popup is already open.
            if (!acbPopup.IsOpen)
            {
                acbPopup.IsOpen = true;
                acbToggleButton.IsChecked = true;
            }
        }
        /// <summary>
        /// Closes the popup
        /// </summary>
        public void ClosePopup()
        {
            // It does nothing if the popup is already closed, and unchecks the toggle button along
            // with closing.
            if (acbPopup.IsOpen)
            {
                acbPopup.IsOpen = false;
                acbToggleButton.IsChecked = false;
            }
        }

        private void acbToggleButton_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup();
        }

        private void TogglePopup()
        {
            if (!IsPopupOpen)
            {
                OpenPopup();
                // On opening, the current selection is scrolled into view and the text box gets
                // focus, so keys reach acbTextBox_PreviewKeyDown.
                acbListBox.ScrollIntoView(acbListBox.SelectedItem);
                if (!acbTextBox.IsKeyboardFocused)
                {
                    acbTextBox.Focus();
                }
            }
            else
            {
                ClosePopup();
            }
        }

        #region is-valid

        /// <summary>
        /// Indicates that a selection is required for the control to be valid.
        /// </summary>
        public bool IsInputRequired { get; set; }

        /// <summary>
        /// returns true if no selection
        /// returns false if a non-empty text in the textfield is set and there wasn't found a selected item with matching name.
        /// returns true if a non-empty text in the textfield is set and there was found a selected item with matching name.
        /// returns true if a empty text in the textfield is set.
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                // Validation runs lazily, since each outermost SetSelectedItem resets _IsValid to
                // null.
                if (!_IsValid.HasValue)
                {
                    Validate();
                }
                return _IsValid.Value;
            }
        }
        private void ResetIsValid()
        {
            _IsValid = null;
            // The border is restored only if Validate has captured the default brush before.
            if (this._DefaultBrush != null)
            {
                this.acbTextBox.BorderBrush = _DefaultBrush;
            }
        }

        /// <summary>
        /// Doens't matter, what outside causes. Validation will done.
        /// Items:
        ///   returns true if no selection
        ///   returns false if a non-empty text in the textfield is set and there wasn't found a selected item with matching name.
        ///   returns true if a non-empty text in the textfield is set and there was found a selected item with matching name.
        ///   returns true if a empty text in the textfield is set.
        /// </summary>
        public void Validate()
        {
            if (this._DefaultBrush == null)
            {
                this._DefaultBrush = this.acbTextBox.BorderBrush;
            }

            if (IsInputRequired)
            {
                // The create element counts as no selection for validation. For example, text
                // "xyz" with the create element selected gives a red border even when input is
                // optional.
                if (SelectedItem == null || SelectedItem == _TheCreateElement)
                {
                    _IsValid = false;
                    this.acbTextBox.BorderBrush = System.Windows.Media.Brushes.Red;
                    return;
                }
            }

            if (!String.IsNullOrEmpty(this.acbTextBox.Text) && (SelectedItem == null || SelectedItem == _TheCreateElement))
            {
                _IsValid = false;
                this.acbTextBox.BorderBrush = System.Windows.Media.Brushes.Red;
                return;
            }
            this.acbTextBox.BorderBrush = this._DefaultBrush;
            _IsValid = true;
        }

        #endregion

        #region additional helper method
        /// <summary>
        /// This function helps us to find the scrollviewer in the listbox
        /// </summary>
        /// <returns></returns>
        private ScrollViewer GetScrollViewer()
        {
            // Null until the list's template has produced its ScrollViewer.
            return Helper.FindVisualChild<ScrollViewer>(acbListBox);
        }
        #endregion

        #region Binding internal

        internal void ResetOrderComparer()
        {
            // The filter and comparer are reattached to the view of the list's current
            // ItemsSource, which changes whenever AddRemoveSpecialElements builds a new list.
            this.SetCollectionViewFilterProperties(SortMode);
        }

        /// <summary>
        /// We have an internal guard variable to monitor if we are still adding elements.
        /// So DependencyPropertyChange-event can bypass (but not SetCollectionViewFilterProperites) the function to prevent.
        /// </summary>
        bool _inAddRemoveSpecialElements = false;
        private void AddRemoveSpecialElements()
        {
            try
            {
                this._inAddRemoveSpecialElements = true;
                if (ItemsSource != null)
                {
                    // The items are copied into a new list on every call, so the caller's
                    // collection is never modified; the control then holds its own copy.
                    List<Object> itemList = ItemsSource.OfType<Object>().ToList();

                    if (HasEmptyElement && !itemList.Contains(_TheEmptyElement))
                        itemList.Add(_TheEmptyElement);
                    else if (!HasEmptyElement && itemList.Contains(_TheEmptyElement))
                        itemList.Remove(_TheEmptyElement);

                    if (HasCreateElement && !itemList.Contains(_TheCreateElement))
                        itemList.Add(_TheCreateElement);
                    else if (!HasCreateElement && itemList.Contains(_TheCreateElement))
                        itemList.Remove(_TheCreateElement);

                    // SetCurrentValue changes the value without replacing a binding on
                    // ItemsSource. The guard flag makes the resulting change notification skip
                    // rebuilding again.
                    this.SetCurrentValue(ItemsSourceProperty, itemList);
                }
            }
            finally
            {
                this._inAddRemoveSpecialElements = false;
            }
        }

        private void SetCollectionViewFilterProperties(Int32 SortMode)
        {
            if (acbListBox.ItemsSource == null)
            {
                SetNoElementsTextVisibility(null);
                return;
            }

            ListCollectionView view = CollectionViewSource.GetDefaultView(acbListBox.ItemsSource) as ListCollectionView;
            // Without a ListCollectionView, no filter or sort is applied, though the no-elements
            // message is still updated.
            if (view != null)
            {
                view.Filter = new Predicate<object>(n => FilterItem(n));

                view.CustomSort = new OrderComparer(SortMode);
            }

            SetNoElementsTextVisibility(view);
        }
        #endregion

        #region Window Handling

        #region Draw Popup
        private void Parent_LocationChanged(object sender, EventArgs e)
        {
            RepositionPopup(sender);
        }
        private void Parent_StateChanged(object sender, EventArgs e)
        {
            RepositionPopup(sender, true);
        }
        /// <summary>
        /// A zoom change closes the popup instead of repositioning it.
        /// </summary>
        private void rw_OnZoomChanged(object sender, EventArgs e)
        {
            ClosePopup();
        }

        private void RepositionPopup(object sender, bool bStateChanged = false)
        {

            // The window is looked up again rather than taken from sender.
            Window win = Helper.FindLogicalParent<Window>(this);
            // The ±4 vertical shift applies only to state changes of an open popup when
            // Win32.IsGlassEnabled is true: +4 when maximized, -4 otherwise.
            if (bStateChanged && IsPopupOpen && Win32.IsGlassEnabled)
            {
                if (win.WindowState == WindowState.Maximized)
                {
                    // Left alternates between 0 and 0.00001 on each call, so the placement
                    // rectangle always differs from the previous one and the popup recomputes its
                    // position. For example, 0 becomes 0.00001, and the next call sets 0 again.
                    acbPopup.PlacementRectangle = new System.Windows.Rect(new System.Windows.Point(acbPopup.PlacementRectangle.Left == 0 ? 0.00001d : 0, 4),
                                                                          new System.Windows.Size(75, 25));
                }
                else
                {
                    acbPopup.PlacementRectangle = new System.Windows.Rect(new System.Windows.Point(acbPopup.PlacementRectangle.Left == 0 ? 0.00001d : 0, -4),
                                                                          new System.Windows.Size(75, 25));
                }
            }
            else
            {
                acbPopup.PlacementRectangle = new System.Windows.Rect(new System.Windows.Point(acbPopup.PlacementRectangle.Left == 0 ? 0.00001d : 0, 0),
                                                                      new System.Windows.Size(75, 25));
            }
        }
        #endregion

        private void Parent_Deactivated(object sender, EventArgs e)
        {
            // On window deactivation, the popup is taken out of its topmost state through
            // SetTopmostState.
            acbPopup.SetTopmostState(false);
        }
        #endregion
    }
}
