/*
 * Builds, as SQL Server script text, the schema steps for database version 31 without running any
 * of them. InitUpgrade queues nine CREATE INDEX statements into lstUpgrade and one version-number
 * update into lstPostUpgrade. InitViews queues seven view definitions into lstViews, each pairing
 * a CREATE VIEW script with a DROP VIEW script guarded by a sys.views lookup. Each step is a fresh
 * DBDefinition whose strings are built line by line with \r\n separators and appended in source
 * order. vwJournal joins vwBelegConf, so vwBelegConf must exist when vwJournal's CREATE runs, and
 * its entry is added first.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion031 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstUpgrade with index steps and lstPostUpgrade with the version stamp. The stamp
        /// goes into a separate list from the indexes, which keeps it apart from the schema changes
        /// it records.
        /// </summary>
        public void InitUpgrade()
        {
            // One variable is reused for every step. Each step gets a new DBDefinition before it
            // is filled, so entries already added to a list are never changed afterwards.
            DBDefinition table = null;

            table = new DBDefinition();
            // Index steps set only CommandIndex. Name, CommandCreate and CommandDrop are never
            // assigned for them here.
            table.CommandIndex = "";
            // The first seven indexes all lead with Beleg.BelegNr and add a second column. Queries
            // that filter on BelegNr can then read that column from the index.
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_AnbruchZu ON Beleg(BelegNr, AnbruchZu)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Korrigiert ON Beleg(BelegNr, Korrigiert)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KorrigiertVon ON Beleg(BelegNr, KorrigiertVon)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_LieferantNr ON Beleg(BelegNr, LieferantNr)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Signator ON Beleg(BelegNr, Sig_Signator)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Erfasser ON Beleg(BelegNr, Sig_Erfasser)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            table.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KundeNr ON Beleg(BelegNr, KundeNr)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            // Unlike the Beleg indexes, this one leads with Buchungsdatum, with BelegNr second, so
            // it serves range filters on the booking date.
            table.CommandIndex += "CREATE INDEX indBelegConf_Buchungsdatum ON BelegConf(Buchungsdatum, BelegNr)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            table.CommandIndex = "";
            // vwJournal's HatDokument subquery filters DokumentZuordnung by BelegNr for every
            // position row, which is the lookup this index covers.
            table.CommandIndex += "CREATE INDEX indDokumentzuordnung_BelegNr ON DokumentZuordnung (BelegNr)\r\n";
            lstUpgrade.Add(table);

            table = new DBDefinition();
            // The version stamp carries a Name and puts its SQL in CommandCreate rather than
            // CommandIndex, unlike the index steps above.
            table.Name = "DBVersion";
            table.CommandCreate = "";
            // The statement has no WHERE clause, so it writes 31 into every row of DBVersion.
            table.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 31\r\n";
            lstPostUpgrade.Add(table);
        }

        /// <summary>
        /// Fills lstViews with one entry per view. Each entry has Name set to the view name,
        /// CommandCreate holding the full CREATE VIEW text and CommandDrop holding the guarded
        /// drop.
        /// </summary>
        public void InitViews()
        {
            DBDefinition table = null;

            table = new DBDefinition();
            // This view yields the latest BelegConf row for each BelegNr. It must come before
            // vwJournal in the list because vwJournal joins it.
            table.Name = "vwBelegConf";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
            table.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
            table.CommandCreate += "  (\r\n";
            // The inner query picks the highest BelegConfNr per BelegNr. For example, if BelegNr 7
            // has BelegConf rows 3 and 9, it yields 9. A BelegNr with no BelegConf rows does not
            // appear at all.
            table.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
            table.CommandCreate += "    GROUP BY BelegNr\r\n";
            table.CommandCreate += "  ) LastBelegConf\r\n";
            // Joining back on BelegConfNr alone pulls ConfStatus and the other columns from the
            // row that the inner query chose.
            table.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
            table.CommandDrop = "";
            // The IF EXISTS guard on sys.views lets the drop run even when the view is absent, for
            // example on a first install, without raising an error.
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
            table.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            table.Name = "vwJournal";
            table.CommandCreate = "";
            // vwJournal combines two row sources with identical column lists: one row per Position
            // joined to its Beleg, and one row per Abschluss, which is a closing such as an
            // inventory.
            table.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            table.CommandCreate += "SELECT \r\n";
            // Position rows use PositionNr as JournalNr, while Abschluss rows use -1 *
            // AbschlussNr. AbschlussNr 5 becomes -5, so with positive keys the two halves never
            // share a JournalNr.
            table.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            table.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            table.CommandCreate += "  Beleg.BelegNr,\r\n";
            table.CommandCreate += "  Beleg.LieferantNr,\r\n";
            table.CommandCreate += "  Beleg.KundeNr,\r\n";
            table.CommandCreate += "  Beleg.BelegNummer,\r\n";
            table.CommandCreate += "  Beleg.Datum,\r\n";
            table.CommandCreate += "  Beleg.Jahr,\r\n";
            table.CommandCreate += "  Beleg.BelegArt,\r\n";
            // RezeptNummer falls back to Auftragsnummer when the Beleg has no prescription number.
            table.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            table.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // A Beleg with no BelegConf row gets ConfStatus -1 through the left join, whereas
            // Abschluss rows return NULL here.
            table.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            table.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
            table.CommandCreate += "  Kunde.SVNr,\r\n";
            // If a Lieferant row matched, GPName is its Name. Otherwise GPName is built as
            // Nachname, space, Vorname, comma, space, Titel, with each missing part treated as
            // empty. A customer with Nachname 'A' and no Vorname or Titel gives 'A , '. With
            // neither a supplier nor a customer it gives ' , '.
            table.CommandCreate += "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
            table.CommandCreate += "  Kunde.KundenNummer,\r\n";
            table.CommandCreate += "  \r\n";
            table.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            table.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            table.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            table.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            table.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
            table.CommandCreate += "  StaerkeStueck.PZN,\r\n";
            table.CommandCreate += "  Position.Menge,\r\n";
            table.CommandCreate += "  Position.AbgabeStueck,\r\n";
            table.CommandCreate += "  Position.StueckVoll,\r\n";
            table.CommandCreate += "  Position.PositionNr,\r\n";
            table.CommandCreate += "  Position.Bemerkung,\r\n";
            table.CommandCreate += "  Position.IstDokuZeile,\r\n";
            // Position rows have no BemerkungAufgehoben, so they return NULL. The Abschluss half
            // reads that column from Abschluss.
            table.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
            table.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            table.CommandCreate += "  Position.LagerstandSG3,\r\n";
            table.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            table.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            table.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            table.CommandCreate += "  Suchtmittel.Typ,\r\n";
            table.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
            table.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            table.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            table.CommandCreate += "  Korrigiert,\r\n";
            table.CommandCreate += "  KorrigiertVon,\t\r\n";
            table.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            table.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when at least one document row is linked to this Beleg through
            // DokumentZuordnung and is not flagged IstGeloescht. The DokumentNr IS NOT NULL test
            // drops unmatched left-join rows, so an assignment with no document does not count.
            table.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            table.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Every position row reports Status 1. Only Abschluss rows carry their own stored
            // Status.
            table.CommandCreate += "  cast(1 as bit) as Status\r\n";
            table.CommandCreate += "  FROM Position \r\n";
            table.CommandCreate += "        INNER JOIN Beleg \r\n";
            table.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            table.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            table.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            table.CommandCreate += "        LEFT JOIN Kunde \r\n";
            table.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            table.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            table.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            table.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            table.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            table.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            table.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            table.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            table.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            // The join uses the latest-confirmation view, so each Beleg matches at most one
            // BelegConf row there.
            table.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";
            // UNION matches columns by position, not by name. A column added to one SELECT needs a
            // column at the same place in the other. UNION also removes duplicate rows from the
            // combined result.
            table.CommandCreate += "  UNION\r\n";
            table.CommandCreate += "  SELECT \r\n";
            table.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            table.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            table.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            table.CommandCreate += "  -1 AS LieferantNr,\r\n";
            table.CommandCreate += "  -1 AS KundeNr,\r\n";
            table.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            table.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            table.CommandCreate += "  Jahr AS Jahr,\r\n";
            // Abschluss.Typ 1 maps to BelegArt 401 and Typ 2 maps to 402. Any other Typ gives 0.
            table.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            table.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            table.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            table.CommandCreate += "  NULL AS ConfStatus,\r\n";
            table.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            // Empty strings and fixed -1 or 0 values fill the columns that only exist for
            // positions, keeping the column types compatible with the first SELECT.
            table.CommandCreate += "  '' AS SVNr,\r\n";
            table.CommandCreate += "  '' AS GPName,\r\n";
            table.CommandCreate += "  '' AS KundenNummer,\r\n";
            table.CommandCreate += "  \r\n";
            // Typ 1 is labelled Inventur, Typ 2 Jahresabschluss, and anything else Unbekannt.
            table.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
            table.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
            table.CommandCreate += "  0 AS StaerkeNr,\r\n";
            table.CommandCreate += "  '' AS Staerke,\r\n";
            table.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
            table.CommandCreate += "  null as PZN,\r\n";
            table.CommandCreate += "  0 AS Menge,\r\n";
            table.CommandCreate += "  null AS AbgabeStueck,\r\n";
            table.CommandCreate += "  null AS StueckVoll,\r\n";
            table.CommandCreate += "  0 AS PositionNr,\r\n";
            // For Typ 1 the remark states the journal number range. JournalNummerVon 10 and
            // JournalNummerBis 25 with an empty Bemerkung give 'Journalnummern: 10 - 25'. A
            // non-empty Bemerkung is appended after a CR LF. A NULL Bemerkung falls to the else
            // branch, and under SQL Server's default null concatenation that makes the whole text
            // NULL.
            table.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
            table.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
            table.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
            table.CommandCreate += "                else '' end AS Bemerkung,\r\n";
            table.CommandCreate += "  cast(0 as bit) AS IstDokuZeile,\r\n";
            table.CommandCreate += "  BemerkungAufgehoben,\r\n";
            table.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
            table.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
            table.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
            table.CommandCreate += "  NULL AS Einheit, \r\n";
            table.CommandCreate += "  NULL AS Bezeichnung, \r\n";
            table.CommandCreate += "  NULL AS Typ,\r\n";
            table.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
            table.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            table.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            table.CommandCreate += "  0 AS Korrigiert,\r\n";
            table.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
            // Abschluss rows report 0 for both LastChanged columns.
            table.CommandCreate += "  0 AS PosLastChanged,\r\n";
            table.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            // For Abschluss rows, documents are found through DokumentZuordnung.AbschlussNr
            // instead of BelegNr, with the same deletion and missing-document checks as the first
            // half.
            table.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            table.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // The Abschluss Status is cast to bit so its type matches the constant bit 1 in the
            // first half.
            table.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            table.CommandCreate += "  FROM Abschluss\r\n";
            table.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            table.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            table.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            table.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // This line is an SQL comment, so no Status filter applies and every Abschluss row
            // appears in the view.
            table.CommandCreate += "  --WHERE Status = 1\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            table.CommandDrop += "  DROP VIEW vwJournal\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            // A position-only variant of the journal. It has no Abschluss rows, no user names, no
            // confirmation status, no document flag and no UNION, so it is cheaper to query.
            table.Name = "vwJournalMinimal";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
            table.CommandCreate += "SELECT \r\n";
            table.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            table.CommandCreate += "  Beleg.BelegNummer,\r\n";
            table.CommandCreate += "  Beleg.Datum,\r\n";
            table.CommandCreate += "  Beleg.Jahr,\r\n";
            table.CommandCreate += "  Beleg.BelegArt,\r\n";
            table.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            table.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            table.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            table.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            table.CommandCreate += "  Position.Menge,\r\n";
            table.CommandCreate += "  Position.AbgabeStueck,\r\n";
            table.CommandCreate += "  Position.PositionNr,\r\n";
            table.CommandCreate += "  Position.Bemerkung,\r\n";
            table.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            table.CommandCreate += "  Position.LagerstandSG3,\r\n";
            table.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            table.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            table.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            table.CommandCreate += "  Suchtmittel.Typ,\r\n";
            table.CommandCreate += "  Kunde.SVNr,\r\n";
            table.CommandCreate += "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
            table.CommandCreate += "  Kunde.KundenNummer,\r\n";
            table.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            table.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
            // Position and Beleg are inner-joined, so a position without its Beleg is excluded.
            // All other tables are left-joined and yield NULL columns when nothing matches.
            table.CommandCreate += "  FROM Position \r\n";
            table.CommandCreate += "        INNER JOIN Beleg \r\n";
            table.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            table.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            table.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            table.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            table.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            table.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            table.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            table.CommandCreate += "        LEFT JOIN Kunde \r\n";
            table.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
            table.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            // Returns a single row whose MX is the largest LastChanged across seven tables:
            // StaerkeStueck, Suchtmittel, SubstanzUmrechnung, Parameter, Benutzer, Lieferant and
            // Kunde. For example, maxima of 120, 340 and 0 give 340. MX rises whenever any of
            // these tables receives a larger LastChanged.
            table.Name = "vwSuchtmittelVersion";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
            table.CommandCreate += "AS\r\n";
            table.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            table.CommandCreate += "  FROM\r\n";
            table.CommandCreate += "  (\r\n";
            // Coalesce turns an empty table's NULL maximum into 0, so MX is 0 rather than NULL
            // when all seven tables are empty. UNION removing equal maxima does not change the
            // outer Max.
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
            table.CommandCreate += "    UNION\r\n";
            table.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
            table.CommandCreate += "  ) x\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
            table.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            // Lists one row per record of three tables with its LastChanged. Typ tags the source:
            // 1 for Suchtmittel, 2 for StaerkeStueck and 3 for SubstanzUmrechnung. RefNr is the
            // parent SuchtmittelNr, or -1 for Suchtmittel rows, which have no parent.
            table.Name = "vwSuchtmittelMitVersion";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
            table.CommandCreate += "AS\r\n";
            table.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
            table.CommandCreate += "  UNION \r\n";
            table.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
            table.CommandCreate += "  UNION \r\n";
            table.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
            table.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            // Lists the years that have data: years from ChangesetInformation with a positive
            // PositionsCount, plus every year that has an Abschluss. UNION returns each year once.
            table.Name = "vwBuchungsjahresliste";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
            table.CommandCreate += "AS\r\n";
            table.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
            table.CommandCreate += "  UNION\r\n";
            table.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
            table.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
            lstViews.Add(table);

            table = new DBDefinition();
            // Lists searchable PZN entries from two sources, tagged by Term. Term 1 rows come from
            // StaerkeStueck and Term 2 rows from SubstanzUmrechnung. Both halves keep only rows
            // whose Suchtmittel has SG2_Kz = 0.
            table.Name = "vwDistinctPZN";
            table.CommandCreate = "";
            table.CommandCreate += "CREATE VIEW vwDistinctPZN\r\n";
            table.CommandCreate += "AS\r\n";
            table.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
            table.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            table.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            table.CommandCreate += "      cast(1 as int) as Term\r\n";
            // The WHERE test on Suchtmittel.SG2_Kz also drops StaerkeStueck rows without a
            // matching Suchtmittel, because a NULL SG2_Kz never equals 0. The PZN filter in this
            // half is commented out, so empty or NULL PZNs remain.
            table.CommandCreate += "      FROM StaerkeStueck\r\n";
            table.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            table.CommandCreate += "      WHERE \r\n";
            table.CommandCreate += "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
            table.CommandCreate += "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            table.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            table.CommandCreate += "      --AND StaerkeStueck.IstAktiv = 1\r\n";
            table.CommandCreate += "  UNION\r\n";
            // The label appends Mengeninhalt and the unit, stripping the text '.000'. A
            // Mengeninhalt of 10.000 shows as '10', while 2.500 stays '2.500'.
            table.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
            // Takes one StaerkeStueckNr belonging to the same Suchtmittel. With no ORDER BY, SQL
            // Server does not fix which one is returned. The value is NULL when the Suchtmittel
            // has no StaerkeStueck.
            table.CommandCreate += "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
            table.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
            table.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
            table.CommandCreate += "      cast(2 as int) as Term\r\n";
            table.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
            table.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            // Unlike the first half, this half requires a non-empty PZN.
            table.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
            table.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
            table.CommandCreate += "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";
            table.CommandDrop = "";
            table.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
            table.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";
            lstViews.Add(table);
        }
    }
}
