/*
 * Defines the SQL Server changes for schema version 27 as DBDefinition records that pair a name
 * with CREATE and DROP T-SQL text. InitUpgrade queues the statement that stamps the version
 * number, and InitViews queues the view definitions. Each definition goes into a list
 * (lstPostUpgrade or lstViews) inherited from DBVersionBase; this code only builds and queues the
 * definitions and runs no SQL. Within lstViews, vwBelegConf is added before vwJournal, which
 * selects from it, so any runner working through the list in order creates that dependency first.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion027 : DBVersionBase, IDBVersionInit
  {

    /// <summary>
    /// Queues one post-upgrade definition. Only CommandCreate is set, so this entry carries no drop
    /// statement.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition vDB = null;

      vDB = new DBDefinition();
      vDB.Name = "DBVersion";
      vDB.CommandCreate = "";
      // Updates every row of DBVersion, since the statement has no WHERE clause.
      vDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 27\r\n";
      // Goes to lstPostUpgrade rather than lstViews, which keeps the version stamp separate from
      // the view definitions.
      lstPostUpgrade.Add(vDB);

    }


    /// <summary>
    /// Builds seven view definitions in sequence, reusing vDB. Each block creates a new
    /// DBDefinition before filling it, so entries already added to lstViews are not overwritten.
    /// </summary>
    public void InitViews()
    {
      DBDefinition vDB = null;

      vDB = new DBDefinition();
      vDB.Name = "vwBelegConf";
      vDB.CommandCreate = "";
      // Keeps one row per BelegNr, the BelegConf row with the highest BelegConfNr. For example, if
      // BelegNr 5 has BelegConfNr 10 and 12, only the ConfStatus of row 12 is shown.
      vDB.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
      vDB.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      vDB.CommandCreate += "  (\r\n";
      vDB.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      vDB.CommandCreate += "    GROUP BY BelegNr\r\n";
      vDB.CommandCreate += "  ) LastBelegConf\r\n";
      // Joins back on BelegConfNr alone, so the picked row's own BelegNr is returned; the grouping
      // guarantees it matches the group's BelegNr.
      vDB.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
      vDB.CommandDrop = "";
      // The IF EXISTS guard against sys.views lets the drop run when the view is absent without
      // raising an error.
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
      lstViews.Add(vDB);


      vDB = new DBDefinition();
      vDB.Name = "vwJournal";
      vDB.CommandCreate = "";
      // Combines two row kinds with UNION: booking positions joined to their Beleg, and Abschluss
      // rows shaped to the same column list. Both SELECTs must keep the same column count, order
      // and compatible types. Result column names come from the first SELECT, and UNION also
      // removes fully identical rows.
      vDB.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      vDB.CommandCreate += "SELECT \r\n";
      vDB.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      vDB.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      vDB.CommandCreate += "  Beleg.BelegNr,\r\n";
      vDB.CommandCreate += "  Beleg.LieferantNr,\r\n";
      vDB.CommandCreate += "  Beleg.KundeNr,\r\n";
      vDB.CommandCreate += "  Beleg.BelegNummer,\r\n";
      vDB.CommandCreate += "  Beleg.Datum,\r\n";
      vDB.CommandCreate += "  Beleg.Jahr,\r\n";
      vDB.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Falls back to Auftragsnummer only when RezeptNummer is NULL.
      vDB.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      vDB.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // A Beleg without any BelegConf row gets no match in the LEFT JOIN, so its ConfStatus is
      // reported as -1 instead of NULL.
      vDB.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      vDB.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      vDB.CommandCreate += "  Kunde.SVNr,\r\n";
      // Uses the Lieferant name when one is joined. Otherwise it builds "Nachname Vorname, Titel"
      // with NULL parts as empty text. For example, Nachname 'X', Vorname 'Y' and no Titel give 'X
      // Y, ', and a row with neither a Lieferant nor a Kunde gives ' , '.
      vDB.CommandCreate += "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      vDB.CommandCreate += "  Kunde.KundenNummer,\r\n";
      vDB.CommandCreate += "  \r\n";
      vDB.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      vDB.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.PZN,\r\n";
      vDB.CommandCreate += "  Position.Menge,\r\n";
      vDB.CommandCreate += "  Position.AbgabeStueck,\r\n";
      vDB.CommandCreate += "  Position.StueckVoll,\r\n";
      vDB.CommandCreate += "  Position.PositionNr,\r\n";
      vDB.CommandCreate += "  Position.Bemerkung,\r\n";
      vDB.CommandCreate += "  Position.IstDokuZeile,\r\n";
      // Position rows have no such column, so a typed-less NULL keeps the column aligned with the
      // Abschluss half.
      vDB.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      vDB.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      vDB.CommandCreate += "  Position.LagerstandSG3,\r\n";
      vDB.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      vDB.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      vDB.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      vDB.CommandCreate += "  Suchtmittel.Typ,\r\n";
      vDB.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      vDB.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      vDB.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      vDB.CommandCreate += "  Korrigiert,\r\n";
      vDB.CommandCreate += "  KorrigiertVon,\t\r\n";
      vDB.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      vDB.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when at least one Dokument hangs off a DokumentZuordnung of this Beleg
      // with IstGeloescht = 0. The DokumentNr IS NOT NULL test drops assignments whose LEFT JOIN
      // found no Dokument.
      vDB.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      vDB.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Position rows always report Status 1; only the Abschluss half reads a stored Status.
      vDB.CommandCreate += "  cast(1 as bit) as Status\r\n";
      vDB.CommandCreate += "  FROM Position \r\n";
      vDB.CommandCreate += "        INNER JOIN Beleg \r\n";
      vDB.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      vDB.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Kunde \r\n";
      vDB.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      vDB.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      vDB.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      vDB.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      vDB.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      // A LEFT JOIN keeps positions of a Beleg that has no confirmation. vwBelegConf has one row
      // per BelegNr, so this join does not multiply positions.
      vDB.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
      vDB.CommandCreate += "  UNION\r\n";
      vDB.CommandCreate += "  SELECT \r\n";
      // JournalNr is the negated AbschlussNr, e.g. AbschlussNr 3 gives -3. Position rows use
      // PositionNr instead.
      vDB.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      vDB.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      // BelegNr here carries the AbschlussNr itself, so consumers must tell the two row kinds
      // apart by other columns such as JournalNr or BelegArt.
      vDB.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      vDB.CommandCreate += "  -1 AS LieferantNr,\r\n";
      vDB.CommandCreate += "  -1 AS KundeNr,\r\n";
      vDB.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      vDB.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      vDB.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Maps Abschluss.Typ onto Beleg type codes: 1 becomes 401, 2 becomes 402, and any other
      // value becomes 0.
      vDB.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      vDB.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      vDB.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      // Unlike position rows, which use -1 for a missing confirmation, Abschluss rows report
      // ConfStatus as NULL and BelegConfNr as -1.
      vDB.CommandCreate += "  NULL AS ConfStatus,\r\n";
      vDB.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      vDB.CommandCreate += "  '' AS SVNr,\r\n";
      vDB.CommandCreate += "  '' AS GPName,\r\n";
      vDB.CommandCreate += "  '' AS KundenNummer,\r\n";
      vDB.CommandCreate += "  \r\n";
      // Gives the row a readable label in place of an article name, chosen by the same Typ values
      // as BelegArt.
      vDB.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      vDB.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      vDB.CommandCreate += "  0 AS StaerkeNr,\r\n";
      vDB.CommandCreate += "  '' AS Staerke,\r\n";
      vDB.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      vDB.CommandCreate += "  null as PZN,\r\n";
      vDB.CommandCreate += "  0 AS Menge,\r\n";
      vDB.CommandCreate += "  null AS AbgabeStueck,\r\n";
      vDB.CommandCreate += "  null AS StueckVoll,\r\n";
      vDB.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1 the remark lists the journal number range, e.g. JournalNummerVon 100 and Bis 150
      // give 'Journalnummern: 100 - 150'. A non-empty Bemerkung is appended after CR LF. If
      // Bemerkung is NULL, the comparison with '' is not true, and under the default null
      // concatenation the whole text becomes NULL. Typ 2 shows Bemerkung unchanged.
      vDB.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      vDB.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      vDB.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      vDB.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      vDB.CommandCreate += "  cast(0 as bit) AS IstDokuZeile,\r\n";
      // The only column read from the source table here where position rows use a NULL, so its
      // type sets the column's type in the union.
      vDB.CommandCreate += "  BemerkungAufgehoben,\r\n";
      vDB.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
      vDB.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
      vDB.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
      vDB.CommandCreate += "  NULL AS Einheit, \r\n";
      vDB.CommandCreate += "  NULL AS Bezeichnung, \r\n";
      vDB.CommandCreate += "  NULL AS Typ,\r\n";
      vDB.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      // The Erfasser and Signator aliases are reused here, with Abschluss.Sig_Erfasser and
      // Sig_Signator as the keys.
      vDB.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      vDB.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      vDB.CommandCreate += "  0 AS Korrigiert,\r\n";
      vDB.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      // Abschluss rows report 0 for both change markers, so they never count as newer than any
      // position.
      vDB.CommandCreate += "  0 AS PosLastChanged,\r\n";
      vDB.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Same document check as for positions, but keyed on DokumentZuordnung.AbschlussNr.
      vDB.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      vDB.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Takes the stored Abschluss Status as a bit, so both Status 0 and Status 1 rows appear in
      // the view.
      vDB.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      vDB.CommandCreate += "  FROM Abschluss\r\n";
      vDB.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      vDB.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      vDB.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      vDB.CommandCreate += "  --WHERE Status = 1\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(vDB);



      vDB = new DBDefinition();
      vDB.Name = "vwJournalMinimal";
      vDB.CommandCreate = "";
      // Holds only the position half of vwJournal, with fewer columns and no user, confirmation,
      // document or Abschluss data. The joins and the GPName rule are the same, so both views name
      // partners identically.
      vDB.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
      vDB.CommandCreate += "SELECT \r\n";
      vDB.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      vDB.CommandCreate += "  Beleg.BelegNummer,\r\n";
      vDB.CommandCreate += "  Beleg.Datum,\r\n";
      vDB.CommandCreate += "  Beleg.Jahr,\r\n";
      vDB.CommandCreate += "  Beleg.BelegArt,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      vDB.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      vDB.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      vDB.CommandCreate += "  Position.Menge,\r\n";
      vDB.CommandCreate += "  Position.AbgabeStueck,\r\n";
      vDB.CommandCreate += "  Position.PositionNr,\r\n";
      vDB.CommandCreate += "  Position.Bemerkung,\r\n";
      vDB.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      vDB.CommandCreate += "  Position.LagerstandSG3,\r\n";
      vDB.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      vDB.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      vDB.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      vDB.CommandCreate += "  Suchtmittel.Typ,\r\n";
      vDB.CommandCreate += "  Kunde.SVNr,\r\n";
      vDB.CommandCreate += "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      vDB.CommandCreate += "  Kunde.KundenNummer,\r\n";
      vDB.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      vDB.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
      // The INNER JOIN drops positions whose BelegNr has no Beleg. The remaining joins are LEFT,
      // so missing article or partner data leaves NULL columns instead of removing the row.
      vDB.CommandCreate += "  FROM Position \r\n";
      vDB.CommandCreate += "        INNER JOIN Beleg \r\n";
      vDB.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      vDB.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      vDB.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      vDB.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      vDB.CommandCreate += "        LEFT JOIN Kunde \r\n";
      vDB.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
      lstViews.Add(vDB);


      vDB = new DBDefinition();
      vDB.Name = "vwSuchtmittelVersion";
      vDB.CommandCreate = "";
      // Returns a single row with one bigint MX: the highest LastChanged across seven master-data
      // tables. A change in any of them raises the value.
      vDB.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      vDB.CommandCreate += "AS\r\n";
      // Each inner Max is coalesced to 0, so an empty table adds 0 instead of NULL. For example,
      // inner maxima 5, 9 and 0 give MX 9, and MX is 0 only when every table yields 0.
      vDB.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      vDB.CommandCreate += "  FROM\r\n";
      vDB.CommandCreate += "  (\r\n";
      // UNION may collapse equal maxima into one row, which leaves the outer Max unchanged.
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      vDB.CommandCreate += "    UNION\r\n";
      vDB.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      vDB.CommandCreate += "  ) x\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
      lstViews.Add(vDB);

      vDB = new DBDefinition();
      vDB.Name = "vwSuchtmittelMitVersion";
      vDB.CommandCreate = "";
      vDB.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      vDB.CommandCreate += "AS\r\n";
      // Lists the rows of three tables with their LastChanged values. Typ tells the source apart:
      // 1 Suchtmittel, 2 StaerkeStueck, 3 SubstanzUmrechnung. RefNr points to the owning
      // SuchtmittelNr, and Suchtmittel rows themselves use -1.
      vDB.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      vDB.CommandCreate += "  UNION \r\n";
      vDB.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      vDB.CommandCreate += "  UNION \r\n";
      vDB.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(vDB);

      vDB = new DBDefinition();
      vDB.Name = "vwBuchungsjahresliste";
      vDB.CommandCreate = "";
      vDB.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      vDB.CommandCreate += "AS\r\n";
      // Lists every year that has a ChangesetInformation entry with PositionsCount above 0, or has
      // an Abschluss. UNION returns a year found in both sources only once.
      vDB.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      vDB.CommandCreate += "  UNION\r\n";
      vDB.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(vDB);

      vDB = new DBDefinition();
      vDB.Name = "vwDistinctPZN";
      vDB.CommandCreate = "";
      vDB.CommandCreate += "CREATE VIEW vwDistinctPZN\r\n";
      vDB.CommandCreate += "AS\r\n";
      // Term 1 rows come from StaerkeStueck and keep their own GesamtBezeichnung and
      // StaerkeStueckNr. This half has no PZN filter, so entries with a NULL or empty PZN are
      // included.
      vDB.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
      vDB.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      // IsSubstanz is true only when Suchtmittel.Typ is 1; a NULL Typ yields false.
      vDB.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      vDB.CommandCreate += "      cast(1 as int) as Term\r\n";
      vDB.CommandCreate += "      FROM StaerkeStueck\r\n";
      vDB.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      vDB.CommandCreate += "      WHERE \r\n";
      vDB.CommandCreate += "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
      // Comparing SG2_Kz with 0 discards rows where the LEFT JOIN found no Suchtmittel, because
      // NULL = 0 is not true. Only entries linked to a Suchtmittel with SG2_Kz 0 remain.
      vDB.CommandCreate += "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      vDB.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      vDB.CommandCreate += "      --AND StaerkeStueck.IstAktiv = 1\r\n";
      vDB.CommandCreate += "  UNION\r\n";
      // Term 2 rows come from SubstanzUmrechnung and build a name from the article name, the
      // amount and the unit. If Mengeninhalt casts to '10.000', '.000' is removed, giving for
      // example 'Name 10 mg'. An amount such as '10.500' stays unchanged.
      vDB.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
      // TOP 1 without ORDER BY returns one StaerkeStueckNr of the same Suchtmittel, with no set
      // choice among several. It is NULL when the Suchtmittel has no StaerkeStueck.
      vDB.CommandCreate += "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
      vDB.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      vDB.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      vDB.CommandCreate += "      cast(2 as int) as Term\r\n";
      vDB.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
      vDB.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      // Unlike the first half, this half requires a non-empty PZN, and it uses the same SG2_Kz = 0
      // test, which again drops rows without a matching Suchtmittel.
      vDB.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      vDB.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      vDB.CommandCreate += "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";
      vDB.CommandDrop = "";
      vDB.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
      vDB.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";
      lstViews.Add(vDB);

    }


  }
}
