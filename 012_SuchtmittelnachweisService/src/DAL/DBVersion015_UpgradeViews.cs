/*
 * Builds the SQL scripts for database version 15 without running any of them. InitUpgrade queues
 * the statement that stamps the version number into lstUpgrade. InitViews queues a create/drop
 * pair into lstViews for each of five views: a journal that merges postings with closings, a
 * slimmer posting-only journal, a change marker over master data, a typed list of drug records,
 * and the list of years that have bookings. Each entry is a DBDefinition holding a Name, a
 * CommandCreate script and, for views, a CommandDrop script. Entries enter the lists in the order
 * of the Add calls.
 */
using BLL;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion015 : DBVersionBase, IDBVersionInit
  {

    /// <summary>
    /// Queues one definition only, and sets no CommandDrop on it.
    /// </summary>
    public void InitUpgrade()
    {
      DBDefinition dbd = null;

      dbd = new DBDefinition();
      dbd.Name = "DBVersion";
      dbd.CommandCreate = "";
      // The UPDATE has no WHERE clause, so it writes 15 into Versionsnummer on every row of
      // DBVersion.
      dbd.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 15\r\n";
      lstUpgrade.Add(dbd);


    }

    /// <summary>
    /// Adds five view definitions in this order: vwJournal, vwJournalMinimal, vwSuchtmittelVersion,
    /// vwSuchtmittelMitVersion, vwBuchungsjahresliste. Each CommandCreate starts with CREATE VIEW
    /// and holds nothing else, because T-SQL requires CREATE VIEW to be the only statement in its
    /// batch.
    /// </summary>
    public void InitViews()
    {
      DBDefinition dbd = null;


      // A fresh DBDefinition is made for each view because the lists hold references. Changing the
      // previous object instead would also change the entry already added.
      dbd = new DBDefinition();
      // vwJournal is a UNION of two SELECTs, one for postings and one for closings (Abschluss).
      // Both must list the same number of columns in the same order with compatible types, so a
      // column added to one branch needs a matching column at the same position in the other.
      dbd.Name = "vwJournal";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      dbd.CommandCreate += "SELECT \r\n";
      // Posting rows take JournalNr from PositionNr. Closing rows take the negated AbschlussNr, so
      // AbschlussNr 7 becomes JournalNr -7 and stays apart from positive posting numbers.
      dbd.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      dbd.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbd.CommandCreate += "  Beleg.BelegNr,\r\n";
      dbd.CommandCreate += "  Beleg.LieferantNr,\r\n";
      dbd.CommandCreate += "  Beleg.KundeNr,\r\n";
      dbd.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbd.CommandCreate += "  Beleg.Datum,\r\n";
      dbd.CommandCreate += "  Beleg.Jahr,\r\n";
      dbd.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Takes the prescription number if present and otherwise falls back to Auftragsnummer.
      dbd.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      dbd.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // When the LEFT JOIN finds no BelegConf row, ConfStatus is -1. The closing branch yields
      // NULL instead.
      dbd.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      dbd.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
      dbd.CommandCreate += "  Kunde.SVNr,\r\n";
      // Uses the supplier's name first and the customer's name second. The result is NULL when the
      // document has neither.
      dbd.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
      dbd.CommandCreate += "  Kunde.KundenNummer,\r\n";
      dbd.CommandCreate += "  \r\n";
      dbd.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      dbd.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      dbd.CommandCreate += "  Position.Menge,\r\n";
      dbd.CommandCreate += "  Position.AbgabeStueck,\r\n";
      dbd.CommandCreate += "  Position.StueckVoll,\r\n";
      dbd.CommandCreate += "  Position.PositionNr,\r\n";
      dbd.CommandCreate += "  Position.Bemerkung,\r\n";
      // Postings carry no BemerkungAufgehoben. The column exists here only so it lines up with the
      // value the closing branch reads from Abschluss.
      dbd.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      dbd.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      dbd.CommandCreate += "  Position.LagerstandSG3,\r\n";
      dbd.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      dbd.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      dbd.CommandCreate += "  Suchtmittel.Typ,\r\n";
      dbd.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbd.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      // Korrigiert and KorrigiertVon are not qualified, so SQL Server resolves them by name across
      // all joined tables. If another joined table gains a column of the same name, creating the
      // view fails as ambiguous.
      dbd.CommandCreate += "  Korrigiert,\r\n";
      dbd.CommandCreate += "  KorrigiertVon,\t\r\n";
      dbd.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbd.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // Counts the document links of this Beleg whose Dokument row exists (DokumentNr IS NOT NULL)
      // and has IstGeloescht = 0. Example: two links, one of them deleted, gives a count of 1, so
      // HatDokument is 1.
      dbd.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbd.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Posting rows always report Status 1 as a bit. Closing rows pass through their own Status.
      dbd.CommandCreate += "  cast(1 as bit) as Status\r\n";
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
      // This join is not reduced to one row per Beleg, so a Beleg with several BelegConf rows
      // yields each of its positions once per BelegConf row.
      dbd.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
      // Plain UNION removes rows that are identical across both branches, which costs a distinct
      // step over the whole result.
      dbd.CommandCreate += "  UNION\r\n";
      dbd.CommandCreate += "  SELECT \r\n";
      dbd.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      dbd.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      dbd.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      dbd.CommandCreate += "  -1 AS LieferantNr,\r\n";
      dbd.CommandCreate += "  -1 AS KundeNr,\r\n";
      dbd.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      dbd.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      dbd.CommandCreate += "  Jahr AS Jahr,\r\n";
      // The CASE reads the Abschluss type from the source table, not the output column Typ, which
      // this branch sets to NULL. Type 1 maps to BelegArt 401, type 2 to 402, and anything else to
      // 0.
      dbd.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      dbd.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      dbd.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      dbd.CommandCreate += "  NULL AS ConfStatus,\r\n";
      dbd.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      dbd.CommandCreate += "  '' AS SVNr,\r\n";
      dbd.CommandCreate += "  '' AS GPName,\r\n";
      dbd.CommandCreate += "  '' AS KundenNummer,\r\n";
      dbd.CommandCreate += "  \r\n";
      // Closing rows use a fixed label in place of a product name, chosen by the same type code.
      dbd.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      dbd.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      dbd.CommandCreate += "  0 AS StaerkeNr,\r\n";
      dbd.CommandCreate += "  '' AS Staerke,\r\n";
      dbd.CommandCreate += "  0 AS Menge,\r\n";
      dbd.CommandCreate += "  null AS AbgabeStueck,\r\n";
      dbd.CommandCreate += "  null AS StueckVoll,\r\n";
      dbd.CommandCreate += "  0 AS PositionNr,\r\n";
      // For type 1 the text is "Journalnummern: Von - Bis", followed by CR LF and the remark when
      // the remark is not empty. Example: Von 10, Bis 25 and an empty remark give 'Journalnummern:
      // 10 - 25'. Under default null concatenation, a NULL remark or a NULL bound makes the whole
      // text NULL.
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
      dbd.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbd.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      dbd.CommandCreate += "  0 AS Korrigiert,\r\n";
      dbd.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      // Closing rows have no change stamps and report 0 for both.
      dbd.CommandCreate += "  0 AS PosLastChanged,\r\n";
      dbd.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Same document test as the posting branch, but matched on AbschlussNr instead of BelegNr.
      dbd.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbd.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // The view keeps closing rows of every Status and exposes Status as a bit, so callers filter
      // on it themselves. The trailing line is only an SQL comment.
      dbd.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      dbd.CommandCreate += "  FROM Abschluss\r\n";
      dbd.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      dbd.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbd.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      dbd.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      dbd.CommandCreate += "  --WHERE Status = 1\r\n";
      dbd.CommandDrop = "";
      // The drop checks sys.views first, so it does nothing when the view does not exist.
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(dbd);

      dbd = new DBDefinition();
      // Posting-only journal with fewer columns. It has no user, confirmation or document columns
      // and contains no closing rows.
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

      dbd = new DBDefinition();
      dbd.Name = "vwSuchtmittelVersion";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      dbd.CommandCreate += "AS\r\n";
      // Returns a single row whose MX is the largest LastChanged across seven master-data tables.
      // The inner Coalesce makes an empty table contribute 0, and the outer one covers the
      // remaining NULL case. Example: maxima of 5, 9 and 0 give MX 9. UNION dropping equal maxima
      // does not change the result.
      dbd.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      dbd.CommandCreate += "  FROM\r\n";
      dbd.CommandCreate += "  (\r\n";
      dbd.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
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

      dbd = new DBDefinition();
      dbd.Name = "vwSuchtmittelMitVersion";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      dbd.CommandCreate += "AS\r\n";
      // Lists drug records from three tables with a type tag: 1 for Suchtmittel (RefNr -1), 2 for
      // StaerkeStueck and 3 for SubstanzUmrechnung, the last two pointing to their parent
      // SuchtmittelNr. The tag keeps equal Ids from different tables apart, so UNION does not
      // merge them.
      dbd.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      dbd.CommandCreate += "  UNION \r\n";
      dbd.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      dbd.CommandCreate += "  UNION \r\n";
      dbd.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      dbd.CommandDrop = "";
      dbd.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      dbd.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(dbd);

      dbd = new DBDefinition();
      dbd.Name = "vwBuchungsjahresliste";
      dbd.CommandCreate = "";
      dbd.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      dbd.CommandCreate += "AS\r\n";
      // Lists each year that has changesets with positions or has a closing. UNION lists a year
      // only once, so 2023 found in both tables appears a single time.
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
