using System;
using System.Windows.Xps.Packaging;

namespace BLL.Events
{
    /// <summary>
    /// Progress of a list or import: Text and Percent for a status line, Maximum for the number
    /// of steps StatusInit announces, GenerierteListe for the list it belongs to.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public string Text { get; set; }
        public double Percent { get; set; }
        public ListenArt GenerierteListe { get; set; }
        public int Maximum { get; set; }

        public StatusChangedEventArgs(ListenArt liste) : this("", 0, liste) { }

        public StatusChangedEventArgs(string text, double percent) : this(text, percent, ListenArt.Unbekannt) { }

        public StatusChangedEventArgs(string text, double percent, ListenArt liste)
        {
            Text = text;
            Percent = percent;
            GenerierteListe = liste;
        }

        public StatusChangedEventArgs(string text, ListenArt liste, int maximum) : this(text, 0, liste)
        {
            Maximum = maximum;
        }
    }

    /// <summary>
    /// A finished list document; PartOnly marks a preview of its first pages.
    /// </summary>
    public class ListenEventArgs : EventArgs
    {
        public XpsDocument Document { get; set; }
        public ListenArt ListenArt { get; set; }
        public bool PartOnly { get; set; }
        public ListenBO ListenBO { get; set; }

        public ListenEventArgs(XpsDocument document, ListenArt listenArt, bool partOnly, ListenBO listenBO)
        {
            Document = document;
            ListenArt = listenArt;
            PartOnly = partOnly;
            ListenBO = listenBO;
        }
    }

    /// <summary>
    /// The failure report of an old-data import.
    /// </summary>
    public class AltdatenEventArgs : EventArgs
    {
        public XpsDocument Dokument { get; set; }

        public AltdatenEventArgs(XpsDocument dokument)
        {
            Dokument = dokument;
        }
    }
}
