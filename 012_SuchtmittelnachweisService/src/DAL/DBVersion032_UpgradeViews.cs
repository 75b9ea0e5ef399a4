/*
 * Builds the SQL for database version 32 as DBDefinition objects, without running any of it.
 * InitUpgrade queues DDL in lstUpgrade that creates the LieferscheinInfo table and its index and
 * adds two flag columns to Parameter. It also queues the version stamp separately in
 * lstPostUpgrade. InitViews queues one entry per view in lstViews, each with a CommandCreate and a
 * guarded CommandDrop, so a view can be dropped and created again. vwJournal selects from
 * vwBelegConf, so vwBelegConf must exist when vwJournal's CREATE VIEW runs; that is why it is
 * added to the list first.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion032 : DBVersionBase, IDBVersionInit
  {
    /// <summary>
    /// Only fills the lists with named SQL text. Each Name matches the object or column the
    /// statement creates.
    /// </summary>
    public void InitUpgrade()
    {
      // Each block assigns a new DBDefinition to d before filling it, so entries already added to
      // a list are not changed by later blocks.
      DBDefinition d = null;

      // LieferscheinInfo
      d = new DBDefinition();
      d.Name = "LieferscheinInfo";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE TABLE LieferscheinInfo\r\n";
      d.CommandCreate += "(\r\n";
      // An identity(1, 1) key is generated by the server, starting at 1 and rising by 1, so
      // inserts must not supply LieferscheinInfoNr.
      d.CommandCreate += "	LieferscheinInfoNr int PRIMARY KEY identity(1, 1),\r\n";
      d.CommandCreate += "	DDVers datetime,\r\n";
      // HatSG, HatSGSchein and BelegDatum are NOT NULL with no default, so every insert must give
      // them a value. The table is new, so no existing rows need a default.
      d.CommandCreate += "	HatSG bit NOT NULL,\r\n";
      d.CommandCreate += "	HatSGSchein bit NOT NULL,\r\n";
      d.CommandCreate += "	BelegDatum datetime NOT NULL,\r\n";
      d.CommandCreate += "	BelegNummer nvarchar(20),\r\n";
      d.CommandCreate += "	HUID nvarchar(20),\r\n";
      d.CommandCreate += "	ArchiveDocumentId nvarchar(50),\r\n";
      d.CommandCreate += "	ArchiveDocumentTyp nvarchar(5),\r\n";
      d.CommandCreate += "	ArchiveId nvarchar(5)\r\n";
      d.CommandCreate += ")\r\n";
      lstUpgrade.Add(d);

      // indLieferscheinInfo_Nr
      d = new DBDefinition();
      d.Name = "indLieferscheinInfo_Nr";
      d.CommandCreate = "";
      // Column order matters in this composite index. Filters on BelegNummer, or on BelegNummer
      // together with the following columns, can seek on it. A filter on ArchiveId alone cannot.
      d.CommandCreate += "CREATE INDEX indLieferscheinInfo_Nr ON LieferscheinInfo(BelegNummer, ArchiveDocumentId, ArchiveId)\r\n";
      lstUpgrade.Add(d);

      // Parameter.DisableSGSchein
      d = new DBDefinition();
      d.Name = "Parameter.DisableSGSchein";
      // DEFAULT 0 fills the new NOT NULL column with 0 in rows Parameter already has. Without it,
      // SQL Server rejects the ALTER on a non-empty table.
      d.CommandCreate = "ALTER TABLE Parameter ADD DisableSGSchein bit NOT NULL DEFAULT 0";
      d.CommandCreate += "\r\n";
      lstUpgrade.Add(d);

      // Parameter.DisableSGScheinSharp
      d = new DBDefinition();
      d.Name = "Parameter.DisableSGScheinSharp";
      // Same pattern as DisableSGSchein: existing Parameter rows get 0.
      d.CommandCreate = "ALTER TABLE Parameter ADD DisableSGScheinSharp bit NOT NULL DEFAULT 0";
      d.CommandCreate += "\r\n";
      lstUpgrade.Add(d);

      // DBVersion
      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // No WHERE clause, so every row of DBVersion gets 32. This entry goes to lstPostUpgrade, not
      // lstUpgrade.
      d.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 32\r\n";
      lstPostUpgrade.Add(d);

    }


    /// <summary>
    /// Every view entry carries both a drop command and a create command; the drop checks sys.views
    /// first.
    /// </summary>
    public void InitViews()
    {
      DBDefinition d = null;

      // vwBelegConf
      d = new DBDefinition();
      d.Name = "vwBelegConf";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwBelegConf AS\r\n";
      // Picks, for each BelegNr, the BelegConf row with the highest BelegConfNr. For example,
      // BelegNr 7 with BelegConfNr 3 and 9 yields only row 9 and its ConfStatus.
      d.CommandCreate += "  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM \r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf\r\n";
      d.CommandCreate += "    GROUP BY BelegNr\r\n";
      d.CommandCreate += "  ) LastBelegConf\r\n";
      d.CommandCreate += "  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr\r\n";
      d.CommandDrop = "";
      // The IF EXISTS check lets the drop run without error when the view is absent, such as on a
      // fresh database.
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')\r\n";
      d.CommandDrop += "  DROP VIEW vwBelegConf\r\n";
      lstViews.Add(d);


      // vwJournal
      d = new DBDefinition();
      d.Name = "vwJournal";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwJournal AS\r\n";
      d.CommandCreate += "SELECT \r\n";
      // Position rows use the positive PositionNr as JournalNr. Abschluss rows below use the
      // negated AbschlussNr, so the two halves keep apart as long as both keys are positive.
      d.CommandCreate += "  Position.PositionNr as JournalNr,\r\n";
      d.CommandCreate += "  Position.JournalNummer as JournalNummer,\r\n";
      d.CommandCreate += "  Beleg.BelegNr,\r\n";
      d.CommandCreate += "  Beleg.LieferantNr,\r\n";
      d.CommandCreate += "  Beleg.KundeNr,\r\n";
      d.CommandCreate += "  Beleg.BelegNummer,\r\n";
      d.CommandCreate += "  Beleg.Datum,\r\n";
      d.CommandCreate += "  Beleg.Jahr,\r\n";
      d.CommandCreate += "  Beleg.BelegArt,\r\n";
      // Falls back to Auftragsnummer when RezeptNummer is NULL.
      d.CommandCreate += "  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,\r\n";
      d.CommandCreate += "  Beleg.SGVignetteNummer,\r\n";
      // A Beleg with no BelegConf row finds no match in the LEFT JOIN and gets ConfStatus -1.
      d.CommandCreate += "  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,\r\n";
      d.CommandCreate += "  vwBelegConf.BelegConfNr AS BelegConfNr,\r\n";
      d.CommandCreate += "  Kunde.SVNr,\r\n";
      // Uses Lieferant.Name when a supplier matched and has a name. Otherwise it builds "Nachname
      // Vorname, Titel" with missing parts as empty strings. For example, Nachname 'X' with a NULL
      // Vorname and Titel gives 'X , '. With neither a supplier nor a customer the result is ' ,
      // '.
      d.CommandCreate += "    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
      d.CommandCreate += "  Kunde.KundenNummer,\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  StaerkeStueck.GesamtBezeichnung,\t\r\n";
      d.CommandCreate += "  StaerkeStueck.StueckZahl as StueckZahlPkg,\r\n";
      d.CommandCreate += "  StaerkeStueck.StaerkeNr,\r\n";
      d.CommandCreate += "  StaerkeStueck.Staerke,\r\n";
      d.CommandCreate += "  StaerkeStueck.IstBestellbar,\r\n";
      d.CommandCreate += "  StaerkeStueck.PZN,\r\n";
      d.CommandCreate += "  Position.Menge,\r\n";
      d.CommandCreate += "  Position.AbgabeStueck,\r\n";
      d.CommandCreate += "  Position.StueckVoll,\r\n";
      d.CommandCreate += "  Position.PositionNr,\r\n";
      d.CommandCreate += "  Position.Bemerkung,\r\n";
      d.CommandCreate += "  Position.IstDokuZeile,\r\n";
      // Position rows have no such column. The NULL keeps the column count equal to the Abschluss
      // half of the UNION.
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
      // Counts Dokument rows linked through DokumentZuordnung to this Beleg. DokumentNr IS NOT
      // NULL drops assignments with no document from the LEFT JOIN, and IstGeloescht = 0 skips
      // deleted ones. Any remaining row gives HatDokument 1.
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "						WHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Position rows are always reported with Status 1.
      d.CommandCreate += "  cast(1 as bit) as Status\r\n";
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
      d.CommandCreate += "        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr\r\n";

      // Both SELECTs must list the same number of columns with compatible types, position by
      // position, so a column added to one half needs a matching entry in the other. UNION also
      // removes rows that are identical across all columns.
      d.CommandCreate += "  UNION\r\n";

      d.CommandCreate += "  SELECT \r\n";
      // For example, AbschlussNr 12 becomes JournalNr -12.
      d.CommandCreate += "  -1 * Abschluss.AbschlussNr as JournalNr,\r\n";
      d.CommandCreate += "  Abschluss.JournalNummer as JournalNummer,\r\n";
      // The Abschluss key fills the BelegNr column. Consumers must use the sign of JournalNr, or
      // BelegArt, to tell which table it refers to.
      d.CommandCreate += "  Abschluss.AbschlussNr AS BelegNr,\r\n";
      d.CommandCreate += "  -1 AS LieferantNr,\r\n";
      d.CommandCreate += "  -1 AS KundeNr,\r\n";
      d.CommandCreate += "  AbschlussNummer AS BelegNummer,\r\n";
      d.CommandCreate += "  DatumStichtag AS Datum,\r\n";
      d.CommandCreate += "  Jahr AS Jahr,\r\n";
      // Typ 1 maps to BelegArt 401, Typ 2 to 402, and anything else to 0. GesamtBezeichnung below
      // uses the same three cases.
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
      d.CommandCreate += "  null as PZN,\r\n";
      d.CommandCreate += "  0 AS Menge,\r\n";
      d.CommandCreate += "  null AS AbgabeStueck,\r\n";
      d.CommandCreate += "  null AS StueckVoll,\r\n";
      d.CommandCreate += "  0 AS PositionNr,\r\n";
      // For Typ 1, JournalNummerVon 5 and JournalNummerBis 12 with an empty Bemerkung give
      // 'Journalnummern: 5 - 12'. A non-empty Bemerkung is appended on a new line after a CR LF.
      // Typ 2 shows the Bemerkung alone.
      d.CommandCreate += "  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))\r\n";
      d.CommandCreate += "                          + (case when Abschluss.Bemerkung = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))\r\n";
      d.CommandCreate += "                when 2 then Abschluss.Bemerkung \r\n";
      d.CommandCreate += "                else '' end AS Bemerkung,\r\n";
      d.CommandCreate += "  cast(0 as bit) AS IstDokuZeile,\r\n";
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
      d.CommandCreate += "  0 AS PosLastChanged,\r\n";
      d.CommandCreate += "  0 AS BelegLastChanged,\r\n";
      d.CommandCreate += "  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr\r\n";
      d.CommandCreate += "						WHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,\r\n";
      // Casting to bit turns any non-zero Status into 1 and zero into 0.
      d.CommandCreate += "  cast(Status as bit) AS Status\r\n";
      d.CommandCreate += "  FROM Abschluss\r\n";
      d.CommandCreate += "  LEFT JOIN Benutzer as Erfasser\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr\r\n";
      d.CommandCreate += "        LEFT JOIN Benutzer as Signator\r\n";
      d.CommandCreate += "               ON Abschluss.Sig_Signator = Signator.BenutzerNr\r\n";
      d.CommandCreate += "  --WHERE Status = 1\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')\r\n";
      d.CommandDrop += "  DROP VIEW vwJournal\r\n";
      lstViews.Add(d);


      // vwJournalMinimal
      d = new DBDefinition();
      // Holds position rows only: no Abschluss half and no user, confirmation or document columns.
      d.Name = "vwJournalMinimal";
      d.CommandCreate = "";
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
      d.CommandCreate += "  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,\r\n";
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

      
      // vwSuchtmittelVersion
      d = new DBDefinition();
      d.Name = "vwSuchtmittelVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Returns one row, MX, holding the largest LastChanged across seven tables. Each inner
      // Coalesce gives 0 for an empty table, so MX is 0 only when all seven are empty or
      // unstamped. For example, maxima of 100, 250 and 0 give 250. UNION merging equal maxima does
      // not change the result.
      d.CommandCreate += "  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX\r\n";
      d.CommandCreate += "  FROM\r\n";
      d.CommandCreate += "  (\r\n";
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

      // vwSuchtmittelMitVersion
      d = new DBDefinition();
      d.Name = "vwSuchtmittelMitVersion";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwSuchtmittelMitVersion\r\n";
      d.CommandCreate += "AS\r\n";
      // Typ tags the source table: 1 for Suchtmittel, 2 for StaerkeStueck, 3 for
      // SubstanzUmrechnung. RefNr points to the parent Suchtmittel, with -1 for Suchtmittel rows,
      // which have none.
      d.CommandCreate += "  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck \r\n";
      d.CommandCreate += "  UNION \r\n";
      d.CommandCreate += "  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')\r\n";
      d.CommandDrop += "  DROP VIEW vwSuchtmittelMitVersion\r\n";
      lstViews.Add(d);

      
      // vwBuchungsjahresliste
      d = new DBDefinition();
      d.Name = "vwBuchungsjahresliste";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwBuchungsjahresliste\r\n";
      d.CommandCreate += "AS\r\n";
      // Lists each year once: years with at least one position in ChangesetInformation, and years
      // with any Abschluss.
      d.CommandCreate += "  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0\r\n";
      d.CommandCreate += "  UNION\r\n";
      d.CommandCreate += "  SELECT Jahr FROM Abschluss\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')\r\n";
      d.CommandDrop += "  DROP VIEW vwBuchungsjahresliste\r\n";
      lstViews.Add(d);



      // vwDistinctPZN
      d = new DBDefinition();
      d.Name = "vwDistinctPZN";
      d.CommandCreate = "";
      d.CommandCreate += "CREATE VIEW vwDistinctPZN\r\n";
      d.CommandCreate += "AS\r\n";
      // Term 1 marks rows from StaerkeStueck. The WHERE test on Suchtmittel.SG2_Kz drops
      // StaerkeStueck rows with no matching Suchtmittel, because their SG2_Kz is NULL, so the LEFT
      // JOIN acts like an inner join here.
      d.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,\r\n";
      d.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      // IsSubstanz is 1 only when Suchtmittel.Typ is 1; any other value, including NULL, gives 0.
      d.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      d.CommandCreate += "      cast(1 as int) as Term\r\n";
      d.CommandCreate += "      FROM StaerkeStueck\r\n";
      d.CommandCreate += "           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      d.CommandCreate += "      WHERE \r\n";
      d.CommandCreate += "      --PZN IS NOT NULL AND PZN <> '' AND \r\n";
      d.CommandCreate += "      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      d.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      d.CommandCreate += "      --AND StaerkeStueck.IstAktiv = 1\r\n";
      d.CommandCreate += "  UNION\r\n";
      // The label adds the quantity and unit. '.000' is removed wherever it occurs in the cast
      // text, so a Mengeninhalt printed as 10.000 with Einheit 'E' appends ' 10 E', while 2.500
      // stays '2.500'.
      d.CommandCreate += "      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, \r\n";
      // Takes a StaerkeStueckNr belonging to the same Suchtmittel, or NULL when that Suchtmittel
      // has none.
      d.CommandCreate += "      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,\r\n";
      d.CommandCreate += "      Suchtmittel.Flunitrazepam, \r\n";
      d.CommandCreate += "      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,\r\n";
      // Term 2 marks rows that come from SubstanzUmrechnung.
      d.CommandCreate += "      cast(2 as int) as Term\r\n";
      d.CommandCreate += "      FROM SubstanzUmrechnung\r\n";
      d.CommandCreate += "           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr\r\n";
      // Unlike the first half, this half requires a non-empty PZN as well as SG2_Kz = 0.
      d.CommandCreate += "      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0\r\n";
      d.CommandCreate += "      --AND Suchtmittel.IstDeaktiviert = 0\r\n";
      d.CommandCreate += "      --AND SubstanzUmrechnung.IstAktiv = 1\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')\r\n";
      d.CommandDrop += "  DROP VIEW vwDistinctPZN\r\n";
      lstViews.Add(d);

    }

  }
}
