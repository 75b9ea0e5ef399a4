/*
 * InitViews builds five SQL Server view definitions and appends each one to lstViews as a
 * DBDefinition holding a name, a CREATE VIEW script and a guarded DROP VIEW script. The scripts
 * are only put together as strings here; nothing in this method runs them. Two journal views join
 * Position rows to their Beleg and lookup tables. Two version views reduce the LastChanged columns
 * of several master tables to one number or a tagged row list. The last view merges booking years
 * from ChangesetInformation and Abschluss.
 */
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion016 : DBVersionBase, IDBVersionInit
  {

    /// <summary>
    /// Every block creates a fresh DBDefinition before filling it, so each list entry is its own
    /// object even though the dbd variable is reused. Entries are appended in the order the blocks
    /// appear.
    /// </summary>
    public void InitViews()
    {
      DBDefinition dbd = null;



      // vwJournal is a UNION of two SELECTs. The first gives one row per Position and the second
      // one row per Abschluss, padded with constants. UNION needs both branches to have the same
      // number of columns in the same order, so any column added to one branch must be added to
      // the other at the same position.
      dbd = new DBDefinition();
      dbd.Name = "vwJournal";
      dbd.CommandCreate = "";
      // Every fragment ends with CRLF, so words in neighbouring fragments never run together.
      dbd.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      dbd.CommandCreate += "SELECT \r\n";
      dbd.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      dbd.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbd.CommandCreate += "  Beleg.BelegNr,\r\n";
      dbd.CommandCreate += "  Beleg.LieferantNr,\r\n";
      dbd.CommandCreate += "  Beleg.KundeNr,\r\n";
      dbd.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbd.CommandCreate += "  Beleg.Datum,\r\n";
      dbd.CommandCreate += "  Beleg.Jahr,\r\n";
      dbd.CommandCreate += "  Beleg.BelegArt,\r\n";
      // If RezeptNummer is NULL, the column shows Auftragsnummer instead.
      dbd.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      dbd.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // When the LEFT JOIN finds no BelegConf row, ConfStatus reads -1 instead of NULL. Each
      // matching BelegConf row yields its own output row for the same position.
      dbd.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      dbd.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
      dbd.CommandCreate += "  Kunde.SVNr,\r\n";
      // The supplier name is preferred. The customer name is used when no Lieferant matched or its
      // Name is NULL.
      dbd.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
      dbd.CommandCreate += "  Kunde.KundenNummer,\r\n";
      dbd.CommandCreate += "  \r\n";
      dbd.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      dbd.CommandCreate += "  Position.Menge,\r\n";
      dbd.CommandCreate += "  Position.AbgabeStueck,\r\n";
      dbd.CommandCreate += "  Position.StueckVoll,\r\n";
      dbd.CommandCreate += "  Position.PositionNr,\r\n";
      dbd.CommandCreate += "  Position.Bemerkung,\r\n";
      // Position rows never carry BemerkungAufgehoben; only the Abschluss branch fills it.
      dbd.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      dbd.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      dbd.CommandCreate += "  Position.LagerstandSG3,\r\n";
      dbd.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      dbd.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Typ,\r\n";
      dbd.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      dbd.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbd.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      // Korrigiert and KorrigiertVon are unqualified, so SQL Server resolves them against all
      // joined tables. CREATE VIEW fails if another joined table has a column with the same name.
      dbd.CommandCreate += "  Korrigiert,\r\n";
      dbd.CommandCreate += "  KorrigiertVon,\t\r\n";
      dbd.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbd.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // The subquery counts the document assignments of this Beleg that have an existing,
      // undeleted Dokument. The LEFT JOIN gives a NULL DokumentNr for assignments without a
      // document, and the IS NOT NULL test drops those. Any count above zero becomes 1, otherwise
      // 0.
      dbd.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbd.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Position rows always report Status 1, as a bit to match the cast in the second branch.
      dbd.CommandCreate += "  cast(1 as bit) as Status\r\n";
      // The INNER JOIN drops positions whose BelegNr has no Beleg. All other joins are LEFT JOINs,
      // so a missing supplier, customer, strength or user only leaves those columns NULL.
      dbd.CommandCreate += "  FROM Position \r\n";
      dbd.CommandCreate += "        INNER JOIN Beleg \r\n";
      dbd.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      dbd.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Kunde \r\n";
      dbd.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      dbd.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      dbd.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      dbd.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      dbd.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
      dbd.CommandCreate += "  UNION\r\n";
      dbd.CommandCreate += "  SELECT \r\n";
      // AbschlussNr 7 appears as JournalNr -7, while BelegNr below carries the unnegated 7.
      dbd.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      dbd.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      dbd.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      // Fixed -1 values stand in for the partner keys, which an Abschluss does not have.
      dbd.CommandCreate += "  -1 AS LieferantNr,\r\n";
      dbd.CommandCreate += "  -1 AS KundeNr,\r\n";
      dbd.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      dbd.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      dbd.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Abschluss.Typ maps to a BelegArt, for example Typ 2 gives 402, and Typ 1 gives 401. Any
      // other Typ gives 0, and the same Typ also picks the text in GesamtBezeichnung.
      dbd.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      dbd.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      dbd.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      dbd.CommandCreate += "  NULL AS ConfStatus,\r\n";
      dbd.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      dbd.CommandCreate += "  '' AS SVNr,\r\n";
      dbd.CommandCreate += "  '' AS GPName,\r\n";
      dbd.CommandCreate += "  '' AS KundenNummer,\r\n";
      dbd.CommandCreate += "  \r\n";
      dbd.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      dbd.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      dbd.CommandCreate += "  0 AS StaerkeNr,\r\n";
      dbd.CommandCreate += "  '' AS Staerke,\r\n";
      dbd.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      dbd.CommandCreate += "  0 AS Menge,\r\n";
      dbd.CommandCreate += "  null AS AbgabeStueck,\r\n";
      dbd.CommandCreate += "  null AS StueckVoll,\r\n";
      dbd.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1, JournalNummerVon 10, JournalNummerBis 25 and Bemerkung 'x' give
      // 'Journalnummern: 10 - 25', a CR LF line break, then 'x'. An empty Bemerkung adds no line
      // break. Under SQL Server's default null handling, a NULL in any concatenated part makes the
      // whole Bemerkung NULL.
      dbd.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      dbd.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      dbd.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      dbd.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      dbd.CommandCreate += "  BemerkungAufgehoben,\r\n";
      dbd.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
      dbd.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
      dbd.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
      dbd.CommandCreate += "  NULL AS Einheit, \r\n";
      dbd.CommandCreate += "  NULL AS Bezeichnung, \r\n";
      dbd.CommandCreate += "  NULL AS Typ,\r\n";
      dbd.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      dbd.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbd.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      dbd.CommandCreate += "  0 AS Korrigiert,\r\n";
      dbd.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      // Abschluss rows have no change stamps, so both columns read 0.
      dbd.CommandCreate += "  0 AS PosLastChanged,\r\n";
      dbd.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Works the same as the position branch, but assignments are matched on AbschlussNr instead
      // of BelegNr.
      dbd.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbd.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Abschluss.Status is cast to bit, so any nonzero value becomes 1.
      dbd.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      dbd.CommandCreate += "  FROM Abschluss\r\n";
      dbd.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      dbd.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      dbd.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      // This WHERE is an SQL comment, so Abschluss rows of every Status are included. It must stay
      // the last fragment: anything appended on the same line would be commented out too.
      dbd.CommandCreate += "  --WHERE Status = 1\r\n";

      // The sys.views check lets the drop script run without error when the view does not exist.
      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwJournal\r\n";

      // The view is registered here; nothing is executed against the database at this point.
      lstViews.Add(dbd);



      // vwJournalMinimal repeats only the position branch with fewer columns. It has no Abschluss
      // rows, no BelegConf, signature or document columns, and no Status, so it yields only rows
      // backed by a Position and Beleg.
      dbd = new DBDefinition();
      dbd.Name = "vwJournalMinimal";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
      dbd.CommandCreate += "SELECT \r\n";
      dbd.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbd.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbd.CommandCreate += "  Beleg.Datum,\r\n";
      dbd.CommandCreate += "  Beleg.Jahr,\r\n";
      dbd.CommandCreate += "  Beleg.BelegArt,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      dbd.CommandCreate += "  Position.Menge,\r\n";
      dbd.CommandCreate += "  Position.AbgabeStueck,\r\n";
      dbd.CommandCreate += "  Position.PositionNr,\r\n";
      dbd.CommandCreate += "  Position.Bemerkung,\r\n";
      dbd.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      dbd.CommandCreate += "  Position.LagerstandSG3,\r\n";
      dbd.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      dbd.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Typ,\r\n";
      dbd.CommandCreate += "  Kunde.SVNr,\r\n";
      dbd.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
      dbd.CommandCreate += "  Kunde.KundenNummer,\r\n";
      dbd.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbd.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
      dbd.CommandCreate += "  FROM Position \r\n";
      dbd.CommandCreate += "        INNER JOIN Beleg \r\n";
      dbd.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      dbd.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      dbd.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      dbd.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Kunde \r\n";
      dbd.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";

      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";

      lstViews.Add(dbd);




      // vwSuchtmittelVersion returns one row with one column, MX, the largest LastChanged across
      // seven tables. Each inner SELECT yields its table's maximum, or 0 for an empty table. The
      // outer Max picks the largest and casts it to bigint. For example, StaerkeStueck at 500,
      // Kunde at 820 and all others empty give 0s for the rest and MX = 820. A change in any of
      // these tables that raises LastChanged therefore raises MX.
      dbd = new DBDefinition();
      dbd.Name = "vwSuchtmittelVersion";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      dbd.CommandCreate += "AS\r\n";
      dbd.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      dbd.CommandCreate += "  FROM\r\n";
      dbd.CommandCreate += "  (\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      // UNION removes equal maxima from different tables, which does not change the outer Max.
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      dbd.CommandCreate += "    UNION\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      dbd.CommandCreate += "  ) x\r\n";

      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";

      lstViews.Add(dbd);


      // vwSuchtmittelMitVersion lists rows from three tables, tagged by Typ: 1 for Suchtmittel
      // (with RefNr -1), 2 for StaerkeStueck and 3 for SubstanzUmrechnung. Types 2 and 3 carry
      // their parent SuchtmittelNr as RefNr. Ids from different tables can be equal, so a row is
      // told apart by Typ together with Id.
      dbd = new DBDefinition();
      dbd.Name = "vwSuchtmittelMitVersion";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      dbd.CommandCreate += "AS\r\n";
      dbd.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      dbd.CommandCreate += "  UNION \r\n";
      dbd.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      dbd.CommandCreate += "  UNION \r\n";
      dbd.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";

      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";

      lstViews.Add(dbd);

      // vwBuchungsjahresliste gives each year that has either a ChangesetInformation entry with
      // PositionsCount above 0 or any Abschluss. UNION removes duplicates, so a year found in both
      // tables appears once.
      dbd = new DBDefinition();
      dbd.Name = "vwBuchungsjahresliste";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      dbd.CommandCreate += "AS\r\n";
      dbd.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      dbd.CommandCreate += "  UNION\r\n";
      dbd.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";

      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";

      lstViews.Add(dbd);
    }
  }
}
