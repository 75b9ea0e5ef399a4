/*
 * Builds the SQL Server stored procedures for this database version as text; nothing here touches
 * a database. InitProcs makes one DBDefinition per procedure, assembles the CREATE PROCEDURE
 * script in CommandCreate line by line, puts a guarded DROP in CommandDrop, and appends the object
 * to the inherited lstProcs list. The procedures cover stock calculation and year-end closing:
 * spGetLagerstand feeds the closing checks, the closing itself and the reorganisation. Others
 * handle scan queues with client heartbeats, upload claims on BelegConf rows, consistency checks,
 * and backup and update helpers. Several procedures call each other by name or share state through
 * AbschlussCheck, TemporaryCheckDisable and the ReorgFlag columns, so their scripts have to stay
 * consistent with each other.
 */
using System.Collections.Generic;
using System.Linq;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion020 : DBVersionBase, IDBVersionInit
  {
    #region IDBVersion Members

    /// <summary>
    /// Appends the procedures of this version to lstProcs in source order, one DBDefinition each.
    /// Each CommandCreate begins with CREATE PROCEDURE, which SQL Server accepts only as the first
    /// statement of a batch, so each script has to be executed as a batch of its own. Each
    /// CommandDrop checks sys.procedures by name first, so running it when the procedure is absent
    /// does nothing. Nothing here looks at entries already in lstProcs, so a second call appends
    /// every definition again.
    /// </summary>
    public void InitProcs()
    {
      // One variable serves every block. Each block assigns a fresh DBDefinition before filling
      // it, so objects already appended to lstProcs are not changed by later blocks.
      DBDefinition d = null;

      #region Prozedur: UpdateGesamtBezeichnung

      // UpdateGesamtBezeichnung recomputes the display name of one StaerkeStueck row from the
      // parts passed in and stores it. It returns no result set.
      d = new DBDefinition()
      {
        Name = "UpdateGesamtBezeichnung",
        CommandCreate = "",
      };
      // Every part of the name comes in as a parameter; the row itself is only located by
      // @StaerkeStueckNr and is not read. Example: 'Substanz A', '  10 mg', @HatStueckZahl 1,
      // @StueckZahl 20, @Einheit 'Stk' gives 'Substanz A 10 mg - 20 Stk'.
      d.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
      d.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
      d.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
      // The strength and the piece part are appended only when a strength is given and is not the
      // text '0'. With NULL or '0' the name is just @Bezeichnung, even when a piece count is set.
      // LTRIM removes leading blanks of the strength but keeps trailing ones.
      d.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
      d.CommandCreate += "    BEGIN \r\n";
      d.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
      // The piece part needs both the flag and a non-NULL count. Under the default
      // CONCAT_NULL_YIELDS_NULL setting, a NULL @Einheit turns the whole concatenation, and so the
      // stored name, into NULL.
      d.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
      d.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
      d.CommandCreate += "    END\r\n";
      // An unknown @StaerkeStueckNr matches no row; the procedure then changes nothing and raises
      // no error.
      d.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
      d.CommandCreate += "END\r\n";

      // The drop script looks the procedure up in sys.procedures first, so it can run before the
      // first install and any number of times.
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
      d.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: Journalnummer des aktuellen Jahres holen

      // spGetJournalCS returns one string column, Col1, built from the bookings of @Jahr and from
      // the Abschluss table. It reads the per-year totals that spUpdateChangesetInformation keeps
      // in ChangesetInformation and does not count Positions itself.
      d = new DBDefinition()
      {
        Name = "spGetJournalCS",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // A year has no ChangesetInformation row when it has no Beleg, or when the totals were not
      // refreshed after its first Beleg. In that case only the Abschluss part is returned, as two
      // fields. Example: 3 Abschluss rows with highest LastChanged 8812 give '3__8812'. An empty
      // Abschluss table gives '0__0', because Coalesce turns the missing maximum into 0.
      d.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
      d.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // With a row, the string has four fields joined by '__': the positions counted for the year,
      // the Abschluss count, the highest Abschluss LastChanged, and the sum of the year's highest
      // Position and Beleg LastChanged values. Example: 120 positions, 3 Abschluss rows, 8812, and
      // 900 + 450 give '120__3__8812__1350'. The number of fields tells the two branches apart.
      d.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
      d.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
      d.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
      d.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: Protokollnummer des aktuellen Jahres holen
      
      // spGetProtokollCS summarises the whole Protokoll table as '<row count>__<highest
      // ProtokollNr>'. Example: 57 rows whose highest number is 312 give '57__312'.
      d = new DBDefinition()
      {
        Name = "spGetProtokollCS",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
      d.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
      // The TOP 1 assignment leaves @ProtokollNr NULL when the table is empty. That case returns
      // the literal 'empty' instead of a count string.
      d.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
      d.CommandCreate += "    SELECT 'empty' as Result\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: MaxId des Abschlusses holen

      // Returns one unnamed column: the highest LastChanged in Abschluss, or 0 for an empty table.
      // spGetJournalCS computes the same value for its Abschluss field.
      d = new DBDefinition()
      {
        Name = "spGetAbschlussCS",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: Lagerstand

      // spGetLagerstand computes the stock, Anzahl, of each StaerkeStueck as of @Stichtag in two
      // passes. The first pass finds, per item, the newest year holding an opening-balance Beleg
      // (IstEBBeleg = 1) up to the Stichtag's year. The second pass sums the Position quantities
      // from that opening balance onward. The inventory check, the closing check, the closing and
      // the reorganisation all call it with @AddDetails = 0 and capture its rows with INSERT ...
      // EXEC.
      d = new DBDefinition()
      {
        Name = "spGetLagerstand",
        CommandCreate = "",
      };

      // @StaerkeStueckNr = -1 selects all items; any other value selects one item.
      // @BelegNummerExclude = -1 or -2 excludes nothing. Any other value drops that Beleg, and on
      // the Stichtag itself it also drops every Beleg with an equal or higher number; 0 keeps all
      // same-day Belege. @AddDetails = 0 returns only the computed table, and 1 adds columns from
      // StaerkeStueck and Suchtmittel.
      d.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // @Jahr is the calendar year of the Stichtag. Beleg.Jahr is compared with it, not with the
      // date, so a Beleg is placed by its booking year.
      d.CommandCreate += "  DECLARE @Jahr int\r\n";
      d.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      d.CommandCreate += "    \r\n";
      // #ttBestandInfo holds one row per item: its display name; BestandsJahr, the highest Jahr
      // among its opening-balance Belege up to @Jahr, or NULL if there is none; and LastOrder, the
      // latest Datum among its Belege with BelegArt 0.
      d.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
      d.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
      d.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
      // MAX over a CASE picks the newest opening-balance year from all joined rows. Example: an
      // item with opening-balance Belege in 2012 and 2014 gets BestandsJahr 2014 for a Stichtag in
      // 2015, and 2012 for a Stichtag in 2013.
      d.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
      d.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
      d.CommandCreate += "  FROM StaerkeStueck SS \r\n";
      d.CommandCreate += "    LEFT JOIN Position \r\n";
      d.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
      d.CommandCreate += "    LEFT JOIN Beleg \r\n";
      d.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
      // Because the year test sits in WHERE, it applies to the outer-joined rows as well. An item
      // with no Position on a Beleg of year @Jahr or earlier has a NULL Jahr, fails the test and
      // gets no row. Items never booked therefore do not appear in the result at all.
      d.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
      d.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
      d.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
      d.CommandCreate += "  \r\n";
      // #ttLagerstand has the same five columns, in the same order, as the tables the calling
      // procedures declare for INSERT ... EXEC. Adding or reordering a column here breaks those
      // callers unless their tables change with it.
      d.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
      d.CommandCreate += "  SELECT \r\n";
      d.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
      d.CommandCreate += "     GesamtBezeichnung,\r\n";
      d.CommandCreate += "     BestandsJahr, \r\n";
      d.CommandCreate += "     LastOrder,\r\n";
      // Menge is summed as stored, sign included; the negative-stock checks elsewhere in this file
      // test for a sum below zero. Coalesce gives 0 rather than NULL when the sum has no values.
      d.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
      d.CommandCreate += "    FROM Position \r\n";
      d.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
      // The RIGHT JOIN keeps every #ttBestandInfo row in the join, but the WHERE tests on Beleg
      // columns reject rows without a matching Position. An item therefore appears only if at
      // least one of its bookings passes all the filters below.
      d.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
      d.CommandCreate += "    WHERE \r\n";
      d.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
      d.CommandCreate += "    AND Jahr <= @Jahr\r\n";
      // This test removes the excluded Beleg outright. The same-day rule further down additionally
      // limits which Belege dated exactly on the Stichtag are counted.
      d.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
      d.CommandCreate += "     AND\r\n";
      d.CommandCreate += "     (\r\n";
      d.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
      // An opening-balance Beleg counts only if it belongs to BestandsJahr. Older opening balances
      // are skipped, because the newest one already carries their totals forward, as
      // spDoJahresAbschluss computes them.
      d.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
      d.CommandCreate += "      OR\r\n";
      d.CommandCreate += "      -- wenn kein EBBeleg\r\n";
      // Ordinary Belege count when they lie between the opening-balance year (or any earlier year,
      // if the item has no opening balance) and @Jahr, and before the Stichtag. Example, Stichtag
      // 2014-03-10 00:00 and BestandsJahr 2014: a Beleg of 2013 is skipped and one of 2014-03-09
      // counts. One dated exactly 2014-03-10 00:00 counts only if @BelegNummerExclude is 0, -1 or
      // -2, or if its BelegNr is below that value.
      d.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
      d.CommandCreate += "      AND \r\n";
      d.CommandCreate += "      (\t\r\n";
      d.CommandCreate += "        (\r\n";
      d.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
      d.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
      d.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
      // AND binds tighter than OR, so the test reads: dated before the Stichtag, or dated exactly
      // on it and admitted by the number rule. Datum is compared as a full datetime, so a Beleg at
      // 10:00 on the Stichtag's day is later than a midnight Stichtag and is not counted.
      d.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
      d.CommandCreate += "        )\r\n";
      d.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
      d.CommandCreate += "        (\r\n";
      // When an opening balance exists, Belege of years before BestandsJahr are left out, because
      // the opening balance already includes them.
      d.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
      d.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
      d.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
      d.CommandCreate += "        )\r\n";
      d.CommandCreate += "      )\r\n";
      d.CommandCreate += "     )\r\n";
      d.CommandCreate += "     )\r\n";
      // Grouping by the four carried columns gives one row per item. GesamtBezeichnung,
      // BestandsJahr and LastOrder already hold a single value per item in #ttBestandInfo, so they
      // do not split groups.
      d.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
      d.CommandCreate += "       GesamtBezeichnung,\r\n";
      d.CommandCreate += "       BestandsJahr, \r\n";
      d.CommandCreate += "       LastOrder\r\n";
      d.CommandCreate += "       \r\n";
      // @AddDetails = 0 returns exactly the five #ttLagerstand columns, which is the shape the
      // callers in this file insert into their own tables.
      d.CommandCreate += "  IF @AddDetails = 0\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // The detail form adds item and substance columns through LEFT JOINs, so a stock row is
      // still returned when its StaerkeStueck or Suchtmittel row is absent. GesamtBezeichnung then
      // appears twice: once from L.* and once from StaerkeStueck.
      d.CommandCreate += "  SELECT  L.*,\r\n";
      d.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
      d.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
      d.CommandCreate += "          Suchtmittel.Typ,\r\n";
      d.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
      d.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
      d.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
      d.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
      d.CommandCreate += "  FROM #ttLagerstand L\r\n";
      d.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
      d.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
      d.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
      d.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
      d.CommandCreate += "  END\r\n";
      // Only #ttLagerstand is dropped explicitly. A local temporary table created inside a
      // procedure is dropped automatically when that procedure ends, and that also covers
      // #ttBestandInfo.
      d.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";

      // spGetLagerstand is appended ahead of the four procedures further down that execute it. SQL
      // Server resolves a called procedure's name when the call runs, not when the caller is
      // created.
      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCheckCanDoInventur

      // spCheckCanDoInventur decides whether an inventory may be taken as of @Stichtag. It returns
      // one row: CanDo plus four flags naming the checks that failed. Every check runs even after
      // an earlier one has failed, so all reasons are reported together. CanDo ends as 1 only when
      // no flag is set, because each failing check clears it and sets its own flag.
      d = new DBDefinition()
      {
        Name = "spCheckCanDoInventur",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @Jahr int\r\n";
      d.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
      d.CommandCreate += "  SET @bCanDo = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
      d.CommandCreate += "  SET @bDBLeer = 0\r\n";
      d.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
      d.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
      d.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
      d.CommandCreate += "  IF(\r\n";
      // Unsigned means Sig_Signator is NULL. Opening-balance Belege are exempt, and a Beleg counts
      // only if it has at least one Position, so empty Belege do not block. For Abschluss rows
      // only Status 1 is examined. This check ignores the Stichtag and covers every year.
      d.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
      d.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
      d.CommandCreate += "  ) \r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
      // The year counts as closed when there is any Beleg in @Jahr or earlier and an
      // opening-balance Beleg exists for a later year. Example: a Stichtag of 2014-12-31 with a
      // 2015 opening balance sets JahrAbgeschlossen; with only 2014 Belege it does not.
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
      d.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
      // An empty database, with no Beleg, Abschluss or Position row at all, also blocks the
      // inventory and is reported as DBLeer.
      d.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bDBLeer = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
      // This table repeats the five-column result of spGetLagerstand with @AddDetails = 0. INSERT
      // ... EXEC fails if the two shapes differ.
      d.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
      // The arguments select all items (-1), exclude no Beleg while counting every same-day Beleg
      // (-2), and request no detail columns (0).
      d.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
      d.CommandCreate += "  \r\n";
      // Negative stock blocks only for items whose substance has Flunitrazepam = 0; items of
      // substances flagged 1 may be below zero without blocking. The inner joins also leave out
      // stock rows whose item or substance row no longer exists.
      d.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
      d.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
      d.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
      d.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      // Each flag was set to 0 at the start, so every column of the result is 0 or 1 and never
      // NULL.
      d.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
      d.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";

      lstProcs.Add(d);

      #endregion
      
      #region Prozedur: spCheckCanDoJahresabschluss

      // spCheckCanDoJahresabschluss decides whether the year of @Stichtag may be closed. It
      // returns CanDo with eight detail flags and also stores CanDo in AbschlussCheck.
      // spDoJahresAbschluss refuses to run while AbschlussCheck holds a CanDo = 0 row, so the
      // outcome of the latest check is what gates the closing.
      d = new DBDefinition()
      {
        Name = "spCheckCanDoJahresabschluss",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @Jahr int\r\n";
      d.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
      d.CommandCreate += "  SET @bCanDo = 1\r\n";
      d.CommandCreate += "  \r\n";
      // The six numbered flags and the two 'intern' flags all go to the caller. Check_3 and
      // Check_4 only inform and leave CanDo unchanged; every other flag is set together with CanDo
      // = 0.
      d.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
      d.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
      d.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
      d.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
      d.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
      d.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
      d.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
      d.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
      d.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
      // Check_1_NAD_g_NULL is the flag this empty-database test sets: no Beleg, Abschluss or
      // Position row at all.
      d.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
      // An Abschluss with Typ 2 and Status 1 in the Stichtag's year blocks a second closing of
      // that year.
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
      // Blocks when Belege exist before @Jahr but no opening-balance Beleg exists up to @Jahr,
      // meaning no earlier year has been closed. Example: Stichtag 2015-12-31, Belege from 2014
      // and no opening balance in 2015 or earlier sets LetztesJahrNichtAbgeschlossen. A database
      // whose first bookings are in @Jahr passes, because no Beleg lies in @Jahr - 1 or earlier.
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
      d.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "  SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
      d.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
      // The same call as in the inventory check: all items, stock taken as of @Stichtag, same-day
      // Belege included.
      d.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
      d.CommandCreate += "  \r\n";
      // As in the inventory check, items of substances with Flunitrazepam = 1 are exempt from the
      // negative-stock rule.
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
      d.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
      d.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
      d.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
      // Unlike the inventory check, unsigned Belege and Abschluss rows count only up to @Jahr, so
      // unsigned bookings of a later year do not block closing this one.
      d.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
      d.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
      d.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
      d.CommandCreate += "    )\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCanDo = 0\r\n";
      d.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @aktTime datetime\r\n";
      // The date cases below use the server clock (getdate()), so the outcome follows the database
      // server's date, not the client's.
      d.CommandCreate += "  SET @aktTime = getdate()\r\n";
      d.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
      d.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
      d.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
      d.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
      // Three exclusive cases, decided by the server date. A Stichtag in an earlier year sets
      // Check_4 and keeps CanDo. A Stichtag in the current year while today is 31 December sets
      // Check_3 and keeps CanDo. Anything else, such as a current-year Stichtag on another day or
      // a future year, sets Check_2 and clears CanDo. Example: on 2015-06-01 a Stichtag of
      // 2014-12-31 passes and 2015-12-31 does not; on 2015-12-31 both pass this test.
      d.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "  SET @bCanDo = 0  \r\n";
      d.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      // AbschlussCheck is emptied and refilled with one row, so after each call it holds just the
      // latest outcome, and spDoJahresAbschluss reads that row. These statements also run when the
      // check fails, so a failed check blocks closing until a later check passes.
      d.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
      d.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
      d.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
      d.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
      d.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
      d.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
      d.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
      d.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
      d.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
      d.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
      d.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDoJahresAbschluss

      // spDoJahresAbschluss closes year @Jahr by creating the opening-balance Beleg of @Jahr + 1.
      // With @InsertSums = 1 it also adds one opening Position per item carrying that item's
      // total. The signature fields and @AltbestandKey are written onto the Beleg and onto each
      // Position. RAISERROR with severity 16 reports an error but does not stop the batch, so the
      // @bCheckPossible flag is what keeps the later steps from running after a failed test.
      d = new DBDefinition()
      {
        Name = "spDoJahresAbschluss",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
      d.CommandCreate += "  SET @bCheckPossible = 1\r\n";
      d.CommandCreate += "  \r\n";
      // Reads the row left by spCheckCanDoJahresabschluss. A failed latest check blocks here; an
      // empty AbschlussCheck table lets the closing go ahead.
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      d.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
      d.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      d.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
      d.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
      d.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
      d.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
      d.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
      d.CommandCreate += " -- BEGIN\r\n";
      d.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
      d.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
      d.CommandCreate += " -- END\r\n";
      d.CommandCreate += "  \r\n";
      // From here on, @Jahr is the year that receives the opening balance. Example: closing 2014
      // creates a Beleg with Jahr 2015, dated 1 January 2015.
      d.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
      // An opening-balance Beleg already present in the target year means this year was closed
      // before, so nothing is created.
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      d.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // This runs after the increment. With @Jahr = 2015 (closing 2014) it blocks when a Beleg of
      // 2013 or earlier exists but no 2014 opening balance does, that is, when 2013 was never
      // closed. A database whose first Belege are from 2014 passes.
      d.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
      d.CommandCreate += "    BEGIN\r\n";
      d.CommandCreate += "      SET @bCheckPossible = 0\r\n";
      d.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
      d.CommandCreate += "    END\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DECLARE @BelegNummer int\r\n";
      d.CommandCreate += "    SET @BelegNummer = 0\r\n";
      d.CommandCreate += "    DECLARE @Datum datetime\r\n";
      // Both dates are cast from text: '01.01.' or '05.01.' followed by the year and midnight. SQL
      // Server reads such strings according to the session's DATEFORMAT/language setting, so a
      // different setting changes the resulting date or makes the cast fail. @Datum0501 is the
      // cut-off for the stock comparison below.
      d.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
      d.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
      d.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
      d.CommandCreate += "    DECLARE @BelegArt int\r\n";
      // BelegArt 102 and BelegNummer 0 are fixed for every opening-balance Beleg this procedure
      // creates. IstEBBeleg = 1 is the column the other procedures test to recognise it.
      d.CommandCreate += "    SET @BelegArt = 102\r\n";
      d.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
      d.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
      d.CommandCreate += "    DECLARE @BelegNr int\r\n";
      // SCOPE_IDENTITY returns the id generated by the INSERT just above in this scope, unaffected
      // by identity values from triggers or nested calls. The opening Positions attach to this
      // BelegNr.
      d.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
      d.CommandCreate += "    \r\n";
      // The year goes back to the closed year, because the totals below sum bookings up to and
      // including that year.
      d.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
      d.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    IF(@InsertSums = 1)\r\n";
      d.CommandCreate += "    BEGIN   \r\n";
      // The stock at the cut-off date in the new year is taken before any opening Position exists.
      // At that point spGetLagerstand still finds an item's older opening balance, because it
      // locates opening balances through their Positions, and sums from there. Afterwards it
      // starts from the new opening balance. If the inserted totals are right, the two snapshots
      // agree for every item.
      d.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
      d.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // Adds one Position per item found in AZ, each with JournalNummer 0, PositionsNummer 1000
      // and Bemerkung 'Eröffnungsbestand'. spCheckConsistencyPosition leaves JournalNummer 0 out
      // of its uniqueness count, so these shared numbers do not trip that check.
      d.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
      d.CommandCreate += "      SELECT \r\n";
      d.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
      d.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
      // The total repeats the selection rules of spGetLagerstand, without the Stichtag test. It
      // takes the newest opening balance up to the closed year plus every ordinary Beleg from that
      // opening-balance year through the closed year. Example: a 2013 opening balance of 40, 2013
      // movements of -15 and 2014 movements of +5 give 30 when closing 2014. An item with no
      // qualifying rows gets 0 through Coalesce.
      d.CommandCreate += "         Coalesce(\r\n";
      d.CommandCreate += "         (\r\n";
      d.CommandCreate += "           SELECT Sum(Menge) \r\n";
      d.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      d.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
      d.CommandCreate += "           AND\r\n";
      d.CommandCreate += "           (\r\n";
      d.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
      d.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
      d.CommandCreate += "          OR\r\n";
      d.CommandCreate += "          -- wenn kein EBBeleg\r\n";
      d.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
      d.CommandCreate += "            AND \r\n";
      d.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
      d.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
      d.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
      d.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
      d.CommandCreate += "            )\r\n";
      d.CommandCreate += "          )\r\n";
      d.CommandCreate += "           )\r\n";
      d.CommandCreate += "        ), 0),\r\n";
      d.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
      d.CommandCreate += "      FROM \r\n";
      d.CommandCreate += "      (\r\n";
      // AZ lists each item with at least one Position on a Beleg of the closed year or earlier,
      // together with its newest opening-balance year. Items never booked get no opening Position.
      // The correlated subquery above reads BestandsJahr from this AZ row.
      d.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
      d.CommandCreate += "        FROM StaerkeStueck SS \r\n";
      d.CommandCreate += "          LEFT JOIN Position \r\n";
      d.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
      d.CommandCreate += "          LEFT JOIN Beleg \r\n";
      d.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
      d.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
      d.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
      d.CommandCreate += "      ) AZ\r\n";
      d.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
      d.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // The snapshots are joined on item, and any difference in Anzahl raises the error; an item
      // present in only one snapshot is not compared. The error does not remove anything: the new
      // Beleg and its Positions stay unless the caller's transaction is rolled back.
      d.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      d.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      d.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      d.CommandCreate += "      BEGIN\r\n";
      d.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
      d.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      d.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
      d.CommandCreate += "      END\r\n";
      d.CommandCreate += "  END\r\n";
      // This ELSE belongs to the @InsertSums test. Only when no opening Positions were inserted is
      // the new BelegNr returned as a result set.
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT @BelegNr\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDeleteJahresAbschluss

      // spDeleteJahresAbschluss undoes the closing of @Jahr by deleting the opening-balance Beleg
      // of @Jahr + 1 and its Positions. It first clears every ReorgFlag still set on Position and
      // Beleg, so the flags set below mark only the rows of this run.
      d = new DBDefinition()
      {
        Name = "spDeleteJahresAbschluss",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
      d.CommandCreate += "  SET @bCheckPossible = 1\r\n";
      d.CommandCreate += "  \r\n";
      // As in the closing procedure, the opening balance of a closed year is stored in the
      // following year. Example: @Jahr 2014 looks for the opening-balance Beleg with Jahr 2015.
      d.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
      d.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      d.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      // Closings have to be undone newest first: an opening balance in any later year blocks the
      // delete. Both tests run and report independently, since severity 16 does not end the batch.
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      d.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DECLARE @BelegNr int\r\n";
      d.CommandCreate += "    \r\n";
      // spDoJahresAbschluss refuses to create a second opening-balance Beleg for a year, so one
      // BelegNr is expected here.
      d.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
      d.CommandCreate += "    \r\n";
      // The rows are flagged before they are deleted, the same order the other procedures in this
      // file use when they change booked rows. Positions are deleted before their Beleg, so no
      // Position is left pointing at a deleted Beleg.
      d.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
      d.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spReOrderQueue
    
      // spReOrderQueue renumbers the unclaimed scans (ClientAliveSystemId NULL) of queues 0 to 6
      // as SortOrderId 10, 20, 30 and so on, keeping their relative order. This removes the gaps
      // and large offsets left by moves and returns. Claimed scans keep their values, and queues
      // numbered 7 or higher are not touched.
      d = new DBDefinition()
      {
        Name = "spReOrderQueue",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @iQueue INT\r\n";
      d.CommandCreate += "  SET @iQueue = 0\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
      d.CommandCreate += "    FROM\r\n";
      d.CommandCreate += "    (\r\n";
      d.CommandCreate += "      SELECT TemporaryScanId, \r\n";
      d.CommandCreate += "             SortOrderID, \r\n";
      // Ordinary values (above -50000 and not 0) come first, by value, then rows with SortOrderId
      // 0, then rows at or below -50000; ties fall back to TemporaryScanId. Example: the values
      // 35, 0, -60000, 12 and -3 become -3→10, 12→20, 35→30, 0→40 and -60000→50.
      d.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
      d.CommandCreate += "      FROM TemporaryScan \r\n";
      d.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
      d.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
      d.CommandCreate += "    )x\r\n";
      d.CommandCreate += "    WHERE\r\n";
      d.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
      d.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spFillDatendienstId

      // Gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row that lacks a
      // DatendienstGuid a new GUID from newid(). Rows that already have one keep it, so a second
      // run changes nothing.
      d = new DBDefinition()
      {
        Name = "spFillDatendienstId",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE Suchtmittel\r\n";
      d.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
      d.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      d.CommandCreate += "  UPDATE StaerkeStueck\r\n";
      d.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
      d.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      d.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
      d.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
      d.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
      d.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spFillDatendienstIdLieferant

      // The same fill, for Lieferant rows only.
      d = new DBDefinition()
      {
        Name = "spFillDatendienstIdLieferant",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE Lieferant\r\n";
      d.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
      d.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
      d.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spMarkAllStammdatenAsExported

      // Sets DD_Exportiert on suppliers and substances with DD_Eigenpflege = 0 and a
      // DatendienstGuid. Rows without a GUID stay unmarked, so spFillDatendienstId and
      // spFillDatendienstIdLieferant have to run first for those rows to qualify.
      d = new DBDefinition()
      {
        Name = "spMarkAllStammdatenAsExported",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
      d.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
      d.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spPositionsUmbuchung

      // spPositionsUmbuchung moves every booking of @oldStaerkeStueckNr to @newStaerkeStueckNr and
      // logs each moved row under @TransId. Ordinary Positions are simply repointed. On an
      // opening-balance Beleg both items may have a line, so those lines are merged. The new
      // item's line takes the combined quantity and the old line is deleted; if the new item has
      // no line there, the old line is repointed. The procedure returns @TransId.
      d = new DBDefinition()
      {
        Name = "spPositionsUmbuchung",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --TransaktionsId ermitteln\r\n";
      d.CommandCreate += "  --DECLARE @TransId int\r\n";
      d.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
      d.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
      d.CommandCreate += "  -- vorher Protokollieren\r\n";
      // The log is written before the update, because afterwards these rows no longer carry the
      // old item number and could not be selected. @oldSMNr and @newSMNr are recorded only and
      // play no part in selecting rows.
      d.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
      d.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
      d.CommandCreate += "    FROM Position\r\n";
      d.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      d.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "  --dann Umbuchen\r\n";
      // The same EXISTS filter as the log keeps opening-balance lines out of this simple
      // repointing; they are handled below.
      d.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      d.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      d.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
      d.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
      d.CommandCreate += "  -- vorher Protokollieren\r\n";
      // Opening-balance lines of the old item are logged with IstEBBeleg 1 before the merge
      // changes or deletes them.
      d.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
      d.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
      d.CommandCreate += "    FROM Position\r\n";
      d.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      d.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
      d.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
      d.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
      d.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
      d.CommandCreate += "  FROM\r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      d.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
      d.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
      d.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
      d.CommandCreate += "  )BestandSum\r\n";
      d.CommandCreate += "  LEFT JOIN\r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
      d.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
      d.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
      d.CommandCreate += "  )ZeilenOld\r\n";
      d.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
      d.CommandCreate += "  LEFT JOIN   \r\n";
      d.CommandCreate += "  (  \r\n";
      d.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
      d.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
      d.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
      d.CommandCreate += "  )ZeilenNew\r\n";
      d.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
      d.CommandCreate += "  \r\n";
      // The merge plan is logged in PosUmbuchungenEB before any opening-balance line changes, so
      // the original quantities stay on record under the same @TransId.
      d.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
      d.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
      d.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
      d.CommandCreate += "  UPDATE Position \r\n";
      d.CommandCreate += "  SET ReorgFlag = 1\r\n";
      d.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      d.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      d.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
      d.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE Position \r\n";
      d.CommandCreate += "  SET Menge = SumMenge \r\n";
      d.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      d.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      d.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
      d.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      d.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
      // Flags from the merge step are cleared before the next phase flags its own rows.
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE Position \r\n";
      d.CommandCreate += "  SET ReorgFlag = 1\r\n";
      d.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      d.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      d.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      d.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
      d.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE Position \r\n";
      d.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
      d.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      d.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      d.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      d.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
      d.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
      // Clearing every Position flag here means the DELETE below removes only the lines flagged by
      // the next statement, with no flag left over from earlier steps or earlier runs.
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE Position \r\n";
      d.CommandCreate += "  SET ReorgFlag = 1\r\n";
      d.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      d.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      d.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      d.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
      d.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      d.CommandCreate += "  \r\n";
      // The transaction id comes back as the only result set, after the log, move and merge steps.
      d.CommandCreate += "  SELECT @TransId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
      d.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spPositionsUmbuchungLieferant

      // Moves every Beleg from supplier @oldLiefNr to @newLiefNr, logging each BelegNr under
      // @TransId first. The update runs between spTempDisableConsistencyCheck and
      // spTempReEnableConsistencyCheck. The second one runs the Position and Beleg checks and
      // issues ROLLBACK if either fails, which also undoes this move within the open transaction.
      d = new DBDefinition()
      {
        Name = "spPositionsUmbuchungLieferant",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --DECLARE @TransId int\r\n";
      d.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
      d.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
      d.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
      d.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
      d.CommandCreate += "  \r\n";
      // Adds a marker row to TemporaryCheckDisable. spTempReEnableConsistencyCheck deletes all
      // rows there, so the two calls belong together around the update.
      d.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
      d.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
      d.CommandCreate += "  \r\n";
      // @TransId is returned as it was passed in; this procedure does not generate it.
      d.CommandCreate += "  SELECT @TransId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
      d.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spInsTemporaryScan

      // spInsTemporaryScan stores one scanned document, optionally already claimed by a client,
      // and returns its new TemporaryScanId. With a client id it also refreshes that client's
      // heartbeat through spClientAliveSystem_Alive. That procedure returns the client row as an
      // extra result set ahead of the id.
      d = new DBDefinition()
      {
        Name = "spInsTemporaryScan",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // NOCOUNT suppresses the row-count messages of the INSERT, so the caller sees result sets
      // only from SELECT statements.
      d.CommandCreate += "  SET NOCOUNT ON\r\n";
      d.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
      d.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
      d.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      // SCOPE_IDENTITY is limited to this procedure's own scope, so the nested call above does not
      // change the id returned. The value has SCOPE_IDENTITY's numeric type, not int.
      d.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
      d.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDeleteTemporaryDocumentQueue

      // Empties one queue of its unclaimed scans. Scans that a client currently holds stay in
      // place.
      d = new DBDefinition()
      {
        Name = "spDeleteTemporaryDocumentQueue",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SET NOCOUNT ON\r\n";
      d.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClearDokumentsWithClientAliveSystemId

      // Deletes every scan held by one client, in whichever queue it sits.
      d = new DBDefinition()
      {
        Name = "spClearDokumentsWithClientAliveSystemId",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SET NOCOUNT ON\r\n";
      d.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
      d.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spActivateDokumentsWithClientAliveSystemId
      // Releases every scan held by one client back into its queue and leaves SortOrderId
      // unchanged. The stale-client cleanup, by contrast, also pushes released scans to the end.
      d = new DBDefinition()
      {
        Name = "spActivateDokumentsWithClientAliveSystemId",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SET NOCOUNT ON\r\n";
      d.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
      d.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";

      lstProcs.Add(d);
      #endregion

      #region Prozedur: spCheckConsistencyBeleg

      // Checks Beleg for unknown BelegArt values and for missing Erfasser signature data. It
      // raises one error per failed check and returns a single column: 1 if all checks passed, 0
      // otherwise. Severity 16 does not stop the procedure, so every check runs and the flag row
      // is returned even after errors.
      d = new DBDefinition()
      {
        Name = "spCheckConsistencyBeleg",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      d.CommandCreate += "  SET @AllOk = 1\r\n";
      // The list holds every BelegArt accepted as known. A new Beleg type has to be added here, or
      // each call will report it. The list includes 102, the type spDoJahresAbschluss gives
      // opening-balance Belege.
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  SELECT @AllOk\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
      d.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCheckConsistencyPosition

      d = new DBDefinition()
      {
        Name = "spCheckConsistencyPosition",
        CommandCreate = "",
      };

      // Checks that the nonzero JournalNummer values are unique across Position and Abschluss
      // together, and that every Position has Erfasser signature data. It returns 1 or 0 in the
      // same way as the Beleg check.
      d.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      d.CommandCreate += "  SET @AllOk = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
      d.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
      // Duplicates show up as a difference between two counts: UNION ALL keeps every value, while
      // UNION keeps each distinct value once. Example: Position numbers 1, 2 and 3 plus Abschluss
      // number 3 give 4 and 3, so the check fails. JournalNummer 0 is left out, so any number of
      // rows may carry it, as the opening-balance Positions do.
      d.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
      d.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
      d.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      d.CommandCreate += "    SET @AllOk = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  SELECT @AllOk\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
      d.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spTempDisableConsistencyCheck

      d = new DBDefinition()
      {
        Name = "spTempDisableConsistencyCheck",
        CommandCreate = "",
      };

      // Adds one marker row to TemporaryCheckDisable on each call. A single re-enable call removes
      // them all.
      d.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
      d.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spTempReEnableConsistencyCheck

      d = new DBDefinition()
      {
        Name = "spTempReEnableConsistencyCheck",
        CommandCreate = "",
      };

      // spTempReEnableConsistencyCheck removes the markers, then runs the Position check and the
      // Beleg check. If either fails it issues ROLLBACK, which undoes the caller's open
      // transaction. Only when both checks pass does it refresh ChangesetInformation.
      d.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
      d.CommandCreate += "  SET @bAllOk = 1\r\n";
      d.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      d.CommandCreate += "  \r\n";
      // A one-column table matches the one-column result of each check, so INSERT ... EXEC can
      // capture the flag and test it.
      d.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      d.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      d.CommandCreate += "  \r\n";
      // The scalar subquery reads the single captured row, and 0 marks a failed check. The table
      // is emptied before the second check, so each test sees exactly one row.
      d.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bAllOk = 0\r\n";
      // ROLLBACK undoes the entire open transaction, not only this procedure's work, so the
      // caller's changes made before the re-enable call are lost as well. Execution continues with
      // the next check.
      d.CommandCreate += "    ROLLBACK\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
      d.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      d.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SET @bAllOk = 0\r\n";
      d.CommandCreate += "    ROLLBACK\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(@bAllOk = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // This refresh is what lets spGetJournalCS see the new state; it is skipped whenever a check
      // failed.
      d.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
      d.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";

      // spTempReEnableConsistencyCheck is appended before spUpdateChangesetInformation, which it
      // calls. Creation still succeeds, because SQL Server resolves called procedures by name when
      // they run.
      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdateChangesetInformation

      // Rebuilds ChangesetInformation as one row per year that has Belege. Each row holds the
      // year's highest Position and Beleg LastChanged values and its Position count;
      // spGetJournalCS reads these rows.
      d = new DBDefinition()
      {
        Name = "spUpdateChangesetInformation",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Clearing TemporaryCheckDisable here ends any pending disable markers, as the re-enable
      // procedure does.
      d.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      // The checks' result rows are captured, so none reaches the caller; their errors still do.
      d.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
      d.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      d.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      d.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      d.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
      // The year list comes from Beleg, so a newly seen year that has Belege but no Positions
      // still gets a row, holding zeros.
      d.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
      // Years new to Beleg are added with zero totals, because the UPDATE below only changes rows
      // that already exist.
      d.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
      d.CommandCreate += "  \r\n";
      // A year with no Beleg left, for example after a reorganisation, loses its row.
      // spGetJournalCS then answers with its two-field form for that year.
      d.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
      d.CommandCreate += "  UPDATE ChangesetInformation\r\n";
      d.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
      d.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
      d.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
      d.CommandCreate += "  FROM\r\n";
      d.CommandCreate += "  (\r\n";
      d.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
      // Both maxima are cast to bigint, and Coalesce gives 0 when there are no values. PosCount
      // counts Position rows, since the inner join yields one row per Position. Example: a year
      // with 120 Positions on 30 Belege gets PositionsCount 120.
      d.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
      d.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
      d.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
      d.CommandCreate += "    FROM Position \r\n";
      d.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      d.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
      d.CommandCreate += "  ) x\r\n";
      d.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
      d.CommandCreate += "END\r\n";
      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
      d.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
      
      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDoReorganisation

      // spDoReorganisation deletes the bookings, documents, confirmations and log entries of @Jahr
      // and earlier, provided @Jahr has been closed. It verifies the result by computing the stock
      // at the cut-off date of the following year before and after the deletion. That stock is
      // summed from the newest opening balance, which lies in @Jahr + 1, so removing older years
      // must leave it unchanged.
      d = new DBDefinition()
      {
        Name = "spDoReorganisation",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --Zu löschende Informationen\r\n";
      d.CommandCreate += "  --Abschluss -> OK\r\n";
      d.CommandCreate += "  --Beleg -> OK\r\n";
      d.CommandCreate += "  --BelegConf -> OK\r\n";
      d.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      d.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      d.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      d.CommandCreate += "  --Dokument -> OK\r\n";
      d.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      d.CommandCreate += "  --Position -> OK\r\n";
      d.CommandCreate += "  --Protokoll -> OK\r\n";
      // The opening-balance Beleg of @Jahr + 1 shows that @Jahr was closed. Example: @Jahr 2012
      // requires an opening balance in 2013 and then removes every Beleg with Jahr up to 2012,
      // including the opening balance of 2012.
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
      // Built like the cut-off date in spDoJahresAbschluss but for @Jahr + 1, so the same session
      // date-format rule applies.
      d.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
      d.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
      // Flags left by an aborted earlier run are cleared first; otherwise those rows would be
      // deleted along with this year's data.
      d.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
      // Everything is marked first and deleted later, so the reference clean-up steps in between
      // can find the rows about to go by ReorgFlag = 1.
      d.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
      d.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
      // Confirmation rows keep existing but lose their link, so no BelegConf row points at a
      // deleted Beleg. Those with a BuchungsDatum up to @Jahr are deleted further down anyway.
      d.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
      // Dokument rows are marked and deleted before their DokumentZuordnung rows, because they
      // refer to them through DokumentZuordnungNr.
      d.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
      d.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
      d.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      d.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
      d.CommandCreate += "                                                                )\r\n";
      d.CommandCreate += "                   )\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Dokumenteinträge löschen\r\n";
      d.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "                   \r\n";
      d.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
      d.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      d.CommandCreate += "                                AND ReorgFlag = 1\r\n";
      d.CommandCreate += "                           )\r\n";
      d.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
      // References held by the flagged rows are cleared before deletion, so no row about to be
      // deleted still points at another one. The self-references handled are AnbruchZu, Korrigiert
      // and KorrigiertVon.
      d.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      d.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
      d.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    INSERT INTO @tmpTable\r\n";
      // A surviving Beleg may be the correction of one being deleted, for example a 2013
      // correction of a 2012 Beleg when reorganising 2012. Its Korrigiert link is cleared in three
      // steps: flag, change, unflag, matching this file's pattern of changing booked rows only
      // while ReorgFlag is set. The flag returns to 0, so the Beleg is not deleted.
      d.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    DELETE FROM @tmpTable\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      d.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
      d.CommandCreate += "    INSERT INTO @tmpTable\r\n";
      // The mirror case: a surviving Beleg whose KorrigiertVon points at a correction Beleg being
      // deleted has that link cleared in the same three steps.
      d.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    DELETE FROM @tmpTable\r\n";
      d.CommandCreate += "    \r\n";
      // Positions are deleted before their Belege, and Abschluss rows last.
      d.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
      // Confirmation data is chosen by the year of its BuchungsDatum, not through the Beleg link
      // cleared above, so old confirmations are removed whether or not they were linked. The
      // position tables go before their BelegConf parent.
      d.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
      d.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
      d.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    --Protokolldaten löschen\r\n";
      // Log entries are removed by the year of Zeitpunkt. The success entry written below is dated
      // now, so it is kept.
      d.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      d.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
      d.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // Any item whose stock at the cut-off date changed through the deletion raises the error.
      // Items present in only one snapshot are not compared, and nothing is rolled back at this
      // point.
      d.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      d.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      d.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      d.CommandCreate += "     BEGIN\r\n";
      d.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
      d.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      d.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
      d.CommandCreate += "     END\r\n";
      d.CommandCreate += "     ELSE\r\n";
      d.CommandCreate += "     BEGIN\r\n";
      // Success is logged with the same Typ value as the failure entry below. The year is appended
      // to the text with no space, e.g. 'Reorganisation abgeschlossen.2012'.
      d.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      d.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
      d.CommandCreate += "      END\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // Without the opening balance nothing is deleted: the failure is logged, the error raised
      // and the open transaction rolled back.
      d.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      d.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
      d.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
      d.CommandCreate += "    ROLLBACK\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spInsertPZNStrichcode
      // Adds one PZN/EAN pair to PZNBarcode. Because of the parameter lengths, longer arguments
      // are cut to 7 and 13 characters before the insert.
      d = new DBDefinition()
      {
        Name = "spInsertPZNStrichcode",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
      d.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";

      lstProcs.Add(d);
      #endregion

      #region Prozedur: spClearPZNStrichcode

      // Deletes every PZNBarcode row.
      d = new DBDefinition()
      {
        Name = "spClearPZNStrichcode",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
      d.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";

      lstProcs.Add(d);
      #endregion

      #region UmbuchungsTool

      #region Prozedur: spGetUmbuchungTransaction

      // Creates an UmbuchungTransaction row stamped with the server time and returns its id cast
      // to INT. INT is the type of the @TransId parameters of the rebooking procedures and of
      // spInsUmbuchungOrigData.
      d = new DBDefinition()
      {
        Name = "spGetUmbuchungTransaction",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
      d.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
      d.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spInsUmbuchungOrigData

      d = new DBDefinition()
      {
        Name = "spInsUmbuchungOrigData",
        CommandCreate = "",
      };

      // Stores one original record as text, together with its data type, old id and version, under
      // a transaction id. The XML text is stored as given and not parsed.
      d.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
      d.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
      d.CommandCreate += "END\r\n";


      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
      d.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";

      lstProcs.Add(d);

      #endregion

      #endregion

      #region NEW DATATOOL

      #region Prozedur: spDeleteNewData

      // spDeleteNewData removes the Position, Belege and Abschluss rows whose AltbestandKey is
      // NULL, together with their documents. It also removes all confirmation data and the
      // customers without AltbestandKey that no Beleg uses any longer. Rows carrying an
      // AltbestandKey stay.
      d = new DBDefinition()
      {
        Name = "spDeleteNewData",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --Zu löschende Informationen\r\n";
      d.CommandCreate += "  --Abschluss -> OK\r\n";
      d.CommandCreate += "  --Beleg -> OK\r\n";
      d.CommandCreate += "  --BelegConf -> OK\r\n";
      d.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      d.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      d.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      d.CommandCreate += "  --Dokument -> OK\r\n";
      d.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      d.CommandCreate += "  --Position -> OK\r\n";
      d.CommandCreate += "  --Protokoll -> OK\r\n";
      d.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      d.CommandCreate += "  --Suchtmittel -> OK\r\n";
      d.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      // Flags from any earlier run are cleared, so only rows marked by this run are deleted.
      d.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
      // A Beleg's documents are marked when the Beleg has at least one Position without
      // AltbestandKey, or has no Position at all. The second case applies whatever the Beleg's own
      // AltbestandKey is, so documents of empty Belege go too.
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      d.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      d.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                            WHERE \r\n";
      d.CommandCreate += "                                 (\r\n";
      d.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
      d.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      d.CommandCreate += "                                  ) \r\n";
      d.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      d.CommandCreate += "                                 )\r\n";
      d.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      d.CommandCreate += "                          )\r\n";
      d.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      d.CommandCreate += "              )\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
      d.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                WHERE \r\n";
      d.CommandCreate += "                   (\r\n";
      d.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
      d.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      d.CommandCreate += "                    ) \r\n";
      d.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      d.CommandCreate += "                   )\r\n";
      d.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      d.CommandCreate += "              )\r\n";
      d.CommandCreate += "              \r\n";
      d.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
      // Documents attached to Abschluss rows without AltbestandKey are marked the same way,
      // through DokumentZuordnung.AbschlussNr.
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
      d.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      d.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
      d.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
      d.CommandCreate += "                      )\r\n";
      d.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      d.CommandCreate += "              )\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
      d.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
      d.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
      // Documents are deleted before their DokumentZuordnung rows, because they refer to them.
      d.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "              \r\n";
      // Position, Beleg and Abschluss rows are selected by their own AltbestandKey, so a kept
      // Beleg keeps only those of its Positions that also carry a key.
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
      d.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
      // Links from confirmations to the Belege being deleted are cleared here, before the
      // confirmation tables are emptied entirely further down.
      d.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      d.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
      d.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
      // A kept Beleg whose KorrigiertVon points at a Beleg being deleted loses that link, so no
      // surviving row refers to a deleted one.
      d.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
      // All confirmation data is removed regardless of year or AltbestandKey, the position tables
      // before BelegConf.
      d.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
      d.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
      d.CommandCreate += "  DELETE FROM BelegConf\r\n";
      d.CommandCreate += "                 \r\n";
      d.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
      d.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
      d.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
      d.CommandCreate += "  --\tWHERE EXISTS(\r\n";
      d.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
      d.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
      d.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      d.CommandCreate += "  --\t\t\t\t)\r\n";
      d.CommandCreate += "          \r\n";
      d.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
      d.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
      d.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
      // A customer without AltbestandKey is deleted only when no remaining Beleg refers to it. The
      // Belege were deleted above, so this test sees the final state.
      d.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDeleteOldData
      
      // spDeleteOldData is the counterpart for rows that carry an AltbestandKey: it removes them
      // with their documents, then deletes master data with DD_Eigenpflege = 1 that nothing uses
      // any more. Confirmation data is not touched.
      d = new DBDefinition()
      {
        Name = "spDeleteOldData",
        CommandCreate = "",
      };
      d.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --Zu löschende Informationen\r\n";
      d.CommandCreate += "  --Abschluss -> OK\r\n";
      d.CommandCreate += "  --Beleg -> OK\r\n";
      d.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
      d.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
      d.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
      d.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
      d.CommandCreate += "  --Dokument -> OK\r\n";
      d.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      d.CommandCreate += "  --Lieferant -> OK\r\n";
      d.CommandCreate += "  --Position -> OK\r\n";
      d.CommandCreate += "  --Protokoll -> OK\r\n";
      d.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      d.CommandCreate += "  --Suchtmittel -> OK\r\n";
      d.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      d.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      // The same marking as in spDeleteNewData, with the key test reversed: a Beleg's documents go
      // when it has a Position with an AltbestandKey, or no Position at all.
      d.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      d.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      d.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                            WHERE \r\n";
      d.CommandCreate += "                              (\r\n";
      d.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
      d.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      d.CommandCreate += "                                      )\r\n";
      d.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      d.CommandCreate += "                                )\r\n";
      d.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      d.CommandCreate += "                          )\r\n";
      d.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      d.CommandCreate += "            )\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
      d.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
      d.CommandCreate += "                    WHERE (\r\n";
      d.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
      d.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      d.CommandCreate += "                            ) \r\n";
      d.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      d.CommandCreate += "                        )\r\n";
      d.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      d.CommandCreate += "              )\r\n";
      d.CommandCreate += "              \r\n";
      d.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
      d.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      d.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      d.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
      d.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
      d.CommandCreate += "                          )\r\n";
      d.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      d.CommandCreate += "            )\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
      d.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
      d.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
      d.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
      d.CommandCreate += "                              \r\n";
      d.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "                              \r\n";
      // Position, Beleg and Abschluss rows are selected by their own AltbestandKey, the reverse of
      // spDeleteNewData.
      d.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      d.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      d.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
      // Self-references held by the rows to delete are cleared before the deletes below.
      d.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      // Master data is removed bottom-up, and each step depends on the one before. StaerkeStueck
      // rows without Positions go first, so the following tests for substances without a
      // StaerkeStueck see the reduced table. Only items whose Suchtmittel has DD_Eigenpflege = 1
      // are affected.
      d.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
      d.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
      d.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
      d.CommandCreate += "  \r\n";
      // SubstanzUmrechnung rows are deleted before their Suchtmittel, and only for substances with
      // no StaerkeStueck left.
      d.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
      d.CommandCreate += "    WHERE EXISTS(\r\n";
      d.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
      d.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
      d.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      d.CommandCreate += "          )\r\n";
      d.CommandCreate += "          \r\n";
      d.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
      d.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
      d.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      // A supplier is deleted only when no Beleg, old or new, still names it; customers with an
      // AltbestandKey are treated the same way.
      d.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
      d.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
      d.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCreateDokDB

      // spCreateDokDB creates the document database for @Jahr, named as the current database plus
      // 'Dok_' and the year (e.g. 'MainDok_2015' in a database 'Main'), and registers it in
      // DokumentDBInfo. It does nothing if the year is already registered or a database of that
      // name already exists.
      d = new DBDefinition()
      {
        Name = "spCreateDokDB",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      d.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
      d.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    BEGIN TRY\r\n";
      d.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      d.CommandCreate += "      SET @DBId = newid()\r\n";
      d.CommandCreate += "    \r\n";
      // Database and table names cannot be passed as parameters, so each statement is built as
      // text and run with exec(). The three-part name @DBName.dbo.Table reaches into the new
      // database without switching to it.
      d.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
      d.CommandCreate += "      \r\n";
      // The new database gets a DokumentDaten table for binary content and its own DokumentDBInfo
      // table with one row identifying it.
      d.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
      d.CommandCreate += "      '( ' + \r\n";
      d.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
      d.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
      d.CommandCreate += "      ') ')\r\n";
      d.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
      d.CommandCreate += "      '('  + \r\n";
      d.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
      d.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
      d.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
      d.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
      d.CommandCreate += "      ') ')\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
      d.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
      // The GUID and the name are written into the new database as quoted literals. The same GUID
      // goes into the local DokumentDBInfo row below.
      d.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "      exec(@InsertInto)\r\n";
      d.CommandCreate += "      \r\n";
      // The local registration is written last, after the database and its tables exist, so an
      // earlier failure leaves no registration behind.
      d.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
      d.CommandCreate += "    END TRY\r\n";
      d.CommandCreate += "    BEGIN CATCH\r\n";
      d.CommandCreate += "      BEGIN TRY\r\n";
      // The inner TRY swallows a failing DROP, so the RAISERROR below still runs and reports the
      // failure.
      d.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
      d.CommandCreate += "      END TRY\r\n";
      d.CommandCreate += "      BEGIN CATCH\r\n";
      d.CommandCreate += "      END CATCH\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      d.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
      d.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      d.CommandCreate += "    END CATCH\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
      d.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdateDokDB

      // Upgrades the registered document database of @Jahr to @SollVersion. Only 101 and 102 have
      // steps; any other value does nothing. The 102 step updates the DBVersion table that the 101
      // step creates, so a database has to go through 101 before 102.
      d = new DBDefinition()
      {
        Name = "spUpdateDokDB",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      d.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    BEGIN TRY\r\n";
      d.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      d.CommandCreate += "      SET @DBId = newid()\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "      IF(@SollVersion = 101)\r\n";
      d.CommandCreate += "      BEGIN\r\n";
      // The new BIT column is NOT NULL with DEFAULT 0, so existing rows receive 0 and the ALTER
      // succeeds on a filled table.
      d.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
      d.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
      d.CommandCreate += "        '('  + \r\n";
      d.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
      d.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
      d.CommandCreate += "        ') ')\r\n";
      d.CommandCreate += "        \r\n";
      d.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
      d.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
      d.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
      d.CommandCreate += "        \r\n";
      d.CommandCreate += "        exec(@InsertInto)\r\n";
      d.CommandCreate += "        \r\n";
      // The local DokumentDBInfo row records the version reached. It is matched by database name,
      // not by year.
      d.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      d.CommandCreate += "      END\r\n";
      d.CommandCreate += "      IF(@SollVersion = 102)\r\n";
      d.CommandCreate += "      BEGIN\r\n";
      // Each batch begins with 'use', so it runs inside the document database; the context switch
      // lasts only for that exec() batch. Ownership goes to the sa login.
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
      d.CommandCreate += "      \r\n";
      // Each database user is created only if it is absent, so this step can run again without
      // failing on existing users.
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
      d.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
      d.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
      d.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
      d.CommandCreate += "             \r\n";
      // Role grants: read and write for the first login, db_owner for the other two.
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
      d.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
      // The version number stored inside the document database is raised to 102 together with the
      // local record.
      d.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
      d.CommandCreate += "        \r\n";
      d.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      d.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
      d.CommandCreate += "      END\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "    END TRY\r\n";
      d.CommandCreate += "    BEGIN CATCH\r\n";
      // Any failure in either step ends in one generic error naming the database. Statements that
      // already ran are not undone.
      d.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      d.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
      d.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      d.CommandCreate += "    END CATCH\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
      d.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";

      lstProcs.Add(d);

      #endregion

      #endregion

      #region AutoUpload

      #region Prozedur: spUploadSystemTryGetId

      // spUploadSystemTryGetId lets one upload thread register as the single active uploader. It
      // first removes stale threads, or every thread with @KillOther = 1, and hands their claimed
      // BelegConf rows back. Then, if no thread is left, it registers the caller and returns the
      // new row. If a live thread remains, no result set is returned, which tells the caller it
      // did not get the role.
      d = new DBDefinition()
      {
        Name = "spUploadSystemTryGetId",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Reading UploadSystem with HOLDLOCK and TABLOCKX takes an exclusive lock on the whole table
      // that lasts until the transaction ends. Every UploadSystem procedure starts this way, so
      // they run one after another instead of interleaving.
      d.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  -- alte Threads entfernen\r\n";
      d.CommandCreate += "  IF(@KillOther = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      d.CommandCreate += "    \r\n";
      // Claims of threads removed by force go to ConfStatus 6, so they carry a different status
      // from claims released by a timeout, which get 2.
      d.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
      d.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      d.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      // A thread is stale when its last heartbeat is more than five minutes old or more than five
      // minutes in the future. Example: at 12:00 a thread last alive at 11:54 is removed, and one
      // last alive at 11:57 is kept.
      d.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
      d.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      d.CommandCreate += "         \r\n";
      d.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      d.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      d.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "      \r\n";
      // Claims already released above have UploadSystemId NULL, so this repeat leaves their status
      // as set there.
      d.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      d.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      d.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      d.CommandCreate += "    \r\n";
      // The flagged threads are deleted only after their claims have been released, because the
      // release statements find them by DeleteFlag.
      d.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
      d.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
      d.CommandCreate += "    \r\n";
      // SCOPE_IDENTITY selects the row just inserted. Its UploadSystemId is the value
      // spUploadSystemTakeBeleg stamps on the BelegConf rows this thread claims.
      d.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUploadSystemDie

      d = new DBDefinition()
      {
        Name = "spUploadSystemDie",
        CommandCreate = "",
      };

      // Unregisters the thread with @ThreadId: its row is flagged, its claimed BelegConf rows go
      // back to ConfStatus 2 with no owner, and the row is deleted.
      d.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  -- alte Threads entfernen\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      d.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      d.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUploadSystemAlive

      d = new DBDefinition()
      {
        Name = "spUploadSystemAlive",
        CommandCreate = "",
      };

      // Refreshes the caller's heartbeat and returns its row. An empty result means the thread is
      // no longer registered, for example because another thread removed it as stale or took over,
      // so the caller can tell it has lost the role.
      d.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUploadSystemTakeBeleg

      // Hands the next uploadable BelegConf row to a registered thread by setting ConfStatus 5 and
      // the thread's UploadSystemId, then returns the BelegConfNr. An unregistered thread, or a
      // lack of candidates, gets no result set.
      d = new DBDefinition()
      {
        Name = "spUploadSystemTakeBeleg",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --LOCKING\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  --LOCKING ENDE\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      d.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    IF(@Specific = 0)\r\n";
      d.CommandCreate += "    BEGIN\r\n";
      // Normal mode takes the lowest BelegConfNr above @MinId with status 1, 2 or 6 that was not
      // tried in the last 60 minutes and has fewer than 15 tries. Example: with @MinId 0, row 4
      // (status 2, tried 30 minutes ago) is skipped and row 7 (status 1, never tried) is taken.
      // Passing 7 next time continues after it.
      d.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      d.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
      d.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
      d.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      d.CommandCreate += "    END\r\n";
      d.CommandCreate += "    ELSE\r\n";
      d.CommandCreate += "    BEGIN\r\n";
      // Specific mode takes exactly @MinId if its status qualifies, ignoring the retry delay and
      // the try limit.
      d.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      d.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
      d.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      d.CommandCreate += "    END\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
      d.CommandCreate += "    BEGIN\r\n";
      d.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
      d.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
      d.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
      d.CommandCreate += "    END\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUploadSystemPutBeleg

      d = new DBDefinition()
      {
        Name = "spUploadSystemPutBeleg",
        CommandCreate = "",
      };

      // Records the outcome of one upload: it sets ConfStatus to @Status, releases the claim and
      // updates the retry bookkeeping.
      d.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  --LOCKING\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  --LOCKING ENDE\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      d.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
      d.CommandCreate += "                 UploadSystemId = NULL, \r\n";
      // FirstTry is set only on the first recorded result, LastTry every time, and UploadTries
      // counts up from 1. Example: a row with no tries gets 1. Once it reaches 15, normal mode of
      // spUploadSystemTakeBeleg no longer offers it, and each LastTry keeps it from being taken
      // again for 60 minutes.
      d.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
      d.CommandCreate += "                 LastTry = getdate(),\r\n";
      d.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
      d.CommandCreate += "                 \r\n";
      // The update requires the row to be held by this thread still. If a cleanup released the
      // claim in the meantime, the result is dropped and the row keeps the status the cleanup gave
      // it.
      d.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBelegConfGetChanged

      d = new DBDefinition()
      {
        Name = "spBelegConfGetChanged",
        CommandCreate = "",
      };

      // Returns the BelegConf rows whose LastChanged, cast to bigint, exceeds @currentLastChanged.
      // Passing the highest value seen so far returns only later changes.
      d.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
      d.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBelegConfGetStatusUpdates

      d = new DBDefinition()
      {
        Name = "spBelegConfGetStatusUpdates",
        CommandCreate = "",
      };

      // The same selection as spBelegConfGetChanged, with ConfStatus added to each row.
      d.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
      d.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBelegConfGetUeberfaellige

      d = new DBDefinition()
      {
        Name = "spBelegConfGetUeberfaellige",
        CommandCreate = "",
      };

      // Returns the BelegConf rows not in status 3, 4 or 7 whose first upload try fell on
      // yesterday's calendar date and whose last try falls on today's, both by server time.
      // Example: on 1 March 2015 a row first tried on 28 February and last tried on 1 March
      // qualifies; one first tried on 27 February does not.
      d.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
      d.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
      d.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
      d.CommandCreate += "  SET @tempDate = getdate()\r\n";
      // dateadd handles month and year boundaries, so on 1 January the previous day is 31 December
      // of the prior year. Comparing day, month and year separately ignores the time of day.
      d.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
      d.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
      d.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
      d.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
      d.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
      d.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
      d.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
      d.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
      d.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
      d.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_GetId

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_GetId",
        CommandCreate = "",
      };

      // Registers a client by name and node in ClientAliveSystem, or refreshes its heartbeat if
      // the pair is already there. Only a new registration returns a row; an existing pair gets no
      // result set. @Scan sets the client kind that spClientAliveSystem_CleanupThreads times out
      // after 15 minutes instead of one.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // The same exclusive table lock as the upload procedures, here on ClientAliveSystem, so the
      // procedures that take it run one after another.
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
      d.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
      d.CommandCreate += "    \r\n";
      d.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_Alive

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_Alive",
        CommandCreate = "",
      };

      // Records a heartbeat for a known client id, runs a stale-client cleanup and returns the
      // client's row. The result is empty if the id no longer exists.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "  \r\n";
      // With @KillAll 0 the cleanup applies only the timeout rules. The caller's own row was
      // refreshed just above, so it is not among those removed.
      d.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_Die

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_Die",
        CommandCreate = "",
      };

      // Deletes the client row. The cleanup then hands every scan the client held back to its
      // queue, moved to the end by the +200000 offset.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_MarkTemporaryScanWithThread

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_MarkTemporaryScanWithThread",
        CommandCreate = "",
      };

      // Claims one scan for a client. The claim succeeds only when the client is registered and
      // the scan is unclaimed; Success 1 means claimed and 0 means not.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
      d.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      // The UPDATE repeats the unclaimed test, so it does not overwrite another client's claim.
      d.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
      d.CommandCreate += "    SELECT 1 as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT 0 as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_GiveBackTemporaryScanWithThread

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread",
        CommandCreate = "",
      };

      // Returns a claimed scan to its queue with a new SortOrderId chosen by the caller. Success
      // is the text '<rows>_1', e.g. '1_1', when this client held the scan, and the number 0
      // otherwise.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
      d.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "      \r\n";
      // @@ROWCOUNT still holds the count of the UPDATE just before, since no other statement runs
      // in between.
      d.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT 0 as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_DeleteTemporaryScanWithThread

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_DeleteTemporaryScanWithThread",
        CommandCreate = "",
      };

      // Deletes a scan only if this client holds it. Success is 1 when the scan was deleted, and 0
      // when it is absent or held by another client.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      d.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "    SELECT 1 as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT 0 as Success\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_CleanupThreads

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_CleanupThreads",
        CommandCreate = "",
      };

      // Removes client rows and returns their scans to the queues. @KillAll 1 removes every
      // non-scan client at once. Otherwise non-scan clients expire after one minute without a
      // heartbeat and scan clients after 15 minutes; heartbeats further than that in the future
      // also count as stale.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF(@KillAll = 1)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
      d.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    -- alte Threads entfernen\r\n";
      d.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      d.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
      d.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      d.CommandCreate += "          AND Scan = 0\r\n";
      d.CommandCreate += "         \r\n";
      d.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      d.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
      d.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      d.CommandCreate += "          AND Scan = 1\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  \r\n";
      // Scans whose owner is not among the surviving clients become unclaimed, and 200000 is added
      // to their SortOrderId, which sorts them after the others until spReOrderQueue renumbers.
      // Example: 30 becomes 200030. Unclaimed scans are untouched, because a NULL
      // ClientAliveSystemId makes NOT IN unknown and the row does not match.
      d.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      d.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      d.CommandCreate += "      \r\n";
      // The flagged rows are deleted only after the scan release, because the release uses
      // DeleteFlag = 0 to decide which clients survive.
      d.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spClientAliveSystem_DeleteDBUpdLock

      d = new DBDefinition()
      {
        Name = "spClientAliveSystem_DeleteDBUpdLock",
        CommandCreate = "",
      };

      // Removes the client rows whose Node matches @Node followed by the LIKE pattern '%_UPD_%',
      // and releases their scans as the cleanup does. In LIKE an underscore matches any single
      // character, so for @Node 'PC1' both 'PC1_UPD_7' and 'PC1xUPDy' match.
      d.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
      d.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      d.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      d.CommandCreate += "      \r\n";
      d.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetBelegNummern

      d = new DBDefinition()
      {
        Name = "spGetBelegNummern",
        CommandCreate = "",
      };

      // Returns key fields of Belege changed since @LastChanged and dated within the last three
      // months by server time; older Belege are left out even when they changed. LastChanged is
      // cast to bigint, so the caller can pass the highest value back next time.
      d.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
      d.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
      d.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
      d.CommandCreate += "    FROM Beleg \r\n";
      d.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetEANPZNCS

      d = new DBDefinition()
      {
        Name = "spGetEANPZNCS",
        CommandCreate = "",
      };

      // Returns one value, MX, computed from the number of PZNBarcode rows and their highest
      // LastChanged (0 when the table is empty).
      d.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetEANPZN

      d = new DBDefinition()
      {
        Name = "spGetEANPZN",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetTemporaryScanBarcodeInfo

      d = new DBDefinition()
      {
        Name = "spGetTemporaryScanBarcodeInfo",
        CommandCreate = "",
      };

      // Lists the barcode fields of all scans held by one client.
      d.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
      d.CommandCreate += "  FROM TemporaryScan \r\n";
      d.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spMoveTemporaryScansToOtherQueue

      d = new DBDefinition()
      {
        Name = "spMoveTemporaryScansToOtherQueue",
        CommandCreate = "",
      };

      // Moves all scans held by a client to another queue; their claim and SortOrderId stay as
      // they are.
      d.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
      d.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spMoveSingleTemporaryScanToOtherQueue

      d = new DBDefinition()
      {
        Name = "spMoveSingleTemporaryScanToOtherQueue",
        CommandCreate = "",
      };

      // Moves one scan to the end of another queue: its SortOrderId becomes the queue's highest
      // plus 5, or 10 for an empty queue. Example: a target maximum of 40 gives 45, and
      // spReOrderQueue later turns such values back into steps of 10. The maximum includes claimed
      // scans and, if the scan is already in that queue, its own value.
      d.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
      d.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
      d.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCheckLBBarcodeFound

      d = new DBDefinition()
      {
        Name = "spCheckLBBarcodeFound",
        CommandCreate = "",
      };

      // Reports as a bit whether any scan held by the client carries a NAR or HERNAR value.
      d.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCheckKBBarcodeFound

      d = new DBDefinition()
      {
        Name = "spCheckKBBarcodeFound",
        CommandCreate = "",
      };

      // The same test for SVNr, RezeptNr or SGVignetteNr.
      d.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spDeleteAllSuchtmittelandLieferanten

      d = new DBDefinition()
      {
        Name = "spDeleteAllSuchtmittelandLieferanten",
        CommandCreate = "",
      };

      // Deletes the whole substance and supplier master data, but only while no Position exists
      // and only with @Yes = 1. With Positions present it raises an error and deletes nothing;
      // with @Yes 0 it does nothing. Dependent rows go first: conversions, then items, substances,
      // suppliers and Datendienstinfo.
      d.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    IF (@Yes = 1)\r\n";
      d.CommandCreate += "    BEGIN\r\n";
      d.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
      d.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
      d.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
      d.CommandCreate += "      DELETE FROM Lieferant\r\n";
      d.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
      d.CommandCreate += "    END\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCanDeleteAllSuchtmittelandLieferanten

      d = new DBDefinition()
      {
        Name = "spCanDeleteAllSuchtmittelandLieferanten",
        CommandCreate = "",
      };

      // Reports, without deleting anything, whether spDeleteAllSuchtmittelandLieferanten would
      // proceed: 1 when no Position exists.
      d.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCanDeleteSuchtmittel

      d = new DBDefinition()
      {
        Name = "spCanDeleteSuchtmittel",
        CommandCreate = "",
      };

      // 1 when no Position uses any StaerkeStueck of the substance; unbooked items do not block.
      d.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spCanDeleteLieferant

      d = new DBDefinition()
      {
        Name = "spCanDeleteLieferant",
        CommandCreate = "",
      };

      // 1 when no Beleg names the supplier.
      d.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "  ELSE\r\n";
      d.CommandCreate += "  BEGIN\r\n";
      d.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      d.CommandCreate += "  END\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdate_GetLastUpdate

      d = new DBDefinition()
      {
        Name = "spUpdate_GetLastUpdate",
        CommandCreate = "",
      };

      // @Typ is char(1), so only the first character of a longer argument is used. Newest means
      // the highest UpdateInfoId, not a date column.
      d.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdate_InsLastUpdate

      d = new DBDefinition()
      {
        Name = "spUpdate_InsLastUpdate",
        CommandCreate = "",
      };

      // Appends one UpdateInfo row and replaces nothing, which is why the latest row per type is
      // found by highest id.
      d.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
      d.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetLastEingespieltenDatendienst

      d = new DBDefinition()
      {
        Name = "spGetLastEingespieltenDatendienst",
        CommandCreate = "",
      };

      // Up to ten successful DatendienstInfo entries of types 3 and 4, newest Datum first.
      d.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
      d.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
      d.CommandCreate += "      AND Success = 1\r\n";
      d.CommandCreate += "  ORDER BY Datum DESC\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdateInfo_GetOldFilesToDelete

      d = new DBDefinition()
      {
        Name = "spUpdateInfo_GetOldFilesToDelete",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Returns every row except the newest per Typ. Example: Typ 'A' with ids 3, 8 and 12 returns
      // 3 and 8; a type with a single row returns nothing.
      d.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spUpdate_DeleteUpdateInfo

      d = new DBDefinition()
      {
        Name = "spUpdate_DeleteUpdateInfo",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_GetBackupHistory

      d = new DBDefinition()
      {
        Name = "spBackup_GetBackupHistory",
        CommandCreate = "",
      };

      // Lists each user database on the server with the finish time of its latest backup of type
      // 'D' in msdb (a full database backup) and its creation date. Databases without such a
      // backup appear with LastBackup NULL.
      d.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
      d.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
      d.CommandCreate += "  SELECT  \r\n";
      d.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
      d.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
      // MAX over all backup sets of one name gives the latest backup. The creation-date maximum
      // follows a database recreated under the same name.
      d.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
      d.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
      d.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
      d.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
      d.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
      d.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
      d.CommandCreate += "  GROUP BY \r\n";
      d.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
      d.CommandCreate += "  ORDER BY  \r\n";
      d.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
      d.CommandCreate += "     \r\n";
      d.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
      // Databases absent from the history are added with NULL, using create_date from
      // sys.databases.
      d.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
      d.CommandCreate += "  \r\n";
      // In LIKE '%_Upd' the underscore matches any one character, so names ending in 'Upd' after
      // at least one character are removed, as are the four system databases.
      d.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
      d.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_GetBackupFiles
      
      d = new DBDefinition()
      {
        Name = "spBackup_GetBackupFiles",
        CommandCreate = "",
      };

      // Lists the files directly in @Path through xp_dirtree (depth 1, files included) and keeps
      // the names matching '%_at_%.bak', where each underscore stands for any one character. The
      // temporary table's three columns take xp_dirtree's output through INSERT ... EXEC.
      d.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
      d.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
      d.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
      d.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
      d.CommandCreate += "  DROP TABLE #FileInfo\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_DeleteBackupFile

      d = new DBDefinition()
      {
        Name = "spBackup_DeleteBackupFile",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Passes @Path to master.dbo.xp_delete_file with 0 as the first argument. The path is
      // resolved on the database server's file system, not on the client's.
      d.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_ListDrives

      d = new DBDefinition()
      {
        Name = "spBackup_ListDrives",
        CommandCreate = "",
      };

      // Builds a drive list with free space from xp_fixeddrives: first the plain call, then the
      // call with argument 2.
      d.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      d.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
      d.CommandCreate += "  \r\n";
      // Typ is filled only where it is still NULL, so this update labels the first batch and the
      // next one labels only the rows added after it.
      d.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      d.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
      d.CommandCreate += "  \r\n";
      d.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
      d.CommandCreate += "  \r\n";
      // A drive in both lists collapses to one row. Min picks 'Festplatte', which sorts before
      // 'Wechseldatenträger', and the smaller free-space figure.
      d.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_GetSettings

      d = new DBDefinition()
      {
        Name = "spBackup_GetSettings",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Returns the backup settings from every Parameter row.
      d.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spSettings_GetURL

      d = new DBDefinition()
      {
        Name = "spSettings_GetURL",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Returns StammURL from every Parameter row.
      d.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_SetLastLogin

      d = new DBDefinition()
      {
        Name = "spBackup_SetLastLogin",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Appends a login record stamped with server time. The history is kept, and the latest entry
      // is the one with the highest id.
      d.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spBackup_GetLastLogin

      d = new DBDefinition()
      {
        Name = "spBackup_GetLastLogin",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // The latest login time by highest LoginInfoId; no row when the table is empty.
      d.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spSetLastDownloadInfo
      
      d = new DBDefinition()
      {
        Name = "spSetLastDownloadInfo",
        CommandCreate = "",
      };

      d.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      // Appends one check result and overwrites nothing.
      d.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, LastModifiedDate, CheckedTime, ResultText)\r\n";
      d.CommandCreate += "  VALUES(@Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";

      lstProcs.Add(d);

      #endregion

      #region Prozedur: spGetLastDownloadInfo

      d = new DBDefinition()
      {
        Name = "spGetLastDownloadInfo",
        CommandCreate = "",
      };

      // @Typ is char(1), so only the first character of the argument is compared.
      d.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
      d.CommandCreate += "AS\r\n";
      d.CommandCreate += "BEGIN\r\n";
      d.CommandCreate += "  -- nach 10 Tagen Download erneut versuchen\r\n";
      // Old 'Downloaded' entries are deleted before the read. Example: such an entry from 12 days
      // ago is gone, so the SELECT returns the next newest row of that type, or none.
      d.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -10, getdate())) AND ResultText = 'Downloaded'\r\n";
      d.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
      d.CommandCreate += "END\r\n";

      d.CommandDrop = "";
      d.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
      d.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";

      lstProcs.Add(d);

      #endregion

      #endregion
    }

    #endregion
  }
}
