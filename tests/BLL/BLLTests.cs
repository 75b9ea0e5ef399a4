using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using BLL;
using BLL.XPSOpt;
using DAL;
using Xunit;

namespace Tests.BLL
{
	public class DatendienstZipTests : IDisposable
	{
		private readonly string file = Path.Combine(Path.GetTempPath(), "dd_" + Guid.NewGuid().ToString("N") + ".zip");
		private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

		public DatendienstZipTests()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = culture;
			File.Delete(file);
		}

		// The data-service file as the export writes it: signed XML in SM.xml inside a ZIP.
		private void WriteDatendienst(Action<XmlDocument> tamper = null, string entryName = "SM.xml")
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.InsertBefore(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null), xmlDoc.DocumentElement);
			XmlElement root = xmlDoc.CreateElement("Stammdaten");
			string sDatei = "13.12.2026 10:00:00";
			root.SetAttribute("Datum", sDatei);
			root.SetAttribute("Dateiversion", "1.02");
			xmlDoc.AppendChild(root);
			var lief = new DDLieferant() { Name = "Großhandel Nord", Anschrift = "Hafenstraße 1", Telefon = "0123", Mail = "a@b.at", UniqueSearchKey = "GN", DatendienstGuid = Guid.NewGuid().ToString() };
			root.AppendChild(lief.ToXML(xmlDoc));
			XmlElement pznean = xmlDoc.CreateElement("PZNEAN");
			pznean.SetAttribute("PZN", "1234567");
			pznean.SetAttribute("EAN", "9001234567890");
			root.AppendChild(pznean);

			var sw = new StringWriter();
			using (var xw = XmlWriter.Create(sw))
				xmlDoc.WriteTo(xw);
			root.SetAttribute("Hash", PermissionManager.GeneratePasswordHash(sw.ToString(), sDatei));
			tamper?.Invoke(xmlDoc);

			using (var str = new MemoryStream())
			{
				xmlDoc.Save(str);
				str.Seek(0, SeekOrigin.Begin);
				using (var fs = new FileStream(file, FileMode.Create))
				{
					var zm = new ZipManager(fs);
					zm.AddFileFromStream(entryName, "", str);
					zm.Close();
				}
			}
		}

		[Fact]
		public void ImportReadsTheDataServiceZipBack()
		{
			WriteDatendienst();

			var result = DatendienstManager.Import(file);

			Assert.False(result.ExceptionOccured, result.Exception);
			Assert.Equal("OK", result.Result);
			Assert.Equal("1.02", result.DateiVersion);
			Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), result.DateiDatum_Date);
			var lief = Assert.Single(result.lstLief);
			Assert.Equal("Großhandel Nord", lief.Name);
			Assert.Equal("Hafenstraße 1", lief.Anschrift);
			Assert.False(lief.IstDeaktiviert);
			Assert.Equal("9001234567890", Assert.Single(result.lstPZNEAN).EAN);
			Assert.Empty(result.lstSM);
			Assert.Equal(DatendienstManager.BuildPZNHash(result.lstPZNEAN), result.PZNHash);
		}

		[Fact]
		public void ImportRefusesChangedMissingAndForeignFiles()
		{
			WriteDatendienst(doc => ((XmlElement)doc.GetElementsByTagName("Lieferant")[0]).SetAttribute("Name", "Anderer"));
			var changed = DatendienstManager.Import(file);
			Assert.True(changed.ExceptionOccured);
			Assert.Equal("Die Datei ist beschädigt!", changed.Exception);
			Assert.Null(changed.lstLief);

			WriteDatendienst(entryName: "Anderes.xml");
			var missing = DatendienstManager.Import(file);
			Assert.True(missing.ExceptionOccured);
			Assert.False(missing.FileTypeOk);
			Assert.Equal("Die Datei ist beschädigt!", missing.Exception);

			File.WriteAllText(file, "kein ZIP");
			var foreign = DatendienstManager.Import(file);
			Assert.True(foreign.ExceptionOccured);
			Assert.Equal("Die Datei ist ungültig!", foreign.Exception);
		}

		[Fact]
		public void ZipInManagerListsOneFolderAndReadsOnlyTheNamedFile()
		{
			using (var ms = new MemoryStream())
			{
				var zm = new ZipManager(ms);
				foreach (var name in new[] { "Info.txt", "Setup.msi" })
					using (var content = new MemoryStream(Encoding.UTF8.GetBytes("Inhalt " + name)))
						zm.AddFileFromStream(name, "", content);
				using (var content = new MemoryStream(new byte[] { 1 }))
					zm.AddFileFromStream("1.fpage", @"Documents\1\Pages", content);
				zm.Close();
				byte[] zip = ms.ToArray();

				var root = new ZipInManager(zip, "Info.txt").GetFilesFromFolder("");
				Assert.Equal(new[] { "Info.txt", "Setup.msi" }, root.Select(n => n.FileName).OrderBy(n => n));
				Assert.Equal("Inhalt Info.txt", Encoding.UTF8.GetString(root.Single(n => n.FileName == "Info.txt").Content));
				Assert.Null(root.Single(n => n.FileName == "Setup.msi").Content);

				var pages = new ZipInManager(zip).GetFilesFromFolder(@"Documents\1\Pages");
				Assert.Equal("Documents/1/Pages", Assert.Single(pages).Folder);
				Assert.Equal(new byte[] { 1 }, pages[0].Content);
			}
		}
	}

	public class XPSOptimizationTests
	{
		// A list part as CreatePartPackage writes it: footer placeholders in each page, a font
		// and an image named as in every other part.
		private static byte[] Part(int pages)
		{
			using (var ms = new MemoryStream())
			{
				var zm = new ZipManager(ms);
				void Add(string folder, string name, string text)
				{
					using (var s = new MemoryStream(Encoding.UTF8.GetBytes(text)))
						zm.AddFileFromStream(name, folder, s);
				}
				Add("", "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"fpage\" ContentType=\"x\" /></Types>");
				Add(@"Documents\1", "FixedDocument.fdoc", "<FixedDocument>" + string.Concat(Enumerable.Range(1, pages).Select(i => "<PageContent Source=\"Pages/" + i + ".fpage\" />")) + "</FixedDocument>");
				for (int i = 1; i <= pages; i++)
				{
					Add(@"Documents\1\Pages", i + ".fpage", "<FixedPage><Glyphs FontUri=\"/Documents/1/Resources/Fonts/F.odttf\" UnicodeString=\"" + XPSOptimization.PLATZHALTER_DRUCKDATUM + ". Parameter: x\" Indices=\"1,2\" />"
						+ "<Glyphs UnicodeString=\"" + XPSOptimization.PLATZHALTER_SEITE + "\" Indices=\"3\" /><ImageBrush ImageSource=\"/Documents/1/Resources/Images/1.png\" /></FixedPage>");
					Add(@"Documents\1\Pages\_rels", i + ".fpage.rels", "<Relationships><Relationship Target=\"/Documents/1/Resources/Images/1.png\" /></Relationships>");
				}
				Add(@"Documents\1\Resources\Fonts", "F.odttf", "font");
				Add(@"Documents\1\Resources\Images", "1.png", "image " + pages);
				zm.Close();
				return ms.ToArray();
			}
		}

		[Fact]
		public void MergeNumbersThePagesAcrossPartsAndKeepsEachPartsImage()
		{
			byte[] merged;
			int seite = 1;
			bool first = true;
			using (var msOut = new MemoryStream())
			{
				var zipOut = new ZipManager(msOut);
				var parts = new[] { Part(2), Part(1) };
				for (int p = 0; p < parts.Length; p++)
					using (var zipIn = new ZipInManager(new MemoryStream(parts[p])))
						XPSOptimization.MergeXPS(msOut, zipIn, zipOut, ref seite, ref first, " von 3", "Druck vom 01.02.2026, 03:04:05", p == 1);
				zipOut.Close();
				merged = msOut.ToArray();
			}

			Assert.Equal(4, seite);
			Assert.False(first);
			var files = new ZipInManager(merged).GetFilesFromFolder(null).ToDictionary(n => n.Folder + "/" + n.FileName, n => Encoding.UTF8.GetString(n.Content));
			string page3 = files["Documents/1/Pages/3.fpage"];
			Assert.Contains("UnicodeString=\"Seite 3 von 3\"", page3);
			Assert.Contains("UnicodeString=\"Druck vom 01.02.2026, 03:04:05. Parameter: x\"", page3);
			Assert.DoesNotContain("Indices", page3);
			Assert.Contains("UnicodeString=\"Seite 1 von 3\"", files["Documents/1/Pages/1.fpage"]);
			// Only the pages of the demo document (the second part) carry the demo band.
			Assert.Contains("<Path ", page3);
			Assert.DoesNotContain("<Path ", files["Documents/1/Pages/1.fpage"]);

			// The second part's image has the name of the first one's: it gets a name of its own.
			Assert.Equal("image 2", files["Documents/1/Resources/Images/1.png"]);
			string image3 = files.Single(n => n.Value == "image 1").Key;
			Assert.Contains(image3.Substring(image3.LastIndexOf('/')), page3);
			Assert.Contains(image3.Substring(image3.LastIndexOf('/')), files["Documents/1/Pages/_rels/3.fpage.rels"]);
			Assert.Equal("font", files["Documents/1/Resources/Fonts/F.odttf"]);
			Assert.Contains("Documents/1/FixedDocument.fdoc", files["/FixedDocumentSequence.fdseq"]);
		}
	}

	public class DatendienstAbgleichTests
	{
		// A substance as the data-service XML carries it; stueck: (StueckZahl, Staerke, PZN).
		private static DDSuchtmittel Suchtmittel(int typ, params (int stk, string staerke, string pzn)[] stueck)
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Suchtmittel Bezeichnung=\"X\" EinheitStaerke=\"mg\" Typ=\"" + typ + "\" SG3=\"Nein\" Flunitrazepam=\"Nein\" Reaktivierung=\"Nein\" Einheit=\"Stk\" DatendienstGuid=\"g\" IstDeaktiviert=\"Nein\" IstAnbruchZulaessig=\"Ja\">"
				+ string.Concat(stueck.Select(n => "<StaerkeStueck HatStueckZahl=\"Ja\" StueckZahl=\"" + n.stk + "\" Staerke=\"" + n.staerke + "\" StaerkeNr=\"1\" PZN=\"" + n.pzn + "\" IstAktiv=\"Ja\" IstNurAnbruch=\"Nein\" IstBestellbar=\"Ja\" DatendienstGuid=\"g\" StaerkeDisplay=\"\" Reaktivierung=\"Nein\" />"))
				+ "</Suchtmittel>");
			var sm = new DDSuchtmittel();
			sm.FromXML(doc.DocumentElement, 102);
			return sm;
		}

		[Fact]
		public void StrengthsMatchByPZNAsTheMergeRules()
		{
			// Finished preparations match on the PZN alone, never on a blank one.
			var fam1 = Suchtmittel((int)SuchtmittelTyp.FertigArzneiMittel, (10, "10 mg", "1111111"), (1, "10 mg", null));
			var fam2 = Suchtmittel((int)SuchtmittelTyp.FertigArzneiMittel, (20, "20 mg", "1111111"), (1, "10 mg", null));
			Assert.True(fam1.StaerkenListe.Single(n => n.PZN != null).EqualsToByPZN(fam2.StaerkenListe.Single(n => n.PZN != null)));
			Assert.False(fam1.StaerkenListe.Single(n => n.PZN == null).EqualsToByPZN(fam2.StaerkenListe.Single(n => n.PZN == null)));

			// Substances: a single piece without PZN matches on the strength when the two share a PZN.
			var sub1 = Suchtmittel((int)SuchtmittelTyp.Substanz, (1, "1 g", null), (5, "1 g", "2222222"));
			var sub2 = Suchtmittel((int)SuchtmittelTyp.Substanz, (1, "1 g", null), (5, "1 g", "2222222"));
			var sub3 = Suchtmittel((int)SuchtmittelTyp.Substanz, (1, "1 g", null), (5, "1 g", "3333333"));
			Assert.True(sub1.StaerkenListe.Single(n => n.PZN == null).EqualsToByPZN(sub2.StaerkenListe.Single(n => n.PZN == null)));
			Assert.False(sub1.StaerkenListe.Single(n => n.PZN == null).EqualsToByPZN(sub3.StaerkenListe.Single(n => n.PZN == null)));
			Assert.True(sub1.StaerkenListe.Single(n => n.PZN != null).EqualsToByPZN(sub2.StaerkenListe.Single(n => n.PZN != null)));
			var sub4 = Suchtmittel((int)SuchtmittelTyp.Substanz, (10, "1 g", "2222222"));
			Assert.False(sub1.StaerkenListe.Single(n => n.PZN != null).EqualsToByPZN(sub4.StaerkenListe[0]));
		}

		[Fact]
		public void RecordsWithoutGuidSurviveTheXmlRoundTrip()
		{
			// ToXML writes a missing GUID as an empty attribute; read back, it must stay "no GUID".
			var doc = new XmlDocument();
			var lief = new DDLieferant() { Name = "Eigener", Anschrift = "", Telefon = "", Mail = "", UniqueSearchKey = "E" };
			var liefBack = new DDLieferant();
			liefBack.FromXML(lief.ToXML(doc));
			var l = new Lieferant();
			liefBack.ToEntity(l, false);
			Assert.True(l.DD_Eigenpflege);
			Assert.Null(l.DatendienstGuid);

			var sm = new DDSuchtmittel();
			var smNode = (XmlElement)Suchtmittel((int)SuchtmittelTyp.Substanz).ToXML(doc, 102);
			smNode.SetAttribute("DatendienstGuid", "");
			var ss = new DDStaerkeStueck() { Staerke = "1 g", StaerkeDisplay = "", PZN = "" };
			smNode.AppendChild(ss.ToXML(doc, 102));
			var su = new DDSubstanzUmrechnung() { GesamtBezeichnung = "Dose", PZN = "4444444", Mengeninhalt = 1 };
			smNode.AppendChild(su.ToXML(doc, 102));
			sm.FromXML(smNode, 102);

			// ToEntity parses every GUID that is not null.
			Assert.Null(sm.DatendienstGuid);
			Assert.Null(Assert.Single(sm.StaerkenListe).DatendienstGuid);
			Assert.Null(Assert.Single(sm.SubstanzUmrechnungListe).DatendienstGuid);
		}

		[Fact]
		public void OrderabilityTurnedOffByTheServiceIsAChangeEvenWithStock()
		{
			var lokal = Suchtmittel((int)SuchtmittelTyp.FertigArzneiMittel, (10, "10 mg", "1111111")).StaerkenListe[0];
			var dienst = Suchtmittel((int)SuchtmittelTyp.FertigArzneiMittel, (10, "10 mg", "1111111")).StaerkenListe[0];
			lokal.LagerstandNumber = 5;
			Assert.True(lokal.EqualsTo(dienst));

			// Turning orderability off is applied at once, as ToEntity does.
			dienst.IstBestellbar = false;
			Assert.False(lokal.EqualsTo(dienst));

			// Turning it on waits until the stock is zero.
			lokal.IstBestellbar = false;
			dienst.IstBestellbar = true;
			Assert.True(lokal.EqualsTo(dienst));
			lokal.LagerstandNumber = 0;
			Assert.False(lokal.EqualsTo(dienst));
		}

		[Fact]
		public void LegacySubstanceStrengthKeepsItsDecimals()
		{
			Assert.Equal("2,5 MG", DDSuchtmittel.ParseStaerkeFromAccess("2,5 mg.", (int)SuchtmittelTyp.Substanz));
			Assert.Equal("MG", DDSuchtmittel.ParseStaerkeFromAccess("2,5 mg.", (int)SuchtmittelTyp.FertigArzneiMittel));
		}
	}

	public class WaWiConnectionTests
	{
		[Fact]
		public void ApoCheckWithoutLogDelegateReportsNoConnection()
		{
			// No log delegate is set before mode detection; a host without the APO key is no APO.
			WaWiConnectionManager.SchreibeLog = null;
			Assert.False(WaWiConnectionManager.CheckApoConnection());
		}
	}

	public class SecurityTests
	{
		[Fact]
		public void RijndaelRoundTripAndWrongKey()
		{
			byte[] key = Enumerable.Range(1, 32).Select(n => (byte)n).ToArray();
			byte[] iv = Enumerable.Range(50, 16).Select(n => (byte)n).ToArray();
			string text = "Suchtmittel-Prüfung 2026 / äöü";
			string encrypted;
			using (var helper = new RijndaelHelper(key, iv))
			{
				encrypted = helper.Encrypt(text);
				Assert.Matches("^[0-9A-F]+$", encrypted);
				Assert.Equal(encrypted, helper.Encrypt(text));
				Assert.Equal(text, helper.Decrypt(encrypted));
				Assert.Equal(text, helper.Decrypt(encrypted.ToLowerInvariant()));
			}
			byte[] otherKey = Enumerable.Reverse(key).ToArray();
			using (var other = new RijndaelHelper(otherKey, iv))
				Assert.ThrowsAny<CryptographicException>(() => other.Decrypt(encrypted));
		}

		[Fact]
		public void ChangesAreRecordedOnlyWhenValuesDiffer()
		{
			string changes = "";
			Assert.Equal("Neu", Utils.GetChanges("Name", "Neu", "Alt", ref changes));
			Assert.Equal(3, Utils.GetChanges("Anbruch", 3, 3, ref changes));
			Assert.True(Utils.GetChanges("Aktiv", true, false, ref changes));
			Assert.Equal("Name: Alt -> Neu\r\nAktiv: False -> True\r\n", changes);
		}
	}

	public class DocumentManagerTests
	{
		private static byte[] Pdf(int pages)
		{
			var doc = new PdfSharp.Pdf.PdfDocument();
			for (int i = 0; i < pages; i++)
				doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(300 + i * 10);
			using (var ms = new MemoryStream())
			{
				doc.Save(ms, false);
				return ms.ToArray();
			}
		}

		[Fact]
		public void PdfIsSplitIntoSinglePages()
		{
			var parts = DocumentManager.SplitSinglePages(Pdf(3));

			Assert.Equal(3, parts.Count);
			for (int i = 0; i < 3; i++)
			{
				using (var ms = new MemoryStream(parts[i]))
				{
					var single = PdfSharp.Pdf.IO.PdfReader.Open(ms, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
					Assert.Equal(1, single.PageCount);
					Assert.Equal(300 + i * 10, single.Pages[0].Width.Point, 3);
				}
			}

			byte[] one = Pdf(1);
			Assert.Same(one, Assert.Single(DocumentManager.SplitSinglePages(one)));
		}
	}
}
