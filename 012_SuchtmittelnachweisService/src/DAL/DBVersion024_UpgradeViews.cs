/*
 * Builds the SQL Server scripts for schema version 24 as DBDefinition objects and queues them;
 * nothing here runs SQL. InitUpgrade adds one statement to lstPostUpgrade that sets
 * DBVersion.Versionsnummer to 24. InitViews adds five view definitions to lstViews, each holding a
 * CREATE VIEW text and a guarded DROP VIEW text. The views are added in this order: vwJournal,
 * vwJournalMinimal, vwSuchtmittelVersion, vwSuchtmittelMitVersion, vwBuchungsjahresliste. Calling
 * either method twice queues its definitions twice.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion024 : DBVersionBase, IDBVersionInit
    {
		/// <summary>
		/// Queues the version stamp as a post-upgrade step. Only CommandCreate is set here;
		/// CommandDrop is left at whatever DBDefinition defaults to.
		/// </summary>
		public void InitUpgrade()
		{
			DBDefinition table = null;
			
				table = new DBDefinition();
				table.Name = "DBVersion";
				table.CommandCreate = "";
				
				// The UPDATE has no WHERE clause, so every row in DBVersion gets Versionsnummer
				// 24.
				table.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 24\r\n"; 
				
				lstPostUpgrade.Add(table); 
		}

		/// <summary>
		/// Each view follows the same steps: a new DBDefinition, the CREATE text built line by line
		/// with CR LF breaks, a DROP text guarded by IF EXISTS, and then an add to lstViews. A new
		/// object is made for each view, so the list entries are distinct objects.
		/// </summary>
		public void InitViews()
		{
			DBDefinition table = null;
			
				table = new DBDefinition();
				table.Name = "vwJournal";
				table.CommandCreate = "";
				
				// The view joins two sources with UNION: journal positions with their documents,
				// and closing records from Abschluss. Both SELECTs must list the same number of
				// columns in the same order, so any column added to one branch needs a matching
				// column at the same position in the other.
				table.CommandCreate += "CREATE VIEW vwJournal AS\r\n"; 
				table.CommandCreate += "SELECT \r\n"; 
				// PositionNr is selected twice, once here as JournalNr and again further down
				// under its own name. In the Abschluss branch, the two columns get different
				// values.
				table.CommandCreate += "  Position.PositionNr as JournalNr,\r\n"; 
				table.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n"; 
				table.CommandCreate += "  Beleg.BelegNr,\r\n"; 
				table.CommandCreate += "  Beleg.LieferantNr,\r\n"; 
				table.CommandCreate += "  Beleg.KundeNr,\r\n"; 
				table.CommandCreate += "  Beleg.BelegNummer,\r\n"; 
				table.CommandCreate += "  Beleg.Datum,\r\n"; 
				table.CommandCreate += "  Beleg.Jahr,\r\n"; 
				table.CommandCreate += "  Beleg.BelegArt,\r\n"; 
				// If RezeptNummer is NULL, Auftragsnummer is used instead. For example, NULL with
				// 'A-5' gives 'A-5'.
				table.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n"; 
				table.CommandCreate += "  Beleg.SGVignetteNummer,\r\n"; 
				// A document without a BelegConf row has no ConfStatus, so it reports -1. The
				// Abschluss branch reports NULL in this column instead.
				table.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n"; 
				table.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n"; 
				table.CommandCreate += "  Kunde.SVNr,\r\n"; 
				// The supplier name takes precedence. The customer name is used only when there is
				// no matching Lieferant or its Name is NULL.
				table.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n"; 
				table.CommandCreate += "  Kunde.KundenNummer,\r\n"; 
				table.CommandCreate += "  \r\n"; 
				table.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n"; 
				table.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.Staerke,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n"; 
				table.CommandCreate += "  Position.Menge,\r\n"; 
				table.CommandCreate += "  Position.AbgabeStueck,\r\n"; 
				table.CommandCreate += "  Position.StueckVoll,\r\n"; 
				table.CommandCreate += "  Position.PositionNr,\r\n"; 
				table.CommandCreate += "  Position.Bemerkung,\r\n"; 
				// This is a NULL placeholder that lines up with Abschluss.BemerkungAufgehoben in
				// the second branch.
				table.CommandCreate += "  null as BemerkungAufgehoben,\r\n"; 
				table.CommandCreate += "  Position.StaerkeStueckNr,\r\n"; 
				table.CommandCreate += "  Position.LagerstandSG3,\r\n"; 
				table.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n"; 
				table.CommandCreate += "  Suchtmittel.Einheit, \r\n"; 
				table.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n"; 
				table.CommandCreate += "  Suchtmittel.Typ,\r\n"; 
				table.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n"; 
				table.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n"; 
				table.CommandCreate += "  Signator.BenutzerName as Signator,\r\n"; 
				// Korrigiert and KorrigiertVon are not qualified by a table name. Each must exist
				// in exactly one of the joined tables, or SQL Server rejects the CREATE VIEW as
				// ambiguous.
				table.CommandCreate += "  Korrigiert,\r\n"; 
				table.CommandCreate += "  KorrigiertVon,\t\r\n"; 
				table.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n"; 
				table.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n"; 
				// HatDokument is 1 when at least one assignment for this Beleg has a Dokument row
				// with IstGeloescht = 0. The DokumentNr IS NOT NULL test drops assignments that
				// the LEFT JOIN left without a Dokument. Three assignments with all their
				// documents deleted give 0.
				table.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n"; 
				table.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n"; 
				
				
				// Position rows are always reported with Status 1. Only the Abschluss branch
				// carries a stored status.
				table.CommandCreate += "  cast(1 as bit) as Status\r\n"; 
				table.CommandCreate += "  FROM Position \r\n"; 
				// The INNER JOIN drops positions that have no matching Beleg. The LEFT JOINs below
				// keep a row even when the supplier, customer, strength, substance or user is
				// missing, with NULL in those columns.
				table.CommandCreate += "        INNER JOIN Beleg \r\n"; 
				table.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Lieferant \r\n"; 
				table.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Kunde \r\n"; 
				table.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n"; 
				table.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Suchtmittel \r\n"; 
				table.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n"; 
				table.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n"; 
				table.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n"; 
				// A Beleg can have more than one BelegConf row. Each matching BelegConf row
				// produces its own output row for the same position.
				table.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n"; 
				// UNION removes duplicate rows across both branches. The column names come from
				// the first SELECT, so the aliases in the second branch only document the intended
				// mapping.
				table.CommandCreate += "  UNION\r\n"; 
				table.CommandCreate += "  SELECT \r\n"; 
				// The AbschlussNr is negated to form JournalNr, while BelegNr keeps it positive.
				// For example, AbschlussNr 7 gives JournalNr -7 and BelegNr 7, which keeps it
				// apart from any positive position numbers.
				table.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n"; 
				table.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n"; 
				table.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n"; 
				table.CommandCreate += "  -1 AS LieferantNr,\r\n"; 
				table.CommandCreate += "  -1 AS KundeNr,\r\n"; 
				table.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n"; 
				table.CommandCreate += "  DatumStichtag AS Datum,\r\n"; 
				table.CommandCreate += "  Jahr AS Jahr,\r\n"; 
				// The Abschluss type is mapped to a BelegArt code. Typ 1 gives 401, Typ 2 gives
				// 402, and any other value, including NULL, gives 0.
				table.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n"; 
				table.CommandCreate += "  NULL AS RezeptNummer,\r\n"; 
				table.CommandCreate += "  NULL AS SGVignetteNummer,\r\n"; 
				table.CommandCreate += "  NULL AS ConfStatus,\r\n"; 
				table.CommandCreate += "  -1 AS BelegConfNr,\r\n"; 
				// Closing records have no business partner, so the partner text columns are empty
				// strings rather than NULL.
				table.CommandCreate += "  '' AS SVNr,\r\n"; 
				table.CommandCreate += "  '' AS GPName,\r\n"; 
				table.CommandCreate += "  '' AS KundenNummer,\r\n"; 
				table.CommandCreate += "  \r\n"; 
				// The label shown in place of the product name is 'Inventur' for Typ 1,
				// 'Jahresabschluss' for Typ 2 and 'Unbekannt' otherwise.
				table.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n"; 
				table.CommandCreate += "  0 AS StueckZahlPkg,\r\n"; 
				table.CommandCreate += "  0 AS StaerkeNr,\r\n"; 
				table.CommandCreate += "  '' AS Staerke,\r\n"; 
				table.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n"; 
				table.CommandCreate += "  0 AS Menge,\r\n"; 
				table.CommandCreate += "  null AS AbgabeStueck,\r\n"; 
				table.CommandCreate += "  null AS StueckVoll,\r\n"; 
				table.CommandCreate += "  0 AS PositionNr,\r\n"; 
				// For an inventory, the remark is built as "Journalnummern: <von> - <bis>". A
				// non-empty Abschluss.Bemerkung is appended on a new line (CR LF). If Bemerkung is
				// NULL, it is treated like the empty string and nothing is appended.
				table.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n"; 
				table.CommandCreate += "                          + (case when Coalesce(Abschluss.Bemerkung, '') = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n"; 
				// For Typ 2 the remark is passed through unchanged, including NULL. Unknown types
				// get an empty string.
				table.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n"; 
				table.CommandCreate += "                else '' end AS Bemerkung,\r\n"; 
				// This column is unqualified and is read from Abschluss, the only table in this
				// branch besides the two Benutzer aliases.
				table.CommandCreate += "  BemerkungAufgehoben,\r\n"; 
				table.CommandCreate += "  0 AS StaerkeStueckNr,\r\n"; 
				table.CommandCreate += "  NULL AS LagerstandSG3,\r\n"; 
				table.CommandCreate += "  NULL AS SuchtmittelNr,\r\n"; 
				table.CommandCreate += "  NULL AS Einheit, \r\n"; 
				table.CommandCreate += "  NULL AS Bezeichnung, \r\n"; 
				table.CommandCreate += "  NULL AS Typ,\r\n"; 
				table.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n"; 
				table.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n"; 
				table.CommandCreate += "  Signator.BenutzerName as Signator,\r\n"; 
				table.CommandCreate += "  0 AS Korrigiert,\r\n"; 
				table.CommandCreate += "  0 AS KorrigiertVon,\t\r\n"; 
				// Closing records report 0 for both change stamps. Consumers comparing LastChanged
				// values therefore see these rows as never changed.
				table.CommandCreate += "  0 AS PosLastChanged,\r\n"; 
				table.CommandCreate += "  0 AS BelegLastChanged,\r\n"; 
				// This uses the same existence test as the position branch, but the assignments
				// are matched on AbschlussNr instead of BelegNr.
				table.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n"; 
				table.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n"; 
				// The stored Status is cast to bit, so any non-zero value becomes 1. Every
				// Abschluss row is included, whatever its status.
				table.CommandCreate += "  cast(Status as bit) AS Status\r\n"; 
				table.CommandCreate += "  FROM Abschluss\r\n"; 
				table.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n"; 
				table.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n"; 
				table.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n"; 
				table.CommandCreate += "  --WHERE Status = 1\r\n"; 
				
				table.CommandDrop = "";
				
				// The IF EXISTS check against sys.views makes the drop do nothing when the view is
				// absent, so it can run on a fresh database.
				table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n"; 
				table.CommandDrop += "  DROP VIEW vwJournal\r\n"; 
				
				lstViews.Add(table); 
			
				table = new DBDefinition();
				table.Name = "vwJournalMinimal";
				table.CommandCreate = "";
				
				// This is a reduced journal with positions only. It has no Abschluss rows, no user
				// names, no BelegConf status and no document flag, and it includes only documents
				// that exist in Beleg.
				table.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n"; 
				table.CommandCreate += "SELECT \r\n"; 
				table.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n"; 
				table.CommandCreate += "  Beleg.BelegNummer,\r\n"; 
				table.CommandCreate += "  Beleg.Datum,\r\n"; 
				table.CommandCreate += "  Beleg.Jahr,\r\n"; 
				table.CommandCreate += "  Beleg.BelegArt,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n"; 
				table.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n"; 
				table.CommandCreate += "  StaerkeStueck.Staerke,\r\n"; 
				table.CommandCreate += "  Position.Menge,\r\n"; 
				table.CommandCreate += "  Position.AbgabeStueck,\r\n"; 
				table.CommandCreate += "  Position.PositionNr,\r\n"; 
				table.CommandCreate += "  Position.Bemerkung,\r\n"; 
				table.CommandCreate += "  Position.StaerkeStueckNr,\r\n"; 
				table.CommandCreate += "  Position.LagerstandSG3,\r\n"; 
				table.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n"; 
				table.CommandCreate += "  Suchtmittel.Einheit, \r\n"; 
				table.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n"; 
				table.CommandCreate += "  Suchtmittel.Typ,\r\n"; 
				table.CommandCreate += "  Kunde.SVNr,\r\n"; 
				table.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n"; 
				table.CommandCreate += "  Kunde.KundenNummer,\r\n"; 
				table.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n"; 
				table.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n"; 
				table.CommandCreate += "  FROM Position \r\n"; 
				// Here too, positions without a Beleg are excluded. The remaining joins are LEFT
				// joins, so missing master data yields NULL columns.
				table.CommandCreate += "        INNER JOIN Beleg \r\n"; 
				table.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n"; 
				table.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Suchtmittel \r\n"; 
				table.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Lieferant \r\n"; 
				table.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n"; 
				table.CommandCreate += "        LEFT JOIN Kunde \r\n"; 
				table.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n"; 
				
				table.CommandDrop = "";
				
				table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n"; 
				table.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n"; 
				
				lstViews.Add(table); 
				
				table = new DBDefinition();
				table.Name = "vwSuchtmittelVersion";
				table.CommandCreate = "";
				
				table.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n"; 
				table.CommandCreate += "AS\r\n"; 
				// The view returns a single row, MX, holding the largest LastChanged across seven
				// master tables. For example, if the maximum is 120 in Suchtmittel and 300 in
				// Kunde, with the others lower, MX is 300. If any of these tables gets a higher
				// LastChanged, MX rises.
				table.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n"; 
				table.CommandCreate += "  FROM\r\n"; 
				table.CommandCreate += "  (\r\n"; 
				// Each inner Coalesce turns an empty table's NULL maximum into 0, and the outer
				// Coalesce covers the whole set. With all seven tables empty, MX is 0.
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n"; 
				table.CommandCreate += "    UNION\r\n"; 
				table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n"; 
				table.CommandCreate += "  ) x\r\n"; 
				
				table.CommandDrop = "";
				
				table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n"; 
				table.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n"; 
				
				lstViews.Add(table); 
			
				table = new DBDefinition();
				table.Name = "vwSuchtmittelMitVersion";
				table.CommandCreate = "";
				
				table.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n"; 
				table.CommandCreate += "AS\r\n"; 
				// The view lists every substance, strength and conversion row with its
				// LastChanged. Typ tells the sources apart: 1 for Suchtmittel, 2 for StaerkeStueck
				// and 3 for SubstanzUmrechnung. RefNr points to the owning SuchtmittelNr, or is -1
				// for a substance itself.
				table.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n"; 
				table.CommandCreate += "  UNION \r\n"; 
				table.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n"; 
				table.CommandCreate += "  UNION \r\n"; 
				table.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n"; 
				
				table.CommandDrop = "";
				
				table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n"; 
				table.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n"; 
				
				lstViews.Add(table); 
			
				table = new DBDefinition();
				table.Name = "vwBuchungsjahresliste";
				table.CommandCreate = "";
				
				table.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n"; 
				table.CommandCreate += "AS\r\n"; 
				// Lists each booking year once. A year is included if it has a
				// ChangesetInformation row with positions or any Abschluss row. UNION removes
				// duplicate years; for example, 2 appearing in both sources yields one row.
				table.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n"; 
				table.CommandCreate += "  UNION\r\n"; 
				table.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n"; 
				
				table.CommandDrop = "";
				
				table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n"; 
				table.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n"; 
				
				lstViews.Add(table); 
		}

    }
}
