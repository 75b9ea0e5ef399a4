/*
 * Defines the SQL for schema version 33 as name/command pairs and appends them to three lists:
 * `InitUpgrade` adds a column change to `lstUpgrade` and a version bump to `lstPostUpgrade`, and
 * `InitViews` adds seven views to `lstViews`. Each view entry carries a `CREATE VIEW` text and a
 * drop text guarded by a `sys.views` lookup. Nothing is executed here; the lists are only filled.
 * `vwJournal` joins `vwBelegConf`, and SQL Server rejects a view whose referenced objects do not
 * exist, so `vwBelegConf` has to be created before it.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion033 : DBVersionBase, IDBVersionInit
  {
    public void InitUpgrade()
    {
      // One variable is reused, but each definition gets a fresh instance, so no list entry shares
      // state with another.
      DBDefinition d = null;

      d = new DBDefinition();
      d.Name = "Parameter.SentryEnabled";
      // Adding a `NOT NULL` column with a default makes SQL Server fill every existing `Parameter`
      // row with 1, so the statement works on tables that already have data.
      d.CommandCreate = @"ALTER TABLE Parameter ADD SentryEnabled bit NOT NULL DEFAULT 1";
      d.CommandCreate += "\r\n";
      lstUpgrade.Add(d);

      d = new DBDefinition();
      d.Name = "DBVersion";
      d.CommandCreate = "";
      // The version number goes into `lstPostUpgrade` rather than `lstUpgrade`, which keeps it
      // apart from the schema change.
      d.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 33" + "\r\n";
      lstPostUpgrade.Add(d);

    }
    public void InitViews()
    {
      DBDefinition d = null;

      d = new DBDefinition();
      d.Name = "vwBelegConf";
      d.CommandCreate = "";
      // Keeps only the newest confirmation per `BelegNr`, judged by the highest `BelegConfNr`. For
      // example, if `BelegNr` 7 has `BelegConf` rows 3 and 9, only row 9 comes back with its
      // `ConfStatus`.
      d.CommandCreate += @"CREATE VIEW vwBelegConf AS
  SELECT BelegConf.BelegConfNr, BelegConf.BelegNr, BelegConf.ConfStatus FROM 
  (
    SELECT BelegNr, Max(BelegConfNr) LastBelegConfNr FROM BelegConf
    GROUP BY BelegNr
  ) LastBelegConf
  INNER JOIN BelegConf ON BelegConf.BelegConfNr = LastBelegConf.LastBelegConfNr
";
      d.CommandDrop = "";
      // The existence check makes the drop a no-op when the view is absent, so it can run on a
      // fresh database.
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwBelegConf')
  DROP VIEW vwBelegConf
";
      lstViews.Add(d);

      d = new DBDefinition();
      // Journal view joining booking positions with their `Beleg`, partner, product, users and
      // latest confirmation, unioned with `Abschluss` (inventory/year-end) rows shaped to the same
      // columns.
      d.Name = "vwJournal";
      d.CommandCreate = "";
      // Both SELECTs must keep the same column count and order for the `UNION`, and `UNION` also
      // removes duplicate rows. `GPName` takes `Lieferant.Name`, or else "Nachname Vorname, Titel"
      // with nulls turned into ''. `ConfStatus` is -1 when no confirmation exists. `HatDokument`
      // is 1 when any non-deleted document is attached. `Abschluss` rows get `JournalNr` =
      // -`AbschlussNr` (5 gives -5), which keeps them apart from `PositionNr` values while both
      // keys are positive. `Typ` 1/2 maps to `BelegArt` 401/402, and for `Typ` 1 the `Bemerkung`
      // becomes e.g. "Journalnummern: 10 - 20" plus CRLF and the remark.
      d.CommandCreate += @"CREATE VIEW vwJournal AS
SELECT 
  Position.PositionNr as JournalNr,
  Position.JournalNummer as JournalNummer,
  Beleg.BelegNr,
  Beleg.LieferantNr,
  Beleg.KundeNr,
  Beleg.BelegNummer,
  Beleg.Datum,
  Beleg.Jahr,
  Beleg.BelegArt,
  Coalesce(Beleg.RezeptNummer, Beleg.Auftragsnummer) AS RezeptNummer,
  Beleg.SGVignetteNummer,
  Coalesce(vwBelegConf.ConfStatus, -1) AS ConfStatus,
  vwBelegConf.BelegConfNr AS BelegConfNr,
  Kunde.SVNr,
    Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,
  Kunde.KundenNummer,
  
  StaerkeStueck.GesamtBezeichnung,	
  StaerkeStueck.StueckZahl as StueckZahlPkg,
  StaerkeStueck.StaerkeNr,
  StaerkeStueck.Staerke,
  StaerkeStueck.IstBestellbar,
  StaerkeStueck.PZN,
  Position.Menge,
  Position.AbgabeStueck,
  Position.StueckVoll,
  Position.PositionNr,
  Position.Bemerkung,
  Position.IstDokuZeile,
  null as BemerkungAufgehoben,
  Position.StaerkeStueckNr,
  Position.LagerstandSG3,
  Suchtmittel.SuchtmittelNr,
  Suchtmittel.Einheit, 
  Suchtmittel.Bezeichnung, 
  Suchtmittel.Typ,
  Suchtmittel.IstAnbruchZulaessig,
  Erfasser.BenutzerName as Erfasser,
  Signator.BenutzerName as Signator,
  Korrigiert,
  KorrigiertVon,	
  Position.LastChanged as PosLastChanged,
  Beleg.LastChanged as BelegLastChanged,
  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr
						WHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,
  cast(1 as bit) as Status
  FROM Position 
        INNER JOIN Beleg 
               ON Position.BelegNr = Beleg.BelegNr
        LEFT JOIN Lieferant 
               ON Lieferant.LieferantNr = Beleg.LieferantNr
        LEFT JOIN Kunde 
               ON Kunde.KundeNr = Beleg.KundeNr
        LEFT JOIN StaerkeStueck 
               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr
        LEFT JOIN Suchtmittel 
               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr
        LEFT JOIN Benutzer as Erfasser
               ON Position.Sig_Erfasser = Erfasser.BenutzerNr
        LEFT JOIN Benutzer as Signator
               ON Position.Sig_Signator = Signator.BenutzerNr
        LEFT JOIN vwBelegConf ON Beleg.BelegNr = vwBelegConf.BelegNr
  UNION
  SELECT 
  -1 * Abschluss.AbschlussNr as JournalNr,
  Abschluss.JournalNummer as JournalNummer,
  Abschluss.AbschlussNr AS BelegNr,
  -1 AS LieferantNr,
  -1 AS KundeNr,
  AbschlussNummer AS BelegNummer,
  DatumStichtag AS Datum,
  Jahr AS Jahr,
  case Typ when 1 then 401 when 2 then 402 else 0 end AS BelegArt,
  NULL AS RezeptNummer,
  NULL AS SGVignetteNummer,
  NULL AS ConfStatus,
  -1 AS BelegConfNr,
  '' AS SVNr,
  '' AS GPName,
  '' AS KundenNummer,
  
  case Typ when 1 then 'Inventur' when 2 then 'Jahresabschluss' else 'Unbekannt' end AS GesamtBezeichnung,	
  0 AS StueckZahlPkg,
  0 AS StaerkeNr,
  '' AS Staerke,
  cast(0 as bit) AS IstBestellbar,
  null as PZN,
  0 AS Menge,
  null AS AbgabeStueck,
  null AS StueckVoll,
  0 AS PositionNr,
  case Typ when 1 then ('Journalnummern: ' + cast(Abschluss.JournalNummerVon as nvarchar(10)) + ' - ' + cast(Abschluss.JournalNummerBis as nvarchar(10))
                          + (case when Coalesce(Abschluss.Bemerkung, '') = '' then '' else char(13) + char(10) + Abschluss.Bemerkung end))
                when 2 then Abschluss.Bemerkung 
                else '' end AS Bemerkung,
  cast(0 as bit) AS IstDokuZeile,
  BemerkungAufgehoben,
  0 AS StaerkeStueckNr,
  NULL AS LagerstandSG3,
  NULL AS SuchtmittelNr,
  NULL AS Einheit, 
  NULL AS Bezeichnung, 
  NULL AS Typ,
  cast(0 as bit) AS IstAnbruchZulaessig,
  Erfasser.BenutzerName as Erfasser,
  Signator.BenutzerName as Signator,
  0 AS Korrigiert,
  0 AS KorrigiertVon,	
  0 AS PosLastChanged,
  0 AS BelegLastChanged,
  case when (SELECT Count(*) FROM DokumentZuordnung LEFT JOIN Dokument ON DokumentZuordnung.DokumentZuordnungNr = Dokument.DokumentZuordnungNr
						WHERE DokumentZuordnung.AbschlussNr = Abschluss.AbschlussNr AND DokumentNr IS NOT NULL AND IstGeloescht = 0) > 0 THEN 1 ELSE 0 END AS HatDokument,
  cast(Status as bit) AS Status
  FROM Abschluss
  LEFT JOIN Benutzer as Erfasser
               ON Abschluss.Sig_Erfasser = Erfasser.BenutzerNr
        LEFT JOIN Benutzer as Signator
               ON Abschluss.Sig_Signator = Signator.BenutzerNr
  --WHERE Status = 1" + "\r\n";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwJournal')
  DROP VIEW vwJournal
";
      // This is added after `vwBelegConf`, the view it joins.
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwJournalMinimal";
      d.CommandCreate = "";
      // Position-only subset of the journal: no `Abschluss` rows, no confirmation, user, document
      // or status columns. It uses the same `GPName` rule as `vwJournal`.
      d.CommandCreate += @"CREATE VIEW vwJournalMinimal AS
SELECT 
  Position.JournalNummer as JournalNummer,
  Beleg.BelegNummer,
  Beleg.Datum,
  Beleg.Jahr,
  Beleg.BelegArt,
  StaerkeStueck.GesamtBezeichnung,	
  StaerkeStueck.StueckZahl as StueckZahlPkg,
  StaerkeStueck.StaerkeNr,
  StaerkeStueck.Staerke,
  Position.Menge,
  Position.AbgabeStueck,
  Position.PositionNr,
  Position.Bemerkung,
  Position.StaerkeStueckNr,
  Position.LagerstandSG3,
  Suchtmittel.SuchtmittelNr,
  Suchtmittel.Einheit, 
  Suchtmittel.Bezeichnung, 
  Suchtmittel.Typ,
  Kunde.SVNr,
  Coalesce(Lieferant.Name, Coalesce(Kunde.Nachname, '') + ' ' + Coalesce(Kunde.Vorname, '') + ', ' + Coalesce(Kunde.Titel, '')) as GPName,
  Kunde.KundenNummer,
  Position.LastChanged as PosLastChanged,
  Beleg.LastChanged as BelegLastChanged
  FROM Position 
        INNER JOIN Beleg 
               ON Position.BelegNr = Beleg.BelegNr
        LEFT JOIN StaerkeStueck 
               ON Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr
        LEFT JOIN Suchtmittel 
               ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr
        LEFT JOIN Lieferant 
               ON Lieferant.LieferantNr = Beleg.LieferantNr
        LEFT JOIN Kunde 
               ON Kunde.KundeNr = Beleg.KundeNr
";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwJournalMinimal')
  DROP VIEW vwJournalMinimal
";
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwSuchtmittelVersion";
      d.CommandCreate = "";
      // Single-row change marker: the largest `LastChanged` across seven master-data tables, cast
      // to bigint. An empty table contributes 0 through `Coalesce`, so the result is 0 only when
      // no table has a value. If `Kunde` has max 120 and the others lower, `MX` is 120.
      d.CommandCreate += @"CREATE VIEW vwSuchtmittelVersion
AS
  SELECT coalesce(cast(Max(Mx) as bigint), 0) as MX
  FROM
  (
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM StaerkeStueck
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Suchtmittel
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM SubstanzUmrechnung
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Parameter
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Benutzer
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Lieferant
    UNION
    SELECT Coalesce(Max(LastChanged),0) AS Mx FROM Kunde
  ) x
";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelVersion')
  DROP VIEW vwSuchtmittelVersion
";
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwSuchtmittelMitVersion";
      d.CommandCreate = "";
      // Lists each `Suchtmittel` (`Typ` 1, `RefNr` -1), `StaerkeStueck` (`Typ` 2) and
      // `SubstanzUmrechnung` (`Typ` 3) row with its `LastChanged`. `RefNr` points to the owning
      // `SuchtmittelNr`, and `Typ` keeps equal `Id` values from different tables distinct.
      d.CommandCreate += @"CREATE VIEW vwSuchtmittelMitVersion
AS
  SELECT 1 AS Typ, SuchtmittelNr AS Id, -1 as RefNr, LastChanged FROM Suchtmittel 
  UNION 
  SELECT 2 AS Typ, StaerkeStueckNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM StaerkeStueck 
  UNION 
  SELECT 3 AS Typ, SubstanzUmrechnungNr AS Id, SuchtmittelNr as RefNr, LastChanged FROM SubstanzUmrechnung
";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwSuchtmittelMitVersion')
  DROP VIEW vwSuchtmittelMitVersion
";
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwBuchungsjahresliste";
      d.CommandCreate = "";
      // Years that have booked positions (`PositionsCount` > 0) or any `Abschluss`; `UNION`
      // returns each year once.
      d.CommandCreate += @"CREATE VIEW vwBuchungsjahresliste
AS
  SELECT Jahr FROM ChangesetInformation WHERE PositionsCount > 0
  UNION
  SELECT Jahr FROM Abschluss
";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwBuchungsjahresliste')
  DROP VIEW vwBuchungsjahresliste
";
      lstViews.Add(d);

      d = new DBDefinition();
      d.Name = "vwDistinctPZN";
      d.CommandCreate = "";
      // `Term` 1 rows come from `StaerkeStueck`, `Term` 2 rows from `SubstanzUmrechnung`. Both
      // keep only `SG2_Kz` = 0, and because that filter is on the left-joined `Suchtmittel`, rows
      // without a matching `Suchtmittel` drop out. Only the second branch excludes empty PZNs. It
      // labels items as name, amount and unit, with '.000' stripped, so 50.000 and 'mg' give "… 50
      // mg". Its `StaerkeStueckNr` is any one `StaerkeStueck` row of that `Suchtmittel`.
      d.CommandCreate += @"CREATE VIEW vwDistinctPZN
AS
      SELECT DISTINCT PZN, GesamtBezeichnung, StaerkeStueckNr,
      Suchtmittel.Flunitrazepam, 
      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,
      cast(1 as int) as Term
      FROM StaerkeStueck
           LEFT JOIN Suchtmittel ON StaerkeStueck.SuchtmittelNr = Suchtmittel.SuchtmittelNr
      WHERE 
      --PZN IS NOT NULL AND PZN <> '' AND 
      Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0
      --AND Suchtmittel.IstDeaktiviert = 0
      --AND StaerkeStueck.IstAktiv = 1
  UNION
      SELECT DISTINCT PZN, GesamtBezeichnung + ' ' + REPLACE(cast(Mengeninhalt as nvarchar(100)), '.000', '') + ' ' + Suchtmittel.Einheit, 
      (SELECT TOP 1 StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = Suchtmittel.SuchtmittelNr) StaerkeStueckNr,
      Suchtmittel.Flunitrazepam, 
      case when Suchtmittel.Typ = 1 then cast(1 as bit) else cast(0 as bit) end AS IsSubstanz,
      cast(2 as int) as Term
      FROM SubstanzUmrechnung
           LEFT JOIN Suchtmittel ON SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr
      WHERE PZN IS NOT NULL AND PZN <> '' AND Suchtmittel.SG2_Kz = 0 --AND Suchtmittel.Flunitrazepam = 0
      --AND Suchtmittel.IstDeaktiviert = 0
      --AND SubstanzUmrechnung.IstAktiv = 1
";
      d.CommandDrop = "";
      d.CommandDrop += @"IF EXISTS(SELECT * FROM sys.views where name = 'vwDistinctPZN')
  DROP VIEW vwDistinctPZN
";
      lstViews.Add(d);
    }
  }
}
