/*
 * Manages keyboard focus and field-level undo for a set of WPF elements. Each manager keeps an
 * ordered queue filled by Add, and Tab or Shift+Tab on a queued element steps through that queue
 * with wrap-around, skipping elements that CanSelectElement rejects. Link elements send focus back
 * to the first selectable queue entry. Managers created with the default flag join a static
 * registry, which MoveFocusNextForElement searches. Focus and mouse events track the IUndoable
 * being edited so that Escape can restore it.
 */
using BelveDex.PflegeControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace BelveDex
{
    //------------------> QUAVABEX-Focus-Manager

    public class QUAVABEXFocusManager
    {
        /// <summary>
        /// The order of the Add calls sets the Tab order, and GetNext cycles through this list by
        /// index.
        /// </summary>
        private List<FrameworkElement> lstFocusQueue = new List<FrameworkElement>();
        /// <summary>
        /// Link elements are kept only here, never in lstFocusQueue, so GetNext never lands on
        /// them.
        /// </summary>
        private List<FrameworkElement> lstFocusLinkQueue = new List<FrameworkElement>();

        public Window MainWindow { get; set; }

        #region private

        /// <summary>
        /// Holds the last non-button element of this manager that got focus; TrySelectLastFocused
        /// returns focus to it.
        /// </summary>
        private FrameworkElement _LastFocused = null;
        /// <summary>
        /// Holds the IUndoable whose undo snapshot is current. It is replaced, and the old one
        /// reset, when focus or a click moves to another element.
        /// </summary>
        private IUndoable _LastUndoAble = null;

        #endregion

        #region Konstruktor

        /// <summary>
        /// The private constructor makes CreateManager the only way to get an instance.
        /// </summary>
        private QUAVABEXFocusManager()
        {

        }

        /// <summary>
        /// This static registry is shared by all managers and searched by MoveFocusNextForElement.
        /// Entries are only ever added to it.
        /// </summary>
        private static List<QUAVABEXFocusManager> lstManager = new List<QUAVABEXFocusManager>();

        /// <summary>
        /// Erstellt ein QUAVABEXFocusManager-Objekt und fügt es in eine zentrale Liste
        /// vom Typ static ein. Im eingestellten Mode wird für jedes QUAVABEXFocusManager
        /// Objekt die Methode MoveFocusNextForElement aufgerufen.
        /// Diese checkt, welcher FocusManager für das Element zuständig ist und
        /// bewegt appropriat den Focus.
        /// </summary>
        public static QUAVABEXFocusManager CreateManager(bool bAddToManagerList = true)
        {
            QUAVABEXFocusManager quavabexMngr = new QUAVABEXFocusManager();
            // A manager created with false still handles Tab for its own elements, but
            // MoveFocusNextForElement cannot find it.
            if (bAddToManagerList) {
                lstManager.Add(quavabexMngr);
            }
            return quavabexMngr;
        }

        /// <summary>
        /// Ruft verzögert die Methode MoveFocusNextForElement auf.
        /// </summary>
        public static void MoveFocusNextForElementWithDelay(FrameworkElement fe, Dispatcher disp)
        {
            // The worker thread sleeps 200 ms and then uses Invoke, which blocks it until
            // MoveFocusNextForElement has run on the dispatcher's thread.
            Thread thrd = new Thread(
                new ThreadStart(
                    delegate()
                    {
                        Thread.Sleep(200);
                        disp.Invoke(
                            new Action(
                                delegate()
                                {
                                    MoveFocusNextForElement(fe);
                                }
                            )
                        );
                    }
                )
            );
            thrd.Start();
        }

        /// <summary>
        /// Checks the element itself first, then the visual parents in the order
        /// Helper.FindAllVisualParent returns them, so a control nested inside a queued panel
        /// advances from the panel's slot. The result is true as soon as an owning manager is
        /// found, even if FocusNext then finds nothing to focus.
        /// </summary>
        public static bool MoveFocusNextForElement(FrameworkElement element, KeyEventArgs e = null, bool? bShift = null)
        {
            List<FrameworkElement> lstCurrentFocus = new List<FrameworkElement>();
            FrameworkElement fe = element;
            lstCurrentFocus.Add(fe);
            lstCurrentFocus.AddRange(Helper.FindAllVisualParent(fe).OfType<FrameworkElement>());
            fe = null;
            QUAVABEXFocusManager FocusMngr = null;
            foreach (FrameworkElement fe1 in lstCurrentFocus)
            {
                // If several registered managers list the same element, the first one in the
                // registry handles it.
                FocusMngr = lstManager.FirstOrDefault(n => n.lstFocusQueue.Contains(fe1));
                if (FocusMngr != null)
                {
                    fe = fe1;
                    break;
                }

            }

            if (fe != null)
            {
                FocusMngr.FocusNext(fe, e, bShift);
                return true;
            }

            return false;
        }

        #endregion

        #region Zeit-Feature

        public void TrySelectFirstWithDelay(Dispatcher disp)
        {
            SelectFirst(true, disp);
        }

        #endregion

        #region Lokale-Methoden

        public void SelectFirst(bool bFirstWithDelay = false, Dispatcher disp = null)
        {
            FrameworkElement fe = null;
            int idx = -1;

            // idx starts at -1, so the forward path of GetNext yields index 0 first. If Shift is
            // held, it yields the last entry instead. The Count + 5 bound stops the loop when
            // nothing is selectable. The queue must not be empty, because GetNext indexes it.
            for (int z = 0; z < lstFocusQueue.Count + 5; z++)
            {
                fe = GetNext(ref idx, fe);

                if (CanSelectElement(fe))
                {
                    if (bFirstWithDelay)
                    {
                        // The delayed path calls Focus() directly, bypassing the special handling
                        // for TExtendedAutoCompleteBox and DatePicker in Focus.
                        SelectWithDelay(fe, disp);
                        return;
                    }

                    Focus(fe);
                    return;
                }
            }
        }

        /// <summary>
        /// An element is selectable when it is visible, enabled, not a read-only TextBox, and
        /// either not a Control at all (such as a panel) or a tab stop or one of the listed list or
        /// autocomplete types, even when those are not tab stops.
        /// </summary>
        private static bool CanSelectElement(FrameworkElement feSelect)
        {
            Control ctrl = feSelect as Control;
            if (feSelect.Visibility == Visibility.Visible && feSelect.IsEnabled)
            {
                if (!(feSelect is TextBox && ((TextBox)feSelect).IsReadOnly))
                {
                    //Der Control-Test ist drin, da in einem UC ein Panel/Expander in dem sich eine TextBox befindet
                    //ausgewählt werden könnte. Wenn aber in dem Panel/Expander eine ReadOnlyTextBox steht, gibt es eine Endlosschleife in der Methode FocusNextElement.
                    return ctrl == null || ctrl.IsTabStop || ctrl is TExtendedAutoCompleteBox || ctrl is TListView || ctrl is System.Windows.Controls.ListBox;
                }
            }

            return false;
        }

        #endregion

        #region Events 

        #region PreviewKeyUp Event

        /// <summary>
        /// Adding the same element twice gives it two queue slots and attaches every handler twice.
        /// </summary>
        public void Add(FrameworkElement fe)
        {
            lstFocusQueue.Add(fe);
            fe.PreviewKeyDown += new KeyEventHandler(fe_PreviewKeyDown);
            fe.PreviewKeyUp += new KeyEventHandler(fe_PreviewKeyUp);
            fe.GotFocus += new RoutedEventHandler(fe_GotFocus);
            fe.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(fe_PreviewLostKeyboardFocus);
            fe.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(fe_PreviewMouseLeftButtonDown);

            if (fe is CheckBox)
            {
                ((CheckBox)fe).Checked += new RoutedEventHandler(Element_Checked);
                ((CheckBox)fe).Unchecked += new RoutedEventHandler(Element_Checked);
            }

            // Setting MoveFocusEx here replaces any delegate the element already had, so only the
            // most recently registered manager moves its focus.
            if (fe is IFocusOverrideable)
            {
                ((IFocusOverrideable)fe).MoveFocusEx = new dlgMoveFocus(MoveFocusForFocusOverrideable);
            }
        }

        /// <summary>
        /// A subscriber that sets handled to true marks the preview handled, and WPF then keeps
        /// keyboard focus on the element. No new focused element is passed on; the argument is
        /// always null.
        /// </summary>
        private void fe_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            bool handled = false;
            if (ElementGotFocus != null)
            {
                ElementGotFocus(sender, null, out handled);

            }
            e.Handled = handled;
        }

        public event dlgLostFocus ElementGotFocus;

        private void MoveFocusForFocusOverrideable(FrameworkElement current, bool bForward, out bool bMoved)
        {
            // A move forward is sent as Shift false and a move backward as Shift true. Because the
            // move goes through the static registry, bMoved is false for an element of an
            // unregistered manager.
            bMoved = MoveFocusNextForElement(current, null, !bForward);
        }

        private void Element_Checked(object sender, RoutedEventArgs e)
        {
            if (Element_MayBeChanged != null)
            {
                Element_MayBeChanged(sender);
            }
        }

        private void fe_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Element_MayBeChanged != null)
            {
                Element_MayBeChanged(sender);
            }
        }

        private void fe_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Element_MayBeChanged != null)
            {
                Element_MayBeChanged(sender);
            }
        }
        #endregion

        #region AddLink-Focus
        /// <summary>
        /// Tab or Return on a link element sends focus to the first selectable queue entry; the
        /// element itself is never in the Tab cycle.
        /// </summary>
        public void AddLink(FrameworkElement fe)
        {
            lstFocusLinkQueue.Add(fe);
            fe.PreviewKeyDown += new KeyEventHandler(fe_PreviewKeyDown_Link);
        }

        /// <summary>
        /// Any keyboard focus on a hard link, including focus from a mouse click, is immediately
        /// redirected to the first selectable queue entry.
        /// </summary>
        public void AddHardLink(FrameworkElement fe)
        {
            lstFocusLinkQueue.Add(fe);
            fe.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(fe_GotKeyboardFocus_HardLink);
        }
        #endregion

        public FrameworkElement LastFocused { get { return _LastFocused; } set { _LastFocused = value; } }

        public bool MustSelectFirst { get; set; }

        #region GotFocus Event

        private void fe_GotFocus(object sender, RoutedEventArgs e)
        {
            // Buttons are left out of LastFocused so that restoring focus lands on an input
            // element rather than on the command that was pressed.
            if (!(sender is System.Windows.Controls.Button))
            {
                _LastFocused = sender as FrameworkElement;
            }

            SaveUndoForNewElement(sender);

            if (Element_GotFocusPseudoFocus != null)
            {
                Element_GotFocusPseudoFocus(sender);
            }
            if (sender is FrameworkElement)
            {
                if ((sender as FrameworkElement).Name != null)
                {
                    string name = (sender as FrameworkElement).Name;
                }
            }

        }

        public event dlgElementGotFocus Element_GotFocusPseudoFocus;

        /// <summary>
        /// Focusing the same IUndoable again keeps its existing snapshot. A different IUndoable
        /// first resets the previous one and then saves its own state. A non-undoable element only
        /// resets the previous one.
        /// </summary>
        private void SaveUndoForNewElement(object sender)
        {
            if (sender is IUndoable)
            {
                if (_LastUndoAble != sender)
                {
                    ResetUndoField();
                    _LastUndoAble = sender as IUndoable;
                    if (_LastUndoAble != null)
                    {
                        _LastUndoAble.SaveUndo();
                    }
                }
            }
            else
            {
                ResetUndoField();
            }
        }

        private void ResetUndoField()
        {
            if (_LastUndoAble != null)
            {
                _LastUndoAble.ResetUndo();
            }
            _LastUndoAble = null;
        }

        public event dlgElementMayBeChanged Element_MayBeChanged;

        /// <summary>
        /// When true, Escape no longer triggers DoUndo, and clicks on a TCheckBox or a read-only or
        /// disabled TextBox raise Element_GotFocusPseudoFocus instead.
        /// </summary>
        public bool UndoHandledOtherwise { get; set; }
        #endregion

        #region PreviewMouseUp Event

        private void fe_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                SaveUndoForNewElement(sender);

                // Mouse down arrives before the check state toggles, so the extra SaveUndo takes a
                // fresh snapshot on every click, even when the box already holds the undo slot.
                if (sender is TCheckBox)
                {
                    if (UndoHandledOtherwise)
                    {
                        if (Element_GotFocusPseudoFocus != null)
                        {
                            Element_GotFocusPseudoFocus(sender);
                        }
                    }
                    else
                    {
                        IUndoable iundo = sender as IUndoable;
                        if (iundo != null)
                        {
                            iundo.SaveUndo();
                        }
                    }
                }

                // The undo slot is cleared even if SaveUndoForNewElement has just filled it with
                // this TextBox, so such boxes end up with no tracked undo.
                if (sender is TextBox && ((TextBox)sender).IsReadOnly
                    || sender is TextBox && !((TextBox)sender).IsEnabled)
                {
                    if (UndoHandledOtherwise)
                    {
                        if (Element_GotFocusPseudoFocus != null)
                        {
                            Element_GotFocusPseudoFocus(sender);
                        }
                    }

                    ResetUndoField();
                }
            }
        }
        #endregion

        #region PreviewKeyDown Event

        private void fe_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region TAB-Key
            if (e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // The target is computed first so that an autocomplete box can keep Tab for
                    // itself: when its popup is open, or when the cycle comes back to the box as
                    // the only selectable entry, the key is not handled here.
                    FrameworkElement fe = GetNextFocusableElement(sender as FrameworkElement, Keyboard.Modifiers == ModifierKeys.Shift);
                    if (sender is TExtendedAutoCompleteBox)
                    {
                        if (((TExtendedAutoCompleteBox)sender).IsPopupOpen || fe == sender)
                        {
                            e.Handled = false;
                            return;
                        }
                    }

                    // FocusNext marks the key handled only when it finds a target; otherwise WPF's
                    // default Tab navigation runs.
                    FocusNext(sender, e);
                }
            }
            #endregion

            // Escape restores the sender's own state but is not marked handled, so it keeps
            // routing to other handlers.
            if (e.Key == Key.Escape && !UndoHandledOtherwise)
            {
                IUndoable iundo = sender as IUndoable;
                if (iundo != null)
                {
                    iundo.DoUndo();
                }
            }
        }
        #endregion 

        #region PreviewKeyDownLink Event

        private void fe_PreviewKeyDown_Link(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                //Bei Ctrl-Tab darf nicht weitergeschaltet, sondern in alten Tabreiter gesprungen werden
                if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (sender is TExtendedAutoCompleteBox)
                    {
                        if (((TExtendedAutoCompleteBox)sender).IsPopupOpen)
                        {
                            e.Handled = false;
                            return;
                        }
                    }
                    // The key is handled so that Tab or Return does not also act on the link
                    // element after focus has moved.
                    e.Handled = true;
                    SelectFirst();
                }
            }
        }
        #endregion

        #region GotFocus_HardLink
        private void fe_GotKeyboardFocus_HardLink(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            SelectFirst();
        }
        #endregion

        #endregion

        #region Private

        private void FocusNext(object sender, KeyEventArgs e = null, bool? bShift = null)
        {
            // If sender is not in the queue, idx is -1: forward then starts at index 0, and Shift
            // starts at the last entry.
            int idx = lstFocusQueue.IndexOf(sender as FrameworkElement);
            if (lstFocusQueue.Count > 0)
            {
                // A null bShift leaves the direction to the Shift key's state at the moment
                // GetNext runs.
                FrameworkElement currentElement = GetNextFocusableElement(bShift, idx);

                if (currentElement != null)
                {
                    if (e != null)
                    {
                        e.Handled = true;
                    }
                    Focus(currentElement);
                }
            }
        }

        private FrameworkElement GetNextFocusableElement(FrameworkElement fePrevious, bool bShift = false)
        {
            if (fePrevious == null)
            {
                return null;
            }

            int idx = lstFocusQueue.IndexOf(fePrevious);
            return GetNextFocusableElement(bShift, idx);
        }

        private FrameworkElement GetNextFocusableElement(bool? bShift, int idxStart)
        {
            FrameworkElement currentElement = null;
            int cnt = 0;
            // Count + 5 steps visit every entry at least once. Example: with 3 elements, 8 steps
            // are tried before null is returned.
            while (cnt++ < (lstFocusQueue.Count + 5))
            {
                currentElement = GetNext(ref idxStart, currentElement, bShift);
                if (CanSelectElement(currentElement))
                {
                    return currentElement;
                }
            }

            return null;
        }

        /// <summary>
        /// TExtendedAutoCompleteBox and DatePicker use their own SetFocus. Any other element first
        /// becomes the logical focus within MainWindow's focus scope and then takes keyboard focus,
        /// so MainWindow must be set before this runs.
        /// </summary>
        private void Focus(FrameworkElement feSelect)
        {
            if (feSelect is TExtendedAutoCompleteBox)
            {
                ((TExtendedAutoCompleteBox)feSelect).SetFocus();
                return;
            }

            if (feSelect is DatePicker)
            {
                ((DatePicker)feSelect).SetFocus();
                return;
            }

            FocusManager.SetFocusedElement(MainWindow, feSelect);
            feSelect.Focus();
        }

        #endregion

        #region Sonstige Methoden

        /// <summary>
        /// Moves idx one step and wraps at either end. Example: with Count 4, forward from idx 3
        /// gives idx 0, and backward from idx 0 gives idx 3. A held Shift key forces the backward
        /// direction even when bShift is false.
        /// </summary>
        private FrameworkElement GetNext(ref int idx, FrameworkElement feSelect, bool? bShift = null)
        {
            if (bShift == true || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (idx > 0)
                {
                    feSelect = lstFocusQueue[--idx];
                }
                else
                {
                    idx = lstFocusQueue.Count - 1;
                    feSelect = lstFocusQueue[idx];
                }
            }
            else
            {
                if (idx < (lstFocusQueue.Count - 1))
                {
                    feSelect = lstFocusQueue[++idx];
                }
                else
                {
                    idx = 0;
                    feSelect = lstFocusQueue[idx];
                }
            }

            return feSelect;
        }

        #endregion

        #region Einrichtung des Zeit-Features

        /// <summary>
        /// After a 400 ms sleep on a worker thread, the element's own Focus() runs on the
        /// dispatcher's thread.
        /// </summary>
        public void SelectWithDelay(FrameworkElement feSelect, Dispatcher disp)
        {
            Thread thrd = new Thread(
                new ThreadStart(
                    delegate()
                    {
                        Thread.Sleep(400);
                        disp.Invoke(
                            new Action(
                                delegate()
                                {
                                    feSelect.Focus();
                                }
                            )
                        );
                    }
                )
            );
            thrd.Start();
        }

        /// <summary>
        /// FocusNext runs with a null bShift, so the Shift state when the dispatcher executes it,
        /// not when this method is called, sets the direction.
        /// </summary>
        public void SelectNextWithDelay(FrameworkElement feSelect, Dispatcher disp)
        {
            Thread thrd = new Thread(
                new ThreadStart(
                    delegate()
                    {
                        Thread.Sleep(400);
                        disp.Invoke(
                            new Action(
                                delegate()
                                {
                                    FocusNext(feSelect, null);
                                }
                            )
                        );
                    }
                )
            );
            thrd.Start();
        }

        /// <summary>
        /// Waits 100 ms or 400 ms, then returns focus to LastFocused, or to the first selectable
        /// entry if that fails.
        /// </summary>
        public void TrySelectLastFocusedWithDelay(Dispatcher disp, bool bShortDelay = false)
        {
            Thread thrd = new Thread(
                new ThreadStart(
                    delegate()
                    {
                        if (bShortDelay)
                        {
                            Thread.Sleep(100);
                        }
                        else
                        {
                            Thread.Sleep(400);
                        }
                        disp.Invoke(
                            new Action(
                                delegate()
                                {
                                    if (!TrySelectLastFocused())
                                    {
                                        SelectFirst();
                                    }
                                }
                            )
                        );
                    }
                )
            );
            thrd.Start();
        }

        /// <summary>
        /// MustSelectFirst works once: the next call clears it and returns false, so
        /// TrySelectLastFocusedWithDelay falls back to SelectFirst.
        /// </summary>
        public bool TrySelectLastFocused()
        {
            bool retVal = false;

            if (MustSelectFirst)
            {
                MustSelectFirst = false;
                return false;
            }
            else
            {
                Control ctrl = _LastFocused as System.Windows.Controls.Control;
                if (_LastFocused != null && _LastFocused.IsEnabled)
                {
                    // A non-tab-stop control whose name contains "Bemerkung" is accepted here even
                    // though CanSelectElement rejects it.
                    if (CanSelectElement(_LastFocused)
                        || (ctrl != null && !ctrl.IsTabStop && ctrl.Name != null && ctrl.Name.Contains("Bemerkung")))
                    {
                        if (_LastFocused is TExtendedAutoCompleteBox)
                        {
                            ((TExtendedAutoCompleteBox)_LastFocused).SetFocus();
                        }
                        else if (_LastFocused is DatePicker)
                        {
                            ((DatePicker)_LastFocused).SetFocus();
                            // After focusing a DatePicker, the whole text of its first inner
                            // TextBox is selected, so typing replaces the date.
                            TextBox txt = Helper.FindVisualChildren<TextBox>((DatePicker)_LastFocused).FirstOrDefault();
                            if (txt != null)
                            {
                                txt.SelectAll();
                            }
                        }
                        else
                        {
                            LastFocused.Focus();
                        }

                        if (_LastFocused != null)
                        {
                            if (_LastFocused.Name != null)
                            {
                                string name = _LastFocused.Name;
                            }
                        }
                        retVal = true;
                    }
                }
            }
            return retVal;
        }
        #endregion

        #region Delegates

        /// <summary>
        /// A subscriber sets bHandled to true to keep focus on sender; see
        /// fe_PreviewLostKeyboardFocus.
        /// </summary>
        public delegate void dlgLostFocus(object sender, object newFocusedElement, out bool bHandled);
        public delegate void dlgElementGotFocus(object sender);
        public delegate void dlgElementMayBeChanged(object sender);
        #endregion
    }
}
