/*
 * Builds the database changes for schema version 23 as SQL text held in DBDefinition objects, and
 * executes none of it here. InitUpgrade appends ALTER TABLE column additions to lstUpgrade and
 * UPDATE statements to lstPostUpgrade, and InitViews appends view definitions to lstViews. Those
 * lists are inherited from DBVersionBase. The two methods share no state except those lists and
 * can be called in either order. Each view entry pairs a CREATE VIEW with a drop guarded by
 * sys.views, so dropping a view that does not exist is a no-op.
 */
using BLL;

namespace SuchtmittelnachweisService.DAL {
  public partial class DBVersion023 : DBVersionBase, IDBVersionInit {
    /// <summary>
    /// Appends nine column additions to lstUpgrade, each named Table.Column. It then appends three
    /// UPDATE statements to lstPostUpgrade, which all carry the Name "DBVersion", so Name cannot
    /// tell those three apart.
    /// </summary>
    public void InitUpgrade() {
      DBDefinition d = null;

      // A fresh DBDefinition is needed for every entry: reusing one instance would make each list
      // slot point to the same object, which would end up holding only the last SQL assigned.
      d = new DBDefinition();
      d.Name = "Beleg.LagerAuftragsNummer";
      d.CommandCreate = "";
      // Added as nullable with no default, so rows that already exist get NULL in the new column.
      d.CommandCreate += "ALTER TABLE Beleg ADD LagerAuftragsNummer NVARCHAR(20)\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "BelegConf.WarehouseJobNumber";
      d.CommandCreate = "";
      d.CommandCreate += "ALTER TABLE BelegConf ADD WarehouseJobNumber NVARCHAR(20)\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Protokoll.Node";
      d.CommandCreate = "";
      d.CommandCreate += "ALTER TABLE Protokoll ADD Node NVARCHAR(16)\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Parameter.DisableAutoRotate";
      d.CommandCreate = "";
      // SQL Server rejects adding a NOT NULL column to a table that has rows unless a default is
      // given, so DEFAULT 0 both fills existing rows and keeps the statement valid.
      d.CommandCreate += "ALTER TABLE Parameter ADD DisableAutoRotate INT NOT NULL DEFAULT 0\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Parameter.DRAMEVANMandantId";
      d.CommandCreate = "";
      // Existing rows receive -1 as DRAMEVANMandantId.
      d.CommandCreate += "ALTER TABLE Parameter ADD DRAMEVANMandantId INT NOT NULL DEFAULT -1\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Parameter.AVSTNS";
      d.CommandCreate = "";
      // Existing Parameter rows, and later inserts that omit the column, receive the literal
      // default shown.
      d.CommandCreate += "ALTER TABLE Parameter ADD AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world'\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Parameter.WawiTyp";
      d.CommandCreate = "";
      d.CommandCreate += "ALTER TABLE Parameter ADD WawiTyp INT NOT NULL DEFAULT 0\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DokumentZuordnung.BenutzerNr";
      d.CommandCreate = "";
      // REFERENCES without a column list points at Benutzer's primary key; the column is nullable,
      // so existing rows get NULL and violate no constraint.
      d.CommandCreate += "ALTER TABLE DokumentZuordnung ADD BenutzerNr INT REFERENCES Benutzer\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "Benutzer.LastLoginWithVersion";
      d.CommandCreate = "";
      d.CommandCreate += "ALTER TABLE Benutzer ADD LastLoginWithVersion NVARCHAR(20)\r\n";
      this.lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // This UPDATE has no WHERE clause, so it writes the same value into every user. It names the
      // column added by the lstUpgrade entry above and can only succeed once that column exists.
      d.CommandCreate += "UPDATE Benutzer SET LastLoginWithVersion = '1.0.18.0'\r\n";
      this.lstPostUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // Overwrites StammURL in every Parameter row, with no WHERE clause.
      d.CommandCreate += "UPDATE Parameter SET StammURL = 'http://service.example/torvanor/'\r\n";
      this.lstPostUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // Records 23, matching this class's number, in every DBVersion row.
      d.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 23\r\n";
      this.lstPostUpgrade.Add(d);
    }

