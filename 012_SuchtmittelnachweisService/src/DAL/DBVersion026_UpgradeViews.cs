/*
 * Builds the SQL that moves the database schema to version 26 and describes the views that go with
 * it; the statements are only stored here, not run. InitUpgrade adds columns to Parameter, Beleg
 * and Position, makes Position.StaerkeStueckNr nullable, creates the GestohlenInfo table and drops
 * Kunde.Name. It then queues the version stamp in a list of its own. InitViews describes seven
 * reporting views, each with a create command and a guarded drop command. All entries are
 * DBDefinition objects appended to lstUpgrade, lstPostUpgrade or lstViews, which the class shares
 * with its base type.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion026 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Each entry's Name is either "Table.Column" or a table name, plus one free-text label for the
    /// Kunde change. The upgrade entries set only CommandCreate and never CommandDrop, so none of
    /// them says how to undo its change. The version update goes to lstPostUpgrade rather than
    /// lstUpgrade, which keeps it apart from the schema steps.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition def = null;

      def = new DBDefinition();
      def.Name = "Parameter.LagerstandsAnzeigeAuswahl";
      // With a DEFAULT given, SQL Server fills existing Parameter rows with 0 while adding the NOT
      // NULL column, so the statement also works on a table that already has rows. The two
      // Parameter columns that follow rely on the same rule.
      def.CommandCreate = "ALTER TABLE Parameter ADD LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Parameter.SuchtmittelauswahlSortierung";
      def.CommandCreate = "ALTER TABLE Parameter ADD SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Parameter.SuchtmittelauswahlDeaktivierte";
      def.CommandCreate = "ALTER TABLE Parameter ADD SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Beleg.IstDokuBeleg";
      // Existing Beleg rows get 0 (false) for IstDokuBeleg through the default, just like the
      // Parameter columns.
      def.CommandCreate = "ALTER TABLE Beleg ADD IstDokuBeleg BIT NOT NULL DEFAULT 0";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Position.StaerkeStueckNr";
      // This uses ALTER COLUMN rather than ADD, so the existing column becomes a nullable INTEGER
      // and a Position row may have no StaerkeStueck. vwJournal and vwJournalMinimal reach
      // StaerkeStueck through a LEFT JOIN, so such rows still appear, with NULL product columns.
      def.CommandCreate = "ALTER TABLE Position ALTER COLUMN StaerkeStueckNr INTEGER NULL";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Position.IstDokuZeile";
      // vwJournal selects this column, so vwJournal can only be created once the column exists;
      // existing positions read 0 through the default.
      def.CommandCreate = "ALTER TABLE Position ADD IstDokuZeile BIT NOT NULL DEFAULT 0";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "GestohlenInfo";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
      def.CommandCreate += "(\r\n";
      // IDENTITY(1,1) numbers the rows 1, 2, 3 and so on by itself, so inserts must not supply
      // GestohlenInfoId unless IDENTITY_INSERT is switched on.
      def.CommandCreate += "\tGestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
      def.CommandCreate += "\tFromNr bigint NOT NULL,\r\n";
      def.CommandCreate += "  ToNr bigint NOT NULL,\r\n";
      // In SQL Server a timestamp column is a rowversion that the server sets on every insert and
      // update and that cannot be written directly.
      def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
      def.CommandCreate += ")\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "Kunde.Name entfernen";
      def.CommandCreate = "";
      // After this drop, none of the views below reads Kunde.Name; they build customer names from
      // Nachname, Vorname and Titel instead.
      def.CommandCreate += "ALTER TABLE Kunde DROP COLUMN Name\r\n";
      def.CommandCreate += "\r\n";
      lstUpgrade.Add(def);

      def = new DBDefinition();
      def.Name = "DBVersion";
      def.CommandCreate = "";
      // With no WHERE clause, every row in DBVersion gets version number 26.
      def.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 26\r\n";
      lstPostUpgrade.Add(def);
    }


    /// <summary>
    /// Each view carries a CommandCreate and a CommandDrop. The drop checks sys.views first, so it
    /// succeeds whether or not the view exists. Because CREATE VIEW fails when a view of that name
    /// already exists, the drop command is what lets a definition be replaced.
    /// </summary>
    public void InitViews()
    {
      DBDefinition def = null;
      #region vwBelegConf

      def = new DBDefinition();
      def.Name = "vwBelegConf";
      def.CommandCreate = "";
      // For each BelegNr, this returns the BelegConf row with the highest BelegConfNr. For
      // example, if Beleg 5 has BelegConfNr 10 and 12, only row 12 and its ConfStatus come back. A
      // Beleg without any BelegConf row does not appear at all.
      def.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
      def.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      def.CommandCreate += "  (\r\n";
      def.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      def.CommandCreate += "    GROUP BY BelegNr\r\n";
      def.CommandCreate += "  ) LastBelegConf\r\n";
      def.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      def.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
      lstViews.Add(def);

      #endregion  
      #region vwJournal

      def = new DBDefinition();
      def.Name = "vwJournal";
      def.CommandCreate = "";
      // vwJournal merges two SELECTs with UNION. The first returns one row per Position with its
      // Beleg data, and the second returns one row per Abschluss. UNION matches columns by
      // position, not by name, so a column added to one branch needs a matching expression at the
      // same place in the other branch. The first branch's names and types set those of the view.
      def.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      def.CommandCreate += "SELECT \r\n";
      def.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      def.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      def.CommandCreate += "  Beleg.BelegNr,\r\n";
      def.CommandCreate += "  Beleg.LieferantNr,\r\n";
      def.CommandCreate += "  Beleg.KundeNr,\r\n";
      def.CommandCreate += "  Beleg.BelegNummer,\r\n";
      def.CommandCreate += "  Beleg.Datum,\r\n";
      def.CommandCreate += "  Beleg.Jahr,\r\n";
      def.CommandCreate += "  Beleg.BelegArt,\r\n";
      // RezeptNummer falls back to Auftragsnummer when the Beleg has no RezeptNummer, so both
      // share one column.
      def.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      def.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // The LEFT JOIN to vwBelegConf gives NULL for a Beleg without any confirmation, and it is
      // shown as ConfStatus -1.
      def.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      def.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      def.CommandCreate += "  Kunde.SVNr,\r\n";
      // Lieferant.Name wins when present; otherwise the customer name is built with NULL parts
      // treated as empty. For example, Nachname "A", Vorname "B" and no Titel give "A B, ". With
      // no customer either, the result is " , ".
      def.CommandCreate += "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      def.CommandCreate += "  Kunde.KundenNummer,\r\n";
      def.CommandCreate += "  \r\n";
      def.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      def.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      def.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      def.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      def.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      def.CommandCreate += "  StaerkeStueck.PZN,\r\n";
      def.CommandCreate += "  Position.Menge,\r\n";
      def.CommandCreate += "  Position.AbgabeStueck,\r\n";
      def.CommandCreate += "  Position.StueckVoll,\r\n";
      def.CommandCreate += "  Position.PositionNr,\r\n";
      def.CommandCreate += "  Position.Bemerkung,\r\n";
      def.CommandCreate += "  Position.IstDokuZeile,\r\n";
      def.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      def.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      def.CommandCreate += "  Position.LagerstandSG3,\r\n";
      def.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      def.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      def.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      def.CommandCreate += "  Suchtmittel.Typ,\r\n";
      def.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      def.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      def.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      def.CommandCreate += "  Korrigiert,\r\n";
      def.CommandCreate += "  KorrigiertVon,\t\r\n";
      def.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      def.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when at least one Dokument joined through DokumentZuordnung belongs to
      // this Beleg, has a DokumentNr and has IstGeloescht = 0. Otherwise it is 0, including when
      // the Beleg has no assignment at all.
      def.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      def.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Position rows always report Status 1; only Abschluss rows take Status from their table.
      def.CommandCreate += "  cast(1 as bit) as Status\r\n";
      def.CommandCreate += "  FROM Position \r\n";
      def.CommandCreate += "        INNER JOIN Beleg \r\n";
      def.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      def.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      def.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      def.CommandCreate += "        LEFT JOIN Kunde \r\n";
      def.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      def.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      def.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      def.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      def.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      def.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      def.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      def.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      def.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      // This reads the vwBelegConf view, so vwBelegConf has to exist when this CREATE VIEW runs;
      // it is registered ahead of this entry in lstViews.
      def.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
      // UNION, not UNION ALL, so identical rows from the two branches are merged into one.
      def.CommandCreate += "  UNION\r\n";
      def.CommandCreate += "  SELECT \r\n";
      // Abschluss rows get a negative JournalNr, so AbschlussNr 7 shows as -7 and cannot be
      // mistaken for a position row with a positive PositionNr.
      def.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      def.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      def.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      def.CommandCreate += "  -1 AS LieferantNr,\r\n";
      def.CommandCreate += "  -1 AS KundeNr,\r\n";
      def.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      def.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      def.CommandCreate += "  Jahr AS Jahr,\r\n";
      // The Abschluss Typ is mapped to BelegArt codes: Typ 1 becomes 401, Typ 2 becomes 402, and
      // any other value becomes 0.
      def.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      def.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      def.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      def.CommandCreate += "  NULL AS ConfStatus,\r\n";
      def.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      def.CommandCreate += "  '' AS SVNr,\r\n";
      def.CommandCreate += "  '' AS GPName,\r\n";
      def.CommandCreate += "  '' AS KundenNummer,\r\n";
      def.CommandCreate += "  \r\n";
      // In the product-name column, Abschluss rows carry a readable label for their type instead.
      def.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      def.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      def.CommandCreate += "  0 AS StaerkeNr,\r\n";
      def.CommandCreate += "  '' AS Staerke,\r\n";
      def.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      def.CommandCreate += "  null as PZN,\r\n";
      def.CommandCreate += "  0 AS Menge,\r\n";
      def.CommandCreate += "  null AS AbgabeStueck,\r\n";
      def.CommandCreate += "  null AS StueckVoll,\r\n";
      def.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1, the remark lists the journal number range. For example, JournalNummerVon 100
      // and JournalNummerBis 250 give "Journalnummern: 100 - 250", followed by a CR LF line break
      // and Abschluss.Bemerkung when that is not empty. Typ 2 shows Bemerkung unchanged, and other
      // types show an empty string.
      def.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      def.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      def.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      def.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      def.CommandCreate += "  cast(0 as bit) AS IstDokuZeile,\r\n";
      def.CommandCreate += "  BemerkungAufgehoben,\r\n";
      def.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
      def.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
      def.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
      def.CommandCreate += "  NULL AS Einheit, \r\n";
      def.CommandCreate += "  NULL AS Bezeichnung, \r\n";
      def.CommandCreate += "  NULL AS Typ,\r\n";
      def.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      // Erfasser and Signator are resolved through LEFT JOINs, so an Abschluss without a signing
      // user still appears, with NULL names.
      def.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      def.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      def.CommandCreate += "  0 AS Korrigiert,\r\n";
      def.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      def.CommandCreate += "  0 AS PosLastChanged,\r\n";
      def.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      def.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      def.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Abschluss.Status is cast to bit, so 0 becomes false and any other non-NULL value becomes
      // true.
      def.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      def.CommandCreate += "  FROM Abschluss\r\n";
      def.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      def.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      def.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      def.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      def.CommandCreate += "  --WHERE Status = 1\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      def.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(def);

      #endregion  
      #region vwJournalMinimal

      def = new DBDefinition();
      def.Name = "vwJournalMinimal";
      def.CommandCreate = "";
      // vwJournalMinimal covers position rows only. It has no Abschluss branch and no user,
      // confirmation, document or status columns, and it uses the same join rules and GPName
      // formula as vwJournal.
      def.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
      def.CommandCreate += "SELECT \r\n";
      def.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      def.CommandCreate += "  Beleg.BelegNummer,\r\n";
      def.CommandCreate += "  Beleg.Datum,\r\n";
      def.CommandCreate += "  Beleg.Jahr,\r\n";
      def.CommandCreate += "  Beleg.BelegArt,\r\n";
      def.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      def.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      def.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      def.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      def.CommandCreate += "  Position.Menge,\r\n";
      def.CommandCreate += "  Position.AbgabeStueck,\r\n";
      def.CommandCreate += "  Position.PositionNr,\r\n";
      def.CommandCreate += "  Position.Bemerkung,\r\n";
      def.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      def.CommandCreate += "  Position.LagerstandSG3,\r\n";
      def.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      def.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      def.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      def.CommandCreate += "  Suchtmittel.Typ,\r\n";
      def.CommandCreate += "  Kunde.SVNr,\r\n";
      def.CommandCreate += "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      def.CommandCreate += "  Kunde.KundenNummer,\r\n";
      def.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      def.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
      def.CommandCreate += "  FROM Position \r\n";
      def.CommandCreate += "        INNER JOIN Beleg \r\n";
      def.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      def.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      def.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      def.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      def.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      def.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      def.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      def.CommandCreate += "        LEFT JOIN Kunde \r\n";
      def.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      def.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
      lstViews.Add(def);

      #endregion
      #region vwSuchtmittelVersion

      def = new DBDefinition();
      def.Name = "vwSuchtmittelVersion";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      def.CommandCreate += "AS\r\n";
      // vwSuchtmittelVersion yields a single row: the largest LastChanged across seven master-data
      // tables, as a bigint. Each inner SELECT gives one value per table, and Coalesce turns an
      // empty table into 0. So if every table is empty, MX is 0, and a change that raises any
      // table's largest LastChanged raises MX too. The inner UNION drops equal maxima, which does
      // not affect the outer Max.
      def.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      def.CommandCreate += "  FROM\r\n";
      def.CommandCreate += "  (\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      def.CommandCreate += "    UNION\r\n";
      def.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      def.CommandCreate += "  ) x\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      def.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
      lstViews.Add(def);

      #endregion
      #region vwSuchtmittelMitVersion

      def = new DBDefinition();
      def.Name = "vwSuchtmittelMitVersion";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      def.CommandCreate += "AS\r\n";
      // vwSuchtmittelMitVersion lists Suchtmittel (Typ 1), StaerkeStueck (Typ 2) and
      // SubstanzUmrechnung (Typ 3) rows with their own key as Id and their LastChanged value.
      // RefNr points to the owning Suchtmittel for types 2 and 3, and it is -1 for the Suchtmittel
      // rows themselves.
      def.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      def.CommandCreate += "  UNION \r\n";
      def.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      def.CommandCreate += "  UNION \r\n";
      def.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      def.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(def);

      #endregion
      #region vwBuchungsjahresliste

      def = new DBDefinition();
      def.Name = "vwBuchungsjahresliste";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      def.CommandCreate += "AS\r\n";
      // vwBuchungsjahresliste lists the years that have at least one booked position in
      // ChangesetInformation, or any Abschluss. UNION lists each year once even when both sources
      // contain it.
      def.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      def.CommandCreate += "  UNION\r\n";
      def.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      def.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(def);

      #endregion
      #region vwDistinctPZN

      def = new DBDefinition();
      def.Name = "vwDistinctPZN";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE VIEW vwDistinctPZN\r\n";
      def.CommandCreate += "AS\r\n";
      // vwDistinctPZN lists each PZN once per distinct label, flag and type, from StaerkeStueck
      // and from SubstanzUmrechnung. IsSubstanz is true exactly when the linked Suchtmittel has
      // Typ 1.
      def.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, \r\n";
      def.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      def.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz\r\n";
      def.CommandCreate += "      FROM StaerkeStueck\r\n";
      def.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      // The test on Suchtmittel.SG2_Kz rejects rows whose LEFT JOIN found no Suchtmittel, because
      // NULL = 0 is not true. So in effect only rows with a matching Suchtmittel whose SG2_Kz is 0
      // remain, and rows with a NULL or empty PZN are left out.
      def.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      def.CommandCreate += "  UNION\r\n";
      // The label adds the amount and unit. For example, GesamtBezeichnung "Lsg", Mengeninhalt
      // 10.000 and Einheit "mg" give "Lsg 10 mg". REPLACE removes only the text ".000", so 12.500
      // stays "12.500". If Einheit or Mengeninhalt is NULL, the whole label becomes NULL.
      def.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
      def.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      def.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz\r\n";
      def.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
      def.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      def.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
      def.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";
      lstViews.Add(def);

      #endregion
    }
  }
}
