/*
 * Wraps a ComboBox (cmbJahrJournal) in a user control that reshapes its drop-down toggle button on
 * load, keeps an overlay panel visible, and decides when a selection counts as finished. Key and
 * mouse handlers record the last key pressed and whether the popup was open at mouse-up, and the
 * SelectionChanged handler reads that state to tell committing from arrow-key browsing. A commit
 * raises SelectionChanged2, remembers the item and moves focus to ToFocusOnSelectionComplete or
 * calls ToFocusOnSelectionCompleteDlg. Losing focus with an unreported selection also raises
 * SelectionChanged2.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelveDex
{
    /// <summary>
    /// Interaction logic for StyledCombo2.xaml
    /// </summary>
    public partial class StyledCombo2 : UserControl
    {
        public delegate void dlgFocusNextUIElement();
        /// <summary>
        /// Raised with the inner ComboBox as sender and null arguments on every commit, and on
        /// focus loss when the selection differs from the one last reported.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged2;

        public static readonly DependencyProperty ComboBoxProperty =
            DependencyProperty.Register( "ComboBox", typeof( ComboBox ),
            typeof( StyledCombo2 ) );

        public StyledCombo2()
        {
            InitializeComponent( );
            // Must follow InitializeComponent, which creates cmbJahrJournal; every handler below
            // reaches the combo through this property.
            ComboBox = cmbJahrJournal;

            ComboBox.Tag = this;        // cross reference -- BAD
        }

        /// <summary>
        /// True when the last mouse-up on the combo happened while its popup was open; cleared by
        /// mouse-down, key-down and each commit.
        /// </summary>
        private bool bMouseUp;

        /// <summary>
        /// Item last reported through SelectionChanged2, compared by reference to spot an
        /// unreported change on focus loss.
        /// </summary>
        private object _CurrentSelectedItem;
        /// <summary>
        /// Restructures the toggle button to suit the template's layout, read from the button's
        /// ColumnSpan and its parent Grid's columns, then hooks popup closing; the three flags
        /// record which layout was met and pick one of four button adjustments below.
        /// </summary>
        private void cmbJahrJournal_Loaded( object sender, RoutedEventArgs e )
        {

            bool bResized = false;

            bool bResizedFoundMethod = false;

            bool bResizedToSmall = false;

            ToggleButton main = Helper.FindVisualChild<ToggleButton>( this );

            if ( main != null )
            {

                main.Unchecked += new RoutedEventHandler( button_Unchecked );
                main.Width = 30;

                Grid parent = main.Parent as Grid;

                if ( parent != null )
                {
                    int n = ( int ) main.GetValue( Grid.ColumnSpanProperty );

                    // A span of 3 means the button covers the whole row; it is confined to the
                    // third column and the text box's margin gets a top of -4 and a bottom of 1.
                    if ( n == 3 )
                    {
                        bResized = true;

                        main.SetValue( Grid.ColumnSpanProperty, 1 );
                        main.SetValue( Grid.ColumnProperty, 2 );

                        TextBox box = Helper.FindVisualChild<TextBox>( parent );

                        if ( box != null )
                        {
                            box.Margin = new Thickness( 0, -4, 0, 1 );
                        }
                    }

                    // A parent Grid with no column definitions gets a stretching text column and
                    // an auto-sized button column; the border spans both and the last DockPanel is
                    // fixed at 33 wide.
                    if ( parent.ColumnDefinitions.Count == 0 )
                    {
                        bResizedToSmall = true;

                        parent.ColumnDefinitions.Clear( );

                        parent.ColumnDefinitions.Add( new ColumnDefinition( ) { Width = new GridLength( 1, GridUnitType.Star ) } );
                        parent.ColumnDefinitions.Add( new ColumnDefinition( ) { Width = new GridLength( 1, GridUnitType.Auto ) } );

                        main.SetValue( Grid.ColumnProperty, 1 );

                        var db = Helper.FindVisualChildren<Microsoft.Windows.Themes.ClassicBorderDecorator>( parent ).FirstOrDefault( );

                        if ( db != null )
                        {
                            db.SetValue( Grid.ColumnSpanProperty, 2 );
                        }

                        var dp = Helper.FindVisualChildren<DockPanel>( parent ).LastOrDefault( );

                        if ( dp != null )
                        {
                            dp.Width = 33;
                        }
                    }

                    // Span is read again because the step above may have changed it; a span of 3
                    // was already cut to 1, so this only catches a button that started with span
                    // 2.
                    n = ( int ) main.GetValue( Grid.ColumnSpanProperty );

                    if ( n == 2 )  // min
                    {
                        bResizedFoundMethod = true;

                        parent.ColumnDefinitions.Clear( );

                        parent.ColumnDefinitions.Add( new ColumnDefinition( ) { Width = new GridLength( 1, GridUnitType.Star ) } );
                        parent.ColumnDefinitions.Add( new ColumnDefinition( ) { Width = new GridLength( 1, GridUnitType.Auto ) } );

                        main.SetValue( Grid.ColumnSpanProperty, 1 );
                        main.SetValue( Grid.ColumnProperty, 1 );


                    }
                }


                // Only one adjustment runs, checked in the order small, resized, span 2,
                // otherwise; e.g. a template with span 3 and no columns sets two flags but takes
                // only this first branch.
                if ( bResizedToSmall )
                {
                    // make some minor adjustments to the toggle button

                    var decorator = Helper.FindVisualChild<Decorator>( main );

                    if ( decorator != null )
                    {
                        decorator.Width = 30;

                        var path = Helper.FindVisualChild<Path>( main );

                        if ( path != null )
                        {
                            var v = new Viewbox( );
                            if ( v != null )
                            {
                                v.Width = 12;
                                v.Height = 9;

                                // A new Path copying the arrow's Data and Fill goes into a 12 by 9
                                // Viewbox, which replaces the decorator's content, so the arrow is
                                // drawn at a fixed size.
                                var p = new Path( );
                                p.Data = path.Data;
                                p.Fill = path.Fill;

                                decorator.Child = v;
                                v.Child = p;
                            }
                        }
                    }



                }
                else if ( bResized )
                {
                    // make some minor adjustments to the toggle button

                    var decorator = Helper.FindVisualChild<FrameworkElement>( main );

                    if ( decorator != null )
                    {



                        var border = Helper.FindVisualChild<FrameworkElement>( decorator );

                        if ( border != null )
                        {
                            // In this layout only the element found inside the button's inner
                            // element is widened to 30; nothing else changes.
                            border.Width = 30;

                        }


                    }



                }
                else if ( bResizedFoundMethod )
                {
                    // make some minor adjustments to the toggle button

                    var decorator = Helper.FindVisualChild<Border>( main );

                    if ( decorator != null )
                    {
                        decorator.Width = 30;

                        var path = Helper.FindVisualChild<Path>( main );

                        if ( path != null )
                        {
                            var v = new Viewbox( );
                            if ( v != null )
                            {
                                v.Width = 14;
                                v.Height = 10;

                                var p = new Path( );
                                p.Data = path.Data;
                                p.Fill = path.Fill;

                                decorator.Child = v;
                                v.Child = p;
                            }
                        }
                    }


                }
                else
                {
                    // Fallback for the themed chrome: the button gets a white background, a light
                    // grey border brush, zero border thickness and a 28 by 54 size, then the same
                    // 14 by 10 arrow rebuild.
                    var decorator = Helper.FindVisualChild<Microsoft.Windows.Themes.ButtonChrome>( main );


                    if ( decorator != null )
                    {
                        // now retemplate this mofo

                        main.Background = Brushes.White;
                        main.BorderThickness = new Thickness( 0 );
                        main.BorderBrush = new SolidColorBrush( Color.FromRgb( 213, 213, 213 ) );
                        main.Margin = new Thickness( 0, 0, 2, 0 );
                        main.Height = 54;
                        main.Width = 28;

                        var path = Helper.FindVisualChild<Path>( main );

                        if ( path != null )
                        {
                            var v = new Viewbox( );
                            if ( v != null )
                            {
                                v.Width = 14;
                                v.Height = 10;

                                var p = new Path( );
                                p.Data = path.Data;
                                p.Fill = path.Fill;

                                decorator.Child = v;
                                v.Child = p;
                            }
                        }
                    }

                }
            }

            Popup popup = Helper.FindVisualChild<Popup>( this );

            if ( popup != null )
            {
                // Focus moves to the next control whenever the drop-down closes, by mouse or
                // keyboard, while the combo still holds focus.
                popup.Closed -= new EventHandler( p_Closed );
                // Removing first keeps a single subscription if Loaded runs more than once, as it
                // does when the control is loaded into the tree again.
                popup.Closed += new EventHandler( p_Closed );
            }

        }

        void p_Closed( object sender, EventArgs e )
        {
            // Focus moves only while it is still inside the combo, so a popup closing after focus
            // went elsewhere does not push it onward.
            if ( ComboBox.IsKeyboardFocusWithin )
            {
                ComboBox.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
            }
        }

        private void button_Unchecked( object sender, RoutedEventArgs e )
        {
        }

        protected override void OnLostFocus( RoutedEventArgs e )
        {
            base.OnLostFocus( e );

            setVisibility( );
        }
        public System.Windows.Controls.ComboBox ComboBox
        {
            get { return ( System.Windows.Controls.ComboBox ) this.GetValue(ComboBoxProperty); }
            set { this.SetValue(ComboBoxProperty, value); }
        }

        public bool InEditMode
        {
            get
            {
                TextBox box = EditableTextBox;

                if ( box == null )
                {
                    return false;
                }

                // True only for a partial selection; e.g. in the text "abcd", selecting 2
                // characters gives true, while selecting 0 or all 4 gives false.
                return ( box.SelectionLength != 0 && box.SelectionLength != box.Text.Length );
            }
        }

        public TextBox EditableTextBox
        {
            get
            {
                // Searched afresh on each read, so this is null until the template has created the
                // text box.
                return Helper.FindVisualChildren<TextBox>( this ).FirstOrDefault( );

            }
        }

        public UIElement ToFocusOnSelectionComplete { get; set; }

        public dlgFocusNextUIElement ToFocusOnSelectionCompleteDlg { get; set; }

        private void AutoExpandComboBoxOnGotFocus( object sender, RoutedEventArgs e )
        {

            ComboBox combo = sender as ComboBox;

            // Opens only when there is something to pick and nothing picked yet; the drop-down is
            // expanded through the UI Automation ExpandCollapse pattern.
            if ( combo != null && combo.Items.Count > 0 && combo.SelectedItem == null)
            {

                //1 ) Create the combobox AutomationPeer which can return required peers from the combobox.
                ComboBoxAutomationPeer comboxAutomationPeer = new ComboBoxAutomationPeer( combo );
                //2 ) Now get the  IExpandcollapse pattern  of the combobox. 
                IExpandCollapseProvider comboxExpandcollapseProvider = ( IExpandCollapseProvider ) comboxAutomationPeer.GetPattern( PatternInterface.ExpandCollapse );
                //3 ) Expand the combobox.
                comboxExpandcollapseProvider.Expand( );
            }
        }

        private void StackPanel_PreviewMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            ToggleButton main = Helper.FindVisualChild<ToggleButton>( this );

            if ( main != null )
            {

                // Checking the toggle button opens the drop-down, and marking the event handled
                // stops the press from going on to other handlers.
                main.IsChecked = true;
                e.Handled = true;
            }
        }

        private void cmbJahrJournal_LostFocus( object sender, RoutedEventArgs e )
        {
            setVisibility( );
        }

        private void setVisibility( )
        {
            // Only ever sets the overlay panel to Visible; the focus-loss and focus-change
            // handlers all call it.
            this.stkFakeJahrJournal.Visibility = Visibility.Visible;
        }

        private void cmbJahrJournal_PreviewLostKeyboardFocus( object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e )
        {
            // Reports a selection that changed without a commit, such as one browsed with arrow
            // keys, before focus leaves.
            if ( _CurrentSelectedItem != ComboBox.SelectedItem )
            {
                DoSelectionChanged2Event( );
            }

            setVisibility( );

        }
        private void DoSelectionChanged2Event( )
        {
            if ( SelectionChanged2 != null )
            {
                // Sender is the inner ComboBox and the arguments are null, so subscribers must not
                // read e.
                SelectionChanged2.Invoke( ComboBox, null );
            }

            // Recording the item after invoking means a focus loss right after a commit finds no
            // difference and raises nothing more.
            _CurrentSelectedItem = ComboBox.SelectedItem;
        }

        private void cmbJahrJournal_IsKeyboardFocusWithinChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            setVisibility( );
        }

        public void UpdateOverlay( )
        {
            this.txtFakeJahr.GetBindingExpression( TextBlock.TextProperty ).UpdateTarget( );
            this.txtFakeStatus.GetBindingExpression( TextBlock.TextProperty ).UpdateTarget( );
        }

        private void cmbJahrJournal_PreviewMouseUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            var popup = Helper.FindVisualChild<Popup>( this );

            // Records whether the popup was open at release, so the SelectionChanged that follows
            // a click in the open list is treated as a commit.
            bMouseUp = popup.IsOpen;

            _lastKey = Key.None;
        }

        private void cmbJahrJournal_PreviewMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            bMouseUp = false;
        }
        /// <summary>
        /// Last key seen by PreviewKeyDown and reset on mouse-up and on commit; Up and Down mean
        /// browsing, Tab and Return mean confirming.
        /// </summary>
        private Key _lastKey;

        private void cmbJahrJournal_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            var popup = Helper.FindVisualChild<Popup>( this );

            // Traced: popup closed gives no commit; open with Tab or Return commits; open with Up
            // or Down does not; open with no key and bMouseUp true commits, as after clicking an
            // item.
            bool bIsOpen = popup != null && popup.IsOpen;

            bool bIsArrowKeys = _lastKey == Key.Up || _lastKey == Key.Down;
            bool bIsEnter = _lastKey == Key.Tab || _lastKey == Key.Return;

            if ( bIsOpen && bIsEnter )
            {
                DoSelectionChanged2Event( );
                DoSelectionChanged( );
            }
            else if ( bIsOpen )
            {
                if ( !bIsArrowKeys && bMouseUp )
                {
                    DoSelectionChanged2Event( );
                    DoSelectionChanged( );
                }
            }
        }


        private void DoSelectionChanged( )
        {
            bMouseUp = false;
            _lastKey = Key.None;

            _CurrentSelectedItem = ComboBox.SelectedItem;

            // The element target wins over the delegate; keyboard focus is cleared first so the
            // combo lets go before the target takes it.
            if ( ToFocusOnSelectionComplete != null )
            {
                Keyboard.ClearFocus( );

                ToFocusOnSelectionComplete.Focus( );
            }
            else if ( ToFocusOnSelectionCompleteDlg != null )
            {
                ToFocusOnSelectionCompleteDlg( );
            }
        }

        private void StyledCombo2_PreviewKeyDown( object sender, KeyEventArgs e )
        {
            bMouseUp = false;
            _lastKey = e.Key;

            // Return or Tab commits the item whose container holds keyboard focus; items without a
            // generated container are skipped, and the loop stops at the first match.
            if ( e.Key == Key.Return || e.Key == Key.Tab )
            {
                foreach ( object item in ComboBox.Items )
                {
                    ComboBoxItem container = ComboBox.ItemContainerGenerator.ContainerFromItem( item ) as ComboBoxItem;

                    if ( container != null && container.IsKeyboardFocused )
                    {
                        ComboBox.SelectedItem = item;
                        DoSelectionChanged2Event( );
                        DoSelectionChanged( );
                        return;
                    }
                }
            }
        }

        public void FocusAndOpenPopup( )
        {
            // Focuses the combo before checking the toggle button, so when the opened drop-down
            // closes p_Closed finds focus inside and moves it onward.
            this.ComboBox.Focus( );

            ToggleButton main = Helper.FindVisualChild<ToggleButton>( this );

            if ( main != null )
            {
                main.IsChecked = true;
            }

        }
    }
}
