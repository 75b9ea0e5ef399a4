/*
 * Builds the catalogue of stored procedures for this schema version. InitProcs appends one
 * DBDefinition per procedure to lstProcs, each holding the procedure name, a complete CREATE
 * PROCEDURE script and a DROP script guarded by a sys.procedures lookup. The procedures call each
 * other and fall into groups. spGetLagerstand computes stock and feeds the Inventur and
 * Jahresabschluss checks, the year-end closing and the reorganisation. spCheckCanDoJahresabschluss
 * leaves its verdict in AbschlussCheck for spDoJahresAbschluss to read, and the consistency
 * procedures bracket bulk updates. Other groups coordinate upload and client threads through table
 * locks and heartbeats, manage the TemporaryScan queues, delete old or new data, create per-year
 * document databases and report backups and settings.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion019 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Every region follows the same pattern: create a DBDefinition, set Name, build
        /// CommandCreate and CommandDrop by appending string fragments, then add the entry to
        /// lstProcs. The Add calls run in region order, so that is the order of lstProcs. SQL
        /// Server resolves a procedure called through EXEC when the call runs, not when the caller
        /// is created, so a create script can name a procedure that appears later in the list.
        /// </summary>
        public void InitProcs()
        {
            DBDefinition dbDef = null;
            #region -> UpdateGesamtBezeichnung

            dbDef = new DBDefinition();
            // Name repeats the procedure name that the CREATE script and the DROP guard spell out.
            // All three must agree, or the guard looks for a name the create script never made.
            dbDef.Name = "UpdateGesamtBezeichnung";
            dbDef.CommandCreate = "";
            // CREATE PROCEDURE must be the first statement of its batch, so each CommandCreate is
            // one batch with no GO separators. Every fragment ends in CRLF because the '--'
            // comments inside the SQL run to the end of their line; without the line break, a
            // comment would swallow the code appended after it.
            dbDef.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            dbDef.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbDef.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // A strength is used only when it is neither NULL nor the string '0', and LTRIM
            // removes leading blanks only. Example: Bezeichnung 'Tablette', StaerkeAngabe ' 10
            // mg', HatStueckZahl 1, StueckZahl 20 and Einheit 'Stk' give 'Tablette 10 mg - 20
            // Stk'. With StaerkeAngabe '0' the result is just 'Tablette'.
            dbDef.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            dbDef.CommandCreate += "    BEGIN \r\n";
            dbDef.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            // The piece count sits inside the strength branch, so it is never appended to a name
            // without a strength, even when HatStueckZahl is 1. Under the default
            // CONCAT_NULL_YIELDS_NULL setting, a NULL @Einheit here, or a NULL @Bezeichnung at the
            // start, makes the whole GesamtBezeichnung NULL. The VARCHAR(250) variable cuts off
            // anything longer.
            dbDef.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            dbDef.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            dbDef.CommandCreate += "    END\r\n";
            // Only the StaerkeStueck row with the given number is updated. An unknown number
            // changes nothing and raises no error, and the procedure returns no result set.
            dbDef.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            // The drop script checks sys.procedures first, so it runs without error whether or not
            // the procedure exists. Every region uses the same guard.
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetJournalCS

            dbDef = new DBDefinition();
            dbDef.Name = "spGetJournalCS";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns one string column Col1 that summarises the journal state for @Jahr. The
            // format depends on whether ChangesetInformation, which spUpdateChangesetInformation
            // maintains, already has a row for that year.
            dbDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // Without a row for the year, only Abschluss contributes: its row count and its
            // largest LastChanged (0 when the table is empty), joined by '__'. Example: 3
            // Abschluss rows with a maximum LastChanged of 1234 give '3__1234'.
            dbDef.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            dbDef.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // With a row, four parts are joined by '__': the year's PositionsCount, the Abschluss
            // count, the largest Abschluss LastChanged and the sum PosLastChanged +
            // BelegLastChanged. Example: 12, 3, 1234 and 500 + 700 give '12__3__1234__1200'. The
            // two Abschluss parts cover the whole table, not only @Jahr.
            dbDef.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            dbDef.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            dbDef.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
            dbDef.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetProtokollCS

            dbDef = new DBDefinition();
            dbDef.Name = "spGetProtokollCS";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            // TOP 1 with descending order picks the highest ProtokollNr. On an empty Protokoll
            // table no row is read, the variable stays NULL and the 'empty' branch is taken.
            dbDef.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            dbDef.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            dbDef.CommandCreate += "    SELECT 'empty' as Result\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // Otherwise the result is the row count and the highest number joined by '__'; 57 rows
            // with highest number 812 give '57__812'. Adding a row changes both parts, and
            // deleting rows, as spDoReorganisation does, lowers the count.
            dbDef.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetAbschlussCS

            dbDef = new DBDefinition();
            dbDef.Name = "spGetAbschlussCS";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns the largest Abschluss.LastChanged as one unnamed column, or 0 when Abschluss
            // is empty, so the caller never receives NULL.
            dbDef.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetLagerstand

            dbDef = new DBDefinition();
            dbDef.Name = "spGetLagerstand";
            dbDef.CommandCreate = "";
            // Computes the stock (Anzahl) per StaerkeStueck as of @Stichtag. @StaerkeStueckNr = -1
            // means all items. @BelegNummerExclude = -1 or -2 switches exclusion off; a positive
            // value leaves out that Beleg and, on the Stichtag itself, every Beleg with an equal
            // or higher number. @AddDetails = 0 returns exactly the five columns of #ttLagerstand,
            // the shape the INSERT ... EXEC callers in this file declare.
            dbDef.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            // Only the calendar year of @Stichtag limits which Beleg years take part here; the
            // exact date is applied in the second pass.
            dbDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbDef.CommandCreate += "    \r\n";
            // First pass: one row per item with its name, its latest opening-balance year up to
            // @Jahr (BestandsJahr) and the date of its latest Beleg with BelegArt 0 (LastOrder).
            dbDef.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            dbDef.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            dbDef.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            // IstEBBeleg = 1 marks opening-balance Belege. Max over their years gives the most
            // recent one up to @Jahr, or NULL when the item has none. Example: EB Belege in 2022
            // and 2023 with @Jahr 2024 give BestandsJahr 2023.
            dbDef.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            dbDef.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            dbDef.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            dbDef.CommandCreate += "    LEFT JOIN Position \r\n";
            dbDef.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            dbDef.CommandCreate += "    LEFT JOIN Beleg \r\n";
            dbDef.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // Jahr comes from the LEFT JOINed Beleg, so an item without any Beleg has NULL here
            // and fails this test. #ttBestandInfo therefore holds only items with at least one
            // Beleg in a year up to @Jahr.
            dbDef.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            // The -1 sentinel switches the item filter off; any other value keeps only that
            // StaerkeStueck.
            dbDef.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            dbDef.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Second pass: Position.Menge is summed per item into decimal(10,3), the same column
            // shape the callers declare for their INSERT ... EXEC targets.
            dbDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            dbDef.CommandCreate += "  SELECT \r\n";
            dbDef.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            dbDef.CommandCreate += "     GesamtBezeichnung,\r\n";
            dbDef.CommandCreate += "     BestandsJahr, \r\n";
            dbDef.CommandCreate += "     LastOrder,\r\n";
            dbDef.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            dbDef.CommandCreate += "    FROM Position \r\n";
            dbDef.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN starts from #ttBestandInfo, but the WHERE clause tests Beleg columns.
            // An item whose bookings are all filtered out therefore gets no row at all, not a row
            // with Anzahl 0.
            dbDef.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "    WHERE \r\n";
            dbDef.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            dbDef.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // Exclusion test: -1 and -2 let every Beleg through. Any other value lets every Beleg
            // through except the one with that BelegNr, so 0 excludes only a Beleg numbered 0.
            dbDef.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            dbDef.CommandCreate += "     AND\r\n";
            dbDef.CommandCreate += "     (\r\n";
            dbDef.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // The opening Beleg of BestandsJahr counts with no date test. Opening Belege of other
            // years never count, so older balances are not added on top of the newer one. Example:
            // with BestandsJahr 2023 the EB Beleg of 2023 counts and the one of 2022 does not.
            dbDef.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            dbDef.CommandCreate += "      OR\r\n";
            dbDef.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            dbDef.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            dbDef.CommandCreate += "      AND \r\n";
            dbDef.CommandCreate += "      (\t\r\n";
            dbDef.CommandCreate += "        (\r\n";
            dbDef.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // No opening balance: every ordinary Beleg up to @Jahr counts, subject to the date
            // test on the next line.
            dbDef.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            dbDef.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads Datum < @Stichtag OR (Datum = @Stichtag AND
            // ...). Example with exclude 42: a Beleg dated before the Stichtag counts; one dated
            // exactly at the Stichtag counts with BelegNr 40 but not with 45. With 0, -1 or -2,
            // every Beleg at the Stichtag counts. Datum is compared as a full datetime, so a later
            // time on the same day is not in the equality case.
            dbDef.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            dbDef.CommandCreate += "        )\r\n";
            dbDef.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            dbDef.CommandCreate += "        (\r\n";
            // With an opening balance, ordinary Belege count from BestandsJahr up to @Jahr, and
            // bookings of earlier years are not summed again. Example: BestandsJahr 2023 and @Jahr
            // 2024 admit ordinary Belege of 2023 and 2024 dated before the Stichtag, plus the EB
            // Beleg of 2023.
            dbDef.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            dbDef.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            dbDef.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            dbDef.CommandCreate += "        )\r\n";
            dbDef.CommandCreate += "      )\r\n";
            dbDef.CommandCreate += "     )\r\n";
            dbDef.CommandCreate += "     )\r\n";
            // Grouping by all four carried columns still gives one row per item, because they come
            // from #ttBestandInfo and are constant per item.
            dbDef.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            dbDef.CommandCreate += "       GesamtBezeichnung,\r\n";
            dbDef.CommandCreate += "       BestandsJahr, \r\n";
            dbDef.CommandCreate += "       LastOrder\r\n";
            dbDef.CommandCreate += "       \r\n";
            // @AddDetails = 0 returns only the five temp-table columns. The detail branch adds
            // Suchtmittel and StaerkeStueck columns, so it cannot feed the five-column INSERT ...
            // EXEC targets used elsewhere in this file.
            dbDef.CommandCreate += "  IF @AddDetails = 0\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // The LEFT JOINs keep every stock row even when the StaerkeStueck or Suchtmittel row
            // is missing; the detail columns are then NULL. GesamtBezeichnung appears twice, once
            // from L.* and once from StaerkeStueck.
            dbDef.CommandCreate += "  SELECT  L.*,\r\n";
            dbDef.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            dbDef.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            dbDef.CommandCreate += "          Suchtmittel.Typ,\r\n";
            dbDef.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            dbDef.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            dbDef.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            dbDef.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            dbDef.CommandCreate += "  FROM #ttLagerstand L\r\n";
            dbDef.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            dbDef.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            dbDef.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "  END\r\n";
            // #ttLagerstand is dropped explicitly. #ttBestandInfo is left to SQL Server, which
            // drops a local temp table when the procedure that created it ends.
            dbDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spCheckCanDoInventur

            dbDef = new DBDefinition();
            dbDef.Name = "spCheckCanDoInventur";
            dbDef.CommandCreate = "";
            // Decides whether an inventory count for @Stichtag may be done. It starts from CanDo =
            // 1, and each failed test sets CanDo to 0 together with its own flag. The final row
            // therefore gives the verdict and every reason in one call.
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            dbDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            // All reason flags start at 0, so a flag of 1 in the result always comes from one of
            // the tests below.
            dbDef.CommandCreate += "  SET @bCanDo = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            dbDef.CommandCreate += "  SET @bDBLeer = 0\r\n";
            dbDef.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            dbDef.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            dbDef.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
            dbDef.CommandCreate += "  IF(\r\n";
            // Unsigned means Sig_Signator IS NULL. An ordinary Beleg counts only when it has at
            // least one Position, so an empty unsigned Beleg does not block, and opening Belege
            // are ignored. Abschluss rows count only with Status = 1. No year limit applies in
            // this check.
            dbDef.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            dbDef.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            dbDef.CommandCreate += "  ) \r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // A year counts as closed when Belege exist in it or earlier and an opening Beleg
            // exists in a later year. Example: a Stichtag in 2024, any Beleg of 2024 or before,
            // and an EB Beleg of 2025 give JahrAbgeschlossen = 1 and CanDo = 0.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            dbDef.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // All three tables empty means nothing was ever booked, which blocks and sets DBLeer.
            // A row in any one of them is enough to pass this test.
            dbDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bDBLeer = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // Anzahl is declared as decimal(10,3), so fractional quantities from spGetLagerstand
            // keep their sign for the "< 0" test. Example: -0.4 stays negative and blocks.
            dbDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // The arguments request all items (-1), no excluded Beleg (-2) and no details (0). The
            // five returned columns match #ttLagerstand, as INSERT ... EXEC requires.
            dbDef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Only stock rows with a matching StaerkeStueck and Suchtmittel are tested. Negative
            // stock of a Suchtmittel with Flunitrazepam = 1 is ignored and does not block.
            dbDef.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            dbDef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            // One row of five bits is returned. Example: unsigned Belege together with a negative
            // stock give CanDo 0, DBLeer 0, JahrAbgeschlossen 0, NegativerBestand 1 and
            // UnsignierteBelege 1.
            dbDef.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";

            lstProcs.Add(dbDef);
            #endregion
            #region -> spCheckCanDoJahresabschluss

            dbDef = new DBDefinition();
            dbDef.Name = "spCheckCanDoJahresabschluss";
            dbDef.CommandCreate = "";
            // Checks whether the year of @Stichtag may be closed. Like the Inventur check it
            // collects every reason in its own bit flag, but it also stores the verdict in
            // AbschlussCheck, where spDoJahresAbschluss reads it.
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            dbDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            dbDef.CommandCreate += "  SET @bCanDo = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Check_1 to Check_6 and the two Check_intern flags are all returned to the caller.
            // Check_3 and Check_4 describe timing and never block on their own.
            dbDef.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            dbDef.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            dbDef.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
            dbDef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // Check_1 is set when there is no Beleg, Abschluss or Position row at all, the same
            // test that sets DBLeer in spCheckCanDoInventur.
            dbDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // An Abschluss with Typ 2 and Status 1 in the year of @Stichtag marks that year as
            // already closed. Rows with other Typ or Status values do not count.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // Blocks when Belege exist in the previous year or earlier but no opening Beleg exists
            // up to @Jahr. Example: @Jahr 2024 with Belege in 2023 and no EB Beleg of 2024 or
            // earlier sets LetztesJahrNichtAbgeschlossen. A first year of use has no earlier
            // Belege and passes.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            dbDef.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "  SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // Same decimal(10,3) Anzahl as in spCheckCanDoInventur.
            dbDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Same stock query and arguments as in spCheckCanDoInventur. The temp table is dropped
            // right after the negative-stock test.
            dbDef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            dbDef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
            // Unlike the Inventur check, only Belege and Abschluss rows of @Jahr or earlier count,
            // so unsigned entries of a later year do not block this closing. An ordinary Beleg
            // still needs a Position to count.
            dbDef.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            dbDef.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            dbDef.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            dbDef.CommandCreate += "    )\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbDef.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            dbDef.CommandCreate += "  SET @aktTime = getdate()\r\n";
            dbDef.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            dbDef.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            dbDef.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            dbDef.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
            // Timing rules: a Stichtag in an earlier year than today sets Check_4; a Stichtag in
            // the current year passes only when today is 31 December (Check_3); anything else,
            // including a Stichtag in a future year, sets Check_2 and blocks. Example: a Stichtag
            // in 2023 checked in February 2024 gives Check_4; checked in June 2023 it gives
            // Check_2.
            dbDef.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "  SET @bCanDo = 0  \r\n";
            dbDef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // AbschlussCheck is emptied and refilled with the current verdict, so only the latest
            // check counts. spDoJahresAbschluss refuses while this row has CanDo = 0. An empty
            // table does not refuse, so a closing is blocked only by a check that has run.
            dbDef.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            dbDef.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The full set of flags is returned as one row; CanDo equals the value just stored in
            // AbschlussCheck.
            dbDef.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            dbDef.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            dbDef.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            dbDef.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            dbDef.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            dbDef.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            dbDef.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            dbDef.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            dbDef.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spDoJahresAbschluss

            dbDef = new DBDefinition();
            dbDef.Name = "spDoJahresAbschluss";
            dbDef.CommandCreate = "";
            // Books the closing of @Jahr by creating the opening Beleg of the following year,
            // signed with the given Erfasser and Signator data. With @InsertSums = 1 it also
            // inserts one opening Position per item and checks that the stock did not change.
            // @AltbestandKey is copied into every row written.
            dbDef.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            dbDef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Reads the verdict that spCheckCanDoJahresabschluss stored; the year is not checked
            // again here.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            // RAISERROR with severity 16 reports the error but does not stop the procedure.
            // @bCheckPossible carries the refusal to the IF further down that guards all inserts.
            dbDef.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            dbDef.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbDef.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            dbDef.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            dbDef.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            dbDef.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            dbDef.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            dbDef.CommandCreate += " -- BEGIN\r\n";
            dbDef.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            dbDef.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
            dbDef.CommandCreate += " -- END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // From here on @Jahr is the year that receives the opening Beleg. Example: closing
            // 2023 turns @Jahr into 2024 and refuses when an EB Beleg of 2024 already exists.
            dbDef.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbDef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // With @Jahr already incremented, @Jahr - 2 is the year before the one being closed.
            // Example: closing 2023 (@Jahr 2024) refuses when Belege of 2022 or earlier exist but
            // there is no EB Beleg of 2023, meaning 2022 has not been closed.
            dbDef.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            dbDef.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            dbDef.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            dbDef.CommandCreate += "    SET @BelegNummer = 0\r\n";
            dbDef.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // The date strings are converted under the session's date format. '01.01.' reads as 1
            // January in either order. '05.01.' below means 5 January only under a day-month
            // DATEFORMAT, and it sets the date used for both stock snapshots.
            dbDef.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbDef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            dbDef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbDef.CommandCreate += "    DECLARE @BelegArt int\r\n";
            // BelegArt 102 with IstEBBeleg = 1 and BelegNummer 0 makes this the opening Beleg,
            // which spGetLagerstand treats as the balance of its year; 102 is one of the types
            // spCheckConsistencyBeleg accepts. Its Datum is 1 January of the new year.
            dbDef.CommandCreate += "    SET @BelegArt = 102\r\n";
            dbDef.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            dbDef.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            dbDef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the identity of the Beleg inserted in this scope. Identities
            // created by triggers or nested calls do not affect it.
            dbDef.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The sums and the item list below must cover bookings up to the closed year, so @Jahr
            // goes back by one. @Datum0501 still points into the new year.
            dbDef.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            dbDef.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            dbDef.CommandCreate += "    \r\n";
            // @InsertSums = 1 fills the opening Beleg and checks the stock. With 0 the Beleg stays
            // empty and its number is returned instead.
            dbDef.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            dbDef.CommandCreate += "    BEGIN   \r\n";
            dbDef.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            // Stock of every item at @Datum0501 of the new year, taken before any opening Position
            // exists. The new Beleg has no Position yet, so it cannot reach spGetLagerstand's
            // joins, and the figures still rest on the older balance and bookings.
            dbDef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            dbDef.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            dbDef.CommandCreate += "      SELECT \r\n";
            // JournalNummer 0 keeps these rows out of the uniqueness test in
            // spCheckConsistencyPosition, which skips 0. Every opening row gets PositionsNummer
            // 1000 and Storniert 0.
            dbDef.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            dbDef.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            // The balance per item is the opening amount of its BestandsJahr plus all ordinary
            // bookings from that year up to the closed year, with no date limit inside those
            // years. Example: closing 2023 with an EB amount of 10 in 2023 and bookings of +5 and
            // -3 in 2023 gives 12. An item without any opening balance sums every ordinary booking
            // up to 2023.
            dbDef.CommandCreate += "         Coalesce(\r\n";
            dbDef.CommandCreate += "         (\r\n";
            dbDef.CommandCreate += "           SELECT Sum(Menge) \r\n";
            dbDef.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbDef.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            dbDef.CommandCreate += "           AND\r\n";
            dbDef.CommandCreate += "           (\r\n";
            dbDef.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            dbDef.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            dbDef.CommandCreate += "          OR\r\n";
            dbDef.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            dbDef.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            dbDef.CommandCreate += "            AND \r\n";
            dbDef.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            dbDef.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            dbDef.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            dbDef.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            dbDef.CommandCreate += "            )\r\n";
            dbDef.CommandCreate += "          )\r\n";
            dbDef.CommandCreate += "           )\r\n";
            dbDef.CommandCreate += "        ), 0),\r\n";
            dbDef.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            dbDef.CommandCreate += "      FROM \r\n";
            dbDef.CommandCreate += "      (\r\n";
            // AZ lists each item that has at least one Beleg up to the closed year, with its
            // latest opening year. An item without any booking gets no opening Position. When the
            // subquery finds no matching rows, Coalesce writes Menge 0.
            dbDef.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            dbDef.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            dbDef.CommandCreate += "          LEFT JOIN Position \r\n";
            dbDef.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            dbDef.CommandCreate += "          LEFT JOIN Beleg \r\n";
            dbDef.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            dbDef.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            dbDef.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            dbDef.CommandCreate += "      ) AZ\r\n";
            dbDef.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            // Same stock query after the insert. The new opening Beleg is now the balance year of
            // every item it covers, so the stock equals the opening amount plus new-year bookings
            // before @Datum0501. Example: EB 2023 = 10, +5 and -3 in 2023, -2 on 3 January 2024.
            // Before the insert the stock is 10 + 5 - 3 - 2 = 10; after it is 12 - 2 = 10, so no
            // error is raised.
            dbDef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Only items present in both snapshots are compared, and a difference for any of them
            // raises the error. RAISERROR by itself does not undo the inserted Beleg and
            // Positions.
            dbDef.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            dbDef.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            dbDef.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            dbDef.CommandCreate += "      BEGIN\r\n";
            dbDef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            dbDef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            dbDef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            dbDef.CommandCreate += "      END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            // This ELSE belongs to IF(@InsertSums = 1), so the new BelegNr is returned as a result
            // row only when no sums were inserted. The END after it closes the @bCheckPossible
            // block.
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT @BelegNr\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spDeleteJahresAbschluss

            dbDef = new DBDefinition();
            dbDef.Name = "spDeleteJahresAbschluss";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Flags left over from an earlier run are cleared first, so only the rows of the
            // opening Beleg chosen below carry ReorgFlag = 1.
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            dbDef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Removing the closing of @Jahr means deleting the opening Beleg of @Jahr + 1.
            // Example: @Jahr 2023 looks for the EB Beleg of 2024.
            dbDef.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            dbDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbDef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // A later closing has to be removed first: with @Jahr 2023, an EB Beleg of 2025 or
            // later refuses. Each refusal raises its error and sets the flag, so both can be
            // reported in one call.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbDef.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            dbDef.CommandCreate += "    \r\n";
            // If several opening Belege matched, this assignment keeps one BelegNr. If none
            // matched, @bCheckPossible is already 0 and this block is not reached.
            dbDef.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The rows are flagged before they are deleted, the same flag-then-change order
            // spPositionsUmbuchung uses. Positions are deleted before their Beleg.
            dbDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            dbDef.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spReOrderQueue

            dbDef = new DBDefinition();
            dbDef.Name = "spReOrderQueue";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @iQueue INT\r\n";
            dbDef.CommandCreate += "  SET @iQueue = 0\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Runs for QueueId 0 through 6; scans with other queue numbers are not renumbered.
            dbDef.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbDef.CommandCreate += "    FROM\r\n";
            dbDef.CommandCreate += "    (\r\n";
            dbDef.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            dbDef.CommandCreate += "             SortOrderID, \r\n";
            // Renumbers each queue to 10, 20, 30 and so on. Ordinary values come first in
            // ascending order, then rows with SortOrderId 0, then rows at or below -50000;
            // TemporaryScanId breaks ties. Example: values 5, 35, 0 and -60000 become 10, 20, 30
            // and 40. After the run the 0 and -50000 markers are gone and only affect a later run
            // if set again.
            dbDef.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbDef.CommandCreate += "      FROM TemporaryScan \r\n";
            dbDef.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            // Scans claimed by a client (ClientAliveSystemId set) keep their SortOrderId and take
            // no place in the numbering.
            dbDef.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            dbDef.CommandCreate += "    )x\r\n";
            dbDef.CommandCreate += "    WHERE\r\n";
            // The derived table is joined back on TemporaryScanId, so each row receives its own
            // row number.
            dbDef.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spFillDatendienstId

            dbDef = new DBDefinition();
            dbDef.Name = "spFillDatendienstId";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row without a
            // DatendienstGuid a new random GUID. Rows that already have one keep it, so repeating
            // the call changes nothing.
            dbDef.CommandCreate += "  UPDATE Suchtmittel\r\n";
            dbDef.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            dbDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbDef.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            dbDef.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            dbDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbDef.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            dbDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spFillDatendienstIdLieferant

            dbDef = new DBDefinition();
            dbDef.Name = "spFillDatendienstIdLieferant";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Same GUID fill for Lieferant, kept as a separate procedure.
            dbDef.CommandCreate += "  UPDATE Lieferant\r\n";
            dbDef.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            dbDef.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spMarkAllStammdatenAsExported

            dbDef = new DBDefinition();
            dbDef.Name = "spMarkAllStammdatenAsExported";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Only rows that are not self-maintained (DD_Eigenpflege = 0) and already carry a
            // DatendienstGuid are marked as exported.
            dbDef.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            dbDef.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spPositionsUmbuchung

            dbDef = new DBDefinition();
            dbDef.Name = "spPositionsUmbuchung";
            dbDef.CommandCreate = "";
            // Moves every booking of @oldStaerkeStueckNr to @newStaerkeStueckNr and logs it under
            // @TransId. Ordinary Belege are simply renumbered. An opening Beleg may hold a row for
            // both items, so those rows are merged into one per Beleg. The procedure returns
            // @TransId.
            dbDef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            dbDef.CommandCreate += "  --DECLARE @TransId int\r\n";
            dbDef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            dbDef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            dbDef.CommandCreate += "  -- vorher Protokollieren\r\n";
            // The log is written before the update, because afterwards the moved rows no longer
            // carry the old number and could not be selected.
            dbDef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            dbDef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            dbDef.CommandCreate += "    FROM Position\r\n";
            dbDef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "  --dann Umbuchen\r\n";
            // Only Positions of ordinary Belege are renumbered here; opening Positions are handled
            // further down.
            dbDef.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            dbDef.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            dbDef.CommandCreate += "  -- vorher Protokollieren\r\n";
            // The old item's opening Positions are logged with IstEBBeleg = 1 before they are
            // merged or moved.
            dbDef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            dbDef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            dbDef.CommandCreate += "    FROM Position\r\n";
            dbDef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            dbDef.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
            dbDef.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            // One row per opening Beleg that holds the old or the new item. SumMenge is the total
            // of both; OldPosNr/OldMenge and NewPosNr/NewMenge describe the two rows, with NULL
            // where an item is absent. Example: a Beleg with old 5 and new 3 gives SumMenge 8; a
            // Beleg with only old 4 gives SumMenge 4 and NewPosNr NULL.
            dbDef.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            dbDef.CommandCreate += "  FROM\r\n";
            dbDef.CommandCreate += "  (\r\n";
            dbDef.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            dbDef.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            dbDef.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            dbDef.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            dbDef.CommandCreate += "  )BestandSum\r\n";
            dbDef.CommandCreate += "  LEFT JOIN\r\n";
            dbDef.CommandCreate += "  (\r\n";
            dbDef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            dbDef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            dbDef.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            dbDef.CommandCreate += "  )ZeilenOld\r\n";
            dbDef.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            dbDef.CommandCreate += "  LEFT JOIN   \r\n";
            dbDef.CommandCreate += "  (  \r\n";
            dbDef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            dbDef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            dbDef.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            dbDef.CommandCreate += "  )ZeilenNew\r\n";
            dbDef.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            dbDef.CommandCreate += "  \r\n";
            // The merge plan is stored in PosUmbuchungenEB before any opening Position changes.
            dbDef.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            dbDef.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            dbDef.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
            // Where the new item already has a row in the opening Beleg, that row is flagged in a
            // separate statement before its Menge is changed.
            dbDef.CommandCreate += "  UPDATE Position \r\n";
            dbDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            dbDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "  \r\n";
            // The partner row takes the combined amount. Example: old 5 and new 3 in the same
            // opening Beleg make the new row 8.
            dbDef.CommandCreate += "  UPDATE Position \r\n";
            dbDef.CommandCreate += "  SET Menge = SumMenge \r\n";
            dbDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            dbDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // Flags are cleared between phases, so each phase acts only on the rows it marked
            // itself.
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // For opening Belege without a partner row, the old row is flagged, then renumbered
            // and unflagged in one statement. Example: a Beleg holding only old 4 ends up with the
            // new item's row of 4.
            dbDef.CommandCreate += "  UPDATE Position \r\n";
            dbDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbDef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            dbDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE Position \r\n";
            dbDef.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            dbDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbDef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            dbDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
            // The old rows of Belege that had a partner are flagged for deletion, because their
            // amount now sits in the partner row. The join matches on BelegNr and PositionNr only.
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE Position \r\n";
            dbDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
            // Deletes every Position with ReorgFlag = 1. The reset just before the marking limits
            // this to the old rows marked in the previous statement.
            dbDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbDef.CommandCreate += "  \r\n";
            // @TransId is returned unchanged; the caller supplies it.
            dbDef.CommandCreate += "  SELECT @TransId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spPositionsUmbuchungLieferant

            dbDef = new DBDefinition();
            dbDef.Name = "spPositionsUmbuchungLieferant";
            dbDef.CommandCreate = "";
            // Moves all Belege from supplier @oldLiefNr to @newLiefNr, logging each affected
            // BelegNr under @TransId first.
            dbDef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --DECLARE @TransId int\r\n";
            dbDef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            dbDef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            dbDef.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            dbDef.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            dbDef.CommandCreate += "  \r\n";
            // The update runs between the disable and re-enable procedures. Re-enabling runs both
            // consistency checks, rolls back on failure and refreshes ChangesetInformation on
            // success.
            dbDef.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  SELECT @TransId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";

            lstProcs.Add(dbDef);

            #endregion

            #region -> spInsTemporaryScan
            dbDef = new DBDefinition();
            dbDef.Name = "spInsTemporaryScan";
            dbDef.CommandCreate = "";
            // Stores one scan with its images and recognised numbers. A NULL @ClientAliveSystemId
            // leaves the scan free in its queue. A value records it as claimed by that client and
            // also refreshes that client's heartbeat.
            dbDef.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // SET NOCOUNT ON suppresses the row-count messages, so the identity SELECT at the end
            // is what the caller reads.
            dbDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            dbDef.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            dbDef.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            dbDef.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY still returns the TemporaryScan id after the nested EXEC, because
            // identities created in another scope do not change it.
            dbDef.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spDeleteTemporaryDocumentQueue

            dbDef = new DBDefinition();
            dbDef.Name = "spDeleteTemporaryDocumentQueue";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Deletes the unclaimed scans of one queue; scans held by a client stay.
            dbDef.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spClearDokumentsWithClientAliveSystemId
            dbDef = new DBDefinition();
            dbDef.Name = "spClearDokumentsWithClientAliveSystemId";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Deletes every scan claimed by the given client, whatever queue it is in.
            dbDef.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spActivateDokumentsWithClientAliveSystemId
            dbDef = new DBDefinition();
            dbDef.Name = "spActivateDokumentsWithClientAliveSystemId";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Releases the client's scans into their queues without touching SortOrderId, so
            // unlike spClientAliveSystem_CleanupThreads they keep their place.
            dbDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spCheckConsistencyBeleg

            dbDef = new DBDefinition();
            dbDef.Name = "spCheckConsistencyBeleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            dbDef.CommandCreate += "  SET @AllOk = 1\r\n";
            // Only these BelegArt values are accepted; 102 is the opening Beleg type that
            // spDoJahresAbschluss writes.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // Severity 16 reports the error without leaving the procedure, so all three tests run
            // and each failure is reported separately.
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            // @AllOk comes back as a single-row result; spTempReEnableConsistencyCheck reads it
            // through INSERT ... EXEC.
            dbDef.CommandCreate += "  SELECT @AllOk\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spCheckConsistencyPosition

            dbDef = new DBDefinition();
            dbDef.Name = "spCheckConsistencyPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            dbDef.CommandCreate += "  SET @AllOk = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            dbDef.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // All non-zero JournalNummer values of Position and Abschluss are counted together
            // with UNION ALL, then the distinct ones with UNION. The two counts differ exactly
            // when some number is used twice. Example: Position 1, 2, 3 and Abschluss 3 give 4
            // against 3 and raise the error. Rows with 0, such as the opening Positions, are left
            // out.
            dbDef.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            dbDef.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            dbDef.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            // The signature tests run independently of the journal test, so any combination of
            // failures is reported.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            dbDef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  SELECT @AllOk\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spTempDisableConsistencyCheck

            dbDef = new DBDefinition();
            dbDef.Name = "spTempDisableConsistencyCheck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Each call adds one row. spTempReEnableConsistencyCheck and
            // spUpdateChangesetInformation empty the table completely, so two disable calls are
            // undone by a single re-enable.
            dbDef.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spTempReEnableConsistencyCheck

            dbDef = new DBDefinition();
            dbDef.Name = "spTempReEnableConsistencyCheck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            dbDef.CommandCreate += "  SET @bAllOk = 1\r\n";
            // The disable rows are removed before the checks run.
            dbDef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            // The Position check runs first and the Beleg check second. Each writes its @AllOk
            // into the table variable, which is emptied between the two.
            dbDef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "  \r\n";
            // The consistency procedures return @AllOk as one row, so a failed check compares 0
            // here and rolls back. Each failure is also reported through their RAISERROR.
            dbDef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bAllOk = 0\r\n";
            // ROLLBACK without a name undoes the caller's whole open transaction, including the
            // changes made while the checks were disabled.
            dbDef.CommandCreate += "    ROLLBACK\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "    ROLLBACK\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // The changeset figures are refreshed only when both checks passed.
            dbDef.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spUpdateChangesetInformation

            dbDef = new DBDefinition();
            dbDef.Name = "spUpdateChangesetInformation";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // The disable rows are cleared here too, so calling this procedure directly also ends
            // a disabled phase.
            dbDef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            dbDef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            // Collects every year that has a Beleg; ChangesetInformation is then aligned to
            // exactly these years.
            dbDef.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            // Missing years get a row of zeros. A year with Belege but no Positions keeps these
            // zeros, because the update below reaches only years with Positions.
            dbDef.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Years that no longer have any Beleg, for example after a reorganisation, lose their
            // row, and spGetJournalCS then uses its shorter format for them.
            dbDef.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            // For each year, the largest Position.LastChanged and Beleg.LastChanged are stored as
            // bigint, together with the number of Positions.
            dbDef.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            dbDef.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            dbDef.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            dbDef.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            dbDef.CommandCreate += "  FROM\r\n";
            dbDef.CommandCreate += "  (\r\n";
            dbDef.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            dbDef.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            dbDef.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            // COUNT over Beleg.LastChanged counts joined Position rows whose Beleg has a non-NULL
            // LastChanged, which is the year's Positions. Example: 3 Belege of 2024 with 2, 4 and
            // 1 Positions give PositionsCount 7.
            dbDef.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            dbDef.CommandCreate += "    FROM Position \r\n";
            dbDef.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbDef.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            dbDef.CommandCreate += "  ) x\r\n";
            dbDef.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spDoReorganisation

            dbDef = new DBDefinition();
            dbDef.Name = "spDoReorganisation";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbDef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbDef.CommandCreate += "  --Beleg -> OK\r\n";
            dbDef.CommandCreate += "  --BelegConf -> OK\r\n";
            dbDef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            dbDef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            dbDef.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            dbDef.CommandCreate += "  --Dokument -> OK\r\n";
            dbDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbDef.CommandCreate += "  --Position -> OK\r\n";
            dbDef.CommandCreate += "  --Protokoll -> OK\r\n";
            // Only a closed year is reorganised: the opening Beleg of @Jahr + 1 must exist.
            // Example: @Jahr 2008 requires the EB Beleg of 2009 and then removes everything of
            // 2008 and earlier.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // @Datum0501 lies early in the following year (under a day-month date format), where
            // the stock rests on the new opening Beleg, so removing older data must not change it.
            dbDef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            // Stock snapshot taken before anything is deleted, to be compared with the one taken
            // afterwards.
            dbDef.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
            // All flags are cleared, so only the rows marked below are deleted.
            dbDef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
            // Abschluss rows of @Jahr and earlier are marked, then the Positions of Belege of
            // those years, then the Belege themselves.
            dbDef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
            dbDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            // Confirmation rows survive this step with BelegNr set to NULL; they are removed later
            // by the year of their own BuchungsDatum.
            dbDef.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
            // Documents of marked Belege are found through DokumentZuordnung. They are deleted
            // before the assignments, because Dokument rows point to a DokumentZuordnungNr.
            dbDef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            dbDef.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            dbDef.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            dbDef.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "                                                                )\r\n";
            dbDef.CommandCreate += "                   )\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Dokumenteinträge löschen\r\n";
            dbDef.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "                   \r\n";
            dbDef.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
            dbDef.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            dbDef.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "                           )\r\n";
            dbDef.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
            // Links are cleared on the marked rows, so none of them still points to another row
            // being removed.
            dbDef.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            dbDef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            dbDef.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // The affected kept Belege are collected first in the table variable, so the three
            // updates below act on the same set.
            dbDef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            dbDef.CommandCreate += "    \r\n";
            // A kept Beleg is flagged only for the single update that clears its link and
            // unflagged right after, so the final DELETE WHERE ReorgFlag = 1 spares it.
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            dbDef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            // This is the reverse case: a kept original still references a deleted correction
            // via KorrigiertVon.
            dbDef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Same flag, clear and unflag sequence, here for KorrigiertVon.
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Positions go first, then Belege, then Abschluss rows, so no Position is left
            // pointing to a deleted Beleg.
            dbDef.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
            // The years of BuchungsDatum and Zeitpunkt are compared with the integer @Jahr.
            dbDef.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            // Confirmation data is chosen by the year of BuchungsDatum, not by Beleg. Both
            // position tables are cleared before their BelegConf rows.
            dbDef.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            dbDef.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    --Protokolldaten löschen\r\n";
            // Protocol rows whose Zeitpunkt falls in @Jahr or earlier are removed.
            dbDef.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbDef.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            // Second snapshot with the same arguments. A different Anzahl for any item present in
            // both raises the error.
            dbDef.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            dbDef.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            dbDef.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            dbDef.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            dbDef.CommandCreate += "     BEGIN\r\n";
            dbDef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            dbDef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            dbDef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            dbDef.CommandCreate += "     END\r\n";
            dbDef.CommandCreate += "     ELSE\r\n";
            dbDef.CommandCreate += "     BEGIN\r\n";
            dbDef.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            // The log row is written after the Protocol cleanup above. Its text has the year
            // appended directly, for example 'Reorganisation abgeschlossen.2008'.
            dbDef.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            dbDef.CommandCreate += "      END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // Without a closing, the refusal is logged in Protokoll and then raised as an error.
            dbDef.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            dbDef.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            dbDef.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            // If the call runs inside a transaction, ROLLBACK undoes it entirely, including the
            // Protokoll row just written.
            dbDef.CommandCreate += "    ROLLBACK\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spInsertPZNStrichcode

            dbDef = new DBDefinition();
            dbDef.Name = "spInsertPZNStrichcode";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Adds one PZN/EAN pair exactly as given.
            dbDef.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClearPZNStrichcode

            dbDef = new DBDefinition();
            dbDef.Name = "spClearPZNStrichcode";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Empties the whole PZNBarcode table.
            dbDef.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spGetUmbuchungTransaction
            dbDef = new DBDefinition();
            dbDef.Name = "spGetUmbuchungTransaction";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            // Creates a UmbuchungTransaction row stamped with the current time and returns its
            // identity cast to INT, because SCOPE_IDENTITY returns a numeric value.
            dbDef.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spInsUmbuchungOrigData

            dbDef = new DBDefinition();
            dbDef.Name = "spInsUmbuchungOrigData";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Stores one record of original data, identified by DataType and OldId and grouped
            // under @TransId, with its XML text and the version number supplied for it.
            dbDef.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            dbDef.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spDeleteNewData

            dbDef = new DBDefinition();
            dbDef.Name = "spDeleteNewData";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbDef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbDef.CommandCreate += "  --Beleg -> OK\r\n";
            dbDef.CommandCreate += "  --BelegConf -> OK\r\n";
            dbDef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            dbDef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            dbDef.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            dbDef.CommandCreate += "  --Dokument -> OK\r\n";
            dbDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbDef.CommandCreate += "  --Position -> OK\r\n";
            dbDef.CommandCreate += "  --Protokoll -> OK\r\n";
            dbDef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            dbDef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            dbDef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Removes all data without an AltbestandKey and keeps rows that carry one. All flags
            // are cleared first, so only rows marked here are deleted.
            dbDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A document is deleted when its Beleg has at least one Position without
            // AltbestandKey, or no Position at all. Example: a Beleg with one keyed and one
            // unkeyed Position loses its documents; a Beleg whose Positions are all keyed keeps
            // them.
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                            WHERE \r\n";
            dbDef.CommandCreate += "                                 (\r\n";
            dbDef.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            dbDef.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbDef.CommandCreate += "                                  ) \r\n";
            dbDef.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbDef.CommandCreate += "                                 )\r\n";
            dbDef.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbDef.CommandCreate += "                          )\r\n";
            dbDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbDef.CommandCreate += "              )\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // Assignments are marked with the same Beleg test, so a Beleg's documents and
            // assignments go together.
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                WHERE \r\n";
            dbDef.CommandCreate += "                   (\r\n";
            dbDef.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            dbDef.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbDef.CommandCreate += "                    ) \r\n";
            dbDef.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbDef.CommandCreate += "                   )\r\n";
            dbDef.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbDef.CommandCreate += "              )\r\n";
            dbDef.CommandCreate += "              \r\n";
            dbDef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            // Documents and assignments of Abschluss rows without AltbestandKey are marked the
            // same way.
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbDef.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            dbDef.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            dbDef.CommandCreate += "                      )\r\n";
            dbDef.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbDef.CommandCreate += "              )\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            dbDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            // Documents are deleted before their assignments, because Dokument rows point to a
            // DokumentZuordnungNr.
            dbDef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "              \r\n";
            // Positions and Belege are marked by their own AltbestandKey, independently of the
            // document test above.
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            // Confirmations of marked Belege are detached before those Belege are deleted; all
            // confirmation data is removed further down.
            dbDef.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            dbDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // Links are cleared on the marked rows, so deleting them leaves no references between
            // them.
            dbDef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
            // Kept Belege whose KorrigiertVon points to a marked Beleg lose that link, since its
            // target is about to be deleted.
            dbDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Deletion order Position, Beleg, Abschluss, as in spDoReorganisation.
            dbDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            // All confirmation data is removed, the position tables before BelegConf.
            dbDef.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            dbDef.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            dbDef.CommandCreate += "  DELETE FROM BelegConf\r\n";
            dbDef.CommandCreate += "                 \r\n";
            dbDef.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            dbDef.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            dbDef.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            dbDef.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            dbDef.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            dbDef.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            dbDef.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbDef.CommandCreate += "  --\t\t\t\t)\r\n";
            dbDef.CommandCreate += "          \r\n";
            dbDef.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            dbDef.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            dbDef.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --ABC, 24.04.2013: nicht löschen\r\n";
            // Customers without AltbestandKey are removed once no Beleg refers to them; customers
            // still referenced stay.
            dbDef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spDeleteOldData

            dbDef = new DBDefinition();
            dbDef.Name = "spDeleteOldData";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbDef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbDef.CommandCreate += "  --Beleg -> OK\r\n";
            dbDef.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            dbDef.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            dbDef.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            dbDef.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            dbDef.CommandCreate += "  --Dokument -> OK\r\n";
            dbDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbDef.CommandCreate += "  --Lieferant -> OK\r\n";
            dbDef.CommandCreate += "  --Position -> OK\r\n";
            dbDef.CommandCreate += "  --Protokoll -> OK\r\n";
            dbDef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            dbDef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            dbDef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Mirror image of spDeleteNewData: removes everything that carries an AltbestandKey,
            // keeps the rest, then removes self-maintained master data that is no longer used.
            dbDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            // A document goes when its Beleg has at least one Position with AltbestandKey, or no
            // Position at all, so empty Belege lose their documents in both procedures.
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbDef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                            WHERE \r\n";
            dbDef.CommandCreate += "                              (\r\n";
            dbDef.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            dbDef.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbDef.CommandCreate += "                                      )\r\n";
            dbDef.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbDef.CommandCreate += "                                )\r\n";
            dbDef.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbDef.CommandCreate += "                          )\r\n";
            dbDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbDef.CommandCreate += "            )\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            dbDef.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbDef.CommandCreate += "                    WHERE (\r\n";
            dbDef.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            dbDef.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbDef.CommandCreate += "                            ) \r\n";
            dbDef.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbDef.CommandCreate += "                        )\r\n";
            dbDef.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbDef.CommandCreate += "              )\r\n";
            dbDef.CommandCreate += "              \r\n";
            dbDef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            dbDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbDef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            dbDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            dbDef.CommandCreate += "                          )\r\n";
            dbDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbDef.CommandCreate += "            )\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            dbDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            dbDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            dbDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            dbDef.CommandCreate += "                              \r\n";
            // Documents before assignments, as in spDeleteNewData.
            dbDef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "                              \r\n";
            // Positions, Belege and Abschluss rows are marked by AltbestandKey IS NOT NULL.
            dbDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // Links on the marked rows are cleared before they are deleted.
            dbDef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Master data is cleaned child first: StaerkeStueck rows of self-maintained
            // Suchtmittel without Positions, then SubstanzUmrechnung and Suchtmittel left without
            // StaerkeStueck. Example: a self-maintained Suchtmittel whose only StaerkeStueck lost
            // its last Position above loses that StaerkeStueck here. Its SubstanzUmrechnung rows
            // and the Suchtmittel itself then qualify in the next two statements.
            dbDef.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            dbDef.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            dbDef.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            dbDef.CommandCreate += "    WHERE EXISTS(\r\n";
            dbDef.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            dbDef.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            dbDef.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbDef.CommandCreate += "          )\r\n";
            dbDef.CommandCreate += "          \r\n";
            dbDef.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            dbDef.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            dbDef.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // Lieferant rows with DD_Eigenpflege = 1 are deleted only if no remaining Beleg
            // references them.
            dbDef.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
            // Customers with an AltbestandKey go once no Beleg refers to them.
            dbDef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --ABC, 24.04.2013: nicht löschen\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spCreateDokDB

            dbDef = new DBDefinition();
            dbDef.Name = "spCreateDokDB";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            // The database name is the current database name followed by 'Dok_' and the year; for
            // @Jahr 2024 it ends in 'Dok_2024'.
            dbDef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Nothing happens when the year is already registered in DokumentDBInfo or a database
            // of that name exists; the call then returns without a message.
            dbDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            dbDef.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    BEGIN TRY\r\n";
            dbDef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            dbDef.CommandCreate += "      SET @DBId = newid()\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The name is only known at run time, so every statement on the new database goes
            // through dynamic SQL. CREATE DATABASE is not allowed inside a user transaction, so
            // this procedure must be called outside one.
            dbDef.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            dbDef.CommandCreate += "      \r\n";
            // The new database gets DokumentDaten for the document bytes and its own
            // DokumentDBInfo. Three-part names address it without switching database.
            dbDef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            dbDef.CommandCreate += "      '( ' + \r\n";
            dbDef.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            dbDef.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            dbDef.CommandCreate += "      ') ')\r\n";
            dbDef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            dbDef.CommandCreate += "      '('  + \r\n";
            dbDef.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            dbDef.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            dbDef.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            dbDef.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            dbDef.CommandCreate += "      ') ')\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
            dbDef.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            // The doubled quotes produce string literals in the dynamic SQL, so the statement
            // becomes an INSERT ... SELECT of getdate(), the GUID text and the database name.
            dbDef.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "      exec(@InsertInto)\r\n";
            dbDef.CommandCreate += "      \r\n";
            // The same GUID and name are recorded in the main database, so the registry row and
            // the info row inside the new database carry the same DBGuid and Name.
            dbDef.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            dbDef.CommandCreate += "    END TRY\r\n";
            dbDef.CommandCreate += "    BEGIN CATCH\r\n";
            // On any failure the new database is dropped. A failing drop is swallowed by the empty
            // inner CATCH, so the caller sees the error raised below, which names the database.
            dbDef.CommandCreate += "      BEGIN TRY\r\n";
            dbDef.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            dbDef.CommandCreate += "      END TRY\r\n";
            dbDef.CommandCreate += "      BEGIN CATCH\r\n";
            dbDef.CommandCreate += "      END CATCH\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            dbDef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            dbDef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            dbDef.CommandCreate += "    END CATCH\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spUpdateDokDB

            dbDef = new DBDefinition();
            dbDef.Name = "spUpdateDokDB";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            // Same naming rule as spCreateDokDB.
            dbDef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Only years registered in DokumentDBInfo are updated; other years return without a
            // message.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    BEGIN TRY\r\n";
            dbDef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            dbDef.CommandCreate += "      SET @DBId = newid()\r\n";
            dbDef.CommandCreate += "      \r\n";
            // Version 101 adds UebungsModus to DokumentDaten, creates a DBVersion table with the
            // value 101 and records 101 in the registry row.
            dbDef.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            dbDef.CommandCreate += "      BEGIN\r\n";
            dbDef.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            dbDef.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            dbDef.CommandCreate += "        '('  + \r\n";
            dbDef.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            dbDef.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            dbDef.CommandCreate += "        ') ')\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            dbDef.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            dbDef.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        exec(@InsertInto)\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            dbDef.CommandCreate += "      END\r\n";
            // Version 102 updates the DBVersion table created by the 101 step, so 101 must have
            // been applied first; otherwise that UPDATE fails and the CATCH reports it. Any other
            // @SollVersion does nothing.
            dbDef.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            dbDef.CommandCreate += "      BEGIN\r\n";
            // A USE inside exec applies only to that dynamic batch, so each statement repeats it
            // to run in the document database.
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            dbDef.CommandCreate += "      \r\n";
            // Three database users are created for logins of the same names, each only when it is
            // missing, so repeating the step does not fail on them.
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            dbDef.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            dbDef.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            dbDef.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            dbDef.CommandCreate += "             \r\n";
            // One user receives the read and write roles; the other two receive db_owner.
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            dbDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            dbDef.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            // The recovery model change comes last; ALTER DATABASE is also not allowed inside a
            // user transaction.
            dbDef.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            dbDef.CommandCreate += "      END\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "    END TRY\r\n";
            // Any failure is replaced by one error that names the database; steps already done are
            // not undone.
            dbDef.CommandCreate += "    BEGIN CATCH\r\n";
            dbDef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            dbDef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            dbDef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            dbDef.CommandCreate += "    END CATCH\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            dbDef.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";

            lstProcs.Add(dbDef);

            #endregion
            #region -> spUploadSystemTryGetId

            dbDef = new DBDefinition();
            dbDef.Name = "spUploadSystemTryGetId";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Reading the table with HOLDLOCK and TABLOCKX takes an exclusive table lock until the
            // end of the transaction the statement runs in, so the UploadSystem procedures
            // serialise while it lasts. The copied ids are not used further.
            dbDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  -- alte Threads entfernen\r\n";
            // @KillOther = 1 removes every registered upload thread and cancels its Belege with
            // ConfStatus 6.
            dbDef.CommandCreate += "  IF(@KillOther = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            dbDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            // Otherwise a thread is removed when its heartbeat is more than 5 minutes old or more
            // than 5 minutes in the future, and its Belege get ConfStatus 2. Example:
            // ThreadLastAlive 3 minutes ago survives; 7 minutes ago it is removed.
            dbDef.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            dbDef.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbDef.CommandCreate += "         \r\n";
            dbDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "      \r\n";
            // This sweep runs after either branch and sets status 2 on any Beleg still held by a
            // marked thread. Belege handled in the branch already have UploadSystemId NULL, so a
            // cancel with 6 is not overwritten.
            dbDef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbDef.CommandCreate += "    \r\n";
            // Marked rows are deleted, so no DeleteFlag survives the call.
            dbDef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // At most one upload thread is registered: a row is created only when the table is
            // empty, and only then is a row returned. An empty result means another live thread
            // holds the slot.
            dbDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            dbDef.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUploadSystemDie

            dbDef = new DBDefinition();
            dbDef.Name = "spUploadSystemDie";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  -- alte Threads entfernen\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Marks the rows with the caller's ThreadId for removal.
            dbDef.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            dbDef.CommandCreate += "      \r\n";
            // Belege this thread was uploading are released with ConfStatus 2, so they can be
            // taken again.
            dbDef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUploadSystemAlive

            dbDef = new DBDefinition();
            dbDef.Name = "spUploadSystemAlive";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Heartbeat: refreshes ThreadLastAlive while the table lock is held.
            dbDef.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Returns the thread's row. An empty result means the row is gone, for example removed
            // by spUploadSystemTryGetId after the heartbeat went stale.
            dbDef.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUploadSystemTakeBeleg

            dbDef = new DBDefinition();
            dbDef.Name = "spUploadSystemTakeBeleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --LOCKING\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  --LOCKING ENDE\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  \r\n";
            // An unregistered ThreadId gets no result at all.
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            dbDef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    IF(@Specific = 0)\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // Picks the lowest candidate above @MinId in status 1, 2 or 6 that was never tried or
            // last tried more than 60 minutes ago, and has fewer than 15 tries. Example: @MinId
            // 100 with 101 tried 30 minutes ago and 105 never tried picks 105.
            dbDef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            dbDef.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            dbDef.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            dbDef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "    ELSE\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // @Specific = 1 takes exactly @MinId if its status is 1, 2 or 6, without the
            // retry-time and try-count limits.
            dbDef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            dbDef.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            dbDef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // The Beleg is claimed with status 5 and the thread's UploadSystemId, and its number
            // is returned. No row is returned when nothing qualified.
            dbDef.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            dbDef.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            dbDef.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUploadSystemPutBeleg

            dbDef = new DBDefinition();
            dbDef.Name = "spUploadSystemPutBeleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  --LOCKING\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  --LOCKING ENDE\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            dbDef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Stores the outcome: sets the given status, releases ownership, sets FirstTry only
            // once, stamps LastTry and adds one try. Example: UploadTries 14 becomes 15, and
            // spUploadSystemTakeBeleg then picks it only when asked for it specifically.
            dbDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            dbDef.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            dbDef.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            dbDef.CommandCreate += "                 LastTry = getdate(),\r\n";
            dbDef.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            dbDef.CommandCreate += "                 \r\n";
            // Only a Beleg still owned by this thread is updated; if a cleanup released it
            // meanwhile, nothing changes.
            dbDef.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBelegConfGetChanged

            dbDef = new DBDefinition();
            dbDef.Name = "spBelegConfGetChanged";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            // Returns rows whose LastChanged, read as bigint, exceeds the value passed in, so a
            // caller can poll step by step by passing the highest value it has seen.
            dbDef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBelegConfGetStatusUpdates

            dbDef = new DBDefinition();
            dbDef.Name = "spBelegConfGetStatusUpdates";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Same incremental query, with ConfStatus added.
            dbDef.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            dbDef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBelegConfGetUeberfaellige

            dbDef = new DBDefinition();
            dbDef.Name = "spBelegConfGetUeberfaellige";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            dbDef.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            dbDef.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            dbDef.CommandCreate += "  SET @tempDate = getdate()\r\n";
            // Yesterday is computed with dateadd, so month and year boundaries come out right.
            // Example: on 1 March, yesterday is the last day of February.
            dbDef.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            dbDef.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            dbDef.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            dbDef.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            dbDef.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            dbDef.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            dbDef.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            // Overdue means unfinished (status other than 3, 4 and 7), first tried yesterday and
            // last tried today. Comparing day, month and year ignores the time of day.
            dbDef.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            dbDef.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            dbDef.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_GetId

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_GetId";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Same exclusive table-lock pattern as the upload procedures, here on
            // ClientAliveSystem.
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            // An existing ClientName/Node pair only gets its heartbeat refreshed.
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "  \r\n";
            // A new pair is inserted with the @Scan flag and returned; an existing pair gets no
            // result set.
            dbDef.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            dbDef.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_Alive

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_Alive";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Every heartbeat also runs the stale-client cleanup with KillAll = 0.
            dbDef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Returns the refreshed row; an unknown id gives an empty result.
            dbDef.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_Die

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_Die";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Once its row is deleted, the cleanup finds the client's scans pointing to an id that
            // is no longer alive and returns them to their queues.
            dbDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_MarkTemporaryScanWithThread

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  \r\n";
            // A scan is claimed only when the client is registered and the scan is free, and the
            // UPDATE repeats the free test. Success 1 or 0 is returned.
            dbDef.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            dbDef.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            dbDef.CommandCreate += "    SELECT 1 as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_GiveBackTemporaryScanWithThread

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // The scan goes back to its queue with the SortOrderId the client supplies; only the
            // owning client can return it.
            dbDef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            dbDef.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "      \r\n";
            // Success is a string built from the affected row count, '1_1' for one row; the
            // failure branch returns the number 0.
            dbDef.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_DeleteTemporaryScanWithThread

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Only the owning client can delete the scan; Success 1 or 0 is returned.
            dbDef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "    SELECT 1 as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_CleanupThreads

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_CleanupThreads";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // @KillAll = 1 marks every non-scanning client (Scan = 0) whatever its heartbeat;
            // scanning clients stay.
            dbDef.CommandCreate += "  IF(@KillAll = 1)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            dbDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    -- alte Threads entfernen\r\n";
            dbDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            // Non-scanning clients are removed when their heartbeat is more than 1 minute old or
            // more than 1 minute in the future. Example: last alive 40 seconds ago survives; 90
            // seconds ago it is removed.
            dbDef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            dbDef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbDef.CommandCreate += "          AND Scan = 0\r\n";
            dbDef.CommandCreate += "         \r\n";
            dbDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            // Scanning clients get 15 minutes in both directions.
            dbDef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            dbDef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbDef.CommandCreate += "          AND Scan = 1\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Scans held by a client that is no longer alive are released and moved behind the
            // others by adding 200000. A free scan has ClientAliveSystemId NULL, and NULL NOT IN
            // (...) is not true, so free scans are untouched. Example: SortOrderId 30 becomes
            // 200030, which spReOrderQueue ranks after smaller ordinary values.
            dbDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            dbDef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            dbDef.CommandCreate += "      \r\n";
            // Marked clients are deleted only after their scans have been released.
            dbDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spClientAliveSystem_DeleteDBUpdLock

            dbDef = new DBDefinition();
            dbDef.Name = "spClientAliveSystem_DeleteDBUpdLock";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // In LIKE the underscore matches any single character, so the pattern matches @Node
            // followed by anything, one character, UPD, one character and anything. Example with
            // @Node 'PC1': 'PC1_UPD_2' matches.
            dbDef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            // Same release step as in spClientAliveSystem_CleanupThreads.
            dbDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            dbDef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            dbDef.CommandCreate += "      \r\n";
            dbDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spGetBelegNummern
            dbDef = new DBDefinition();
            dbDef.Name = "spGetBelegNummern";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            // Only Belege changed after @LastChanged and dated within the last three months are
            // returned. LastChanged comes back as bigint for the next call.
            dbDef.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            dbDef.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            dbDef.CommandCreate += "    FROM Beleg \r\n";
            dbDef.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spGetEANPZNCS

            dbDef = new DBDefinition();
            dbDef.Name = "spGetEANPZNCS";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns one value MX derived from the row count and the largest LastChanged of
            // PZNBarcode, instead of the full list that spGetEANPZN returns.
            dbDef.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetEANPZN
            dbDef = new DBDefinition();
            dbDef.Name = "spGetEANPZN";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spGetTemporaryScanBarcodeInfo
            dbDef = new DBDefinition();
            dbDef.Name = "spGetTemporaryScanBarcodeInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns the barcode fields of all scans the client currently holds.
            dbDef.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            dbDef.CommandCreate += "  FROM TemporaryScan \r\n";
            dbDef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spMoveTemporaryScansToOtherQueue
            dbDef = new DBDefinition();
            dbDef.Name = "spMoveTemporaryScansToOtherQueue";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // All scans the client holds move to @QueueId and keep their claim and SortOrderId.
            dbDef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            dbDef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spMoveSingleTemporaryScanToOtherQueue
            dbDef = new DBDefinition();
            dbDef.Name = "spMoveSingleTemporaryScanToOtherQueue";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // The scan is placed behind the last entry of the target queue: the highest
            // SortOrderId plus 5, or 10 for an empty queue. Example: highest 40 gives 45, which
            // spReOrderQueue later spaces to a multiple of 10. The highest value includes claimed
            // scans and the moved scan itself when it is already in that queue.
            dbDef.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            dbDef.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spCheckLBBarcodeFound
            dbDef = new DBDefinition();
            dbDef.Name = "spCheckLBBarcodeFound";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns 1 when any scan the client holds carries a NAR or HERNAR value.
            dbDef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spCheckKBBarcodeFound
            dbDef = new DBDefinition();
            dbDef.Name = "spCheckKBBarcodeFound";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns 1 when any scan the client holds carries an SVNr, RezeptNr or SGVignetteNr.
            dbDef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spDeleteAllSuchtmittelandLieferanten
            dbDef = new DBDefinition();
            dbDef.Name = "spDeleteAllSuchtmittelandLieferanten";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Deleting the master data is refused with an error as soon as any Position exists.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            // @Yes must be 1 for the delete to run. Dependent tables go before Suchtmittel,
            // followed by Lieferant and Datendienstinfo.
            dbDef.CommandCreate += "    IF (@Yes = 1)\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            dbDef.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            dbDef.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            dbDef.CommandCreate += "      DELETE FROM Lieferant\r\n";
            dbDef.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spCanDeleteAllSuchtmittelandLieferanten
            dbDef = new DBDefinition();
            dbDef.Name = "spCanDeleteAllSuchtmittelandLieferanten";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Same Position test as spDeleteAllSuchtmittelandLieferanten, returned as a bit
            // instead of raising an error.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(dbDef);
            #endregion

            #region -> spCanDeleteSuchtmittel
            dbDef = new DBDefinition();
            dbDef.Name = "spCanDeleteSuchtmittel";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any Position books one of the Suchtmittel's StaerkeStueck rows,
            // otherwise 1.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spCanDeleteLieferant
            dbDef = new DBDefinition();
            dbDef.Name = "spCanDeleteLieferant";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any Beleg refers to the supplier, otherwise 1.
            dbDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "  ELSE\r\n";
            dbDef.CommandCreate += "  BEGIN\r\n";
            dbDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbDef.CommandCreate += "  END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUpdate_GetLastUpdate

            dbDef = new DBDefinition();
            dbDef.Name = "spUpdate_GetLastUpdate";
            dbDef.CommandCreate = "";
            // A char parameter declared without a length is char(1), so @Typ holds one character.
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns the newest UpdateInfo row of that type by highest id, or no row.
            dbDef.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spUpdate_InsLastUpdate

            dbDef = new DBDefinition();
            dbDef.Name = "spUpdate_InsLastUpdate";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Each call adds a new UpdateInfo row; spUpdateInfo_GetOldFilesToDelete later lists
            // all but the newest per Typ.
            dbDef.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            dbDef.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spGetLastEingespieltenDatendienst
            dbDef = new DBDefinition();
            dbDef.Name = "spGetLastEingespieltenDatendienst";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // The ten latest successful imports of type 3 or 4, newest first.
            dbDef.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            dbDef.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            dbDef.CommandCreate += "      AND Success = 1\r\n";
            dbDef.CommandCreate += "  ORDER BY Datum DESC\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUpdateInfo_GetOldFilesToDelete
            dbDef = new DBDefinition();
            dbDef.Name = "spUpdateInfo_GetOldFilesToDelete";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns all UpdateInfo rows except the newest of each Typ. Example: ids 3, 7 and 9
            // of one type return 3 and 7.
            dbDef.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spUpdate_DeleteUpdateInfo

            dbDef = new DBDefinition();
            dbDef.Name = "spUpdate_DeleteUpdateInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spBackup_GetBackupHistory
            dbDef = new DBDefinition();
            dbDef.Name = "spBackup_GetBackupHistory";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime)\r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup)\r\n";
            dbDef.CommandCreate += "  SELECT  \r\n";
            dbDef.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            // Latest finish time of a full backup (type 'D') per database, taken from the msdb
            // backup history.
            dbDef.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            dbDef.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date \r\n";
            dbDef.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            dbDef.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            dbDef.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            dbDef.CommandCreate += "  GROUP BY \r\n";
            dbDef.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            dbDef.CommandCreate += "  ORDER BY  \r\n";
            dbDef.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            dbDef.CommandCreate += "     \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            // database_id above 4 skips the system databases. User databases without any backup
            // are added with LastBackup NULL.
            dbDef.CommandCreate += "  SELECT name, NULL FROM sys.databases WHERE database_id > 4 AND name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            // The underscore in the LIKE pattern matches any character, so every name ending in
            // 'Upd' with at least one character before it is removed.
            dbDef.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            dbDef.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBackup_ListDrives
            dbDef = new DBDefinition();
            dbDef.Name = "spBackup_ListDrives";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            // xp_fixeddrives returns drive letters and free megabytes. The first call's rows are
            // labelled before the second call adds more.
            dbDef.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            dbDef.CommandCreate += "  \r\n";
            dbDef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            dbDef.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            dbDef.CommandCreate += "  \r\n";
            // Rows still without a Typ come from the second call.
            dbDef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            dbDef.CommandCreate += "  \r\n";
            // A drive listed by both calls gets Min(Typ), which is 'Festplatte' because it sorts
            // before 'Wechseldatenträger', and the smaller free-space value.
            dbDef.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBackup_GetSettings
            dbDef = new DBDefinition();
            dbDef.Name = "spBackup_GetSettings";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns the backup path, time and generation count from Parameter, one row per
            // Parameter row.
            dbDef.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spSettings_GetURL
            dbDef = new DBDefinition();
            dbDef.Name = "spSettings_GetURL";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(dbDef);
            #endregion
            #region -> spBackup_SetLastLogin

            dbDef = new DBDefinition();
            dbDef.Name = "spBackup_SetLastLogin";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Each login adds a row; earlier rows are kept.
            dbDef.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(dbDef);

            #endregion
            #region -> spBackup_GetLastLogin

            dbDef = new DBDefinition();
            dbDef.Name = "spBackup_GetLastLogin";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // Returns the most recent login time by highest LoginInfoId, or no row when none is
            // stored.
            dbDef.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            dbDef.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(dbDef);

            #endregion
        }
    }
}
