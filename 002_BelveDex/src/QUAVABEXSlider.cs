/*
 * Draws text labels under a slider from the comma-separated TickArray attached property, spread
 * evenly from Minimum to Maximum across the control's width. A change to TickArray triggers a
 * redraw, the labels are drawn first, and the normal slider rendering follows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace BelveDex
{
    public class QUAVABEXSlider : Slider
    {
        /// <summary>
        /// The default is an empty string, which splits into one element, so no labels are drawn
        /// until at least two values are given.
        /// </summary>
        public static readonly DependencyProperty TickArrayProperty = DependencyProperty.RegisterAttached("TickArray", typeof(string), typeof(QUAVABEXSlider), new UIPropertyMetadata("", new PropertyChangedCallback(TickArrayChanged)));
        public static string GetTickArray(DependencyObject obj) { return (string)obj.GetValue(TickArrayProperty); }
        public static void SetTickArray(DependencyObject obj, string value) { obj.SetValue(TickArrayProperty, value); }
        private static void TickArrayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { 
            ((FrameworkElement)d).InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            string[] values = GetTickArray(this).Split(',');
            // Drawing needs at least two labels and a positive value range; this also prevents
            // division by zero in the step and multiplier.
            if (values.Length > 1 && this.Maximum > this.Minimum)
            {
                Size arrangeSize = new Size(this.ActualWidth, this.ActualHeight);
                double range = this.Maximum - this.Minimum;
                // Pixels per value unit. Example: Minimum 10, Maximum 20 and width 200 give a
                // multiplier of 20 and an offset of -200, so value 15 maps to x = 100.
                double multiplier = arrangeSize.Width / (this.Maximum - this.Minimum);
                double offset = -1 * this.Minimum * multiplier;
                int i = 0;
                // The step spreads the n labels over n - 1 gaps. Example: "a,b,c" over 0..10
                // places labels at 0, 5 and 10.
                for (double d = this.Minimum; d <= this.Maximum; d += (range / (values.Length - 1)))
                {
                    string strval = "";
                    try
                    {
                        strval = values[i];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // If the loop runs past the last label, an empty label is drawn instead of
                        // an exception being thrown.
                        strval = "";
                    }
                    FormattedText ft = new FormattedText(strval, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 8, Brushes.Black);
                    // Subtracting half the text width centres each label on its value position.
                    double x = multiplier * d + offset - ft.Width / 2;
                    // The label's top edge sits one text height above the bottom, so its bottom
                    // lines up with the bottom edge of the control.
                    dc.DrawText(ft, new Point(x, this.ActualHeight - ft.Height));
                    i++;
                }

            }
            base.OnRender(dc);
        }
    }
}
