/*
 * Builds, as SQL text, the schema upgrade and the view definitions for database version 17,
 * without running any of it. InitUpgrade appends two DBDefinition entries to lstUpgrade: one adds
 * the AltbestandKey column to Kunde and one stores 17 as the version number. InitViews appends
 * five view definitions to lstViews. Each view has a CREATE VIEW command and a drop command that
 * checks sys.views first. Both lists come from DBVersionBase, and each list keeps the entries in
 * the order of the Add calls.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion017 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Adds the column change first and the version update second, so the version-number entry is
    /// always the last one in lstUpgrade. Neither entry sets CommandDrop.
    /// </summary>
    public void InitUpgrade()
    {
      // A new DBDefinition is created before each entry. Reassigning d therefore leaves the
      // objects already added to the list unchanged.
      DBDefinition d = null;

      d = new DBDefinition();
      d.Name = "Kunde.AltbestandKey";
      d.CommandCreate = "";
      // No default or NOT NULL is given, so rows already in Kunde hold NULL in AltbestandKey after
      // the change.
      d.CommandCreate += "ALTER TABLE Kunde ADD AltbestandKey INT\r\n";
      lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // The UPDATE has no WHERE clause, so it writes 17 into Versionsnummer on every row of
      // DBVersion.
      d.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 17\r\n";
      lstUpgrade.Add(d);
    }

    //------------------
    public void InitViews()
    {
      // Appends the five views to lstViews in this order: vwJournal, vwJournalMinimal,
      // vwSuchtmittelVersion, vwSuchtmittelMitVersion and vwBuchungsjahresliste.
      DBDefinition d = null;

      d = new DBDefinition();
      d.Name = "vwJournal";
      d.CommandCreate = "";
      // vwJournal combines two SELECT branches with UNION: booked positions and closings from
      // Abschluss. Both branches must list the same number of columns in the same order. UNION
      // also removes rows that are fully identical across the combined result.
      d.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      d.CommandCreate += "SELECT \r\n";
      d.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      d.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Beleg.BelegNr,\r\n";
      d.CommandCreate += "  Beleg.LieferantNr,\r\n";
      d.CommandCreate += "  Beleg.KundeNr,\r\n";
      d.CommandCreate += "  Beleg.BelegNummer,\r\n";
      d.CommandCreate += "  Beleg.Datum,\r\n";
      d.CommandCreate += "  Beleg.Jahr,\r\n";
      d.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Falls back to Auftragsnummer when RezeptNummer is NULL, and both are exposed under the
      // RezeptNummer name.
      d.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      d.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // A Beleg with no BelegConf row gets NULL from the LEFT JOIN, which becomes -1 here. The
      // closing branch returns NULL for this column instead.
      d.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      d.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
      d.CommandCreate += "  Kunde.SVNr,\r\n";
      // Prefers the supplier name; when no Lieferant matched, the customer name is used.
      d.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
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
      // Only closings carry BemerkungAufgehoben, so position rows fill the column with NULL to
      // keep both branches aligned.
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
      // Korrigiert and KorrigiertVon are not qualified by a table name. Each must exist in exactly
      // one of the joined tables, or SQL Server rejects the view as ambiguous.
      d.CommandCreate += "  Korrigiert,\r\n";
      d.CommandCreate += "  KorrigiertVon,\t\r\n";
      d.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      d.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // Counts DokumentZuordnung rows of this Beleg that have a matching Dokument (DokumentNr not
      // NULL after the LEFT JOIN) and IstGeloescht = 0. Any count above zero yields 1, otherwise
      // 0.
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Every position row reports Status 1. Only closings take their Status from the table.
      d.CommandCreate += "  cast(1 as bit) as Status\r\n";
      // The INNER JOIN drops positions without a matching Beleg. All other joins are LEFT joins,
      // so a missing supplier, customer, article, user or confirmation only leaves those columns
      // NULL. A Beleg with several BelegConf rows repeats each of its positions once per row.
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
      // Second branch: one row per Abschluss, with constants standing in for the position-only
      // columns.
      d.CommandCreate += "  UNION\r\n";
      d.CommandCreate += "  SELECT \r\n";
      // Negating AbschlussNr gives closings negative JournalNr values. For example, AbschlussNr 5
      // appears as -5, while position rows carry PositionNr unchanged.
      d.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      d.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      d.CommandCreate += "  -1 AS LieferantNr,\r\n";
      d.CommandCreate += "  -1 AS KundeNr,\r\n";
      d.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      d.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      d.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Maps the closing type to a BelegArt code: Typ 1 gives 401, Typ 2 gives 402, and any other
      // value gives 0. Typ, Jahr, AbschlussNummer, DatumStichtag, BemerkungAufgehoben and Status
      // are unqualified and resolve against Abschluss and the two Benutzer joins.
      d.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      d.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      d.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      d.CommandCreate += "  NULL AS ConfStatus,\r\n";
      d.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      d.CommandCreate += "  '' AS SVNr,\r\n";
      d.CommandCreate += "  '' AS GPName,\r\n";
      d.CommandCreate += "  '' AS KundenNummer,\r\n";
      d.CommandCreate += "  \r\n";
      // Puts a readable label into GesamtBezeichnung, the column that holds the article
      // description in the position branch.
      d.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      d.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      d.CommandCreate += "  0 AS StaerkeNr,\r\n";
      d.CommandCreate += "  '' AS Staerke,\r\n";
      d.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      d.CommandCreate += "  0 AS Menge,\r\n";
      d.CommandCreate += "  null AS AbgabeStueck,\r\n";
      d.CommandCreate += "  null AS StueckVoll,\r\n";
      d.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1, the Bemerkung is built from the journal number range. For example,
      // JournalNummerVon 10 and JournalNummerBis 25 with an empty Bemerkung give 'Journalnummern:
      // 10 - 25'. A non-empty Bemerkung is appended after a CR LF line break. Each number is cast
      // to nvarchar(10) before concatenation.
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
      // Closings have no change stamps, so both LastChanged columns are 0 in this branch.
      d.CommandCreate += "  0 AS PosLastChanged,\r\n";
      d.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Same document check as in the first branch, but matched by AbschlussNr instead of BelegNr.
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Casting to bit turns any nonzero Status into 1 and zero into 0.
      d.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      d.CommandCreate += "  FROM Abschluss\r\n";
      d.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      d.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      // This line starts with --, so SQL Server reads it as a comment. The view applies no Status
      // filter, and closings of every status appear with their Status column.
      d.CommandCreate += "  --WHERE Status = 1\r\n";

      d.CommandDrop = "";
      // Looks the view up by name in sys.views, so the drop command does nothing when the view
      // does not exist.
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      d.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwJournalMinimal";
      d.CommandCreate = "";
      // vwJournalMinimal lists positions only, with no closing branch. It also omits the
      // confirmation, user, correction and document columns that vwJournal has.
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
      d.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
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
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwSuchtmittelVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Returns a single row: the largest LastChanged across seven tables. For example, if
      // StaerkeStueck peaks at 120, Kunde at 300 and the rest are lower, MX is 300. If every table
      // is empty, each inner Coalesce yields 0 and MX is 0.
      d.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      d.CommandCreate += "  FROM\r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      // UNION collapses equal maxima from different tables, which does not change the outer Max.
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
      lstViews.Add(d);


      d = new DBDefinition();
      d.Name = "vwSuchtmittelMitVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Lists every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row with its LastChanged.
      // Typ (1, 2 or 3) tells the source table apart, Id is the row's own key, and RefNr is the
      // parent SuchtmittelNr. Suchtmittel rows have no parent and carry RefNr -1.
      d.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      d.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(d);


      d = new DBDefinition();
      d.Name = "vwBuchungsjahresliste";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      d.CommandCreate += "AS\r\n";
      // Produces each year that has a ChangesetInformation entry with PositionsCount above zero or
      // any Abschluss. UNION lists a year that appears in both sources only once.
      d.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      d.CommandCreate += "  UNION\r\n";
      d.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      d.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(d);
    }
  }
}