    /// <summary>
    /// Appends five view definitions to lstViews, each with a CREATE text and a DROP guarded by IF
    /// EXISTS. The view name appears in Name, in CREATE VIEW and twice in the drop, so a rename
    /// must change all four.
    /// </summary>
    public void InitViews() {
      DBDefinition d = null;

      d = new DBDefinition();
      d.Name = "vwJournal";
      d.CommandCreate = "";
      // vwJournal stacks two SELECTs with UNION: posting positions first, closing records second.
      // Both halves must list the same number of columns in the same order with compatible types,
      // so a new column needs a matching entry at the same place in the second half. UNION also
      // removes rows that are identical in every column.
      d.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      d.CommandCreate += "SELECT \r\n";
      // Positions expose their PositionNr as JournalNr, while closings use the negated AbschlussNr
      // (AbschlussNr 7 becomes -7). Closings therefore never collide with a non-negative position
      // number.
      d.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      d.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Beleg.BelegNr,\r\n";
      d.CommandCreate += "  Beleg.LieferantNr,\r\n";
      d.CommandCreate += "  Beleg.KundeNr,\r\n";
      d.CommandCreate += "  Beleg.BelegNummer,\r\n";
      d.CommandCreate += "  Beleg.Datum,\r\n";
      d.CommandCreate += "  Beleg.Jahr,\r\n";
      d.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Takes RezeptNummer when it is not NULL and otherwise falls back to Auftragsnummer.
      d.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      d.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // Receipts with no BelegConf row come through the LEFT JOIN as NULL and are shown as -1. A
      // receipt with several BelegConf rows yields one journal row per match.
      d.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      d.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
      d.CommandCreate += "  Kunde.SVNr,\r\n";
      // The supplier name wins when both names are present; for a customer-only receipt the
      // Lieferant join gives NULL and the customer name is used.
      d.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n"; ;
      d.CommandCreate += "  Kunde.KundenNummer,\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      d.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      d.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      d.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      d.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      d.CommandCreate += "  Position.Menge,\r\n";
      d.CommandCreate += "  Position.AbgabeStueck,\r\n";
      d.CommandCreate += "  Position.StueckVoll,\r\n";
      d.CommandCreate += "  Position.PositionNr,\r\n";
      d.CommandCreate += "  Position.Bemerkung,\r\n";
      // A NULL placeholder, so this half lines up with the BemerkungAufgehoben column that the
      // closing half reads from Abschluss.
      d.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      d.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      d.CommandCreate += "  Position.LagerstandSG3,\r\n";
      d.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      d.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      d.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      d.CommandCreate += "  Suchtmittel.Typ,\r\n";
      d.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      d.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      d.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      // Korrigiert and KorrigiertVon are unqualified. If another joined table gains a column of
      // either name, SQL Server rejects CREATE VIEW as ambiguous.
      d.CommandCreate += "  Korrigiert,\r\n";
      d.CommandCreate += "  KorrigiertVon,\t\r\n";
      d.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      d.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when at least one DokumentZuordnung row for this receipt joins to a
      // Dokument with a non-NULL DokumentNr and IstGeloescht = 0. Otherwise it is 0. Requiring
      // DokumentNr IS NOT NULL means assignments without a matching document do not count.
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Every position row reports Status 1; only closings carry a real status.
      d.CommandCreate += "  cast(1 as bit) as Status\r\n";
      // The INNER JOIN drops positions whose BelegNr matches no Beleg; all other joins keep the
      // position and leave the missing columns NULL.
      d.CommandCreate += "  FROM Position \r\n";
      d.CommandCreate += "        INNER JOIN Beleg \r\n";
      d.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      d.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      d.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      d.CommandCreate += "        LEFT JOIN Kunde \r\n";
      d.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      d.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      d.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      d.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      d.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      d.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      d.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      d.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      d.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      d.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
      d.CommandCreate += "  UNION\r\n";
      d.CommandCreate += "  SELECT \r\n";
      d.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      d.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      d.CommandCreate += "  -1 AS LieferantNr,\r\n";
      d.CommandCreate += "  -1 AS KundeNr,\r\n";
      d.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      d.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      d.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Typ 1 maps to 401 and Typ 2 to 402, and any other value maps to 0; GesamtBezeichnung below
      // uses the same three cases.
      d.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      d.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      d.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      d.CommandCreate += "  NULL AS ConfStatus,\r\n";
      d.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      // Empty strings and constants stand in for receipt, partner and article data that closings
      // do not have.
      d.CommandCreate += "  '' AS SVNr,\r\n";
      d.CommandCreate += "  '' AS GPName,\r\n";
      d.CommandCreate += "  '' AS KundenNummer,\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      d.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      d.CommandCreate += "  0 AS StaerkeNr,\r\n";
      d.CommandCreate += "  '' AS Staerke,\r\n";
      d.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      d.CommandCreate += "  0 AS Menge,\r\n";
      d.CommandCreate += "  null AS AbgabeStueck,\r\n";
      d.CommandCreate += "  null AS StueckVoll,\r\n";
      d.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1, JournalNummerVon 10, JournalNummerBis 25 and Bemerkung 'x' give
      // 'Journalnummern: 10 - 25', then CR LF, then 'x'. An empty Bemerkung adds no line break. A
      // NULL Bemerkung makes the whole text NULL under SQL Server's default concatenation rule.
      d.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      d.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      d.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      d.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      d.CommandCreate += "  BemerkungAufgehoben,\r\n";
      d.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
      d.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
      d.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
      d.CommandCreate += "  NULL AS Einheit, \r\n";
      d.CommandCreate += "  NULL AS Bezeichnung, \r\n";
      d.CommandCreate += "  NULL AS Typ,\r\n";
      d.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      d.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      d.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      d.CommandCreate += "  0 AS Korrigiert,\r\n";
      d.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      // Closings report 0 for both change markers.
      d.CommandCreate += "  0 AS PosLastChanged,\r\n";
      d.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Same document test as for positions, but keyed on AbschlussNr instead of BelegNr.
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Casting to bit turns any nonzero Status into 1 and keeps 0 as 0.
      d.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      d.CommandCreate += "  FROM Abschluss\r\n";
      d.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      d.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      d.CommandCreate += "  --WHERE Status = 1\r\n";
      // The existence check lets the drop run against a database where the view is absent.
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      d.CommandDrop += "  DROP VIEW vwJournal\r\n";
      this.lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwJournalMinimal";
      d.CommandCreate = "";
      // vwJournalMinimal covers positions only. It has no closings, no user names, no document
      // flag and no BelegConf data, so no UNION column alignment applies here.
      d.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
      d.CommandCreate += "SELECT \r\n";
      d.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Beleg.BelegNummer,\r\n";
      d.CommandCreate += "  Beleg.Datum,\r\n";
      d.CommandCreate += "  Beleg.Jahr,\r\n";
      d.CommandCreate += "  Beleg.BelegArt,\r\n";
      d.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      d.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      d.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      d.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      d.CommandCreate += "  Position.Menge,\r\n";
      d.CommandCreate += "  Position.AbgabeStueck,\r\n";
      d.CommandCreate += "  Position.PositionNr,\r\n";
      d.CommandCreate += "  Position.Bemerkung,\r\n";
      d.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      d.CommandCreate += "  Position.LagerstandSG3,\r\n";
      d.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      d.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      d.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      d.CommandCreate += "  Suchtmittel.Typ,\r\n";
      d.CommandCreate += "  Kunde.SVNr,\r\n";
      d.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n"; ;
      d.CommandCreate += "  Kunde.KundenNummer,\r\n";
      d.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      d.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
      d.CommandCreate += "  FROM Position \r\n";
      d.CommandCreate += "        INNER JOIN Beleg \r\n";
      d.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      d.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      d.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      d.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      d.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      d.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      d.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      d.CommandCreate += "        LEFT JOIN Kunde \r\n";
      d.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      d.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
      this.lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwSuchtmittelVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Returns a single row holding the largest LastChanged across seven tables. Each inner
      // Coalesce turns an empty table's NULL maximum into 0, so maxima of 5, 12 and 0 give 12, and
      // all-empty tables give 0. UNION dropping equal maxima cannot change the result of Max.
      d.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      d.CommandCreate += "  FROM\r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      d.CommandCreate += "    UNION\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      d.CommandCreate += "  ) x\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      d.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
      this.lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwSuchtmittelMitVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Typ tags the source table: 1 for Suchtmittel, 2 for StaerkeStueck, 3 for
      // SubstanzUmrechnung. RefNr gives the parent SuchtmittelNr, or -1 for Suchtmittel rows
      // themselves. Id is unique only together with Typ, because the three tables number
      // independently.
      d.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      d.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      this.lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwBuchungsjahresliste";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      d.CommandCreate += "AS\r\n";
      // Lists every year that has a changeset with at least one position or any closing. UNION
      // collapses a year that appears in several rows or in both tables into a single row.
      d.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      d.CommandCreate += "  UNION\r\n";
      d.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      d.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      this.lstViews.Add(d);
    }
  }
}
