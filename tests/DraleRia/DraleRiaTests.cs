using System.Collections.Generic;
using System.Linq;
using DAL;
using DraleRia;
using DraleRia.Sorter;
using Xunit;

namespace Tests.DraleRia
{
	public class LagerstandUmrechnungTests
	{
		// A booking stores the quantity typed in the document (UI) signed as it moves the stock (DB)
		// and shows it decoded again.
		[Fact]
		public void BookingConvertsQuantitiesForEveryKindOfDocument()
		{
			// Every document kind that appears as a source in the conversion table is
			// round-tripped, so a kind added there is covered without touching this test.
			foreach (BelegArt ba in LagerstandUmrechnung.LSTUMRECHNUNG.Select(n => n.Von).Distinct())
			{
				foreach (decimal ui in new[] { 5m, -3m })
					Assert.Equal(ui, LagerstandUmrechnung.DecodeMenge(LagerstandUmrechnung.EncodeMenge(ui, ba), ba));
				// Zero stays zero for every kind, whatever its sign rule.
				Assert.Equal(0m, LagerstandUmrechnung.DecodeMenge(0m, ba));
			}

			// Supplier documents keep the typed sign, customer documents flip it, a correction of
			// a customer document flips a negative back to positive, and stocktaking keeps it.
			Assert.Equal(5m, LagerstandUmrechnung.EncodeMenge(5m, BelegArt.LieferantenBeleg));
			Assert.Equal(-5m, LagerstandUmrechnung.EncodeMenge(5m, BelegArt.KundenBeleg));
			Assert.Equal(5m, LagerstandUmrechnung.EncodeMenge(-5m, BelegArt.KorrekturKundenBeleg));
			Assert.Equal(-2m, LagerstandUmrechnung.EncodeMenge(-2m, BelegArt.Inventur));
			// An opened pack books the other way round.
			Assert.Equal(5m, LagerstandUmrechnung.EncodeMenge(5m, BelegArt.KundenBeleg, true));
			// Substance given out (SG3): the difference to the stock, from the text field.
			Assert.Equal(-5m, LagerstandUmrechnung.GetSG3Positionsmenge("5", BelegArt.KundenBeleg, 10m));
			// The result is the typed amount minus the stock: "5" against 10 gives 5 - 10 = -5.
			// Text that is no number counts as 0, so 0 - 10 = -10.
			Assert.Equal(-10m, LagerstandUmrechnung.GetSG3Positionsmenge("x", BelegArt.KundenBeleg, 10m));
		}
	}

	public class DataHelperSearchTests
	{
		// The search terms as FilterGroupSortBase.FilterStringAccess splits them.
		private static bool Matches(string search, params string[] fields)
		{
			// Group 2 of each match is the term itself; the quotes are stripped so a phrase is
			// compared as one string.
			string[] terms = DataHelper.SplitSearchString(search).Cast<System.Text.RegularExpressions.Match>()
				.Select(m => m.Groups[2].Value.Replace("\"", "")).ToArray();
			return DataHelper.ContainsAll(search, fields.Select(f => f.ContainsI(terms)).ToArray());
		}

		[Theory]
		[InlineData("MORPHIN huber", true)]
		[InlineData("morphin maier", false)]
		[InlineData("morphin !huber", false)]
		[InlineData("morphin !maier", true)]
		[InlineData("\"10mg ret\"", false)]
		[InlineData("\"morphin ret\"", true)]
		[InlineData("", true)]
		public void ContainsAllAppliesWordsNegationAndPhrases(string search, bool expected)
		{
			// A phrase must appear as written: "10mg ret" fails because the field reads "ret
			// 10mg". "!" turns a word into an exclusion, case is ignored, an empty search matches,
			// and the null field is tolerated.
			Assert.Equal(expected, Matches(search, "Morphin ret 10mg", "Huber Anna", null));
		}
	}

	public class LicenseTests
	{
		[Fact]
		public void CheckLicRefusesWrongKeyAndShortName()
		{
			Assert.False(Fixwerte.CheckLic("Apotheke zum Hirschen", "12345"));
			Assert.False(Fixwerte.CheckLic("Apotheke zum Hirschen", ""));
			// A name this short is refused whatever key comes with it.
			Assert.False(Fixwerte.CheckLic("Ap", "9424"));
		}
	}

	public class SorterTests
	{
		[Fact]
		public void StrengthsSortNumerically()
		{
			var staerken = new List<string> { "10", "2,5", "100", "5", "10/5", "2.5/1", "0,5", "20 mg" };
			staerken.Sort(StaerkeStueckSorter.CompareStaerken);
			// "2,5" is left out here because it compares equal to "2.5"; its place is checked
			// pairwise below.
			Assert.Equal(new[] { "0,5", "5", "10", "20 mg", "100", "2.5/1", "10/5" }, staerken.Where(n => n != "2,5").ToArray());
			// Comma and dot are the same decimal separator.
			Assert.Equal(0, StaerkeStueckSorter.CompareStaerken("2,5", "2.5"));
			Assert.True(StaerkeStueckSorter.CompareStaerken("2,5", "5") < 0);
			Assert.True(StaerkeStueckSorter.CompareStaerken("5/10", "10/5") < 0);
			Assert.True(StaerkeStueckSorter.CompareStaerken("2,25", "2,5") < 0);
		}

		[Fact]
		public void FileNamesSortNaturally()
		{
			var files = new List<string> { "scan10.pdf", "scan2.pdf", "Scan1.pdf", "scan1a.pdf" };
			// Digit runs compare by value, so "scan2" comes before "scan10", and "scan1" before
			// "scan1a".
			Assert.Equal(new[] { "Scan1.pdf", "scan1a.pdf", "scan2.pdf", "scan10.pdf" },
				files.OrderBy(n => n, new NaturalSortComparer<string>(true)).ToArray());
		}
	}
}
