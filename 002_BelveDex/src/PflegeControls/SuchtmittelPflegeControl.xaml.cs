/*
 * Code-behind for a WPF maintenance control that edits an item through one of two lists: a
 * strength-and-piece-count list or a substance/package-size list, only one of which is shown at a
 * time. Text edits in the header fields set the public flags ShouldUpdateRelatives and
 * OriginChanged, and this code only ever sets them to true, so reading and resetting them falls to
 * the control's users. EnableControlsForSpez switches which list, fields and entry rows are
 * visible, and IsReadOnly hides the entry rows. The PreviewKeyDown handlers inside list rows route
 * Tab and Return through MoveFocusGeneral, which walks tagged, enabled elements in numeric Tag
 * order and crosses into neighbouring rows or out to the entry fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveDex.PflegeControls
{
    /// <summary>
    /// Interaction logic for SuchtmittelPflegeControl.xaml
    /// </summary>
    public partial class SuchtmittelPflegeControl : PflegeControl
    {
        
        
        public SuchtmittelPflegeControl()
        {
            this.InitializeComponent();

            // Both steps need the named elements, so they must follow InitializeComponent; a
            // zero-height rowArt takes no layout space at all.
            this.rowArt.Height = new System.Windows.GridLength(0);
            this.lstStaerkeStueck.SetInvisibleFilterString("adsf");
        }

        /// <summary>
        /// Set to true only by a change of the designation text; nothing in this class resets it.
        /// </summary>
        public bool ShouldUpdateRelatives { get; set; }
        /// <summary>
        /// Set to true by any text change in the designation, PZN, unit strength or unit field;
        /// nothing in this class resets it.
        /// </summary>
        public bool OriginChanged { get; set; }
        
        private void txtBezeichnung_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ShouldUpdateRelatives = true;
            this.OriginChanged = true;

            // Only a non-empty designation is copied into txtNeueBezeichnung, so clearing the
            // designation leaves the last copied value in place.
            if (this.txtBezeichnung.Text != null && this.txtBezeichnung.Text.Length > 0)
            {
                this.txtNeueBezeichnung.Text = this.txtBezeichnung.Text;
            }
        }

        private void txtPZN_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.OriginChanged = true;
        }

        private void txtEinheitStaerke_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.OriginChanged = true;
        }

        private void txtEinheit_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.OriginChanged = true;
        }
        
        /// <summary>
        /// With enable true, the strength/piece list and its fields are shown and the substance
        /// list and PZN fields are hidden; false does the reverse. Hidden rather than Collapsed
        /// keeps the layout space of the hidden elements.
        /// </summary>
        public void EnableControlsForSpez(bool enable)
        {
            Visibility stueckStaerkeVisibility, isSubstanzVisibility;
            if (enable)
            {
                stueckStaerkeVisibility = Visibility.Visible;
                isSubstanzVisibility = Visibility.Hidden;
            }
            else
            {
                stueckStaerkeVisibility = Visibility.Hidden;
                isSubstanzVisibility = Visibility.Visible;
            }

            this.lstStaerkeStueck.Visibility = stueckStaerkeVisibility;
            this.lstSubstanzGroesse.Visibility = isSubstanzVisibility;
            this.lblPZN.Visibility = isSubstanzVisibility;
            this.txtPZN.Visibility = isSubstanzVisibility;
            this.descPZN.Visibility = isSubstanzVisibility;
            this.lblEinheitStaerke.Visibility = stueckStaerkeVisibility;
            this.txtEinheitStaerke.Visibility = stueckStaerkeVisibility;
            this.txtEinheitStaerkeDesc.Visibility = stueckStaerkeVisibility;
            this.lblAnbruchZulaessig.Visibility = stueckStaerkeVisibility;
            this.chkAnbruchZulaessig.Visibility = stueckStaerkeVisibility;

            this.stpNewStaerkeStueck.Visibility = stueckStaerkeVisibility;
            this.stpNewPackungsgroesse.Visibility = isSubstanzVisibility;

            // In read-only mode both entry rows and the "new" descriptions are hidden whatever
            // enable is. The early return leaves the two list description texts at their previous
            // visibility.
            if (this.IsReadOnly)
            {
                this.stpNewStaerkeStueck.Visibility = Visibility.Hidden;
                this.stpNewPackungsgroesse.Visibility = Visibility.Hidden;
                this.txtDescSubstanzenListeNeu.Visibility = Visibility.Hidden;
                this.txtDescStaerkestueckListeNeu.Visibility = Visibility.Hidden;
                return;
            }


            this.txtDescStaerkestueckListe.Visibility = stueckStaerkeVisibility;
            this.txtDescStaerkestueckListeNeu.Visibility = stueckStaerkeVisibility;
            this.txtDescSubstanzenListe.Visibility = isSubstanzVisibility;
            this.txtDescSubstanzenListeNeu.Visibility = isSubstanzVisibility;
        }

        public void HideDescriptions()
        {
            // Zero width hides the whole description column without touching the visibility of
            // single elements, and nothing here widens it again.
            this.colDesc.Width = new System.Windows.GridLength(0);
        }

        private static void MoveFocusToLastOrLastCheckBox(object sender, KeyEventArgs e, TListView lstSource)
        {
            // With Shift, this focuses the TextBox tagged "Last" in the previous row; otherwise it
            // focuses the last CheckBox in the sender's own row. In the first row, Shift returns
            // without marking the key handled.
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Return)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    int elementIndex = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    if (elementIndex - 1 < 0)
                    {
                        return;
                    }
                    ((lstSource.ItemContainerGenerator.ContainerFromIndex(elementIndex - 1)).FindVisualChildren<TextBox>().Where(n => (string)n.Tag == "Last")).FirstOrDefault().Focus();
                }
                else
                {
                    ((lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext)).FindVisualChildren<CheckBox>()).LastOrDefault().Focus();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The five PreviewKeyDown handlers differ only in the list whose row holds the sender, and
        /// all the navigation happens in MoveFocusGeneral.
        /// </summary>
        private void GesamtbezeichnungAbpackung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.MoveFocusGeneral(sender, e, this.lstSubstanzGroesse);
        }

        private void AktivAbpackung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.MoveFocusGeneral(sender, e, this.lstSubstanzGroesse);
        }

        private void AktivStaerkeStueck_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.MoveFocusGeneral(sender, e, this.lstStaerkeStueck);
        }

        private void BestellbarStaerkeStueck_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.MoveFocusGeneral(sender, e, this.lstStaerkeStueck);
        }

        private void PZNStaerkeStueck_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.MoveFocusGeneral(sender, e, this.lstStaerkeStueck);
        }

        /// <summary>
        /// The method finds the sender's row container from its DataContext, collects that row's
        /// enabled elements with a Tag, and orders them by the Tag parsed as an int. Every Tag in a
        /// row must therefore be a string holding a number, or the cast or int.Parse throws. Shift
        /// steps one element back and any other modifier state steps forward.
        /// </summary>
        private void MoveFocusGeneral(object sender, KeyEventArgs e, TListView lstSource)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Return)
            {
                List<FrameworkElement> allElems = ((lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext)).FindVisualChildren<FrameworkElement>().Where(n => (n.Tag != null) & n.IsEnabled).OrderBy(n => int.Parse(((string)n.Tag)))).ToList();
                // IndexOf returns -1 when the sender has no Tag or is disabled, so a forward step
                // then gives -1 + 1 = 0, the row's first element.
                int movement = allElems.IndexOf(sender as FrameworkElement);

                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    movement--;
                }
                else
                {
                    movement++;
                }

                if (movement < 0)
                {
                    // Wraps to the end of the current row if the previous row has no focusable
                    // element.
                    movement = allElems.Count - 1;
                    int elementIndex = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    // The first row has no previous row, so focus leaves the list for an entry
                    // field chosen by chkSubstanz. When checked, that is the new package size or
                    // else the unit; otherwise it is the new piece count or else the
                    // break-permitted checkbox. The key counts as handled even if none of these is
                    // enabled.
                    if (elementIndex - 1 < 0)
                    {
                        if (this.chkSubstanz.IsChecked == true)
                        {
                            if (this.txtSubstNeuePackungsgroesse.IsEnabled)
                            {
                                this.txtSubstNeuePackungsgroesse.Focus();
                            }
                            else if (this.txtEinheit.IsEnabled)
                            {
                                this.txtEinheit.Focus();
                            }
                        }
                        else
                        {
                            if (this.txtSpezNeueStueckzahl.IsEnabled)
                            {
                                this.txtSpezNeueStueckzahl.Focus();
                            }
                            else if (this.chkAnbruchZulaessig.IsEnabled)
                            {
                                this.chkAnbruchZulaessig.Focus();
                            }
                        }
                        
                        e.Handled = true;
                        return;
                    }

                    // Only TextBoxes and CheckBoxes count as candidates in the neighbouring row,
                    // while the current row's allElems takes any tagged, enabled element.
                    List<FrameworkElement> allElemsOfOtherElem = (lstSource.ItemContainerGenerator.ContainerFromIndex(elementIndex - 1).FindVisualChildren<FrameworkElement>().Where(n => (n.Tag != null) & n.IsEnabled & ((n is TextBox) | (n is CheckBox))).OrderBy(n => int.Parse(((string)n.Tag)))).ToList();
                    if (allElemsOfOtherElem.Any())
                    {
                        // The last entry after ordering has the highest Tag, so backing out of a
                        // row lands at the end of the row above.
                        allElemsOfOtherElem.LastOrDefault().Focus();
                        e.Handled = true;
                        return;
                    }
                }
                else if (movement >= allElems.Count)
                {
                    // For example, with three elements and the sender at index 2, a forward step
                    // gives 3, which is at least Count, so the next row's first candidate is
                    // focused.
                    movement = 0;
                    int elementIndex = lstSource.ItemContainerGenerator.IndexFromContainer(lstSource.ItemContainerGenerator.ContainerFromItem((sender as FrameworkElement).DataContext));
                    // In the last row the method returns without setting Handled, so the default
                    // Tab or Return handling of the control takes over.
                    if (elementIndex + 1 >= lstSource.Items.Count)
                    {
                        return;
                    }


                    List<FrameworkElement> allElemsOfOtherElem = (lstSource.ItemContainerGenerator.ContainerFromIndex(elementIndex + 1).FindVisualChildren<FrameworkElement>().Where(n => (n.Tag != null) & n.IsEnabled & ((n is TextBox) | (n is CheckBox))).OrderBy(n => int.Parse(((string)n.Tag)))).ToList();
                    if (allElemsOfOtherElem.Any())
                    {
                        allElemsOfOtherElem.FirstOrDefault().Focus();
                        e.Handled = true;
                        return;
                    }
                }


                // Also reached when the neighbouring row has no candidates: the previous-row case
                // then lands on the last element of the current row, while the next-row case lands
                // on index 0 of the current row.
                allElems[movement].Focus();
                e.Handled = true;
            }
        }

        /// <summary>The undo buttons empty their entry row, so nothing of it is saved.</summary>
        private void cmdRueckgaengigStaerkeStueck_Click(object sender, RoutedEventArgs e)
        {
            this.txtSpezNeueStaerke.Text = this.txtSpezNeueStueckzahl.Text = "";
        }

        private void cmdRueckgaengigSubstanz_Click(object sender, RoutedEventArgs e)
        {
            // This clears the new designation as well, and the next edit or focus loss of
            // txtBezeichnung fills it again.
            this.txtNeueBezeichnung.Text = this.txtSubstNeuePackungsgroesse.Text = "";
        }

        private void txtBezeichnung_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // This repeats the copy made in the TextChanged handler when the field is left, but it
            // does not set the change flags.
            if (this.txtBezeichnung.Text != null && this.txtBezeichnung.Text.Length > 0)
            {
                this.txtNeueBezeichnung.Text = this.txtBezeichnung.Text;
            }
        }

        private void txtEinheitStaerke_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // If upper-casing alters the text, the assignment raises TextChanged, which sets
            // OriginChanged again.
            if (this.txtEinheitStaerke.Text != null)
            {
                this.txtEinheitStaerke.Text = this.txtEinheitStaerke.Text.ToUpper();
            }
        }
        private void txtEinheit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The same upper-casing on focus loss as for the unit strength, and it likewise sets
            // OriginChanged through TextChanged when the text changes.
            if (this.txtEinheit.Text != null)
            {
                this.txtEinheit.Text = this.txtEinheit.Text.ToUpper();
            }
        }
    }
}
