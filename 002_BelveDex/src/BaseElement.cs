/*
 * Defines placeholder list entries that wrap no Content object and carry only a fixed label and a
 * fixed Order: a blank entry and a "Neu anlegen..." entry. They derive from PflegeListBoxItem so
 * they can sit in the same lists as wrapped objects, and the base Order getter reads their Order
 * field directly.
 */
using System;

namespace BelveDex
{
    public class TheBaseSpecialElement : PflegeListBoxItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The base class's Order getter returns this field for every special element.
        /// </summary>
        public int Order;
        string _Bezeichnung;

        public TheBaseSpecialElement(string bezeichnung, int order)
        {
            _Bezeichnung = bezeichnung;
            Order = order;
        }

        /// <summary>
        /// NotifyPropertyChanged raises this event, not the base class's PropertyChanged, so
        /// listeners attached through a PflegeListBoxItem reference don't hear label changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string BezeichnungGesamt { set {
                _Bezeichnung = value;
                NotifyPropertyChanged("BezeichnungGesamt");
            }
            get { return _Bezeichnung; }}

        public string DisplayMember { get { return BezeichnungGesamt; } }
        public bool istDeaktiviert { get { return false; } }

        public override string ToString()
        {
            return BezeichnungGesamt;
        }

        public string SuchText() { return BezeichnungGesamt; }
        public string Text() { return BezeichnungGesamt; }
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }

    public class TheEmptyElement : TheBaseSpecialElement
    {
        /// <summary>
        /// Orders near Int32.MaxValue sort these after ordinary entries in ascending order, with
        /// the blank entry (MaxValue-3) before the create entry (MaxValue-2).
        /// </summary>
        public TheEmptyElement() : base("", Int32.MaxValue - 3)
        {
        }
    }

    public class TheCreateElement : TheBaseSpecialElement
    {
        public TheCreateElement() : base("Neu anlegen...", Int32.MaxValue - 2)
        {
        }
    }
}
