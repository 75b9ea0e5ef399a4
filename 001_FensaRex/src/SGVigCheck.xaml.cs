using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BLL;
using Ribbon;

namespace FensaRex
{
    /// <summary>
    /// The vignette check of /vigcheck: tells whether a narcotics vignette number is reported as
    /// stolen (data-service list) and on which vouchers it was already used.
    /// </summary>
    public partial class SGVigCheck : TDialogWindow
    {
        public SGVigCheck()
        {
            InitializeComponent();
            // The root grid uses the window's own LayoutTransform, so the content is transformed
            // the same way as the window.
            gridRoot.LayoutTransform = LayoutTransform;
            // Focus is set on Loaded because a text box cannot take keyboard focus before it is
            // loaded.
            Loaded += (s, e) => txtVignette.Focus();
        }

        private void btnPruefen_Click(object sender, RoutedEventArgs e)
        {
            string sVignette = txtVignette.Text.Trim();
            // Blank input leaves the previous result on display.
            if (sVignette == "")
                return;

            BelegnummerManager.CheckKBSGVignetteValid(sVignette, txtVignette, true);
            BelegnummerManager.Refresh();
            // Three states: true is stolen, null means the stolen list is absent and no check was
            // possible, false is not reported.
            bool? bGestohlen = BelegnummerManager.IsGestohlen(sVignette);
            var lstVerwendet = BelegnummerManager.GetWithVignetteNummer(sVignette);

            string sText;
            Brush brush;
            if (bGestohlen == true)
            {
                sText = "ACHTUNG: Die Vignette " + sVignette + " ist als gestohlen gemeldet!";
                brush = Brushes.LightCoral;
            }
            else if (bGestohlen == null)
            {
                sText = "Die Liste der gestohlenen Vignetten ist nicht vorhanden. Die Vignette " + sVignette + " konnte nicht geprüft werden.";
                brush = Brushes.Khaki;
            }
            else
            {
                sText = "Die Vignette " + sVignette + " ist nicht als gestohlen gemeldet.";
                brush = Brushes.LightGreen;
            }

            if (lstVerwendet.Count > 0)
            {
                sText += "\r\n\r\nDie Vignette wurde bereits verwendet: " + string.Join(", ", lstVerwendet.Select(n => n.Datum.ToShortDateString() + " (Beleg " + n.BelegNr + ")"));
                // An earlier use turns green into khaki, but a stolen warning keeps its red.
                if (bGestohlen == false)
                    brush = Brushes.Khaki;
            }

            txtErgebnis.Text = sText;
            brdErgebnis.Background = brush;
            // Focusing and selecting the input lets the next number be typed straight over the
            // last one.
            txtVignette.Focus();
            txtVignette.SelectAll();
        }

        private void btnSchliessen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
