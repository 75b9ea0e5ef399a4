/*
 * Code-behind for a customer edit form. Edits to the name, PZN and customer-number boxes set
 * OriginChanged, and only name edits also set ShouldUpdateRelatives. Neither flag is reset here.
 * The SVNR box is recoloured on every key release and on losing focus. The remarks box takes
 * Ctrl+Enter or Alt+Enter as a line break, up to a line limit.
 */
using ScanDAL;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BelveDex.PflegeControls {
    /// <summary>
    /// Interaktionslogik für KundeNPflegeControl.xaml
    /// </summary>
    public partial class KundenPflegeControl : PflegeControl {
        /// <summary>
        /// Only txtBezeichnung_TextChanged sets this flag, so changes to the other fields mark the
        /// record as changed without requesting this update.
        /// </summary>
        public bool ShouldUpdateRelatives { get; set; }
        public bool OriginChanged { get; set; }
        public KundenPflegeControl() {
            InitializeComponent();
        }

        public void HideDescriptions() {
            colDesc.Width = new GridLength(0);
        }
        private void txtBezeichnung_TextChanged(object sender, TextChangedEventArgs e) {
            ShouldUpdateRelatives = true;
            OriginChanged = true;
        }


        private void txtPZN_TextChanged(object sender, TextChangedEventArgs e) {
            OriginChanged = true;
        }

        private void txtKundennummer_TextChanged(object sender, TextChangedEventArgs e) {
            OriginChanged = true;
        }

        public int KundenNummer { get; set; }

        private void txtSVNR_LostFocus(object sender, RoutedEventArgs e) {
            CheckSVNr();
        }

        /// <summary>
        /// The text turns green when Barcode.IsSvnr accepts it and it is exactly 10 characters
        /// long. It turns black when accepted at any other length, and orange (ARGB 255,255,134,0)
        /// when rejected. LostFocus also catches changes that raise no KeyUp.
        /// </summary>
        public void CheckSVNr() {
            if(Barcode.IsSvnr(txtSVNR.Text)) {
                if(txtSVNR.Text.Length == 10) {
                    txtSVNR.Foreground = Brushes.Green; ;
                } else {
                    txtSVNR.Foreground = Brushes.Black;
                }
            } else {
                txtSVNR.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 134, 0));
            }
        }

        private void txtSVNR_KeyUp(object sender, KeyEventArgs e) {
            CheckSVNr();
        }

        /// <summary>
        /// Alt+Enter arrives as Key.System with SystemKey Return, hence the second test. Modifiers
        /// must equal Control or Alt exactly, so Ctrl+Shift+Enter is ignored.
        /// </summary>
        private void txtBemerkung_PreviewKeyDown(object sender, KeyEventArgs e) {
            TextBox tbSender = sender as TextBox;
            if(sender == null) {
                return;
            }
            if(e.Key == Key.Return || e.Key == Key.Return || (e.Key == Key.System && 
                (e.SystemKey == Key.Return || e.SystemKey == Key.Return))) {
                if(Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Alt) {
                    // Handled is set before the line check, so at the limit the key does nothing
                    // at all.
                    e.Handled = true;
                    // Lines are counted by splitting on CRLF. With 14 lines (13 breaks) a break is
                    // still added, making 15; at 15 lines none is added.
                    if(tbSender.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length < 15) {
                        int caretIndex = tbSender.CaretIndex;
                        tbSender.Text = tbSender.Text.Insert(tbSender.CaretIndex, "\r\n");
                        // The caret is restored to its old index plus the two inserted characters,
                        // so it lands right after the new break.
                        tbSender.CaretIndex = caretIndex + 2;
                    }
                }
            }
        }
    }
}
