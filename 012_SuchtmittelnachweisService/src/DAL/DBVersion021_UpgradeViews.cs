/*
 * Defines the schema changes for database version 21 as DBDefinition objects holding SQL text.
 * InitUpgrade adds one statement to lstUpgrade that raises the stored version number to 21.
 * InitViews adds five view definitions to lstViews: journal views that merge booking positions
 * with closing records, a view that yields a single change marker over several master-data tables,
 * a typed list of substance records with their LastChanged values, and a list of booking years.
 * Every view carries a CREATE statement plus a DROP statement that is skipped when the view does
 * not exist.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion021 : DBVersionBase, IDBVersionInit
  {
    #region IDBVersionInit Member

    /// <summary>
    /// Only fills lstUpgrade and sets no CommandDrop on its definition, so nothing here can undo
    /// the version update.
    /// </summary>
    public void InitUpgrade()
    {

      DBDefinition dbDefinition = null;

      #region DBVersion

      // A fresh DBDefinition is needed for each entry because the list keeps the object reference;
      // reusing one instance would make every list entry show the last SQL written into it.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "DBVersion";
      dbDefinition.CommandCreate = "";

      // The UPDATE has no WHERE clause, so every row in DBVersion gets Versionsnummer 21.
      dbDefinition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 21\r\n";

      lstUpgrade.Add(dbDefinition);
      #endregion

    }

    /// <summary>
    /// Each region builds one view definition and appends it to lstViews, so the list holds the
    /// views in the order vwJournal, vwJournalMinimal, vwSuchtmittelVersion,
    /// vwSuchtmittelMitVersion, vwBuchungsjahresliste. No view here reads another of these views.
    /// </summary>
    public void InitViews()
    {

      DBDefinition dbDefinition = null;

      #region vwJournal
      // vwJournal is the UNION of two SELECTs: booking positions joined to their Beleg, and
      // Abschluss rows shaped into the same columns. UNION takes column names from the first
      // SELECT and matches columns by position, so any column added to one branch must be added to
      // the other at the same place.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "vwJournal";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      dbDefinition.CommandCreate += "SELECT \r\n";
      dbDefinition.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      dbDefinition.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbDefinition.CommandCreate += "  Beleg.BelegNr,\r\n";
      dbDefinition.CommandCreate += "  Beleg.LieferantNr,\r\n";
      dbDefinition.CommandCreate += "  Beleg.KundeNr,\r\n";
      dbDefinition.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbDefinition.CommandCreate += "  Beleg.Datum,\r\n";
      dbDefinition.CommandCreate += "  Beleg.Jahr,\r\n";
      dbDefinition.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Rows with no RezeptNummer fall back to the Auftragsnummer, so this column holds whichever
      // of the two is set.
      dbDefinition.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      dbDefinition.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // Documents without a BelegConf row get -1 here, so a missing confirmation record can be
      // told apart from a real status value.
      dbDefinition.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      dbDefinition.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
      dbDefinition.CommandCreate += "  Kunde.SVNr,\r\n";
      // Takes the supplier name when Beleg.LieferantNr finds a Lieferant, otherwise the customer
      // name.
      dbDefinition.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
      dbDefinition.CommandCreate += "  Kunde.KundenNummer,\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      dbDefinition.CommandCreate += "  Position.Menge,\r\n";
      dbDefinition.CommandCreate += "  Position.AbgabeStueck,\r\n";
      dbDefinition.CommandCreate += "  Position.StueckVoll,\r\n";
      dbDefinition.CommandCreate += "  Position.PositionNr,\r\n";
      dbDefinition.CommandCreate += "  Position.Bemerkung,\r\n";
      // Position rows have no such value; the NULL only keeps the column count and order equal to
      // the Abschluss branch, which returns a real BemerkungAufgehoben.
      dbDefinition.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
      dbDefinition.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      dbDefinition.CommandCreate += "  Position.LagerstandSG3,\r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Typ,\r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
      dbDefinition.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbDefinition.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      dbDefinition.CommandCreate += "  Korrigiert,\r\n";
      dbDefinition.CommandCreate += "  KorrigiertVon,\t\r\n";
      dbDefinition.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbDefinition.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
      // HatDokument is 1 when at least one linked Dokument has a non-NULL DokumentNr and
      // IstGeloescht = 0, otherwise 0. The DokumentNr IS NOT NULL test drops the assignment rows
      // whose LEFT JOIN found no Dokument, so empty assignments do not count. For example, two
      // assignments, one with a deleted document and one with none, give a count of 0 and
      // HatDokument 0.
      dbDefinition.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Every position row reports Status 1; only the Abschluss branch below carries a stored
      // status.
      dbDefinition.CommandCreate += "  cast(1 as bit) as Status\r\n";
      dbDefinition.CommandCreate += "  FROM Position \r\n";
      dbDefinition.CommandCreate += "        INNER JOIN Beleg \r\n";
      dbDefinition.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      dbDefinition.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Kunde \r\n";
      dbDefinition.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      dbDefinition.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      dbDefinition.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
      dbDefinition.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      dbDefinition.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
      // BelegConf is LEFT joined, so Belege without a confirmation row still appear, with NULL
      // BelegConfNr and the -1 ConfStatus from above.
      dbDefinition.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
      dbDefinition.CommandCreate += "  UNION\r\n";
      dbDefinition.CommandCreate += "  SELECT \r\n";
      // Negating the number sets closing rows apart from position rows: AbschlussNr 7 becomes
      // JournalNr -7, which cannot equal a PositionNr of zero or more.
      dbDefinition.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      dbDefinition.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      // BelegNr here holds the AbschlussNr, so a BelegNr value alone can match both a Beleg and an
      // Abschluss; JournalNr and BelegArt show which kind a row is.
      dbDefinition.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      // Closing rows have no business partner, so the partner keys are -1 and the partner text
      // columns below are empty strings.
      dbDefinition.CommandCreate += "  -1 AS LieferantNr,\r\n";
      dbDefinition.CommandCreate += "  -1 AS KundeNr,\r\n";
      dbDefinition.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      dbDefinition.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      dbDefinition.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Maps the closing type to a BelegArt value: Typ 1 gives 401, Typ 2 gives 402, and any other
      // Typ gives 0. The GesamtBezeichnung column below uses the same three cases for its text.
      dbDefinition.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
      dbDefinition.CommandCreate += "  NULL AS RezeptNummer,\r\n";
      dbDefinition.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
      // Unlike the position branch, which turns a missing ConfStatus into -1, closing rows return
      // NULL here.
      dbDefinition.CommandCreate += "  NULL AS ConfStatus,\r\n";
      dbDefinition.CommandCreate += "  -1 AS BelegConfNr,\r\n";
      dbDefinition.CommandCreate += "  '' AS SVNr,\r\n";
      dbDefinition.CommandCreate += "  '' AS GPName,\r\n";
      dbDefinition.CommandCreate += "  '' AS KundenNummer,\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
      dbDefinition.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
      dbDefinition.CommandCreate += "  0 AS StaerkeNr,\r\n";
      dbDefinition.CommandCreate += "  '' AS Staerke,\r\n";
      dbDefinition.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
      dbDefinition.CommandCreate += "  0 AS Menge,\r\n";
      dbDefinition.CommandCreate += "  null AS AbgabeStueck,\r\n";
      dbDefinition.CommandCreate += "  null AS StueckVoll,\r\n";
      dbDefinition.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1 the text lists the covered journal number range, for example JournalNummerVon 12
      // and JournalNummerBis 40 give "Journalnummern: 12 - 40". A non-empty Bemerkung follows on a
      // new line after CR LF, and an empty Bemerkung adds nothing. Typ 2 shows the Bemerkung
      // alone, and other types show an empty string.
      dbDefinition.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      dbDefinition.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      dbDefinition.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      dbDefinition.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      dbDefinition.CommandCreate += "  BemerkungAufgehoben,\r\n";
      dbDefinition.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
      dbDefinition.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
      dbDefinition.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
      dbDefinition.CommandCreate += "  NULL AS Einheit, \r\n";
      dbDefinition.CommandCreate += "  NULL AS Bezeichnung, \r\n";
      dbDefinition.CommandCreate += "  NULL AS Typ,\r\n";
      dbDefinition.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
      dbDefinition.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
      dbDefinition.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
      dbDefinition.CommandCreate += "  0 AS Korrigiert,\r\n";
      dbDefinition.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
      // Closing rows carry no change markers, so both LastChanged columns are 0 rather than NULL.
      dbDefinition.CommandCreate += "  0 AS PosLastChanged,\r\n";
      dbDefinition.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      // Same document test as in the position branch, but it matches assignments by AbschlussNr
      // instead of BelegNr.
      dbDefinition.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Any nonzero stored Status becomes 1 when cast to bit, and 0 stays 0.
      dbDefinition.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      dbDefinition.CommandCreate += "  FROM Abschluss\r\n";
      dbDefinition.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      dbDefinition.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      dbDefinition.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      // The filter is an SQL comment, so closing rows of every Status appear in the view.
      dbDefinition.CommandCreate += "  --WHERE Status = 1\r\n";
      // IF EXISTS lets the drop run when the view is missing without raising an error.
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      dbDefinition.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(dbDefinition);
      #endregion

      #region vwJournalMinimal
      // Holds only the position rows of vwJournal with fewer columns. There are no closing rows,
      // user names, confirmation status or document flag, and no JournalNr alias, so PositionNr
      // stays under its own name.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "vwJournalMinimal";
      dbDefinition.CommandCreate = "";

      dbDefinition.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
      dbDefinition.CommandCreate += "SELECT \r\n";
      dbDefinition.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      dbDefinition.CommandCreate += "  Beleg.BelegNummer,\r\n";
      dbDefinition.CommandCreate += "  Beleg.Datum,\r\n";
      dbDefinition.CommandCreate += "  Beleg.Jahr,\r\n";
      dbDefinition.CommandCreate += "  Beleg.BelegArt,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      dbDefinition.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      dbDefinition.CommandCreate += "  Position.Menge,\r\n";
      dbDefinition.CommandCreate += "  Position.AbgabeStueck,\r\n";
      dbDefinition.CommandCreate += "  Position.PositionNr,\r\n";
      dbDefinition.CommandCreate += "  Position.Bemerkung,\r\n";
      dbDefinition.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
      dbDefinition.CommandCreate += "  Position.LagerstandSG3,\r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Einheit, \r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
      dbDefinition.CommandCreate += "  Suchtmittel.Typ,\r\n";
      dbDefinition.CommandCreate += "  Kunde.SVNr,\r\n";
      dbDefinition.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
      dbDefinition.CommandCreate += "  Kunde.KundenNummer,\r\n";
      dbDefinition.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
      dbDefinition.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
      // Beleg is INNER joined, so positions without a matching Beleg are left out. The other joins
      // are LEFT, so a missing StaerkeStueck, Suchtmittel or partner only yields NULL columns.
      dbDefinition.CommandCreate += "  FROM Position \r\n";
      dbDefinition.CommandCreate += "        INNER JOIN Beleg \r\n";
      dbDefinition.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
      dbDefinition.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
      dbDefinition.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Lieferant \r\n";
      dbDefinition.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
      dbDefinition.CommandCreate += "        LEFT JOIN Kunde \r\n";
      dbDefinition.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
      dbDefinition.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
      lstViews.Add(dbDefinition);
      #endregion

      #region vwSuchtmittelVersion
      // Returns one row with a single column MX: the highest LastChanged over seven master-data
      // tables. A table with no rows adds 0 through Coalesce, so empty tables never turn the
      // result NULL. For example, Suchtmittel at 120, Kunde at 300 and the other tables empty give
      // 0, 120 and 300 in the union, and MX is 300.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "vwSuchtmittelVersion";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      // UNION removes duplicate maxima, which does not change the overall maximum. The outer
      // Coalesce keeps the result at 0 if the maximum is NULL.
      dbDefinition.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      dbDefinition.CommandCreate += "  FROM\r\n";
      dbDefinition.CommandCreate += "  (\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
      dbDefinition.CommandCreate += "    UNION\r\n";
      dbDefinition.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
      dbDefinition.CommandCreate += "  ) x\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
      dbDefinition.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
      lstViews.Add(dbDefinition);
      #endregion

      #region vwSuchtmittelMitVersion
      // Lists Suchtmittel, StaerkeStueck and SubstanzUmrechnung rows together with their
      // LastChanged. Typ 1, 2 or 3 names the source table. RefNr gives the parent SuchtmittelNr,
      // or -1 for Suchtmittel rows themselves. Because Typ differs per table, UNION can only merge
      // rows that are identical within one table.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "vwSuchtmittelMitVersion";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      dbDefinition.CommandCreate += "  UNION \r\n";
      dbDefinition.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      dbDefinition.CommandCreate += "  UNION \r\n";
      dbDefinition.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      dbDefinition.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(dbDefinition);
      #endregion

      #region vwBuchungsjahresliste
      // Gives each booking year once: years from ChangesetInformation entries with at least one
      // position, plus every year that has an Abschluss. UNION removes duplicates, so a year found
      // in both sources, such as a year with positions and a closing, appears as a single row.
      dbDefinition = new DBDefinition();
      dbDefinition.Name = "vwBuchungsjahresliste";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      dbDefinition.CommandCreate += "  UNION\r\n";
      dbDefinition.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      dbDefinition.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(dbDefinition);
      #endregion

    }

    #endregion
  }
}
