/*
 * A WPF user control that pairs a list of PflegeListBoxItem entries with a search text box and up
 * to three optional filter check boxes. SetFilter installs a predicate on the default collection
 * view of the list's DataContext. Each key-up that changes the search text refreshes that view,
 * and the refresh records the highest-scoring item in each match range and selects one. Arrow,
 * paging and Enter keys typed in the search box drive the list, while clicks in the list send
 * focus back to the search box. Enter or a double-click raises EditElement, and each selection
 * change is mirrored into the SelectedItem dependency property and forwarded through
 * SelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BelveDex
{
    /// <summary>
    /// Interaction logic for PflegeListBox.xaml
    /// </summary>
    public partial class PflegeListBox : UserControl
    {
        /// <summary>
        /// Column name shown for each item; it starts as null.
        /// </summary>
        static public readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(PflegeListBox), new PropertyMetadata(null));

        /// <summary>
        /// Setting this property runs ListBoxChanged, which hooks the inner list's SelectionChanged
        /// again.
        /// </summary>
        static public readonly DependencyProperty ListBoxProperty = DependencyProperty.Register("ListBox", typeof(ListBox), typeof(PflegeListBox), new PropertyMetadata(new PropertyChangedCallback(ListBoxChanged)));

        /// <summary>
        /// Registered without metadata, so it starts as null; ListBox_SelectionChanged writes it so
        /// bindings can follow the inner list's selection.
        /// </summary>
        static public readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(PflegeListBox));
        /// <summary>
        /// Label text for the first check box; null hides the box and gives it zero height, and an
        /// empty string leaves it out of filtering.
        /// </summary>
        static public readonly DependencyProperty CheckBox1TextProperty = DependencyProperty.Register("CheckBox1Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));
        static public readonly DependencyProperty CheckBox2TextProperty = DependencyProperty.Register("CheckBox2Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));
        static public readonly DependencyProperty CheckBox3TextProperty = DependencyProperty.Register("CheckBox3Text", typeof(string), typeof(PflegeListBox), new FrameworkPropertyMetadata(null));

        public delegate void EditEventHandler(object sender, RoutedEventArgs e);
        public delegate void SelectedItemChangedEventHandler(object sender, SelectionChangedEventArgs e);

        public event EditEventHandler EditElement;
        public event SelectedItemChangedEventHandler SelectedItemChanged;

        /// <summary>
        /// Holds the inner list's selection as it was at the moment its DataContext changed.
        /// </summary>
        object LastSelectedItem_BeforeDataContextChanged;

        public PflegeListBox()
        {
            InitializeComponent();
            // The constructor wires the inner list so that selection changes reach SelectedItem
            // and SelectedItemChanged.
            listBoxSubstanzen.SelectionChanged += ListBox_SelectionChanged;
            listBoxSubstanzen.DataContextChanged += listBoxSubstanzen_DataContextChanged;
        }

        private void listBoxSubstanzen_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LastSelectedItem_BeforeDataContextChanged = listBoxSubstanzen.SelectedItem;
        }

        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }

        static public void ListBoxChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The cast is not checked, so this callback assumes it only fires for PflegeListBox
            // instances.
            PflegeListBox b = o as PflegeListBox;
            b.listBoxSubstanzen.SelectionChanged += b.ListBox_SelectionChanged;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is copied into the dependency property first, so SelectedItemChanged
            // handlers can already read the new SelectedItem.
            SelectedItem = listBoxSubstanzen.SelectedItem;

            if (SelectedItemChanged != null) SelectedItemChanged(this, e);

            LastSelectedItem = listBoxSubstanzen.SelectedItem;
        }

        public void TrySelect(object item)
        {
            // Only a List<PflegeListBoxItem> item source is searched; with any other source the
            // call does nothing.
            if (listBoxSubstanzen.ItemsSource is List<PflegeListBoxItem>)
            {
                // The item can be passed three ways: as a list item matched by its EntityKey, as a
                // string compared with each item's EntityKey, or as an EntityKey compared with the
                // key of an EntityObject content.
                if (item is PflegeListBoxItem)
                {
                    var lst = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
                    var key = ((PflegeListBoxItem)item).EntityKey;

                    // Clearing first means that re-selecting the same item still produces
                    // selection changes, and if nothing matches, the selection stays empty.
                    listBoxSubstanzen.SelectedItem = null;
                    listBoxSubstanzen.SelectedItem = lst.FirstOrDefault(n => n.EntityKey == key);
                }
                else if (item is string)
                {
                    var lst = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
                    var key = item as string;
                    listBoxSubstanzen.SelectedItem = null;
                    listBoxSubstanzen.SelectedItem = lst.FirstOrDefault(n => n.EntityKey == key);
                }
                else if (item is EntityKey)
                {
                    var lst = listBoxSubstanzen.ItemsSource as List<PflegeListBoxItem>;
                    var key = item as EntityKey;

                    listBoxSubstanzen.SelectedItem = null;
                    listBoxSubstanzen.SelectedItem = lst.FirstOrDefault(n => n.Content is System.Data.Objects.DataClasses.EntityObject && (n.Content as EntityObject).EntityKey == key);
                }
            }
        }
        /// <summary>
        /// Looks up the item through the control's own DataContext, not through the list's
        /// ItemsSource. An int key of 0 selects the first item; for example, Key 0 selects item
        /// one, while Key 5 selects the first item whose non-null content, cast to T and passed
        /// through f, equals 5.
        /// </summary>
        public void SetSelectedItemContentByKey<T, T1>(Func<T, T1> f, T1 Key)
        {
            if (DataContext is List<PflegeListBoxItem>)
            {
                listBoxSubstanzen.SelectedItem = null;
                if (Key is int && Key.Equals(default(T1)))
                    listBoxSubstanzen.SelectedItem = (DataContext as List<PflegeListBoxItem>).FirstOrDefault();
                else
                    listBoxSubstanzen.SelectedItem = (DataContext as List<PflegeListBoxItem>).FirstOrDefault(n => n.Content != null && f((T)n.Content).Equals(Key));
            }
        }

        /// <summary>
        /// Set after each selection change, once SelectedItemChanged handlers have run.
        /// </summary>
        object LastSelectedItem { get; set; }

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public ListBox ListBox { get { return listBoxSubstanzen; } }

        public string CheckBox1Text { get { return (string)GetValue(CheckBox1TextProperty); } set { SetValue(CheckBox1TextProperty, value); } }
        public string CheckBox2Text { get { return (string)GetValue(CheckBox2TextProperty); } set { SetValue(CheckBox2TextProperty, value); } }
        public string CheckBox3Text { get { return (string)GetValue(CheckBox3TextProperty); } set { SetValue(CheckBox3TextProperty, value); } }

        /// <summary>
        /// These visibility and height getters depend only on whether the label is null, so a label
        /// of "" still shows the box at full height.
        /// </summary>
        public Visibility CheckBox1Visibility { get { return CheckBox1Text == null ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility CheckBox2Visibility { get { return CheckBox2Text == null ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility CheckBox3Visibility { get { return CheckBox3Text == null ? Visibility.Collapsed : Visibility.Visible; } }

        /// <summary>
        /// Row height, in device-independent units, used for each check box that has a label.
        /// </summary>
        public const double CHECKBOXHEIGHT = 25;

        public double CheckBox1Height { get { return CheckBox1Text == null ? 0 : CHECKBOXHEIGHT; } }
        public double CheckBox2Height { get { return CheckBox2Text == null ? 0 : CHECKBOXHEIGHT; } }
        public double CheckBox3Height { get { return CheckBox3Text == null ? 0 : CHECKBOXHEIGHT; } }

        /// <summary>
        /// Unchecking a box does not refilter by itself; the checkBox_Checked handler refilters
        /// when it is wired to the boxes.
        /// </summary>
        public void ResetAllCheckBoxes()
        {
            ResetCheckBox1();
            ResetCheckBox2();
            ResetCheckBox3();
        }
        public void ResetCheckBox1()
        {
            checkBox1.IsChecked = false;
        }
        public void ResetCheckBox2()
        {
            checkBox2.IsChecked = false;
        }
        public void ResetCheckBox3()
        {
            checkBox3.IsChecked = false;
        }

        /// <summary>
        /// Sends focus from the list to the search box, found by name in the Grid that holds the
        /// list; nothing happens if the parent is not a Grid.
        /// </summary>
        private void PflegeListBox_GotFocus(object sender, EventArgs e)
        {
            Grid g = (sender as ListBox).Parent as Grid;
            if (g != null)
            {
                TextBox t = g.FindName("textBoxSuche") as TextBox;
                if (t != null) t.Focus();
            }
        }
        /// <summary>
        /// The clicked element's DataContext is the list entry under the pointer, so it becomes the
        /// selection before focus moves to the search box.
        /// </summary>
        private void PflegeListBox_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            (e.Source as ListBox).SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
            PflegeListBox_GotFocus(sender, null);
        }
        /// <summary>
        /// Dragging with the left button held selects each entry the pointer passes over. A pointer
        /// over something that is not a FrameworkElement throws on the cast, and the empty catch
        /// ignores that.
        /// </summary>
        private void PflegeListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox lb = e.Source as ListBox;

                try { lb.SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext; } catch { }

                PflegeListBox_GotFocus(sender, null);
            }
        }
        private void PflegeListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Starting at the clicked ListBoxItem, this walks up the visual tree to the owning
            // ListBox. A double-click anywhere else leaves d null and does nothing.
            DependencyObject d = e.Source as System.Windows.Controls.ListBoxItem;
            while (d != null && !(d is System.Windows.Controls.ListBox))
                d = System.Windows.Media.VisualTreeHelper.GetParent(d);
            if (d is ListBox)
            {
                ListBox lb = d as ListBox;
                if (lb.SelectedItem != null) DoEdit(lb.SelectedItem);
            }
        }

        /// <summary>
        /// Escape in the search field clears non-empty text and stops the key there. When the text
        /// is already empty, Escape keeps routing.
        /// </summary>
        private void PflegeSucheTextBox_Icon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                TextBox t = sender as TextBox;
                // The editable text sits in the template part PART_TextBox_Suche, not in the outer
                // TextBox itself.
                t = t.Template.FindName("PART_TextBox_Suche", t) as TextBox;
                if (t != null && t.Text != "")
                {
                    t.Text = "";
                    t.Focus();
                    e.Handled = true;
                }
            }
        }
        private void PflegeSucheTextBox_GotFocus(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            t = t.Template.FindName("PART_TextBox_Suche", t) as TextBox;
            if (t != null) t.Focus();
        }

        /// <summary>
        /// The handler's bool result is ignored; the event only fires before every key press in the
        /// search box.
        /// </summary>
        public delegate bool PreSearchEventHandler();
        public event PreSearchEventHandler PreSearchEvent;
        private void PflegeSucheTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The search box's DataContext is expected to be the list it steers, and without
                // one no navigation happens.
                TextBox t = sender as TextBox;
                ListBox l = t.DataContext as ListBox;
                if (PreSearchEvent != null) PreSearchEvent();
                // With Shift held, navigation keys are left to the text box, for example to extend
                // a text selection.
                if (l != null && Keyboard.PrimaryDevice.Modifiers != ModifierKeys.Shift)
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                            // The index is clamped: Up at index 0 and Down on the last item leave
                            // the selection unchanged.
                            if (l.SelectedIndex > 0) l.SelectedIndex--;
                            l.ScrollIntoView(l.SelectedItem);
                            (t.Template.FindName("PART_TextBox_Suche", t) as TextBox).SelectAll();
                            e.Handled = true;
                            break;
                        case Key.Down:
                            if (l.SelectedIndex < l.Items.Count - 1) l.SelectedIndex++;
                            l.ScrollIntoView(l.SelectedItem);
                            (t.Template.FindName("PART_TextBox_Suche", t) as TextBox).SelectAll();
                            e.Handled = true;
                            break;
                        case Key.PageUp:
                        case Key.PageDown:
                        case Key.End:
                        case Key.Home:
                            // For these keys the list's own paging and Home/End handling is reused
                            // by raising synthetic key events on it.
                            RaiseKeyDownUpEvents(l, e.Key);
                            (t.Template.FindName("PART_TextBox_Suche", t) as TextBox).SelectAll();
                            e.Handled = true;
                            break;

                        case Key.Enter:
                            // Enter is not marked handled, so it keeps routing after the edit is
                            // raised.
                            if (l.SelectedItem != null) DoEdit();
                            (t.Template.FindName("PART_TextBox_Suche", t) as TextBox).SelectAll();
                            break;

                        case Key.Escape:
                            if (t.Text != "")
                            {
                                t.Text = "";
                                e.Handled = true;
                            }
                            break;
                        case Key.Tab:
                            // Handling Tab keeps focus inside the search box.
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Overload for routed focus events; like the EventArgs version, it moves focus into the
        /// template's inner text box.
        /// </summary>
        public void PflegeSucheTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Control c = sender as Control;
            TextBox t = c.Template.FindName("PART_TextBox_Suche", c) as TextBox;
            if (t != null) t.Focus();
        }

        /// <summary>
        /// The best score found so far in each match range, with -1 meaning none. The view refresh
        /// fills these, and ResetFilter clears them before each refresh.
        /// </summary>
        int ifirstMatch = -1, ibestMatch = -1, istartMatch = -1;
        PflegeListBoxItem firstMatch, bestMatch, startMatch;

        private void ResetFilter()
        {
            firstMatch = null;
            bestMatch = null;
            startMatch = null;
            ifirstMatch = -1;
            ibestMatch = -1;
            istartMatch = -1;
        }

        /// <summary>
        /// A check box with a label filters only when CheckBoxes[i].Item1 is true. If checked,
        /// every item passes. Otherwise the item passes only when the box state equals what the
        /// item's function returns, so an unchecked box with a function returning true rejects the
        /// item.
        /// </summary>
        private bool FilterItem(PflegeListBoxItem pi, string searchText, Tuple<bool, bool?>[] CheckBoxes)
        {
            bool r = true;

            if (CheckBoxes[0].Item1) r = CheckBoxes[0].Item2 == true || CheckBoxes[0].Item2 == pi.CheckBox1Func(pi.Content);
            if (r == false) return false;

            if (CheckBoxes[1].Item1) r = CheckBoxes[1].Item2 == true || CheckBoxes[1].Item2 == pi.CheckBox2Func(pi.Content);
            if (r == false) return false;

            if (CheckBoxes[2].Item1) r = CheckBoxes[2].Item2 == true || CheckBoxes[2].Item2 == pi.CheckBox3Func(pi.Content);
            if (r == false) return false;

            // The item scores itself against the text, and the score's range decides the kind of
            // match. The ranges are tested in order, and a score in none of them hides the item.
            int tr = pi.Filter(searchText);

            if (tr.Between(PflegeListBoxItem.MATCH_RANGESTART, PflegeListBoxItem.MATCH_RANGEEND))
            {
                // Only a strictly higher score replaces the stored match, so on ties the earlier
                // item in the view wins. With empty text the item stays visible but is never
                // recorded.
                if (firstMatch == null || ifirstMatch < tr)
                {
                    if (searchText != "")
                    {
                        ifirstMatch = tr;
                        firstMatch = pi;
                    }
                }
                return true;
            }
            if (tr.Between(PflegeListBoxItem.START_MATCH_RANGESTART, PflegeListBoxItem.START_MATCH_RANGEEND))
            {
                if (startMatch == null || istartMatch < tr)
                {
                    startMatch = pi;
                    istartMatch = tr;
                }
                return true;
            }
            if (tr.Between(PflegeListBoxItem.EXACT_MATCH_RANGESTART, PflegeListBoxItem.EXACT_MATCH_RANGEEND))
            {
                if (bestMatch == null || ibestMatch < tr)
                {
                    bestMatch = pi;
                    ibestMatch = tr;
                }
                return true;
            }

            return false;
        }

        public void ClearSearchBox()
        {
            textBoxSuche.Clear();
        }
        /// <summary>
        /// Check box states are captured here when the predicate is built, while the search text is
        /// read live on each evaluation, so a check box change needs a new SetFilter call but a
        /// text change only needs a refresh.
        /// </summary>
        public void SetFilter()
        {
            // Only a ListCollectionView view is filtered; with any other kind of view nothing is
            // installed.
            if (CollectionViewSource.GetDefaultView(listBoxSubstanzen.DataContext) is ListCollectionView c)
            {
                ResetFilter();
                Tuple<bool, bool?>[] Checkboxes = new Tuple<bool, bool?>[3];
                Checkboxes[0] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox1Text), checkBox1.IsChecked);
                Checkboxes[1] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox2Text), checkBox2.IsChecked);
                Checkboxes[2] = new Tuple<bool, bool?>(!string.IsNullOrEmpty(CheckBox3Text), checkBox3.IsChecked);
                // Assigning Filter re-evaluates the view, and the cast requires every item to be a
                // PflegeListBoxItem.
                c.Filter = n => FilterItem((PflegeListBoxItem)n, textBoxSuche.Text, Checkboxes);
            }
        }

        double _itemPos = 0;
        public void SavePosition()
        {
            // If the list has no visual children yet, there is no scroll viewer to read, so the
            // offset is reset to the top.
            if (VisualTreeHelper.GetChildrenCount(listBoxSubstanzen) == 0)
                _itemPos = 0;
            else
            {
                var scrollViewer = Helper.FindVisualChild<ScrollViewer>(listBoxSubstanzen);
                if (scrollViewer == null)
                    return;
                _itemPos = scrollViewer.VerticalOffset;
            }
        }
        /// <summary>
        /// Restores the vertical offset saved by SavePosition. If no scroll viewer exists yet, it
        /// retries once item containers have been generated.
        /// </summary>
        public void SetPosition()
        {
            var scrollViewer = Helper.FindVisualChild<ScrollViewer>(listBoxSubstanzen);
            if (scrollViewer == null)
            {
                // Konnte nicht gefunden werden, dann bei ItemContainerGenerator-StatusChange-Event warten, und die Suche wiederholen.
                listBoxSubstanzen.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                return;
            }

            scrollViewer.ScrollToVerticalOffset(_itemPos);
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            var containerGenerator = sender as ItemContainerGenerator;

            // The handler detaches before retrying, so each wait ends after a single successful
            // generation.
            if (containerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                containerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                SetPosition(); // Jetzt sollten die Items gefunden werden, daher starten wir einen weiteren Versuch.
            }
        }

        /// <summary>
        /// A worker thread waits half a second and then focuses the search box through
        /// Dispatcher.Invoke, because the control may only be touched on its UI thread.
        /// </summary>
        public void SetFocusToTextBox()
        {
            Thread focusThread = new Thread(new ThreadStart(delegate
            {
                Thread.Sleep(500);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    textBoxSuche.Focus();
                }));
            }));
            focusThread.Start();
        }
        /// <summary>
        /// With no argument, the current selection is edited. The item itself is passed as the
        /// event's sender.
        /// </summary>
        void DoEdit(object p = null)
        {
            if (p == null)
                p = listBoxSubstanzen.SelectedItem;

            if (EditElement != null) EditElement(p, new RoutedEventArgs());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button lives in the search box template, so its TemplatedParent is the TextBox
            // to clear before refiltering.
            TextBox t = (e.OriginalSource as Button).TemplatedParent as TextBox;
            t.Text = "";
            Keyboard.Focus(t);
            t.Focus();
            SetFilter();
        }
        /// <summary>
        /// The same argument object is raised first as KeyDown, then as KeyUp, on the given
        /// control, so it reacts as to a real key press.
        /// </summary>
        private void RaiseKeyDownUpEvents(Control lst, Key key)
        {
            KeyEventArgs p = new KeyEventArgs(InputManager.Current.PrimaryKeyboardDevice, Keyboard.PrimaryDevice.ActiveSource, Environment.ProcessorCount, key);
            p.RoutedEvent = KeyDownEvent;
            lst.RaiseEvent(p);

            p.RoutedEvent = KeyUpEvent;
            lst.RaiseEvent(p);
        }

        private void listBoxSubstanzen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The text used for the last refresh, so keys that do not change the text, such as arrows,
        /// skip refiltering.
        /// </summary>
        string search = "";
        private void textBoxSuche_KeyUp(object sender, KeyEventArgs e)
        {
            if (search != textBoxSuche.Text)
            {
                ListCollectionView c = CollectionViewSource.GetDefaultView(listBoxSubstanzen.DataContext) as ListCollectionView;
                search = textBoxSuche.Text;
                // The match trackers must be cleared before Refresh, because the refresh re-runs
                // FilterItem on each item and refills them.
                ResetFilter();
                c.Refresh();
                // The selection prefers the exact-range match, then the start-range match, then
                // the plain-range match. With none, the first visible item is selected.
                if ((bestMatch ?? startMatch ?? firstMatch) != null)
                    listBoxSubstanzen.SelectedItem = bestMatch ?? startMatch ?? firstMatch;
                else
                    listBoxSubstanzen.SelectedIndex = 0;
            }
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // Rebuilds the predicate so that it takes in the new check box states.
            SetFilter();
        }
    }
}
