using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace BLL.BOs
{
    /// <summary>
    /// Text helper of the report drawing. Texts are laid out at a point: right-aligned ones end at
    /// it, so numbers line up on their last digit. GetGZ (integer part, right-aligned) and GetNK
    /// (decimal part, left-aligned) drawn at the same point line quantities up on the decimal
    /// separator.
    /// </summary>
    public static class R
    {
        public static CultureInfo Ci = new CultureInfo("de-AT");

        private static readonly FontFamily font = new FontFamily("Tahoma");

        public static FormattedText GetText(this string text, bool bold = false, bool right = false, double fontsize = 11, Brush fillBrush = null, bool isItalic = false, bool isStrikethrough = false)
        {
            var ft = new FormattedText(text ?? "", Ci, FlowDirection.LeftToRight,
                new Typeface(font, isItalic ? FontStyles.Italic : FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
                fontsize, fillBrush ?? Brushes.Black);
            if (right)
                ft.TextAlignment = TextAlignment.Right;
            if (isStrikethrough)
                ft.SetTextDecorations(TextDecorations.Strikethrough);
            return ft;
        }

        /// <summary>
        /// The integer part with thousands separators, right-aligned; rounded instead of cut off
        /// when bGerundet is set (quantities shown without decimals).
        /// </summary>
        public static FormattedText GetGZ(this decimal value, Brush fillBrush = null, bool bGerundet = false)
        {
            decimal ganz = bGerundet ? Math.Round(value, MidpointRounding.AwayFromZero) : Math.Truncate(value);
            string text = (value < 0 && ganz == 0 ? "-" : "") + ganz.ToString("#,##0", Ci);
            return GetText(text, false, true, 11, fillBrush);
        }

        /// <summary>
        /// The decimal separator and three decimals, left-aligned.
        /// </summary>
        public static FormattedText GetNK(this decimal value, Brush fillBrush = null)
        {
            string text = Math.Abs(value).ToString("0.000", Ci);
            return GetText(text.Substring(text.IndexOf(Ci.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal)), false, false, 11, fillBrush);
        }

        public static void DrawText(TDrawingContext cx, ref double y, double x, bool bold, bool underline, double size, string text, bool center = false)
        {
            DrawText(cx.c, ref y, x, bold, underline, false, size, text, center);
        }

        public static void DrawText(TDrawingContext cx, ref double y, double x, bool bold, bool underline, bool italic, double size, string text)
        {
            DrawText(cx.c, ref y, x, bold, underline, italic, size, text);
        }

        /// <summary>
        /// Draws text at (x, y), wrapped at width (or at the right margin, 720) and cut off with
        /// an ellipsis past maxHeight, and moves y below it.
        /// </summary>
        public static void DrawText(DrawingContext c, ref double y, double x, bool bold, bool underline, bool italic, double size, string text, bool center = false, double width = 0, double maxHeight = 0)
        {
            var ft = GetText(text, bold, false, size, null, italic);
            ft.MaxTextWidth = width > 0 ? width : Math.Max(1, 720 - x);
            if (maxHeight > 0)
            {
                ft.MaxTextHeight = maxHeight;
                ft.Trimming = TextTrimming.CharacterEllipsis;
            }
            if (center)
                ft.TextAlignment = TextAlignment.Center;
            if (underline)
                ft.SetTextDecorations(TextDecorations.Underline);
            c.DrawText(ft, new Point(x, y));
            y += ft.Height;
        }

        /// <summary>
        /// A 50-unit grid over the page, for checking positions while a debugger is attached.
        /// </summary>
        public static void DrawDebugRaster(TDrawingContext cx)
        {
            if (!Debugger.IsAttached)
                return;
            var pen = new Pen(Brushes.LightBlue, 0.3);
            for (int i = 0; i <= 1050; i += 50)
            {
                cx.DrawLine(pen, new Point(0, i), new Point(720, i));
                if (i <= 720)
                    cx.DrawLine(pen, new Point(i, 0), new Point(i, 1050));
            }
        }
    }
}
