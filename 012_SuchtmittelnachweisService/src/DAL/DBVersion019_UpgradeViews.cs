/*
 * Builds the SQL that moves the database to version 19 as DBDefinition objects: InitUpgrade queues
 * one statement that writes the version number, and InitViews queues create and drop scripts for
 * five views. Each definition gets a Name and a CommandCreate text assembled piece by piece with
 * CRLF line breaks, and each view definition also gets a CommandDrop. The definition is then
 * appended to lstUpgrade or lstViews, and nothing is executed here. The views cover journal
 * positions merged with closings, a change marker over the master-data tables, the master-data
 * rows with their LastChanged values, and the years that hold bookings.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion019 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Queues the single upgrade step for version 19 on lstUpgrade, with only CommandCreate set
        /// and no drop script.
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition d = null;

             d = new DBDefinition();
            d.Name = "DBVersion";
            d.CommandCreate = "";
            // The UPDATE has no WHERE clause, so every row in DBVersion gets Versionsnummer 19.
            d.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 19\r\n";
            lstUpgrade.Add(d);

    }

        /// <summary>
        /// Queues five view definitions on lstViews in a fixed order, each pairing a CREATE VIEW
        /// script with a guarded DROP VIEW script under the view's own name.
        /// </summary>
        public void InitViews()
        {
            DBDefinition d = null;

            d = new DBDefinition();
            d.Name = "vwJournal";
            d.CommandCreate = "";
            // SQL Server requires CREATE VIEW to be the first statement in its batch, so each
            // CommandCreate holds just this one statement.
            d.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            d.CommandCreate += "SELECT \r\n";
            // In the Position branch, JournalNr and PositionNr both come from Position.PositionNr.
            d.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            d.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            d.CommandCreate += "  Beleg.BelegNr,\r\n";
            d.CommandCreate += "  Beleg.LieferantNr,\r\n";
            d.CommandCreate += "  Beleg.KundeNr,\r\n";
            d.CommandCreate += "  Beleg.BelegNummer,\r\n";
            d.CommandCreate += "  Beleg.Datum,\r\n";
            d.CommandCreate += "  Beleg.Jahr,\r\n";
            d.CommandCreate += "  Beleg.BelegArt,\r\n";
            // Uses the prescription number when present and falls back to the order number, so a
            // Beleg with only an Auftragsnummer still fills RezeptNummer.
            d.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            d.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // A Beleg without a BelegConf row gets -1 here instead of NULL, while the Abschluss
            // branch below yields NULL.
            d.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            d.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
            d.CommandCreate += "  Kunde.SVNr,\r\n";
            // Takes the supplier name when the Beleg has a matching Lieferant row, otherwise the
            // customer name, so one column serves both directions of a booking.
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
            // Placeholder that keeps this branch's column list aligned with the Abschluss branch,
            // where BemerkungAufgehoben is a real column.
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
            d.CommandCreate += "  Korrigiert,\r\n";
            d.CommandCreate += "  KorrigiertVon,\t\r\n";
            d.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            d.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when at least one assignment for this Beleg has a linked Dokument
            // with IstGeloescht = 0. The DokumentNr IS NOT NULL test drops assignments that found
            // no Dokument through the LEFT JOIN.
            d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Every position row reports Status 1, so only closings can show another value.
            d.CommandCreate += "  cast(1 as bit) as Status\r\n";
            d.CommandCreate += "  FROM Position \r\n";
            // The inner join drops positions whose BelegNr has no Beleg, while all later joins are
            // LEFT joins and leave unmatched columns NULL.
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
            // The join to BelegConf is on BelegNr alone, so more than one BelegConf row for a
            // Beleg yields one output row per match.
            d.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
            // Both branches must list the same number of columns in the same order, and the first
            // branch's aliases name the view's columns. A new column needs a matching entry in the
            // Abschluss branch as well.
            d.CommandCreate += "  UNION\r\n";
            d.CommandCreate += "  SELECT \r\n";
            // Closing rows use the negated AbschlussNr as JournalNr: AbschlussNr 7 gives JournalNr
            // -7. BelegNr on the next line carries the positive value.
            d.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            d.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            d.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            d.CommandCreate += "  -1 AS LieferantNr,\r\n";
            d.CommandCreate += "  -1 AS KundeNr,\r\n";
            d.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            d.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            d.CommandCreate += "  Jahr AS Jahr,\r\n";
            d.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            d.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            d.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            d.CommandCreate += "  NULL AS ConfStatus,\r\n";
            d.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            d.CommandCreate += "  '' AS SVNr,\r\n";
            d.CommandCreate += "  '' AS GPName,\r\n";
            d.CommandCreate += "  '' AS KundenNummer,\r\n";
            d.CommandCreate += "  \r\n";
            d.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
            d.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
            d.CommandCreate += "  0 AS StaerkeNr,\r\n";
            d.CommandCreate += "  '' AS Staerke,\r\n";
            d.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
            d.CommandCreate += "  0 AS Menge,\r\n";
            d.CommandCreate += "  null AS AbgabeStueck,\r\n";
            d.CommandCreate += "  null AS StueckVoll,\r\n";
            d.CommandCreate += "  0 AS PositionNr,\r\n";
            // For Typ 1, the text lists the covered journal range. With JournalNummerVon 10,
            // JournalNummerBis 25 and an empty Bemerkung it reads "Journalnummern: 10 - 25". A
            // non-empty Bemerkung follows after a CR LF. Typ 2 shows the Bemerkung alone, and
            // other types show an empty string.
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
            // Closing rows carry 0 for both LastChanged columns, so they never rank as newer than
            // any position row by these columns.
            d.CommandCreate += "  0 AS PosLastChanged,\r\n";
            d.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            // Same document test as in the Position branch, but matched on AbschlussNr instead of
            // BelegNr.
            d.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Casting to bit turns any nonzero Status into 1 and keeps 0 as 0.
            d.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            d.CommandCreate += "  FROM Abschluss\r\n";
            d.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            d.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            d.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            d.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // With this filter commented out, closings of every Status appear in the view, and
            // callers tell them apart by the Status column.
            d.CommandCreate += "  --WHERE Status = 1\r\n";
            d.CommandDrop = "";
            // The IF EXISTS guard against sys.views lets the drop script run whether or not the
            // view is present.
            d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            d.CommandDrop += "  DROP VIEW vwJournal\r\n";
            lstViews.Add(d);

            d = new DBDefinition();
            d.Name = "vwJournalMinimal";
            d.CommandCreate = "";
            // A narrower journal over positions only: no closings, user names, BelegConf status or
            // document flag. Like vwJournal, it keeps a position only when its Beleg exists.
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
            // Yields one row with a single value MX, the highest LastChanged across seven
            // master-data tables. If StaerkeStueck peaks at 120, Kunde at 305 and the rest at 0,
            // MX is 305, so raising LastChanged in any of these tables raises MX.
            d.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            d.CommandCreate += "  FROM\r\n";
            d.CommandCreate += "  (\r\n";
            // Max over an empty table is NULL. The Coalesce turns it into 0 so an empty table does
            // not leave a NULL in the union.
            d.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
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
            // Typ marks the source table: 1 for Suchtmittel, 2 for StaerkeStueck and 3 for
            // SubstanzUmrechnung. Ids from different tables can coincide, so a row is identified
            // by Typ together with Id. RefNr points to the owning Suchtmittel, and top-level
            // Suchtmittel rows have -1.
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
            // A year counts only when its ChangesetInformation row has at least one position.
            d.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
            d.CommandCreate += "  UNION\r\n";
            // Every year with a closing is included even without positions. UNION lists a year
            // found in both sources only once.
            d.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
            d.CommandDrop = "";
            d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
            d.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
            lstViews.Add(d);

        }
    }
}
