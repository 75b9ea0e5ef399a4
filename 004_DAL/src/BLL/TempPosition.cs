/*
 * Holds an editable copy of a DAL.Position. It is filled either empty or from an existing
 * Position, whose object it keeps in EFPosition. GetPosition writes the values back onto that
 * Position, or onto a new one from EntityObjectFactory, and recomputes StueckVoll on the way.
 */
using System;

namespace BLL
{
    public class TempPosition
    {
        private int? _StueckVoll = null;
        public int PositionsNummer { get; set; }
        public DAL.StaerkeStueck StaerkeStueck { get; set; }
        public decimal Menge { get; set; }
        public decimal? LagerstandSG3 { get; set; }
        public int? AbgabeStueck { get; set; }
        public string Bemerkung { get; set; }
        public bool BemerkungGeandert { get; set; }
        public bool IstDokuZeile { get; set; }
        public DAL.Position EFPosition { get; private set; }


        public bool  ExistsEFPosition
        {
            get
            {
                return (EFPosition != null);
            }
        }

        public TempPosition()
        {

        }
        /// <summary>
        /// Copies the persisted values and keeps pos, so a later GetPosition updates this same
        /// object instead of creating one.
        /// </summary>
        public TempPosition(DAL.Position pos)
        {
            EFPosition = pos;

            PositionsNummer = pos.PositionsNummer;
            StaerkeStueck = pos.StaerkeStueck;
            Menge = pos.Menge;
            AbgabeStueck = pos.AbgabeStueck;
            StueckVoll = pos.StueckVoll;
            Bemerkung = pos.Bemerkung;
            LagerstandSG3 = pos.LagerstandSG3;
            IstDokuZeile = pos.IstDokuZeile;
        }
        public int? StueckVoll {
            get { return _StueckVoll; }
            set { _StueckVoll = value; }
        }

        public int? CalcStueckVoll
        {
            get 
            {
                if (StaerkeStueck != null && StaerkeStueck.StueckZahl != null)
                {

                    // The decimal-to-int cast drops the fraction toward zero before the sign is
                    // flipped. Example: Menge 2.5 and StueckZahl 3 give 7.5, then 7, then -7. A
                    // product outside the int range throws OverflowException.
                    return -1 * (int)(Menge * (decimal)StaerkeStueck.StueckZahl);
                }
                return null;

            }
          
        }
        public DAL.Position GetPosition(Func<DAL.StaerkeStueck, DAL.StaerkeStueck> GetSS)
        {
            // Both paths write onto pos, so the object returned is EFPosition whenever one exists.
            DAL.Position pos = (EFPosition == null ? DAL.EntityObjectFactory.CreatePosition() : EFPosition);

            pos.PositionsNummer = PositionsNummer;
            pos.StaerkeStueck = GetSS(StaerkeStueck);
            pos.Menge = Menge;
            // Documentation lines carry no stock values, so AbgabeStueck, StueckVoll and
            // LagerstandSG3 are cleared whatever this object holds.
            if (IstDokuZeile)
            {
                pos.AbgabeStueck = null;
                pos.StueckVoll = null;
                pos.LagerstandSG3 = null;
            } else
            {
                pos.AbgabeStueck = AbgabeStueck;
                // The stored StueckVoll property is not written back here. The value is always
                // recomputed from Menge and StueckZahl, and becomes null when either StaerkeStueck
                // or StueckZahl is missing.
                pos.StueckVoll = CalcStueckVoll;
                pos.LagerstandSG3 = LagerstandSG3;
            }
            pos.IstDokuZeile = IstDokuZeile;
            pos.Bemerkung = Bemerkung;
            return pos;
            
        }
    }
}
