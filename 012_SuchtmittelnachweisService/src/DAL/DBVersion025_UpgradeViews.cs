/*
 * Defines the schema changes and view definitions that database version 25 applies, as
 * DBDefinition objects collected into lists that other code runs. InitUpgrade fills lstUpgrade
 * with four new Parameter columns and a new SicherungsstreckeHistory table. It then puts the
 * version-number update into lstPostUpgrade, so the SQL Server statements are only built here and
 * executed elsewhere. InitViews fills lstViews with five views, each pairing a CREATE VIEW script
 * with a guarded DROP script. The same local variable is reused for every entry, so each entry
 * must start with a fresh DBDefinition before its fields are set.
 */
namespace SuchtmittelnachweisService.DAL
{
    /// <summary>
    /// Upgradeklasse der Datenbankversion 25.
    /// Die Klasse leitet von DBVersionBase ab.
    /// Der Klassenname besteht aus der Bezeichnung DBVersion gefolgt von einer dreistellige Zahl mit führenden Nullen.
    /// Die Zahl ist die Versionsnummer.
    /// </summary>
    public partial class DBVersion025 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Builds the structural changes for version 25, adding one DBDefinition per statement to
        /// lstUpgrade and the closing version bump to lstPostUpgrade. Only CommandCreate is set on
        /// these entries, so they carry no drop script.
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition item = null;
            // A new instance is needed before every entry because the list stores the reference,
            // and mutating an already added object would change that earlier entry.
            item = new DBDefinition();
            item.Name = "Parameter.SicherungsstreckeAktiv";
            // SQL Server only accepts a NOT NULL column on a table that already has rows if it has
            // a default, so existing Parameter rows get 0 here.
            item.CommandCreate = "ALTER TABLE Parameter ADD SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0";
            item.CommandCreate += "\r\n";
            lstUpgrade.Add(item);
            item = new DBDefinition();
            item.Name = "Parameter.SicherungsstreckePfad";
            // The three nvarchar(500) columns are nullable and have no default, so existing
            // Parameter rows hold NULL in them until a value is written.
            item.CommandCreate = "ALTER TABLE Parameter ADD SicherungsstreckePfad nvarchar(500)";
            item.CommandCreate += "\r\n";
            lstUpgrade.Add(item);
            item = new DBDefinition();
            item.Name = "Parameter.SicherungsstreckeBenutzer";
            item.CommandCreate = "ALTER TABLE Parameter ADD SicherungsstreckeBenutzer nvarchar(500)";
            item.CommandCreate += "\r\n";
            lstUpgrade.Add(item);
            item = new DBDefinition();
            item.Name = "Parameter.SicherungsstreckeKennwort";
            item.CommandCreate = "ALTER TABLE Parameter ADD SicherungsstreckeKennwort nvarchar(500)";
            item.CommandCreate += "\r\n";
            lstUpgrade.Add(item);
            item = new DBDefinition();
            item.Name = "SicherungsstreckeHistory";
            // Unlike the entries above, CommandCreate is not first assigned here, and the script
            // is built only with +=. In C#, concatenating a null string with a string yields that
            // string, so the result is the same as assigning first.
            item.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            item.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes SQL Server number the rows itself, starting at 1 and counting up
            // by 1, so inserts must not supply SicherungsstreckeHistoryNr.
            item.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            // CopyStatus is a plain integer with no constraint, so the table does not limit which
            // values are allowed.
            item.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstUpgrade.Add(item);
            // The version number is written through lstPostUpgrade rather than lstUpgrade, which
            // keeps it apart from the schema statements above; the value 25 matches the class
            // number.
            item = new DBDefinition();
            item.Name = "DBVersion";
            item.CommandCreate = "";
            item.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 25\r\n";
            lstPostUpgrade.Add(item);
        }

        /// <summary>
        /// Builds the five view definitions for this version, each with the script to create the
        /// view and a script to drop it. The drop scripts check sys.views first, so they can run
        /// whether or not the view exists.
        /// </summary>
        public void InitViews()
        {
            DBDefinition item = null;

            // vwJournal merges two row sources with UNION: one row per Position joined to its
            // Beleg, and one row per Abschluss. Both SELECT lists must keep the same number and
            // order of columns, because UNION matches them by position, not by alias. Adding a
            // column to one half without the other breaks the CREATE.
            item = new DBDefinition();
            item.Name = "vwJournal";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            item.CommandCreate += "SELECT \r\n";
            // In the position half, JournalNr and PositionNr carry the same value.
            item.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            item.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            item.CommandCreate += "  Beleg.BelegNr,\r\n";
            item.CommandCreate += "  Beleg.LieferantNr,\r\n";
            item.CommandCreate += "  Beleg.KundeNr,\r\n";
            item.CommandCreate += "  Beleg.BelegNummer,\r\n";
            item.CommandCreate += "  Beleg.Datum,\r\n";
            item.CommandCreate += "  Beleg.Jahr,\r\n";
            item.CommandCreate += "  Beleg.BelegArt,\r\n";
            // The prescription number falls back to Auftragsnummer when RezeptNummer is NULL. For
            // example, NULL and 'A-17' give 'A-17'.
            item.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            item.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // BelegConf is left-joined, so a Beleg without a confirmation row gets ConfStatus -1
            // instead of NULL. Its BelegConfNr stays NULL.
            item.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            item.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
            item.CommandCreate += "  Kunde.SVNr,\r\n";
            // GPName prefers the supplier name and uses the customer name only when there is no
            // matching Lieferant row or its Name is NULL.
            item.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
            item.CommandCreate += "  Kunde.KundenNummer,\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            item.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            item.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            item.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            item.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
            item.CommandCreate += "  Position.Menge,\r\n";
            item.CommandCreate += "  Position.AbgabeStueck,\r\n";
            item.CommandCreate += "  Position.StueckVoll,\r\n";
            item.CommandCreate += "  Position.PositionNr,\r\n";
            item.CommandCreate += "  Position.Bemerkung,\r\n";
            // BemerkungAufgehoben is fixed NULL for positions; only the Abschluss half fills it
            // from its own column.
            item.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
            item.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            item.CommandCreate += "  Position.LagerstandSG3,\r\n";
            item.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            item.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            item.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            item.CommandCreate += "  Suchtmittel.Typ,\r\n";
            item.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
            item.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            item.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            item.CommandCreate += "  Korrigiert,\r\n";
            item.CommandCreate += "  KorrigiertVon,\t\r\n";
            item.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            item.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 if at least one Dokument row is linked to this Beleg, has a
            // DokumentNr and has IstGeloescht = 0. Because of the DokumentNr IS NOT NULL test,
            // links without any document do not count, despite the LEFT JOIN. For example, two
            // links, one pointing to a deleted document and one to none, give 0.
            item.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            item.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Position rows always report Status as true; only Abschluss rows take Status from
            // data.
            item.CommandCreate += "  cast(1 as bit) as Status\r\n";
            // The INNER JOIN on Beleg drops any Position whose BelegNr has no Beleg row. All other
            // joins are LEFT joins, so missing master data yields NULL columns instead of losing
            // the position.
            item.CommandCreate += "  FROM Position \r\n";
            item.CommandCreate += "        INNER JOIN Beleg \r\n";
            item.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            item.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            item.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            item.CommandCreate += "        LEFT JOIN Kunde \r\n";
            item.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            item.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            item.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            item.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            item.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            item.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            item.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            item.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            item.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            item.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
            // UNION rather than UNION ALL also removes rows that are identical in every column.
            item.CommandCreate += "  UNION\r\n";
            item.CommandCreate += "  SELECT \r\n";
            // Abschluss rows get a negated key, so they cannot collide with positive PositionNr
            // values. For example, AbschlussNr 7 becomes JournalNr -7, while BelegNr keeps 7.
            item.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            item.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            item.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            // Abschluss rows have no supplier, customer or confirmation, so -1, empty strings and
            // NULL fill these columns to satisfy the UNION's column list.
            item.CommandCreate += "  -1 AS LieferantNr,\r\n";
            item.CommandCreate += "  -1 AS KundeNr,\r\n";
            item.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            item.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            item.CommandCreate += "  Jahr AS Jahr,\r\n";
            // Abschluss.Typ is mapped onto BelegArt codes so both halves share one column: Typ 1
            // gives 401, Typ 2 gives 402, and anything else gives 0.
            item.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            item.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            item.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            item.CommandCreate += "  NULL AS ConfStatus,\r\n";
            item.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            item.CommandCreate += "  '' AS SVNr,\r\n";
            item.CommandCreate += "  '' AS GPName,\r\n";
            item.CommandCreate += "  '' AS KundenNummer,\r\n";
            item.CommandCreate += "  \r\n";
            // The same Typ test supplies a readable label in GesamtBezeichnung, which holds the
            // article description for position rows.
            item.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
            item.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
            item.CommandCreate += "  0 AS StaerkeNr,\r\n";
            item.CommandCreate += "  '' AS Staerke,\r\n";
            item.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
            item.CommandCreate += "  0 AS Menge,\r\n";
            item.CommandCreate += "  null AS AbgabeStueck,\r\n";
            item.CommandCreate += "  null AS StueckVoll,\r\n";
            item.CommandCreate += "  0 AS PositionNr,\r\n";
            // For Typ 1, Bemerkung is built from the journal number range, with the stored remark
            // appended on a new line only if it is not empty. For example, Von 10, Bis 25 and
            // Bemerkung '' give 'Journalnummern: 10 - 25'. With Bemerkung 'Zählung' the result
            // gets CR LF and 'Zählung' appended. Typ 2 uses the remark as is, and other types give
            // ''.
            item.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
            item.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
            item.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
            item.CommandCreate += "                else '' end AS Bemerkung,\r\n";
            item.CommandCreate += "  BemerkungAufgehoben,\r\n";
            item.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
            item.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
            item.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
            item.CommandCreate += "  NULL AS Einheit, \r\n";
            item.CommandCreate += "  NULL AS Bezeichnung, \r\n";
            item.CommandCreate += "  NULL AS Typ,\r\n";
            item.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
            item.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            item.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            item.CommandCreate += "  0 AS Korrigiert,\r\n";
            item.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
            // Abschluss rows report 0 for both LastChanged columns, so they never look newer than
            // any position.
            item.CommandCreate += "  0 AS PosLastChanged,\r\n";
            item.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            // Same document test as in the position half, but matched through
            // DokumentZuordnung.AbschlussNr instead of BelegNr.
            item.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            item.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Abschluss.Status is cast to bit here, so 0 becomes false and any other non-NULL
            // value becomes true.
            item.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            item.CommandCreate += "  FROM Abschluss\r\n";
            item.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            item.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            item.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            item.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // This line is an SQL comment inside the view text, so Abschluss rows of every status
            // are included and the Status column carries the distinction.
            item.CommandCreate += "  --WHERE Status = 1\r\n";


            // The IF EXISTS guard lets the drop script run on a database where the view was never
            // created, without raising an error.
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            item.CommandDrop += "  DROP VIEW vwJournal\r\n";
            lstViews.Add(item);

            // vwJournalMinimal exposes only the position half of the journal, with fewer columns.
            // It has no user, confirmation or document lookups and no Abschluss rows. The INNER
            // JOIN on Beleg again limits it to positions that have a Beleg.
            item = new DBDefinition();
            item.Name = "vwJournalMinimal";
            item.CommandCreate = "";
            
			item.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
            item.CommandCreate += "SELECT \r\n";
            item.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            item.CommandCreate += "  Beleg.BelegNummer,\r\n";
            item.CommandCreate += "  Beleg.Datum,\r\n";
            item.CommandCreate += "  Beleg.Jahr,\r\n";
            item.CommandCreate += "  Beleg.BelegArt,\r\n";
            item.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            item.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            item.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            item.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            item.CommandCreate += "  Position.Menge,\r\n";
            item.CommandCreate += "  Position.AbgabeStueck,\r\n";
            item.CommandCreate += "  Position.PositionNr,\r\n";
            item.CommandCreate += "  Position.Bemerkung,\r\n";
            item.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            item.CommandCreate += "  Position.LagerstandSG3,\r\n";
            item.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            item.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            item.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            item.CommandCreate += "  Suchtmittel.Typ,\r\n";
            item.CommandCreate += "  Kunde.SVNr,\r\n";
            // As in vwJournal, the supplier name wins over the customer name when both are
            // present.
            item.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
            item.CommandCreate += "  Kunde.KundenNummer,\r\n";
            item.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            item.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
            item.CommandCreate += "  FROM Position \r\n";
            item.CommandCreate += "        INNER JOIN Beleg \r\n";
            item.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            item.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            item.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            item.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            item.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            item.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            item.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            item.CommandCreate += "        LEFT JOIN Kunde \r\n";
            item.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";

			
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
            item.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
            lstViews.Add(item);


            // vwSuchtmittelVersion returns a single row with MX, the largest LastChanged value
            // found across seven tables.
            item = new DBDefinition();
            item.Name = "vwSuchtmittelVersion";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
            item.CommandCreate += "AS\r\n";
            // Each inner SELECT is wrapped in Coalesce(…, 0), so an empty table contributes 0
            // instead of NULL, and the outer Coalesce turns the overall result to 0 if nothing is
            // found. For example, maxima of 120 for StaerkeStueck, 340 for Kunde and lower values
            // elsewhere give MX = 340. The cast to bigint fixes the column type for readers.
            item.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            item.CommandCreate += "  FROM\r\n";
            item.CommandCreate += "  (\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
            // UNION removes equal maxima, which cannot change the outer Max, so the result is the
            // same as with UNION ALL.
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
            item.CommandCreate += "    UNION\r\n";
            item.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
            item.CommandCreate += "  ) x\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
            item.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
            lstViews.Add(item);

            // vwSuchtmittelMitVersion lists the rows of three tables in one shape, together with
            // their LastChanged values.
            item = new DBDefinition();
            item.Name = "vwSuchtmittelMitVersion";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
            item.CommandCreate += "AS\r\n";
            // Typ marks the source table: 1 for Suchtmittel, 2 for StaerkeStueck and 3 for
            // SubstanzUmrechnung. RefNr holds the parent SuchtmittelNr, or -1 for Suchtmittel
            // rows, which have no parent.
            item.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
            item.CommandCreate += "  UNION \r\n";
            item.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
            item.CommandCreate += "  UNION \r\n";
            item.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
            item.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
            lstViews.Add(item);

            // vwBuchungsjahresliste yields each year once in which there is activity. A year
            // counts if it has ChangesetInformation with PositionsCount above 0, or if it has any
            // Abschluss at all.
            item = new DBDefinition();
            item.Name = "vwBuchungsjahresliste";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
            item.CommandCreate += "AS\r\n";
            // Changeset years with PositionsCount of 0 or NULL are left out, but an Abschluss
            // alone still adds its year. UNION removes a year that appears in both sources.
            item.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
            item.CommandCreate += "  UNION\r\n";
            item.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
            item.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
            lstViews.Add(item);

        }
    }
}
