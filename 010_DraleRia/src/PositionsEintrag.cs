/*
 * Wraps one TempPosition of a document for display: it supplies the label, the quantity decoded
 * into the sign shown to the user, partial-piece text and a unit. The quantity formatting loads
 * the related Entity Framework references on demand. The Mehrfachbuchung property notifies bound
 * views through INotifyPropertyChanged, and its visibility is derived from the same value.
 */
using System;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using BLL;
using DAL;
using DraleRia;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DraleRia
{
    public class PositionsEintrag : System.ComponentModel.INotifyPropertyChanged
    {
        public BelegArt BelegArt { get; set; }
        public TempPosition Position { get; set; }
        public bool ShowLagerBestand { get; set; }
        private bool _Mehrfachbuchung;

        /// <summary>
        /// Liefert, ob in einem Betriebsspsezifischen Beleg mehrfach dieselbe StärkeStck gebucht wurde:
        /// zB bei Anbruch von Ampullen
        /// </summary>
        public bool Mehrfachbuchung
        {
            get { return _Mehrfachbuchung;  }
            set
            {
                _Mehrfachbuchung = value;
                RaisePropertyChanged("Mehrfachbuchung");
                // The visibility is computed from Mehrfachbuchung, so both names are raised to
                // keep bindings to either property current.
                RaisePropertyChanged("MehrfachbuchungVisibility");
            }
        }

        public Visibility MehrfachbuchungVisibility
        {
            get { return Mehrfachbuchung ? Visibility.Visible : Visibility.Collapsed; }               
        }

        public string PositionsText
        {
            get
            {
                // The strength/piece label is preferred, then a documentation-row marker, then an
                // empty string.
                if (this.Position.StaerkeStueck != null)
                {
                    return this.Position.StaerkeStueck.GesamtBezeichnung;
                }
                else if (this.Position.IstDokuZeile)
                {
                    return "(Dokumentationsbuchung)";
                }
                else
                {
                    return "";
                }
            }
        }

        public string PositionsMenge
        {
            get
            {
                decimal menge = Position.Menge;
                // The stored amount is converted to the user-facing sign for this document type
                // before formatting; the unit comes from LagerstandInfo.
                menge = LagerstandUmrechnung.DecodeMenge(menge, this.BelegArt);
                return FormatMenge(menge) + " " + this.GetPositionsMengenEinheit();
            }
        }

        public string TeilMenge
        {
            get
            {
                // Text is shown only when AbgabeStueck is non-zero and differs in magnitude from
                // CalcStueckVoll. Example: 3 against 10 gives "(3 " + Einheit + ")", while 10
                // against -10 gives "".
                if (Position.AbgabeStueck.HasValue && Position.AbgabeStueck.Value != 0 && Position.CalcStueckVoll.HasValue &&
                        Math.Abs(Position.AbgabeStueck.Value) != Math.Abs(Position.CalcStueckVoll.Value))
                {
                    return "(" + Position.AbgabeStueck.ToString() + " " + Position.StaerkeStueck.Suchtmittel.Einheit + ")";
                }
                return "";
            }
        }

        /// <summary>
        /// Formatiert die Menge entsprechend,
        /// abhängig davon, ob es sich um eine Substanz handelt oder ein normales Arzneimittel
        /// </summary>
        private string FormatMenge(decimal menge)
        {
            // When the navigation properties are not yet loaded and an EF entity exists, they are
            // loaded explicitly before being read.
            if (Position.StaerkeStueck == null && Position.EFPosition != null)
            {
                Position.EFPosition.StaerkeStueckReference.Load();
            }
            if (Position.StaerkeStueck != null && Position.StaerkeStueck.Suchtmittel == null && Position.EFPosition != null)
            {
                Position.EFPosition.StaerkeStueck.SuchtmittelReference.Load();
            }
            // If anything is still missing after loading, "-" is returned instead of a number.
            if (Position == null || Position.StaerkeStueck == null || Position.StaerkeStueck.Suchtmittel == null)
            {
                return "-";
            }
            string sMenge;

            // Substances are shown with three decimals (1234.5 → "1,234.500" under an English
            // culture); other items are rounded to whole numbers with grouping.
            if (Position.StaerkeStueck.Suchtmittel.IsSubstanz)
            {
                sMenge = menge.ToString("#,##0.000");
            }
            else
                sMenge = menge.ToString("#,##0");

            return sMenge;
        }

        public string PositionsEinheit
        {
            get
            {
                string text = "";
                // A partial piece count with a value of 0 still produces "0 ST".
                if (Position.AbgabeStueck.HasValue)
                {
                    text = Position.AbgabeStueck.ToString() + " ST";
                }

                return text;
            }
        }

        private string GetPositionsMengenEinheit()
        {
            return LagerstandInfo.GetEinheit(this.Position.StaerkeStueck);
        }

        public PositionsEintrag(BelegArt belegart, TempPosition position) :
            this(belegart, position , false)
        {

        }

        public PositionsEintrag(BelegArt belegart, TempPosition position , bool LagerBestand)
        {
            this.Position = position;
            this.ShowLagerBestand = LagerBestand;
            this.BelegArt = belegart;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the
            // invocation cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
