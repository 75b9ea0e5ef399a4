using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BLL;

namespace FensaRex
{
    /// <summary>
    /// The booking year chosen in the year boxes of the ribbon (journal, lists, bookings and
    /// special bookings all bind to Current), with the years there are to choose from.
    /// </summary>
    public class UIBindingHelper : INotifyPropertyChanged
    {
        /// <summary>A year of the year boxes; Abgeschlossen when a year-end closing covers it.</summary>
        public class JahrEintrag
        {
            public int Jahr { get; set; }
            public bool Abgeschlossen { get; set; }

            public override string ToString()
            {
                return Jahr.ToString();
            }
        }

        public static UIBindingHelper Current { get; } = new UIBindingHelper();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<JahrEintrag> Jahre { get; } = new ObservableCollection<JahrEintrag>();

        private JahrEintrag _jahr;
        public JahrEintrag Jahr
        {
            get { return _jahr; }
            set
            {
                _jahr = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Jahr)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        /// <summary>Shown beside the chosen year in the year boxes.</summary>
        public string Status
        {
            get { return Jahr != null && Jahr.Abgeschlossen ? "(abgeschlossen)" : ""; }
        }

        /// <summary>
        /// Fills the years from the year of the first booking up to the current year and keeps the
        /// chosen year if it is still there, otherwise the current year is chosen.
        /// </summary>
        public void RefreshJahre()
        {
            int iSelected = GetJahrOrNowInt();
            int iFirst = Math.Min(new AbschlussBO().GetDateOfFirstBuchung().Year, DateTime.Now.Year);

            Jahre.Clear();
            for (int j = DateTime.Now.Year; j >= iFirst; j--)
                Jahre.Add(new JahrEintrag { Jahr = j, Abgeschlossen = AbschlussBO.IsAbgeschlossen(j) });

            Jahr = Jahre.FirstOrDefault(n => n.Jahr == iSelected) ?? Jahre.FirstOrDefault();
        }

        /// <summary>The chosen year, or the current year when none is chosen.</summary>
        public int GetJahrOrNowInt()
        {
            return Jahr != null ? Jahr.Jahr : DateTime.Now.Year;
        }

        /// <summary>The chosen year, or -1 (no year) for the log.</summary>
        public int GetJahrInt()
        {
            return Jahr != null ? Jahr.Jahr : -1;
        }

        /// <summary>The earliest year not covered by a year-end closing, or -1 when there is none.</summary>
        public int GetMinOpenJahr()
        {
            var open = Jahre.Where(n => !n.Abgeschlossen).ToList();
            return open.Count > 0 ? open.Min(n => n.Jahr) : -1;
        }

        /// <summary>31 December of the chosen year (or of the current year).</summary>
        public DateTime GetLastOfCurrentYear()
        {
            return new DateTime(GetJahrOrNowInt(), 12, 31);
        }
    }
}
