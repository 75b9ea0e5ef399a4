/*
 * Builds the SQL Server scripts that bring a database to schema version 29 and queues them as
 * DBDefinition objects without running them. InitUpgrade adds one post-upgrade statement to
 * lstPostUpgrade that stamps the version number. InitViews adds seven view definitions to
 * lstViews, each pairing a guarded DROP with a CREATE under the view's name. The views read the
 * journal tables (Position, Beleg, Abschluss), the substance catalogue and the LastChanged stamps,
 * and vwJournal reads vwBelegConf, so the order in which definitions are added matters. Both
 * methods only append, so calling one twice queues its definitions twice.
 */
using System.Transactions;
using System.Data.SqlClient;


namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion029 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Queues the version stamp in lstPostUpgrade, apart from the view scripts. The UPDATE has no
    /// WHERE clause, so it sets Versionsnummer to 29 on every row of DBVersion, and an empty table
    /// stays unchanged. Unlike the view definitions, no CommandDrop is assigned.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition defPostUpgrade = null;


      defPostUpgrade = new DBDefinition();
      defPostUpgrade.Name = "DBVersion";
      // Each script starts as an empty string and grows by appending CRLF-terminated lines, the
      // pattern every definition below follows; a new line of SQL is appended the same way.
      defPostUpgrade.CommandCreate = @"";
      defPostUpgrade.CommandCreate = defPostUpgrade.CommandCreate + "UPDATE DBVersion SET Versionsnummer = 29\r\n";
      lstPostUpgrade.Add(defPostUpgrade);

    }


    /// <summary>
    /// Queues the create and drop scripts for seven views. Each block constructs a fresh
    /// DBDefinition before filling it, so the reused viewDef variable never points at an object
    /// already added. Setting properties without the new instance would overwrite the previous
    /// view's definition inside lstViews.
    /// </summary>
    public void InitViews()
    {
      DBDefinition viewDef = null;


      viewDef = new DBDefinition();
      // vwBelegConf keeps only the newest BelegConf row per BelegNr. The derived table finds
      // Max(BelegConfNr) per BelegNr, and the join pulls that row back with its ConfStatus.
      // Example: BelegNr 7 with BelegConf rows 3 and 9 yields only row 9. A Beleg with no
      // BelegConf rows has no row here.
      viewDef.Name = "vwBelegConf";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwBelegConf AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  (\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    GROUP BY BelegNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  ) LastBelegConf\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
      // The DROP is wrapped in IF EXISTS against sys.views, so running it when the view is absent
      // does nothing instead of failing. CREATE VIEW has to open its own T-SQL batch, which is why
      // the drop and create statements live in separate strings.
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwBelegConf\r\n";
      // vwJournal below LEFT JOINs vwBelegConf, so this definition is added first. If the list is
      // run in order and this moved after vwJournal, vwJournal's CREATE would refer to a view that
      // does not exist yet and fail.
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwJournal merges two row kinds with UNION: one row per Position joined to its Beleg, and
      // one row per Abschluss shaped to the same columns. Both SELECTs must list the same number
      // of columns in the same order with compatible types. Column names come from the first
      // SELECT, so a new column has to be added to both branches at the same position. UNION also
      // removes rows that are identical in every column.
      viewDef.Name = "vwJournal";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwJournal AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "SELECT \r\n";
      // In this branch JournalNr and PositionNr both carry the position key. The Abschluss branch
      // negates its own key instead.
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.PositionNr as JournalNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.JournalNummer as JournalNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.BelegNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.LieferantNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.KundeNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.BelegNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.Datum,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.Jahr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.BelegArt,\r\n";
      // RezeptNummer falls back to Auftragsnummer when the Beleg has no RezeptNummer.
      viewDef.CommandCreate = viewDef.CommandCreate + "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.SGVignetteNummer,\r\n";
      // ConfStatus comes from the newest BelegConf row. A Beleg with no such row gets -1, while
      // the Abschluss branch yields NULL in this column.
      viewDef.CommandCreate = viewDef.CommandCreate + "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Kunde.SVNr,\r\n";
      // GPName prefers the Lieferant name. Only when that is NULL is it built from the Kunde
      // parts, with each NULL part replaced by ''. Example: with no Lieferant, Nachname 'A',
      // Vorname 'B' and Titel NULL give 'A B, '. With neither a Lieferant nor a Kunde match, the
      // result is ' , '.
      viewDef.CommandCreate = viewDef.CommandCreate + "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Kunde.KundenNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.StaerkeNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.Staerke,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.IstBestellbar,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.PZN,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.Menge,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.AbgabeStueck,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.StueckVoll,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.PositionNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.Bemerkung,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.IstDokuZeile,\r\n";
      // Position rows carry no value here. BemerkungAufgehoben is only filled from Abschluss in
      // the second branch.
      viewDef.CommandCreate = viewDef.CommandCreate + "  null as BemerkungAufgehoben,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.StaerkeStueckNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.LagerstandSG3,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.SuchtmittelNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Einheit, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Bezeichnung, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Typ,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Erfasser.BenutzerName as Erfasser,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Signator.BenutzerName as Signator,\r\n";
      // Korrigiert and KorrigiertVon are unqualified, so they resolve to the one joined table that
      // has a column of that name. If another joined table gained a column with the same name, the
      // reference would become ambiguous and the CREATE would fail.
      viewDef.CommandCreate = viewDef.CommandCreate + "  Korrigiert,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  KorrigiertVon,\t\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.LastChanged as PosLastChanged,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when the Beleg has at least one DokumentZuordnung with a joined Dokument
      // and IstGeloescht = 0, else 0. DokumentNr IS NOT NULL makes the LEFT JOIN require a match.
      // Example: two assignments, one with IstGeloescht 1 and one with 0, count 1 and give 1.
      viewDef.CommandCreate = viewDef.CommandCreate + "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Every Position row reports Status as bit 1. Only Abschluss rows supply a stored status.
      viewDef.CommandCreate = viewDef.CommandCreate + "  cast(1 as bit) as Status\r\n";
      // Beleg is an INNER JOIN, so a Position without a matching Beleg is left out. All other
      // joins are LEFT, so missing master data yields NULL columns instead of dropped rows.
      viewDef.CommandCreate = viewDef.CommandCreate + "  FROM Position \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        INNER JOIN Beleg \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Lieferant \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Kunde \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN StaerkeStueck \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Suchtmittel \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Benutzer as Erfasser\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Benutzer as Signator\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT \r\n";
      // Abschluss keys are negated into JournalNr, e.g. AbschlussNr 5 becomes -5. They stay apart
      // from the Position keys of the first branch as long as those are positive. BelegNr still
      // carries the plain AbschlussNr.
      viewDef.CommandCreate = viewDef.CommandCreate + "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Abschluss.JournalNummer as JournalNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      // Columns that a closing row has no value for are filled with -1, 0, '' or NULL. Each filler
      // has to stay type-compatible with the first branch for the UNION to be created.
      viewDef.CommandCreate = viewDef.CommandCreate + "  -1 AS LieferantNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  -1 AS KundeNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  AbschlussNummer AS BelegNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  DatumStichtag AS Datum,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Jahr AS Jahr,\r\n";
      // Typ 1 maps to BelegArt 401, Typ 2 to 402 and any other value to 0. GesamtBezeichnung below
      // uses the same Typ split for its label.
      viewDef.CommandCreate = viewDef.CommandCreate + "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS RezeptNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS SGVignetteNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS ConfStatus,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  -1 AS BelegConfNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  '' AS SVNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  '' AS GPName,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  '' AS KundenNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS StueckZahlPkg,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS StaerkeNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  '' AS Staerke,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  cast(0 as bit) AS IstBestellbar,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  null as PZN,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS Menge,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  null AS AbgabeStueck,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  null AS StueckVoll,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS PositionNr,\r\n";
      // For Typ 1 the remark lists the journal number range, then adds the stored Bemerkung on a
      // new CRLF line only when it isn't ''. Example: JournalNummerVon 10, JournalNummerBis 25 and
      // Bemerkung '' give 'Journalnummern: 10 - 25'. Typ 2 passes Bemerkung through, and other
      // types give ''.
      viewDef.CommandCreate = viewDef.CommandCreate + "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "                when 2 then Abschluss.Bemerkung \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "                else '' end AS Bemerkung,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  cast(0 as bit) AS IstDokuZeile,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  BemerkungAufgehoben,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS StaerkeStueckNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS LagerstandSG3,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS SuchtmittelNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS Einheit, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS Bezeichnung, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  NULL AS Typ,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Erfasser.BenutzerName as Erfasser,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Signator.BenutzerName as Signator,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS Korrigiert,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS KorrigiertVon,\t\r\n";
      // Closing rows report 0 for both change stamps, so they sort below any positive stamp from
      // the first branch.
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS PosLastChanged,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  0 AS BelegLastChanged,\r\n";
      // This is the same document test as in the first branch, but matched on
      // DokumentZuordnung.AbschlussNr instead of BelegNr.
      viewDef.CommandCreate = viewDef.CommandCreate + "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Closing rows expose their stored Status cast to bit, so any non-zero value reads as 1.
      viewDef.CommandCreate = viewDef.CommandCreate + "  cast(Status as bit) AS Status\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  FROM Abschluss\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  LEFT JOIN Benutzer as Erfasser\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Benutzer as Signator\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      // This line is an SQL comment inside the script, so closing rows of every Status appear in
      // the view.
      viewDef.CommandCreate = viewDef.CommandCreate + "  --WHERE Status = 1\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwJournal\r\n";
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwJournalMinimal repeats the position branch of vwJournal with fewer columns. It has no
      // user names, no BelegConf status, no document flag and no Abschluss rows. As in vwJournal,
      // a Position without a matching Beleg is left out by the INNER JOIN.
      viewDef.Name = "vwJournalMinimal";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwJournalMinimal AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "SELECT \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.JournalNummer as JournalNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.BelegNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.Datum,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.Jahr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.BelegArt,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.StaerkeNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  StaerkeStueck.Staerke,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.Menge,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.AbgabeStueck,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.PositionNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.Bemerkung,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.StaerkeStueckNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.LagerstandSG3,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.SuchtmittelNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Einheit, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Bezeichnung, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Suchtmittel.Typ,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Kunde.SVNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Kunde.KundenNummer,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Position.LastChanged as PosLastChanged,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  Beleg.LastChanged as BelegLastChanged\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  FROM Position \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        INNER JOIN Beleg \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN StaerkeStueck \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Suchtmittel \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Lieferant \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "        LEFT JOIN Kunde \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwJournalMinimal\r\n";
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwSuchtmittelVersion returns exactly one row holding the highest LastChanged across seven
      // tables, as bigint. Each inner SELECT turns an empty table's NULL Max into 0, so the result
      // is 0 when all are empty. Example: StaerkeStueck at 120 and Kunde at 95, with the rest
      // lower, give 120. UNION dropping equal maxima does not change the result. A table that
      // should count towards this value needs its own UNION arm.
      viewDef.Name = "vwSuchtmittelVersion";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwSuchtmittelVersion\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  FROM\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  (\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  ) x\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwSuchtmittelVersion\r\n";
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwSuchtmittelMitVersion lists the catalogue as one stream. Typ is 1 for Suchtmittel, 2 for
      // StaerkeStueck and 3 for SubstanzUmrechnung. Id is the row's own key and RefNr its
      // SuchtmittelNr. Suchtmittel rows have no parent and carry RefNr -1. An Id is only
      // meaningful together with Typ, since keys from different tables may be equal.
      viewDef.Name = "vwSuchtmittelMitVersion";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  UNION \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  UNION \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwBuchungsjahresliste yields each year that has a ChangesetInformation row with
      // PositionsCount above 0 or any Abschluss. UNION removes duplicates, so a year found in both
      // sources appears once. A year whose changesets all have PositionsCount 0 and that has no
      // Abschluss is left out.
      viewDef.Name = "vwBuchungsjahresliste";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwBuchungsjahresliste\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  UNION\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  SELECT Jahr FROM Abschluss\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(viewDef);

      viewDef = new DBDefinition();
      // vwDistinctPZN builds a PZN lookup from two sources, tagged by Term: 1 for StaerkeStueck
      // rows and 2 for SubstanzUmrechnung rows. Both branches keep only Suchtmittel with SG2_Kz =
      // 0. Because that test is on the LEFT JOINed table, rows without a matching Suchtmittel fail
      // it and drop out, as with an INNER JOIN. IsSubstanz is 1 exactly when Suchtmittel.Typ is 1,
      // and Flunitrazepam is passed through, not filtered on.
      viewDef.Name = "vwDistinctPZN";
      viewDef.CommandCreate = @"";
      viewDef.CommandCreate = viewDef.CommandCreate + "CREATE VIEW vwDistinctPZN\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "AS\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      Suchtmittel.Flunitrazepam, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      cast(1 as int) as Term\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      FROM StaerkeStueck\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      WHERE \r\n";
      // The PZN test here is an SQL comment, so this branch keeps StaerkeStueck rows whose PZN is
      // NULL or empty, unlike the second branch.
      viewDef.CommandCreate = viewDef.CommandCreate + "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      --AND StaerkeStueck.IstAktiv = 1\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "  UNION\r\n";
      // The label appends the Mengeninhalt text, with every '.000' removed, and the Suchtmittel
      // unit. Example: GesamtBezeichnung 'X', Mengeninhalt rendered as '10.000' and Einheit 'mg'
      // give 'X 10 mg', while '10.500' stays as it is. Under SQL Server's default concatenation, a
      // NULL part makes the whole label NULL.
      viewDef.CommandCreate = viewDef.CommandCreate + "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
      // StaerkeStueckNr is taken via TOP 1 from the StaerkeStueck rows of the same Suchtmittel.
      // Without an ORDER BY, the server chooses which one. A Suchtmittel with no StaerkeStueck
      // yields NULL.
      viewDef.CommandCreate = viewDef.CommandCreate + "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      Suchtmittel.Flunitrazepam, \r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      cast(2 as int) as Term\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      FROM SubstanzUmrechnung\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      // Unlike the first branch, a SubstanzUmrechnung row needs a PZN that is neither NULL nor ''
      // to be listed.
      viewDef.CommandCreate = viewDef.CommandCreate + "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      viewDef.CommandCreate = viewDef.CommandCreate + "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";
      viewDef.CommandDrop = @"";
      viewDef.CommandDrop = viewDef.CommandDrop + "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
      viewDef.CommandDrop = viewDef.CommandDrop + "  DROP VIEW vwDistinctPZN\r\n";
      lstViews.Add(viewDef);

    }
  };

}
