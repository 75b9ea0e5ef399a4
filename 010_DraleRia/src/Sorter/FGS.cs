using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using DAL.ViewKlassen;

namespace DraleRia.Sorter
{
    /// <summary>
    /// Sorts by the view's TSortDescriptions and groups by its TGroupDescriptions, each on the
    /// value of the named property.
    /// </summary>
    public abstract class PropertyFGS<T> : FilterGroupSortBase<T>
    {
        protected PropertyFGS(TCollectionView view)
            : base(view)
        {
        }

        /// <summary>
        /// Every sort description is compared through CompareProperty. Subclasses override this
        /// only to treat single properties differently.
        /// </summary>
        public override int CompareItem(T x, T y)
        {
            return CompareBySortDescriptions(x, y, CompareProperty);
        }

        public override Queue<ObjectGroupHolder> GroupItem(T item)
        {
            return GroupByDescriptions(item);
        }
    }

    /// <summary>
    /// Sorter of the strength/pack lists. Its static comparers order by strength numerically (see
    /// StaerkeStueckSorter), then by pack size.
    /// </summary>
    public class StaerkeStueckFGS : PropertyFGS<StaerkeStueck>
    {
        public StaerkeStueckFGS(TCollectionView view)
            : base(view)
        {
        }

        public static int CompareStaerken(StaerkeStueck x, StaerkeStueck y)
        {
            return StaerkeStueckSorter.CompareStaerken(x.Staerke, y.Staerke);
        }

        public static int CompareStaerkenAndStueck(StaerkeStueck x, StaerkeStueck y)
        {
            // Equal strengths fall back to pack size. Nullable.Compare puts a missing StueckZahl
            // before any value.
            int result = CompareStaerken(x, y);
            if (result == 0)
                result = Nullable.Compare(x.StueckZahl, y.StueckZahl);
            return result;
        }

        /// <summary>By the name of the Suchtmittel first, then as CompareStaerkenAndStueck.</summary>
        public static int CompareSMStaerkenAndStueckKVP(SimpleKeyValuePair<StaerkeStueck, decimal> x, SimpleKeyValuePair<StaerkeStueck, decimal> y)
        {
            // Suchtmittel is read right below, so both keys load their references first.
            x.Key.LoadReferences();
            y.Key.LoadReferences();
            // string.Compare is culture-sensitive and sorts a null Bezeichnung before any text.
            int result = string.Compare(x.Key.Suchtmittel.Bezeichnung, y.Key.Suchtmittel.Bezeichnung);
            if (result == 0)
                result = CompareStaerkenAndStueck(x.Key, y.Key);
            return result;
        }

        public override int CompareItem(StaerkeStueck x, StaerkeStueck y)
        {
            // Only "Staerke" is compared numerically. Every other property goes through
            // CompareProperty.
            return CompareBySortDescriptions(x, y, (a, b, prop) => prop == "Staerke" ? CompareStaerken(a, b) : CompareProperty(a, b, prop));
        }

        public override bool FilterItem(StaerkeStueck item)
        {
            return MatchesFilterString(item.GesamtBezeichnung, item.StaerkeDisplay, item.PZN);
        }
    }

    public class SubstanzUmrechnungFGS : PropertyFGS<SubstanzUmrechnung>
    {
        public SubstanzUmrechnungFGS(TCollectionView view)
            : base(view)
        {
        }

        public override bool FilterItem(SubstanzUmrechnung item)
        {
            return MatchesFilterString(item.GesamtBezeichnung, item.PZN);
        }
    }

    /// <summary>
    /// Sorter of the journal. Its invisible filter is a list of "Name=True/False" pairs separated
    /// by ';' (Fixwerte.DOKUMENT_FALSE, SIGNIERTE_FALSE, REGISTRIERTE_TRUE).
    /// </summary>
    public class VWJournalFGS : PropertyFGS<VWJournal>
    {
        public VWJournalFGS(TCollectionView view)
            : base(view)
        {
        }

        public override int CompareItem(VWJournal x, VWJournal y)
        {
            // This is the same numeric Staerke ordering as in StaerkeStueckFGS, applied to the
            // journal's Staerke value.
            return CompareBySortDescriptions(x, y, (a, b, prop) => prop == "Staerke" ? StaerkeStueckSorter.CompareStaerken(a.Staerke, b.Staerke) : CompareProperty(a, b, prop));
        }

        public override bool FilterItem(VWJournal item)
        {
            // A null filter counts as empty. Pairs without exactly one '=', pairs with a value
            // bool.TryParse rejects, and unknown names are all ignored. TryParse ignores case.
            // Every remaining pair must hold before the text filter runs.
            // "Dokument=True;Signierte=False" keeps items that have a document and a blank
            // Signator.
            foreach (string pair in (InvisibleFilterStringAccess ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                bool wanted;
                if (kv.Length != 2 || !bool.TryParse(kv[1], out wanted))
                    continue;
                if (kv[0] == "Dokument" && item.HatDokument != wanted)
                    return false;
                // Signed means a Signator that is neither null nor whitespace.
                if (kv[0] == "Signierte" && !string.IsNullOrWhiteSpace(item.Signator) != wanted)
                    return false;
                if (kv[0] == "Registrierte" && item.IsGestohlen != wanted)
                    return false;
            }
            return MatchesFilterString(item.BelegNummer.ToString(), item.DatumFormatted, item.BelegText, item.GPNameSearchField, item.GesamtBezeichnung,
                item.RezeptNummer, item.SGVignetteNummer, item.Erfasser, item.Signator, item.Bemerkungen);
        }
    }

    public class ProtokollFGS : PropertyFGS<Protokoll>
    {
        public ProtokollFGS(TCollectionView view)
            : base(view)
        {
        }

        public override bool FilterItem(Protokoll item)
        {
            return MatchesFilterString(item.Zeitpunkt.ToString(), item.Detailtext, item.BenutzerName, item.Node);
        }
    }

    public class BelegConfFGS : PropertyFGS<BelegConf>
    {
        public BelegConfFGS(TCollectionView view)
            : base(view)
        {
        }

        public override bool FilterItem(BelegConf item)
        {
            return MatchesFilterString(item.BelegText);
        }
    }
}
