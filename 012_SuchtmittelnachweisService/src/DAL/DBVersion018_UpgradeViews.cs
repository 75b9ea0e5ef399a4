/*
 * Builds the SQL text for schema version 18: one statement that stamps the version number and
 * create/drop scripts for five views. InitUpgrade appends its DBDefinition to lstUpgrade, and
 * InitViews appends the view definitions to lstViews in the order they appear here. Nothing runs
 * in this class; each definition only carries a Name, a CommandCreate and, for views, a
 * CommandDrop. Each view's drop script checks sys.views first, so it can run whether or not the
 * view exists, before CommandCreate builds it again.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion018 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Adds a single upgrade step. Its UPDATE has no WHERE clause, so every row in DBVersion gets
    /// Versionsnummer 18. No CommandDrop is set for this definition.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition objDef = null;

      objDef = new DBDefinition();
      objDef.Name = "DBVersion";
      objDef.CommandCreate = "";
      objDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 18" + "\r\n";
      lstUpgrade.Add(objDef);
    }

    /// <summary>
    /// Fills lstViews with the journal views, the change-tracking views and the year list. Each
    /// view's CREATE VIEW text is kept apart from its DROP text, because SQL Server requires CREATE
    /// VIEW to be the only statement in its batch.
    /// </summary>
    public void InitViews()
    {
      DBDefinition objDef = null;

      objDef = new DBDefinition();
      objDef.Name = "vwJournal";
      objDef.CommandCreate = "";
      // The two SELECT branches below are joined by UNION, so they must list the same number of
      // columns in the same order with compatible types. A column added to the Position branch
      // needs a matching placeholder in the Abschluss branch at the same position.
      objDef.CommandCreate += "CREATE VIEW vwJournal AS" + "\r\n";
      objDef.CommandCreate += "SELECT " + "\r\n";
      objDef.CommandCreate += "  Position.PositionNr as JournalNr," + "\r\n";
      objDef.CommandCreate += "  Position.JournalNummer as JournalNummer," + "\r\n";
      objDef.CommandCreate += "  Beleg.BelegNr," + "\r\n";
      objDef.CommandCreate += "  Beleg.LieferantNr," + "\r\n";
      objDef.CommandCreate += "  Beleg.KundeNr," + "\r\n";
      objDef.CommandCreate += "  Beleg.BelegNummer," + "\r\n";
      objDef.CommandCreate += "  Beleg.Datum," + "\r\n";
      objDef.CommandCreate += "  Beleg.Jahr," + "\r\n";
      objDef.CommandCreate += "  Beleg.BelegArt," + "\r\n";
      // Falls back to Auftragsnummer when RezeptNummer is NULL. A Beleg with RezeptNummer NULL and
      // Auftragsnummer 'A17' shows 'A17'.
      objDef.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer," + "\r\n";
      objDef.CommandCreate += "  Beleg.SGVignetteNummer," + "\r\n";
      // BelegConf is left-joined, so a Beleg without a BelegConf row gets ConfStatus -1 instead of
      // NULL. Abschluss rows below return NULL in this column instead.
      objDef.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus," + "\r\n";
      objDef.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr," + "\r\n";
      objDef.CommandCreate += "  Kunde.SVNr," + "\r\n";
      // Prefers the supplier name and uses the customer name only when no Lieferant row matched.
      // Both tables are left-joined, so GPName is NULL when neither matches.
      objDef.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName," + "\r\n";
      objDef.CommandCreate += "  Kunde.KundenNummer," + "\r\n";
      objDef.CommandCreate += "  " + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t" + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.StaerkeNr," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.Staerke," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.IstBestellbar," + "\r\n";
      objDef.CommandCreate += "  Position.Menge," + "\r\n";
      objDef.CommandCreate += "  Position.AbgabeStueck," + "\r\n";
      objDef.CommandCreate += "  Position.StueckVoll," + "\r\n";
      objDef.CommandCreate += "  Position.PositionNr," + "\r\n";
      objDef.CommandCreate += "  Position.Bemerkung," + "\r\n";
      // Position rows have no BemerkungAufgehoben, so they return NULL here. The Abschluss branch
      // fills this column from its own table.
      objDef.CommandCreate += "  null as BemerkungAufgehoben," + "\r\n";
      objDef.CommandCreate += "  Position.StaerkeStueckNr," + "\r\n";
      objDef.CommandCreate += "  Position.LagerstandSG3," + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.SuchtmittelNr," + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Einheit, " + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Bezeichnung, " + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Typ," + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig," + "\r\n";
      objDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser," + "\r\n";
      objDef.CommandCreate += "  Signator.BenutzerName as Signator," + "\r\n";
      // Korrigiert and KorrigiertVon carry no table prefix, so each name must stay unique across
      // all the tables joined in this branch.
      objDef.CommandCreate += "  Korrigiert," + "\r\n";
      objDef.CommandCreate += "  KorrigiertVon,\t" + "\r\n";
      objDef.CommandCreate += "  Position.LastChanged as PosLastChanged," + "\r\n";
      objDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged," + "\r\n";
      // Counts document links for this Beleg that point at a Dokument row with a non-null
      // DokumentNr and IstGeloescht = 0. Any count above zero gives HatDokument 1, and zero gives
      // 0. The DokumentNr IS NOT NULL test drops links that the LEFT JOIN left without a Dokument
      // row.
      objDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr" + "\r\n";
      objDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument," + "\r\n";
      // Every Position row reports Status 1. Only the Abschluss branch takes Status from a column.
      objDef.CommandCreate += "  cast(1 as bit) as Status" + "\r\n";
      // Beleg is inner-joined, so a Position without a matching Beleg does not appear. The other
      // tables are left-joined and only add nullable columns.
      objDef.CommandCreate += "  FROM Position " + "\r\n";
      objDef.CommandCreate += "        INNER JOIN Beleg " + "\r\n";
      objDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Lieferant " + "\r\n";
      objDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Kunde " + "\r\n";
      objDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN StaerkeStueck " + "\r\n";
      objDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Suchtmittel " + "\r\n";
      objDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Benutzer as Erfasser" + "\r\n";
      objDef.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Benutzer as Signator" + "\r\n";
      objDef.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr" + "\r\n";
      // UNION removes rows that are identical in every column across both branches.
      objDef.CommandCreate += "  UNION" + "\r\n";
      objDef.CommandCreate += "  SELECT " + "\r\n";
      // Negating the key makes Abschluss rows show non-positive JournalNr values. For example,
      // AbschlussNr 7 becomes JournalNr -7, while BelegNr still carries the unnegated 7.
      objDef.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr," + "\r\n";
      objDef.CommandCreate += "  Abschluss.JournalNummer as JournalNummer," + "\r\n";
      objDef.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr," + "\r\n";
      // Abschluss rows have no supplier or customer, so both keys are set to -1. SVNr, GPName and
      // KundenNummer are set to empty strings in the same way.
      objDef.CommandCreate += "  -1 AS LieferantNr," + "\r\n";
      objDef.CommandCreate += "  -1 AS KundeNr," + "\r\n";
      objDef.CommandCreate += "  AbschlussNummer AS BelegNummer," + "\r\n";
      objDef.CommandCreate += "  DatumStichtag AS Datum," + "\r\n";
      objDef.CommandCreate += "  Jahr AS Jahr," + "\r\n";
      // Maps Abschluss.Typ to a BelegArt code in the same column that Position rows fill from
      // Beleg. Typ 1 gives 401, Typ 2 gives 402, and any other value gives 0.
      objDef.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt," + "\r\n";
      objDef.CommandCreate += "  NULL AS RezeptNummer," + "\r\n";
      objDef.CommandCreate += "  NULL AS SGVignetteNummer," + "\r\n";
      objDef.CommandCreate += "  NULL AS ConfStatus," + "\r\n";
      objDef.CommandCreate += "  -1 AS BelegConfNr," + "\r\n";
      objDef.CommandCreate += "  '' AS SVNr," + "\r\n";
      objDef.CommandCreate += "  '' AS GPName," + "\r\n";
      objDef.CommandCreate += "  '' AS KundenNummer," + "\r\n";
      objDef.CommandCreate += "  " + "\r\n";
      // Produces the display text in the column that holds the product description for Position
      // rows. Typ 1 gives 'Inventur', Typ 2 'Jahresabschluss', and anything else 'Unbekannt'.
      objDef.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t" + "\r\n";
      objDef.CommandCreate += "  0 AS StueckZahlPkg," + "\r\n";
      objDef.CommandCreate += "  0 AS StaerkeNr," + "\r\n";
      objDef.CommandCreate += "  '' AS Staerke," + "\r\n";
      objDef.CommandCreate += "  cast(0 as bit) AS IstBestellbar," + "\r\n";
      objDef.CommandCreate += "  0 AS Menge," + "\r\n";
      objDef.CommandCreate += "  null AS AbgabeStueck," + "\r\n";
      objDef.CommandCreate += "  null AS StueckVoll," + "\r\n";
      objDef.CommandCreate += "  0 AS PositionNr," + "\r\n";
      // For Typ 1 the note is built from the journal number range, plus a CR LF and the stored
      // Bemerkung when that is not empty. For example, Von 10, Bis 25 and Bemerkung '' give
      // 'Journalnummern: 10 - 25'. Typ 2 passes the stored Bemerkung through, and any other Typ
      // gives ''.
      objDef.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))" + "\r\n";
      objDef.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))" + "\r\n";
      objDef.CommandCreate += "                when 2 then Abschluss.Bemerkung " + "\r\n";
      objDef.CommandCreate += "                else '' end AS Bemerkung," + "\r\n";
      objDef.CommandCreate += "  BemerkungAufgehoben," + "\r\n";
      objDef.CommandCreate += "  0 AS StaerkeStueckNr," + "\r\n";
      objDef.CommandCreate += "  NULL AS LagerstandSG3," + "\r\n";
      objDef.CommandCreate += "  NULL AS SuchtmittelNr," + "\r\n";
      objDef.CommandCreate += "  NULL AS Einheit, " + "\r\n";
      objDef.CommandCreate += "  NULL AS Bezeichnung, " + "\r\n";
      objDef.CommandCreate += "  NULL AS Typ," + "\r\n";
      objDef.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig," + "\r\n";
      // Uses the same Erfasser and Signator aliases as the Position branch, here joined on the
      // signature columns of Abschluss.
      objDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser," + "\r\n";
      objDef.CommandCreate += "  Signator.BenutzerName as Signator," + "\r\n";
      objDef.CommandCreate += "  0 AS Korrigiert," + "\r\n";
      objDef.CommandCreate += "  0 AS KorrigiertVon,\t" + "\r\n";
      // Abschluss rows have no change counters, so both LastChanged columns are 0.
      objDef.CommandCreate += "  0 AS PosLastChanged," + "\r\n";
      objDef.CommandCreate += "  0 AS BelegLastChanged," + "\r\n";
      // Same document test as above, but the links are matched by AbschlussNr instead of BelegNr.
      objDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr" + "\r\n";
      objDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument," + "\r\n";
      // The Abschluss branch converts its stored Status to bit, so that it lines up with the
      // constant bit 1 of the Position branch.
      objDef.CommandCreate += "  cast(Status as bit) AS Status" + "\r\n";
      objDef.CommandCreate += "  FROM Abschluss" + "\r\n";
      objDef.CommandCreate += "  LEFT JOIN Benutzer as Erfasser" + "\r\n";
      objDef.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Benutzer as Signator" + "\r\n";
      objDef.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr" + "\r\n";
      objDef.CommandCreate += "  --WHERE Status = 1" + "\r\n";
      objDef.CommandDrop = "";
      // Guarding on sys.views lets the drop run on a database where the view was never created.
      objDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')" + "\r\n";
      objDef.CommandDrop += "  DROP VIEW vwJournal" + "\r\n";
      lstViews.Add(objDef);

      // #1491 
      objDef = new DBDefinition();
      // A smaller journal view that has Position rows only. It has no Abschluss branch, no user
      // names, no BelegConf status and no document flag.
      objDef.Name = "vwJournalMinimal";
      objDef.CommandCreate = "";
      objDef.CommandCreate += "CREATE VIEW vwJournalMinimal AS" + "\r\n";
      objDef.CommandCreate += "SELECT " + "\r\n";
      objDef.CommandCreate += "  Position.JournalNummer as JournalNummer," + "\r\n";
      objDef.CommandCreate += "  Beleg.BelegNummer," + "\r\n";
      objDef.CommandCreate += "  Beleg.Datum," + "\r\n";
      objDef.CommandCreate += "  Beleg.Jahr," + "\r\n";
      objDef.CommandCreate += "  Beleg.BelegArt," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t" + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.StaerkeNr," + "\r\n";
      objDef.CommandCreate += "  StaerkeStueck.Staerke," + "\r\n";
      objDef.CommandCreate += "  Position.Menge," + "\r\n";
      objDef.CommandCreate += "  Position.AbgabeStueck," + "\r\n";
      objDef.CommandCreate += "  Position.PositionNr," + "\r\n";
      objDef.CommandCreate += "  Position.Bemerkung," + "\r\n";
      objDef.CommandCreate += "  Position.StaerkeStueckNr," + "\r\n";
      objDef.CommandCreate += "  Position.LagerstandSG3," + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.SuchtmittelNr," + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Einheit, " + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Bezeichnung, " + "\r\n";
      objDef.CommandCreate += "  Suchtmittel.Typ," + "\r\n";
      objDef.CommandCreate += "  Kunde.SVNr," + "\r\n";
      objDef.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName," + "\r\n";
      objDef.CommandCreate += "  Kunde.KundenNummer," + "\r\n";
      objDef.CommandCreate += "  Position.LastChanged as PosLastChanged," + "\r\n";
      objDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged" + "\r\n";
      // Uses the same joins as the Position branch of vwJournal: an inner join to Beleg and left
      // joins for everything else. The row set therefore matches that branch, minus any rows
      // removed by UNION there.
      objDef.CommandCreate += "  FROM Position " + "\r\n";
      objDef.CommandCreate += "        INNER JOIN Beleg " + "\r\n";
      objDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN StaerkeStueck " + "\r\n";
      objDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Suchtmittel " + "\r\n";
      objDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Lieferant " + "\r\n";
      objDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr" + "\r\n";
      objDef.CommandCreate += "        LEFT JOIN Kunde " + "\r\n";
      objDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr" + "\r\n";
      objDef.CommandDrop = "";
      objDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')" + "\r\n";
      objDef.CommandDrop += "  DROP VIEW vwJournalMinimal" + "\r\n";
      lstViews.Add(objDef);

      // #2159
      objDef = new DBDefinition();
      // Returns a single row holding the highest LastChanged value across seven master tables. A
      // change in any of them raises MX.
      objDef.Name = "vwSuchtmittelVersion";
      objDef.CommandCreate = "";
      objDef.CommandCreate += "CREATE VIEW vwSuchtmittelVersion" + "\r\n";
      objDef.CommandCreate += "AS" + "\r\n";
      // Each inner SELECT turns an empty table's NULL maximum into 0, and the outer Coalesce
      // covers the whole set. For example, StaerkeStueck 500, an empty Suchtmittel (0) and the
      // rest at 300 give MX 500. Because UNION removes duplicates, equal per-table maxima collapse
      // into one row, which does not change the maximum.
      objDef.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX" + "\r\n";
      objDef.CommandCreate += "  FROM" + "\r\n";
      objDef.CommandCreate += "  (" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant" + "\r\n";
      objDef.CommandCreate += "    UNION" + "\r\n";
      objDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde" + "\r\n";
      objDef.CommandCreate += "  ) x" + "\r\n";
      objDef.CommandDrop = "";
      objDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')" + "\r\n";
      objDef.CommandDrop += "  DROP VIEW vwSuchtmittelVersion" + "\r\n";
      lstViews.Add(objDef);

      objDef = new DBDefinition();
      // Lists Suchtmittel, StaerkeStueck and SubstanzUmrechnung rows with their LastChanged values
      // in one shape. Typ tells which table a row came from: 1, 2 or 3.
      objDef.Name = "vwSuchtmittelMitVersion";
      objDef.CommandCreate = "";
      objDef.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion" + "\r\n";
      objDef.CommandCreate += "AS" + "\r\n";
      // Suchtmittel rows have no parent, so RefNr is -1. The rows of the other two tables carry
      // the SuchtmittelNr they belong to in RefNr.
      objDef.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel " + "\r\n";
      objDef.CommandCreate += "  UNION " + "\r\n";
      objDef.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck " + "\r\n";
      objDef.CommandCreate += "  UNION " + "\r\n";
      objDef.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung" + "\r\n";
      objDef.CommandDrop = "";
      objDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')" + "\r\n";
      objDef.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion" + "\r\n";
      lstViews.Add(objDef);

      // #2976 Abschluss - Jahre zu den neu importierten Jahren in der Changesetinformation hinzufügen
      objDef = new DBDefinition();
      // Returns the distinct years that either have at least one position recorded in
      // ChangesetInformation or have an Abschluss.
      objDef.Name = "vwBuchungsjahresliste";
      objDef.CommandCreate = "";
      objDef.CommandCreate += "CREATE VIEW vwBuchungsjahresliste" + "\r\n";
      objDef.CommandCreate += "AS" + "\r\n";
      // Years whose PositionsCount is 0 or NULL are left out here, but they still appear if an
      // Abschluss exists for them. UNION lists a year found in both sources, such as 2020, only
      // once.
      objDef.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0" + "\r\n";
      objDef.CommandCreate += "  UNION" + "\r\n";
      objDef.CommandCreate += "  SELECT Jahr FROM Abschluss" + "\r\n";
      objDef.CommandDrop = "";
      objDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')" + "\r\n";
      objDef.CommandDrop += "  DROP VIEW vwBuchungsjahresliste" + "\r\n";
      lstViews.Add(objDef);
    }
  }
}
