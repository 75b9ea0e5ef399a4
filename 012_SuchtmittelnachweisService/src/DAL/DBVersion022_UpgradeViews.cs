/*
 * Builds, for schema version 22, the SQL text of two post-upgrade commands and five views, without
 * running any of it. InitUpgrade appends a stored-procedure call and then the version-number
 * update to lstPostUpgrade. InitViews appends five DBDefinition entries to lstViews, each holding
 * a CREATE VIEW text and a guarded DROP VIEW text. Both lists belong to the shared partial class,
 * and entries appear in them in the order added. A fresh DBDefinition is created per entry, so no
 * two list items share one object.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion022 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Queues two commands in lstPostUpgrade. The correction procedure is added before the
        /// version update, so in list order the version number becomes 22 only after the correction
        /// entry.
        /// </summary>
        public void InitUpgrade()
        {
            DBDefinition dbDef = null;

            // KorrigiereStaerkeNr
            dbDef = new DBDefinition();
            // Name is the only identifier the entry carries. This entry sets CommandCreate but
            // leaves CommandDrop unset, because it is a one-off command rather than a droppable
            // object.
            dbDef.Name = "KorrigiereStaerkeNr";
            dbDef.CommandCreate = "";
            // Calls the stored procedure with no arguments. The trailing CRLF matches the way
            // every other command text in this class is built.
            dbDef.CommandCreate += "EXEC spKorrigiereStaerkeNr\r\n";
            lstPostUpgrade.Add(dbDef);


            // DBVersion 
            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // Unconditional UPDATE without a WHERE clause, so every row of DBVersion receives the
            // value 22.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 22\r\n";
            lstPostUpgrade.Add(dbDef);
        }


        /// <summary>
        /// Queues five view definitions in lstViews. Each entry pairs a plain CREATE VIEW, which
        /// fails if the view already exists, with a drop command that checks sys.views first and is
        /// therefore harmless when the view is absent.
        /// </summary>
        public void InitViews()
        {
            DBDefinition dbDef = null;

            // vwJournal
            dbDef = new DBDefinition();
            dbDef.Name = "vwJournal";
            dbDef.CommandCreate = "";
            // The SQL is assembled line by line with explicit CRLFs. These line breaks matter: the
            // SQL line comment added at the end of this view ends at a line break and would
            // otherwise swallow anything after it.
            dbDef.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
            dbDef.CommandCreate += "SELECT \r\n";
            // Position rows use PositionNr as JournalNr. The closing branch below negates
            // AbschlussNr, so as long as both keys are positive the two kinds of rows never share
            // a JournalNr.
            dbDef.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
            dbDef.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            dbDef.CommandCreate += "  Beleg.BelegNr,\r\n";
            dbDef.CommandCreate += "  Beleg.LieferantNr,\r\n";
            dbDef.CommandCreate += "  Beleg.KundeNr,\r\n";
            dbDef.CommandCreate += "  Beleg.BelegNummer,\r\n";
            dbDef.CommandCreate += "  Beleg.Datum,\r\n";
            dbDef.CommandCreate += "  Beleg.Jahr,\r\n";
            dbDef.CommandCreate += "  Beleg.BelegArt,\r\n";
            // Takes RezeptNummer when present and falls back to Auftragsnummer. The result is NULL
            // only when both are NULL.
            dbDef.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
            dbDef.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
            // A document without a BelegConf row gets ConfStatus -1, whereas closing rows in the
            // second branch get NULL, so the two cases can be told apart.
            dbDef.CommandCreate += "  Coalesce(BelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
            dbDef.CommandCreate += "  BelegConf.BelegConfNr AS BelegConfNr,\r\n";
            dbDef.CommandCreate += "  Kunde.SVNr,\r\n";
            // The partner name comes from the supplier if the document has one, otherwise from the
            // customer. Both joins are LEFT, so the name is NULL when neither row exists.
            dbDef.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
            dbDef.CommandCreate += "  Kunde.KundenNummer,\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
            dbDef.CommandCreate += "  Position.Menge,\r\n";
            dbDef.CommandCreate += "  Position.AbgabeStueck,\r\n";
            dbDef.CommandCreate += "  Position.StueckVoll,\r\n";
            dbDef.CommandCreate += "  Position.PositionNr,\r\n";
            dbDef.CommandCreate += "  Position.Bemerkung,\r\n";
            // This branch has no such column and emits NULL only to keep the column count and
            // order aligned with the closing branch, as UNION requires.
            dbDef.CommandCreate += "  null as BemerkungAufgehoben,\r\n";
            dbDef.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            dbDef.CommandCreate += "  Position.LagerstandSG3,\r\n";
            dbDef.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            dbDef.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            dbDef.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            dbDef.CommandCreate += "  Suchtmittel.Typ,\r\n";
            dbDef.CommandCreate += "  Suchtmittel.IstAnbruchZulaessig,\r\n";
            dbDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            dbDef.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            dbDef.CommandCreate += "  Korrigiert,\r\n";
            dbDef.CommandCreate += "  KorrigiertVon,\t\r\n";
            dbDef.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            dbDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged,\r\n";
            // HatDokument is 1 when at least one assignment for this document links to a Dokument
            // row that exists and has IstGeloescht = 0, else 0. The DokumentNr IS NOT NULL test
            // discards assignments that the LEFT JOIN left unmatched.
            dbDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Every position row reports Status 1 as a bit; closing rows take their own Status
            // below.
            dbDef.CommandCreate += "  cast(1 as bit) as Status\r\n";
            // INNER JOIN on Beleg drops positions without a matching document. All other joins are
            // LEFT, so missing master data yields NULL columns instead of lost rows.
            dbDef.CommandCreate += "  FROM Position \r\n";
            dbDef.CommandCreate += "        INNER JOIN Beleg \r\n";
            dbDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            dbDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Kunde \r\n";
            dbDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            dbDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            dbDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Benutzer as Erfasser\r\n";
            dbDef.CommandCreate += "               ON Position.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            dbDef.CommandCreate += "               ON Position.Sig_Signator = Signator.BenutzerNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN BelegConf ON Beleg.BelegNr = BelegConf.BelegNr\r\n";
            // UNION rather than UNION ALL removes rows that are identical in every column. Both
            // SELECTs must list the same number of columns in the same order with compatible
            // types, and the column names come from the first SELECT.
            dbDef.CommandCreate += "  UNION\r\n";
            dbDef.CommandCreate += "  SELECT \r\n";
            // Each closing becomes one journal row. For example, AbschlussNr 7 gives JournalNr -7
            // and BelegNr 7.
            dbDef.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
            dbDef.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
            dbDef.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
            dbDef.CommandCreate += "  -1 AS LieferantNr,\r\n";
            dbDef.CommandCreate += "  -1 AS KundeNr,\r\n";
            dbDef.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
            dbDef.CommandCreate += "  DatumStichtag AS Datum,\r\n";
            dbDef.CommandCreate += "  Jahr AS Jahr,\r\n";
            // Maps the closing type into the BelegArt codes used by position rows: Typ 1 gives
            // 401, Typ 2 gives 402, and any other value gives 0.
            dbDef.CommandCreate += "  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,\r\n";
            dbDef.CommandCreate += "  NULL AS RezeptNummer,\r\n";
            dbDef.CommandCreate += "  NULL AS SGVignetteNummer,\r\n";
            // NULL here, versus -1 for position rows that have no BelegConf row.
            dbDef.CommandCreate += "  NULL AS ConfStatus,\r\n";
            dbDef.CommandCreate += "  -1 AS BelegConfNr,\r\n";
            dbDef.CommandCreate += "  '' AS SVNr,\r\n";
            dbDef.CommandCreate += "  '' AS GPName,\r\n";
            dbDef.CommandCreate += "  '' AS KundenNummer,\r\n";
            dbDef.CommandCreate += "  \r\n";
            // A readable label replaces the product name: Typ 1 shows 'Inventur', Typ 2 shows
            // 'Jahresabschluss', and anything else shows 'Unbekannt'.
            dbDef.CommandCreate += "  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,\t\r\n";
            dbDef.CommandCreate += "  0 AS StueckZahlPkg,\r\n";
            dbDef.CommandCreate += "  0 AS StaerkeNr,\r\n";
            dbDef.CommandCreate += "  '' AS Staerke,\r\n";
            dbDef.CommandCreate += "  cast(0 as bit) AS IstBestellbar,\r\n";
            dbDef.CommandCreate += "  0 AS Menge,\r\n";
            dbDef.CommandCreate += "  null AS AbgabeStueck,\r\n";
            dbDef.CommandCreate += "  null AS StueckVoll,\r\n";
            dbDef.CommandCreate += "  0 AS PositionNr,\r\n";
            // For Typ 1 the remark lists the covered journal number range, with the stored remark
            // appended after a CRLF only when it is not empty. For example, Von 10, Bis 25 and an
            // empty remark give 'Journalnummern: 10 - 25'. Typ 2 shows the stored remark alone.
            dbDef.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
            dbDef.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
            dbDef.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
            dbDef.CommandCreate += "                else '' end AS Bemerkung,\r\n";
            // Only closings supply BemerkungAufgehoben; the position branch emits NULL for it.
            dbDef.CommandCreate += "  BemerkungAufgehoben,\r\n";
            dbDef.CommandCreate += "  0 AS StaerkeStueckNr,\r\n";
            dbDef.CommandCreate += "  NULL AS LagerstandSG3,\r\n";
            dbDef.CommandCreate += "  NULL AS SuchtmittelNr,\r\n";
            dbDef.CommandCreate += "  NULL AS Einheit, \r\n";
            dbDef.CommandCreate += "  NULL AS Bezeichnung, \r\n";
            dbDef.CommandCreate += "  NULL AS Typ,\r\n";
            dbDef.CommandCreate += "  cast(0 as bit) AS IstAnbruchZulaessig,\r\n";
            dbDef.CommandCreate += "  Erfasser.BenutzerName as Erfasser,\r\n";
            dbDef.CommandCreate += "  Signator.BenutzerName as Signator,\r\n";
            dbDef.CommandCreate += "  0 AS Korrigiert,\r\n";
            dbDef.CommandCreate += "  0 AS KorrigiertVon,\t\r\n";
            dbDef.CommandCreate += "  0 AS PosLastChanged,\r\n";
            dbDef.CommandCreate += "  0 AS BelegLastChanged,\r\n";
            dbDef.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
            // Same document test as the position branch, but matched through
            // DokumentZuordnung.AbschlussNr instead of BelegNr.
            dbDef.CommandCreate += "\t\t\t\t\t\tWHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
            // Any nonzero Status casts to bit 1 and zero to 0, matching the bit column of the
            // position branch.
            dbDef.CommandCreate += "  cast(Status as bit) AS Status\r\n";
            dbDef.CommandCreate += "  FROM Abschluss\r\n";
            dbDef.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
            dbDef.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
            dbDef.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
            // This line is an SQL comment inside the view text, so the view has no filter and
            // includes closings of every Status.
            dbDef.CommandCreate += "  --WHERE Status = 1\r\n";

            dbDef.CommandDrop = "";
            // Looks the view up by name in sys.views, so the drop can run whether or not the view
            // exists.
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
            dbDef.CommandDrop += "  DROP VIEW vwJournal\r\n";
            this.lstViews.Add(dbDef);



            // Journal Minimal
            dbDef = new DBDefinition();
            // A reduced journal built from position rows only. It has no closing rows, user names,
            // BelegConf status or document flag.
            dbDef.Name = "vwJournalMinimal";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE VIEW vwJournalMinimal AS\r\n";
            dbDef.CommandCreate += "SELECT \r\n";
            dbDef.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
            dbDef.CommandCreate += "  Beleg.BelegNummer,\r\n";
            dbDef.CommandCreate += "  Beleg.Datum,\r\n";
            dbDef.CommandCreate += "  Beleg.Jahr,\r\n";
            dbDef.CommandCreate += "  Beleg.BelegArt,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
            dbDef.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
            dbDef.CommandCreate += "  Position.Menge,\r\n";
            dbDef.CommandCreate += "  Position.AbgabeStueck,\r\n";
            dbDef.CommandCreate += "  Position.PositionNr,\r\n";
            dbDef.CommandCreate += "  Position.Bemerkung,\r\n";
            dbDef.CommandCreate += "  Position.StaerkeStueckNr,\r\n";
            dbDef.CommandCreate += "  Position.LagerstandSG3,\r\n";
            dbDef.CommandCreate += "  Suchtmittel.SuchtmittelNr,\r\n";
            dbDef.CommandCreate += "  Suchtmittel.Einheit, \r\n";
            dbDef.CommandCreate += "  Suchtmittel.Bezeichnung, \r\n";
            dbDef.CommandCreate += "  Suchtmittel.Typ,\r\n";
            dbDef.CommandCreate += "  Kunde.SVNr,\r\n";
            dbDef.CommandCreate += "  Coalesce(Lieferant.Name, Kunde.Name) as GPName,\r\n";
            dbDef.CommandCreate += "  Kunde.KundenNummer,\r\n";
            dbDef.CommandCreate += "  Position.LastChanged as PosLastChanged,\r\n";
            dbDef.CommandCreate += "  Beleg.LastChanged as BelegLastChanged\r\n";
            // Uses the same join shape as the position branch of vwJournal: positions without a
            // Beleg are dropped, while missing product, supplier or customer rows leave NULLs.
            dbDef.CommandCreate += "  FROM Position \r\n";
            dbDef.CommandCreate += "        INNER JOIN Beleg \r\n";
            dbDef.CommandCreate += "               ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN StaerkeStueck \r\n";
            dbDef.CommandCreate += "               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Suchtmittel \r\n";
            dbDef.CommandCreate += "               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Lieferant \r\n";
            dbDef.CommandCreate += "               ON Lieferant.LieferantNr = Beleg.LieferantNr\r\n";
            dbDef.CommandCreate += "        LEFT JOIN Kunde \r\n";
            dbDef.CommandCreate += "               ON Kunde.KundeNr = Beleg.KundeNr\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')\r\n";
            dbDef.CommandDrop += "  DROP VIEW vwJournalMinimal\r\n";
            this.lstViews.Add(dbDef);



            // vwSuchtmittelVersion
            dbDef = new DBDefinition();
            // Produces a single-row, single-column value, MX, that is the highest LastChanged
            // across seven tables, so a change to any of them raises it.
            dbDef.Name = "vwSuchtmittelVersion";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
            dbDef.CommandCreate += "AS\r\n";
            // Casts the maximum to bigint, and the outer Coalesce turns a NULL maximum into 0.
            dbDef.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
            dbDef.CommandCreate += "  FROM\r\n";
            dbDef.CommandCreate += "  (\r\n";
            // Coalesce gives 0 for an empty table, so each inner SELECT always returns exactly one
            // value. UNION may merge equal maxima, which does not affect the outer Max.
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant\r\n";
            dbDef.CommandCreate += "    UNION\r\n";
            dbDef.CommandCreate += "    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde\r\n";
            dbDef.CommandCreate += "  ) x\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')\r\n";
            dbDef.CommandDrop += "  DROP VIEW vwSuchtmittelVersion\r\n";
            this.lstViews.Add(dbDef);



            // vwSuchtmittelMitVersion
            dbDef = new DBDefinition();
            // Lists Suchtmittel, StaerkeStueck and SubstanzUmrechnung rows with their LastChanged.
            // Typ tells the source table apart (1, 2, 3), because Id values from different tables
            // can coincide.
            dbDef.Name = "vwSuchtmittelMitVersion";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
            dbDef.CommandCreate += "AS\r\n";
            // Suchtmittel rows have no parent, so RefNr is fixed at -1. The other two branches
            // point to their Suchtmittel through RefNr.
            dbDef.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
            dbDef.CommandCreate += "  UNION \r\n";
            dbDef.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
            dbDef.CommandCreate += "  UNION \r\n";
            dbDef.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
            dbDef.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
            this.lstViews.Add(dbDef);



            // vwBuchungsjahresliste
            dbDef = new DBDefinition();
            // Lists the booking years that have content.
            dbDef.Name = "vwBuchungsjahresliste";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
            dbDef.CommandCreate += "AS\r\n";
            // A year counts when a ChangesetInformation row for it has PositionsCount above 0, or
            // when any Abschluss exists for it. UNION returns each year once even when both
            // sources contain it.
            dbDef.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
            dbDef.CommandCreate += "  UNION\r\n";
            dbDef.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
            dbDef.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
            this.lstViews.Add(dbDef);
        }
    }
}
