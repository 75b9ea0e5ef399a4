/*
 * Builds, as SQL text, the schema changes that bring a SQL Server database to version 30, and does
 * not run any of it. InitUpgrade queues four ALTER TABLE column additions in lstUpgrade and a
 * version stamp in lstPostUpgrade. InitViews queues seven view definitions in lstViews, each
 * pairing a CREATE VIEW script with a drop script. The lists are inherited from DBVersionBase.
 * vwJournal joins vwBelegConf, so if lstViews is run in list order, vwBelegConf has to stay ahead
 * of it.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion030 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Each entry is named Table.Column and holds one plain ALTER TABLE ... ADD. SQL Server
        /// rejects adding a column that already exists, and these scripts have no existence check,
        /// so each may only run against a database that still lacks the column.
        /// </summary>
        public void InitUpgrade()
        {
            // The single variable is reassigned to a fresh DBDefinition before every block, so no
            // two list entries share an instance.
            DBDefinition def = null;

            #region 030

            def = new DBDefinition();
            def.Name = "TemporaryScan.MetadataText";
            def.CommandCreate = "ALTER TABLE TemporaryScan ADD MetadataText nvarchar(100)";
            // Every command ends in CRLF, the same line ending the multi-line view scripts below
            // use for each line.
            def.CommandCreate += "\r\n";
            lstUpgrade.Add(def);

            def = new DBDefinition();
            def.Name = "Parameter.SGERezeptNr";
            // The column is nullable, so existing Parameter rows get NULL and no default is
            // needed.
            def.CommandCreate = "ALTER TABLE Parameter ADD SGERezeptNr int NULL";
            def.CommandCreate += "\r\n";
            lstUpgrade.Add(def);

            def = new DBDefinition();
            def.Name = "Parameter.SGERezConn";
            def.CommandCreate = "ALTER TABLE Parameter ADD SGERezConn nvarchar(200) NULL";
            def.CommandCreate += "\r\n";
            lstUpgrade.Add(def);

            def = new DBDefinition();
            def.Name = "Parameter.DisableSGERez";
            // A NOT NULL column can only be added to a table that has rows when it has a default.
            // DEFAULT 0 fills existing rows with 0 and leaves a default constraint behind for
            // later inserts.
            def.CommandCreate = "ALTER TABLE Parameter ADD DisableSGERez bit NOT NULL DEFAULT 0";
            def.CommandCreate += "\r\n";
            lstUpgrade.Add(def);




            // The version stamp goes to lstPostUpgrade, not lstUpgrade, so it is kept apart from
            // the column changes. The UPDATE has no WHERE clause and sets every row of DBVersion
            // to 30.
            def = new DBDefinition();
            def.Name = "DBVersion";
            def.CommandCreate = "";
            def.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 30\r\n";
            lstPostUpgrade.Add(def);


            #endregion

        }

        /// <summary>
        /// Every view gets a CREATE script and a guarded DROP script under the same Name. The view
        /// scripts hold only a SELECT body, so they can be dropped and recreated without data loss.
        /// </summary>
        public void InitViews()
        {
            DBDefinition def = null;

            #region vwBelegConf
            def = new DBDefinition();
            def.Name = "vwBelegConf";
            def.CommandCreate = "";

            // Keeps, for each BelegNr, only the BelegConf row with the highest BelegConfNr. For
            // example, if BelegNr 7 has rows 3 and 9, only row 9 and its ConfStatus appear. A
            // Beleg with no BelegConf row is absent from this view.
            def.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
            def.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
            def.CommandCreate += "  (\r\n";
            def.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
            def.CommandCreate += "    GROUP BY BelegNr\r\n";
            def.CommandCreate += "  ) LastBelegConf\r\n";
            def.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";

            def.CommandDrop = "";
            // The IF EXISTS check makes the drop a no-op when the view is missing. sys.views is
            // matched on name only, without checking the schema.
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";           
            def.CommandDrop += "  DROP VIEW vwBelegConf\r\n";

            lstViews.Add(def);

            #endregion

            #region vwJournal
            def = new DBDefinition();
            def.Name = "vwJournal";
            def.CommandCreate = "";

            // Merges journal positions (first SELECT) and closing records from Abschluss (second
            // SELECT) into one list with the same column set. Both halves must keep exactly the
            // same number and order of columns.
            def.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            def.CommandCreate += "SELECT \r\n";
            // Position rows use PositionNr as JournalNr, and Abschluss rows use the negated
            // AbschlussNr. With positive keys the two kinds cannot collide: Abschluss 5 becomes
            // JournalNr -5.
            def.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            def.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            def.CommandCreate += "  Beleg.BelegNr,\r\n";
            def.CommandCreate += "  Beleg.LieferantNr,\r\n";
            def.CommandCreate += "  Beleg.KundeNr,\r\n";
            def.CommandCreate += "  Beleg.BelegNummer,\r\n";
            def.CommandCreate += "  Beleg.Datum,\r\n";
            def.CommandCreate += "  Beleg.Jahr,\r\n";
            def.CommandCreate += "  Beleg.BelegArt,\r\n";
            // Falls back to Auftragsnummer when RezeptNummer is NULL.
            def.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            def.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // Belege with no confirmation row get ConfStatus -1 instead of the NULL the LEFT JOIN
            // would give.
            def.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            def.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
            def.CommandCreate += "  Kunde.SVNr,\r\n";
            // Uses the supplier name when a Lieferant matched. Otherwise it builds "Nachname
            // Vorname, Titel", with missing parts as empty strings. For example, Nachname 'A' with
            // Vorname and Titel NULL gives 'A , '.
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
            // The column exists only so the first half lines up with the Abschluss half, which has
            // a real BemerkungAufgehoben.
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
            // Korrigiert and KorrigiertVon are unqualified. If any other joined table gets a
            // column with the same name, CREATE VIEW fails as ambiguous.
            def.CommandCreate += "  Korrigiert,\r\n";
            def.CommandCreate += "  KorrigiertVon,\t\r\n";
            def.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            def.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when the Beleg has at least one document that is not deleted.
            // Requiring DokumentNr IS NOT NULL makes the LEFT JOIN act like an inner join, so an
            // assignment with no document does not count.
            def.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            def.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Position rows always report Status 1; only Abschluss rows carry a real status.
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
            // Joins the per-Beleg latest confirmation defined above, so that view must already
            // exist when this one is created.
            def.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
            // UNION, not UNION ALL, removes rows that are identical across both halves. Column
            // names and order come from the first SELECT, so a new column must be added at the
            // same position in both halves.
            def.CommandCreate += "  UNION\r\n";
            def.CommandCreate += "  SELECT \r\n";
            // Fixed values (-1, 0, '' and NULL) fill the position-only columns so that the column
            // count and types stay in line with the first SELECT.
            def.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            def.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            def.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            def.CommandCreate += "  -1 AS LieferantNr,\r\n";
            def.CommandCreate += "  -1 AS KundeNr,\r\n";
            def.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            def.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            def.CommandCreate += "  Jahr AS Jahr,\r\n";
            // Maps Abschluss.Typ 1 to BelegArt 401 and Typ 2 to 402; any other value gives 0.
            def.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            def.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            def.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            def.CommandCreate += "  NULL AS ConfStatus,\r\n";
            def.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            def.CommandCreate += "  '' AS SVNr,\r\n";
            def.CommandCreate += "  '' AS GPName,\r\n";
            def.CommandCreate += "  '' AS KundenNummer,\r\n";
            def.CommandCreate += "  \r\n";
            // GesamtBezeichnung holds the closing type's label here, so Abschluss rows show a
            // readable name where positions show the product.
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
            // For Typ 1, builds the journal number range, for example 'Journalnummern: 10 - 25'. A
            // non-empty Bemerkung is appended after a CRLF (char(13) + char(10)). Typ 2 shows the
            // Bemerkung alone, and other types show an empty string.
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
            def.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            def.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            def.CommandCreate += "  0 AS Korrigiert,\r\n";
            def.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
            // The LastChanged columns are 0 for closing rows, so anything that compares change
            // stamps will see them as the oldest.
            def.CommandCreate += "  0 AS PosLastChanged,\r\n";
            def.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            def.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            // Same document test as on the position side, but linked through
            // DokumentZuordnung.AbschlussNr instead of BelegNr.
            def.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Abschluss.Status is cast to bit, so any nonzero value becomes 1.
            def.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            def.CommandCreate += "  FROM Abschluss\r\n";
            def.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            def.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            def.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            def.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // This is an SQL line comment inside the script. It is the last line, so nothing is
            // added after it on the same line. Any text appended there would be commented out.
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

            // A narrower position-only journal. It has no Abschluss rows, no confirmation status,
            // no user names and no document flag, so it needs neither vwBelegConf nor the document
            // tables.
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
            // Returns a single row whose MX is the largest LastChanged across seven tables. Each
            // inner Coalesce turns an empty table into 0. For example, if the StaerkeStueck max is
            // 120, the Kunde max is 340 and the rest are lower, MX is 340. UNION dropping equal
            // maxima does not affect the outer Max.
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
            // Typ tags the source table: 1 for Suchtmittel, 2 for StaerkeStueck, 3 for
            // SubstanzUmrechnung. RefNr points to the parent SuchtmittelNr, and is -1 for
            // Suchtmittel rows, which have no parent.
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
            // Lists every year that has positions in ChangesetInformation or an Abschluss. UNION
            // returns each year only once.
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
            // Term 1 rows come from StaerkeStueck and Term 2 rows from SubstanzUmrechnung.
            // IsSubstanz is 1 only when Suchtmittel.Typ is 1.
            def.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
            def.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            def.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            def.CommandCreate += "      cast(1 as int) as Term\r\n";
            def.CommandCreate += "      FROM StaerkeStueck\r\n";
            def.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            def.CommandCreate += "      WHERE \r\n";
            def.CommandCreate += "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
            // Filtering on a Suchtmittel column after the LEFT JOIN drops StaerkeStueck rows with
            // no matching Suchtmittel, because NULL never equals 0. The lines starting with -- are
            // SQL comments, so only SG2_Kz = 0 is active here.
            def.CommandCreate += "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            def.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            def.CommandCreate += "      --AND StaerkeStueck.IstAktiv = 1\r\n";
            def.CommandCreate += "  UNION\r\n";
            // The label appends Mengeninhalt and Einheit. REPLACE strips '.000' from the text
            // wherever it occurs, so if Mengeninhalt renders as 10.000 the label gets '10', while
            // 10.500 stays unchanged.
            def.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
            // Takes any one StaerkeStueckNr of the same Suchtmittel, since there is no ORDER BY.
            // It is NULL when the Suchtmittel has no StaerkeStueck.
            def.CommandCreate += "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
            def.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            def.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            def.CommandCreate += "      cast(2 as int) as Term\r\n";
            def.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
            def.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            // Unlike Term 1, this half also requires a non-empty PZN. A Suchtmittel that did not
            // match also drops out, because SG2_Kz would be NULL.
            def.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            def.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            def.CommandCreate += "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";

            def.CommandDrop = "";
            def.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
            def.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";

            lstViews.Add(def);

            #endregion
        }
    }
}
