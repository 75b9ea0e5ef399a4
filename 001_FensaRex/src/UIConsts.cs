using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FensaRex
{
    /// <summary>
    /// Fixed values of the user interface: the colours that mark where master data is maintained,
    /// the zoom steps of the zoom box, column widths of the booking forms and the data-service id
    /// of the supplier Herba.
    /// </summary>
    public static class UIConsts
    {
        /// <summary>Locally maintained (Eigenpflege).</summary>
        public static readonly Brush BrushLokal = Freeze(new SolidColorBrush(Color.FromRgb(0xFF, 0xD8, 0xA8)));
        /// <summary>Maintained by the data service and exported.</summary>
        public static readonly Brush BrushDD = Freeze(new SolidColorBrush(Color.FromRgb(0xC8, 0xF0, 0xC8)));
        /// <summary>Maintained by the data service, not yet exported.</summary>
        public static readonly Brush BrushDDNeu = Freeze(new SolidColorBrush(Color.FromRgb(0xC8, 0xE0, 0xFF)));
        /// <summary>Reactivated by the data service.</summary>
        public static readonly Brush BrushDDReaktivierung = Freeze(new SolidColorBrush(Color.FromRgb(0xFF, 0xF5, 0xA0)));

        /// <summary>Zoom percentages in the order of the items of the zoom box (Fixwerte.ZoomFactors).</summary>
        public static readonly int[] ZoomLevels = DraleRia.Fixwerte.ZoomFactors.Select(n => (int)n).ToArray();

        public static readonly GridLength NOGRIDLENGTH = new GridLength(0);
        public static readonly GridLength ANBRUCHSPACE = new GridLength(10);
        public static readonly GridLength ANBRUCH = new GridLength(80);

        /// <summary>Data-service id of the supplier Herba (as in ParameterBO).</summary>
        public static readonly Guid HERBA_GUID = Guid.Parse("{014a698a-a867-411d-8fea-64c517e32058}");

        private static Brush Freeze(Brush b)
        {
            b.Freeze();
            return b;
        }
    }
}
