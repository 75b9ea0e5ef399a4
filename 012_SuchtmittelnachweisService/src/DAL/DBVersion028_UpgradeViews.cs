/*
 * Builds, as SQL Server script text, the schema steps for database version 28 and the views the
 * database should carry. InitUpgrade queues a drop and re-create of the PZNBarcode table in
 * lstCreates, and two follow-up commands in lstPostUpgrade, the last of which stamps DBVersion
 * with 28. InitViews queues one definition per view in lstViews, each with a create script and a
 * drop script guarded by an existence check. Neither method runs SQL itself. Both only add
 * DBDefinition entries to lstCreates, lstPostUpgrade and lstViews, in the order written here.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion028 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersion members

        /// <summary>
        /// Queues the version 28 table change and its post-upgrade commands. Each DBDefinition is
        /// filled in completely before it is added. The shared local is then pointed at a fresh
        /// instance, so no queued entry is modified afterwards.
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition  DBUpgradeDef = null;

            // DROP TABLE has no existence check here, unlike the view drops in InitViews, so this
            // step expects PZNBarcode to be present. Dropping it discards every stored PZN/EAN
            // row, and the create queued next rebuilds the table empty.
            DBUpgradeDef = new DBDefinition();
            DBUpgradeDef.Name = "Drop.PZNBarcode";
            DBUpgradeDef.CommandCreate = "";
            DBUpgradeDef.CommandCreate += "DROP TABLE PZNBarcode\r\n";
            lstCreates.Add(DBUpgradeDef);

            DBUpgradeDef = new DBDefinition();
            DBUpgradeDef.Name = "Create.PZNBarcode";
            DBUpgradeDef.CommandCreate = "";
            DBUpgradeDef.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            DBUpgradeDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows from 1 in steps of 1, so the server assigns PZNBarcodeId
            // and inserts must not supply it.
            DBUpgradeDef.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN holds at most 8 characters and EAN at most 13. Under the default ANSI_WARNINGS
            // setting, an insert with longer values fails. Neither column accepts NULL.
            DBUpgradeDef.CommandCreate += "\tPZN nvarchar(8) NOT NULL,\r\n";
            DBUpgradeDef.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            // A timestamp column is SQL Server's rowversion. The server writes it on every insert
            // and update from a database-wide counter, so callers cannot set LastChanged and its
            // values only grow.
            DBUpgradeDef.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            DBUpgradeDef.CommandCreate += ")\r\n";
            lstCreates.Add(DBUpgradeDef);

            // Post-upgrade commands go to a separate collection from the table steps. The stored
            // procedure is executed without arguments, and its effect is defined in the database,
            // not here.
            DBUpgradeDef = new DBDefinition();
            DBUpgradeDef.Name = "DBVersion";
            DBUpgradeDef.CommandCreate = "";
            DBUpgradeDef.CommandCreate += "exec spKundeUmbuchung\r\n";
            lstPostUpgrade.Add(DBUpgradeDef);

            // The version mark is queued after the procedure call, so it is the last post-upgrade
            // entry. With no WHERE clause it sets Versionsnummer on every row of DBVersion.
            DBUpgradeDef = new DBDefinition();
            DBUpgradeDef.Name = "DBVersion";
            DBUpgradeDef.CommandCreate = "";
            DBUpgradeDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 28\r\n";
            lstPostUpgrade.Add(DBUpgradeDef);
        }


        /// <summary>
        /// Queues one DBDefinition per view, with Name matching the view name used in both scripts.
        /// Every CommandDrop checks sys.views first, so running it when the view is absent does
        /// nothing instead of failing. CommandCreate is a plain CREATE VIEW and therefore needs the
        /// view to be gone.
        /// </summary>
        public void InitViews()
        {
            DBDefinition DBViewDef = null;

            // vwBelegConf is added before vwJournal because vwJournal joins it, and SQL Server
            // requires a view's referenced objects to exist when that view is created.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwBelegConf";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
            DBViewDef.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
            DBViewDef.CommandCreate += "  (\r\n";
            // The derived table finds the highest BelegConfNr for each BelegNr. The join back to
            // BelegConf then returns that single latest row with its ConfStatus. Example: BelegNr
            // 5 with BelegConf rows 10 and 14 yields only row 14.
            DBViewDef.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
            DBViewDef.CommandCreate += "    GROUP BY BelegNr\r\n";
            DBViewDef.CommandCreate += "  ) LastBelegConf\r\n";
            DBViewDef.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
            lstViews.Add(DBViewDef);

            // vwJournal unions two shapes of row: one per Position with its Beleg and related
            // data, and one per Abschluss filled with constant placeholders. UNION matches columns
            // by position, so both SELECTs must list the same number of columns in the same order
            // with compatible types. Adding a column to one branch requires a matching entry in
            // the other.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwJournal";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            DBViewDef.CommandCreate += "SELECT \r\n";
            // In this branch JournalNr is the PositionNr. The Abschluss branch uses the negated
            // AbschlussNr, which keeps the two apart as long as both ids are positive.
            DBViewDef.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            DBViewDef.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            DBViewDef.CommandCreate += "  Beleg.BelegNr,\r\n";
            DBViewDef.CommandCreate += "  Beleg.LieferantNr,\r\n";
            DBViewDef.CommandCreate += "  Beleg.KundeNr,\r\n";
            DBViewDef.CommandCreate += "  Beleg.BelegNummer,\r\n";
            DBViewDef.CommandCreate += "  Beleg.Datum,\r\n";
            DBViewDef.CommandCreate += "  Beleg.Jahr,\r\n";
            DBViewDef.CommandCreate += "  Beleg.BelegArt,\r\n";
            // RezeptNummer falls back to Auftragsnummer when the Beleg has no Rezept number.
            DBViewDef.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            DBViewDef.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // A Beleg without any BelegConf row gets NULL from the left join, which is reported as
            // ConfStatus -1. BelegConfNr stays NULL in that case.
            DBViewDef.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            DBViewDef.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
            DBViewDef.CommandCreate += "  Kunde.SVNr,\r\n";
            // GPName uses the Lieferant name when the Beleg has a Lieferant. Otherwise it builds
            // 'Nachname Vorname, Titel', using empty strings for missing parts. Example: Nachname
            // 'X', Vorname 'Y' and no Titel give 'X Y, '. With neither a Lieferant nor a Kunde the
            // result is ' , ' rather than NULL.
            DBViewDef.CommandCreate += "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
            DBViewDef.CommandCreate += "  Kunde.KundenNummer,\r\n";
            DBViewDef.CommandCreate += "  \r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.PZN,\r\n";
            DBViewDef.CommandCreate += "  Position.Menge,\r\n";
            DBViewDef.CommandCreate += "  Position.AbgabeStueck,\r\n";
            DBViewDef.CommandCreate += "  Position.StueckVoll,\r\n";
            DBViewDef.CommandCreate += "  Position.PositionNr,\r\n";
            DBViewDef.CommandCreate += "  Position.Bemerkung,\r\n";
            DBViewDef.CommandCreate += "  Position.IstDokuZeile,\r\n";
            // BemerkungAufgehoben has no source for positions and is NULL here; only Abschluss
            // rows carry a value.
            DBViewDef.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
            DBViewDef.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            DBViewDef.CommandCreate += "  Position.LagerstandSG3,\r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Typ,\r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
            // Benutzer is joined twice under different aliases, so the capturing user and the
            // signing user each get their own name column. Either is NULL when the matching Sig_
            // column finds no Benutzer.
            DBViewDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            DBViewDef.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            DBViewDef.CommandCreate += "  Korrigiert,\r\n";
            DBViewDef.CommandCreate += "  KorrigiertVon,\t\r\n";
            DBViewDef.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            DBViewDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when at least one Dokument with IstGeloescht = 0 is linked to this
            // Beleg through DokumentZuordnung, and 0 otherwise. The DokumentNr IS NOT NULL test
            // drops assignments that found no Dokument in the left join, so an empty assignment
            // does not count.
            DBViewDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            DBViewDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Position rows always report Status 1; the Abschluss branch takes its own Status
            // column.
            DBViewDef.CommandCreate += "  cast(1 as bit) as Status\r\n";
            DBViewDef.CommandCreate += "  FROM Position \r\n";
            DBViewDef.CommandCreate += "        INNER JOIN Beleg \r\n";
            DBViewDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            DBViewDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Kunde \r\n";
            DBViewDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            DBViewDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            DBViewDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            DBViewDef.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            DBViewDef.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            // A left join keeps Belege that have no confirmation row.
            DBViewDef.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
            DBViewDef.CommandCreate += "  UNION\r\n";
            DBViewDef.CommandCreate += "  SELECT \r\n";
            // Example: AbschlussNr 7 appears as JournalNr -7, while BelegNr carries the unnegated
            // 7. BelegNr alone therefore does not tell an Abschluss from a Beleg with the same
            // number.
            DBViewDef.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            DBViewDef.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            DBViewDef.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            // LieferantNr, KundeNr and BelegConfNr are -1 for Abschluss rows, not NULL.
            DBViewDef.CommandCreate += "  -1 AS LieferantNr,\r\n";
            DBViewDef.CommandCreate += "  -1 AS KundeNr,\r\n";
            DBViewDef.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            DBViewDef.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            DBViewDef.CommandCreate += "  Jahr AS Jahr,\r\n";
            // Abschluss Typ 1 maps to BelegArt 401 and Typ 2 to 402; any other Typ yields 0. The
            // same Typ also drives GesamtBezeichnung and Bemerkung below.
            DBViewDef.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            DBViewDef.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            DBViewDef.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            DBViewDef.CommandCreate += "  NULL AS ConfStatus,\r\n";
            DBViewDef.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            DBViewDef.CommandCreate += "  '' AS SVNr,\r\n";
            DBViewDef.CommandCreate += "  '' AS GPName,\r\n";
            DBViewDef.CommandCreate += "  '' AS KundenNummer,\r\n";
            DBViewDef.CommandCreate += "  \r\n";
            // Typ 1 is labelled 'Inventur', Typ 2 'Jahresabschluss', and any other Typ
            // 'Unbekannt'.
            DBViewDef.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
            DBViewDef.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
            DBViewDef.CommandCreate += "  0 AS StaerkeNr,\r\n";
            DBViewDef.CommandCreate += "  '' AS Staerke,\r\n";
            DBViewDef.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
            DBViewDef.CommandCreate += "  null as PZN,\r\n";
            DBViewDef.CommandCreate += "  0 AS Menge,\r\n";
            DBViewDef.CommandCreate += "  null AS AbgabeStueck,\r\n";
            DBViewDef.CommandCreate += "  null AS StueckVoll,\r\n";
            DBViewDef.CommandCreate += "  0 AS PositionNr,\r\n";
            // For Typ 1, Bemerkung states the covered journal number range and appends the stored
            // Bemerkung on a new line (CR LF) only when it is not empty. Example: JournalNummerVon
            // 12, JournalNummerBis 40 and Bemerkung 'ok' give 'Journalnummern: 12 - 40', a line
            // break, then 'ok'. A NULL Bemerkung fails the = '' test, and under default settings
            // the concatenation then yields NULL. Typ 2 shows the stored Bemerkung unchanged;
            // other types show an empty string.
            DBViewDef.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
            DBViewDef.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
            DBViewDef.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
            DBViewDef.CommandCreate += "                else '' end AS Bemerkung,\r\n";
            DBViewDef.CommandCreate += "  cast(0 as bit) AS IstDokuZeile,\r\n";
            DBViewDef.CommandCreate += "  BemerkungAufgehoben,\r\n";
            DBViewDef.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
            DBViewDef.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
            DBViewDef.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
            DBViewDef.CommandCreate += "  NULL AS Einheit, \r\n";
            DBViewDef.CommandCreate += "  NULL AS Bezeichnung, \r\n";
            DBViewDef.CommandCreate += "  NULL AS Typ,\r\n";
            DBViewDef.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
            DBViewDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            DBViewDef.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            DBViewDef.CommandCreate += "  0 AS Korrigiert,\r\n";
            DBViewDef.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
            // Abschluss rows carry no rowversion in this view, so both LastChanged columns are 0.
            DBViewDef.CommandCreate += "  0 AS PosLastChanged,\r\n";
            DBViewDef.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            DBViewDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            DBViewDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Status comes from Abschluss and is cast to bit, so any nonzero value reads as 1.
            DBViewDef.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            DBViewDef.CommandCreate += "  FROM Abschluss\r\n";
            DBViewDef.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            DBViewDef.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            DBViewDef.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // The WHERE line is an SQL comment, so Abschluss rows of every Status are included.
            DBViewDef.CommandCreate += "  --WHERE Status = 1\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwJournal\r\n";
            lstViews.Add(DBViewDef);

            // vwJournalMinimal returns only Position rows with a reduced column set. It has no
            // Abschluss rows, confirmation data, user names or document flag. Its GPName and joins
            // match the Position branch of vwJournal.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwJournalMinimal";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
            DBViewDef.CommandCreate += "SELECT \r\n";
            DBViewDef.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            DBViewDef.CommandCreate += "  Beleg.BelegNummer,\r\n";
            DBViewDef.CommandCreate += "  Beleg.Datum,\r\n";
            DBViewDef.CommandCreate += "  Beleg.Jahr,\r\n";
            DBViewDef.CommandCreate += "  Beleg.BelegArt,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            DBViewDef.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            DBViewDef.CommandCreate += "  Position.Menge,\r\n";
            DBViewDef.CommandCreate += "  Position.AbgabeStueck,\r\n";
            DBViewDef.CommandCreate += "  Position.PositionNr,\r\n";
            DBViewDef.CommandCreate += "  Position.Bemerkung,\r\n";
            DBViewDef.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            DBViewDef.CommandCreate += "  Position.LagerstandSG3,\r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            DBViewDef.CommandCreate += "  Suchtmittel.Typ,\r\n";
            DBViewDef.CommandCreate += "  Kunde.SVNr,\r\n";
            DBViewDef.CommandCreate += "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
            DBViewDef.CommandCreate += "  Kunde.KundenNummer,\r\n";
            DBViewDef.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            DBViewDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
            // The inner join to Beleg drops positions without a Beleg. All other joins are left
            // joins, so missing master data yields NULL columns rather than lost rows.
            DBViewDef.CommandCreate += "  FROM Position \r\n";
            DBViewDef.CommandCreate += "        INNER JOIN Beleg \r\n";
            DBViewDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            DBViewDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            DBViewDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            DBViewDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            DBViewDef.CommandCreate += "        LEFT JOIN Kunde \r\n";
            DBViewDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
            lstViews.Add(DBViewDef);

            // vwSuchtmittelVersion returns a single row whose MX is the highest LastChanged across
            // seven master data tables.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwSuchtmittelVersion";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
            DBViewDef.CommandCreate += "AS\r\n";
            // Timestamp values come from one database-wide counter, so the largest one across
            // these tables grows whenever any of their rows is inserted or updated; deletes do not
            // change it. The cast to bigint turns the 8-byte value into a number. Example: maxima
            // of 2000 in StaerkeStueck and 2500 in Kunde yield MX 2500.
            DBViewDef.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            DBViewDef.CommandCreate += "  FROM\r\n";
            DBViewDef.CommandCreate += "  (\r\n";
            // Each inner SELECT contributes one value, 0 when its table is empty. UNION may merge
            // equal values, which does not change the maximum.
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
            DBViewDef.CommandCreate += "    UNION\r\n";
            DBViewDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
            DBViewDef.CommandCreate += "  ) x\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
            lstViews.Add(DBViewDef);

            // vwSuchtmittelMitVersion lists each row of Suchtmittel (Typ 1), StaerkeStueck (Typ 2)
            // and SubstanzUmrechnung (Typ 3) with its own LastChanged. RefNr is the owning
            // SuchtmittelNr for the two child tables and -1 for Suchtmittel rows, which have no
            // parent. A row is identified by Typ plus Id, since Ids from different tables can
            // coincide.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwSuchtmittelMitVersion";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
            DBViewDef.CommandCreate += "AS\r\n";
            DBViewDef.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
            DBViewDef.CommandCreate += "  UNION \r\n";
            DBViewDef.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
            DBViewDef.CommandCreate += "  UNION \r\n";
            DBViewDef.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
            lstViews.Add(DBViewDef);

            // vwBuchungsjahresliste lists each year that has a ChangesetInformation entry with at
            // least one position, or any Abschluss. UNION returns each year once, even when both
            // sources contain it.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwBuchungsjahresliste";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
            DBViewDef.CommandCreate += "AS\r\n";
            DBViewDef.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
            DBViewDef.CommandCreate += "  UNION\r\n";
            DBViewDef.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
            lstViews.Add(DBViewDef);

            // vwDistinctPZN combines package entries from StaerkeStueck (Term 1) and from
            // SubstanzUmrechnung (Term 2), limited to Suchtmittel with SG2_Kz = 0. IsSubstanz is 1
            // only for Suchtmittel Typ 1. The outer UNION also removes rows that repeat across the
            // two branches.
            DBViewDef = new DBDefinition();
            DBViewDef.Name = "vwDistinctPZN";
            DBViewDef.CommandCreate = "";
            DBViewDef.CommandCreate += "CREATE VIEW vwDistinctPZN\r\n";
            DBViewDef.CommandCreate += "AS\r\n";
            DBViewDef.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
            DBViewDef.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            DBViewDef.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            DBViewDef.CommandCreate += "      cast(1 as int) as Term\r\n";
            DBViewDef.CommandCreate += "      FROM StaerkeStueck\r\n";
            DBViewDef.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            // The condition on Suchtmittel.SG2_Kz makes the left join act like an inner join: a
            // StaerkeStueck without a matching Suchtmittel has NULL there and is filtered out.
            // This branch applies no PZN test, so it can return rows with a NULL or empty PZN.
            DBViewDef.CommandCreate += "      WHERE \r\n";
            DBViewDef.CommandCreate += "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
            DBViewDef.CommandCreate += "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            DBViewDef.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            DBViewDef.CommandCreate += "      --AND StaerkeStueck.IstAktiv = 1\r\n";
            DBViewDef.CommandCreate += "  UNION\r\n";
            // The description appends the Mengeninhalt text, with '.000' removed, and the Einheit.
            // Example: GesamtBezeichnung 'A', Mengeninhalt 10.000 and Einheit 'mg' give 'A 10 mg'.
            // A Mengeninhalt of 2.500 keeps its decimals as '2.500'.
            DBViewDef.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
            // StaerkeStueckNr is taken from any one StaerkeStueck of the same Suchtmittel, with no
            // ordering, and is NULL when that Suchtmittel has none.
            DBViewDef.CommandCreate += "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
            DBViewDef.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            DBViewDef.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            DBViewDef.CommandCreate += "      cast(2 as int) as Term\r\n";
            DBViewDef.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
            DBViewDef.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            // Unlike the first branch, entries here need a non-empty PZN.
            DBViewDef.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            DBViewDef.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            DBViewDef.CommandCreate += "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";
            DBViewDef.CommandDrop = "";
            DBViewDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
            DBViewDef.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";
            lstViews.Add(DBViewDef);
        }
        #endregion
 }
}
