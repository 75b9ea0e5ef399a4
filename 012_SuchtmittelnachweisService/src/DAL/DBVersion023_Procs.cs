/*
 * Builds the SQL Server stored procedures of this schema version as data. InitProcs creates one
 * DBDefinition per procedure and appends each to lstProcs. Each definition has a Name, a
 * CommandCreate script holding a single CREATE PROCEDURE, and a CommandDrop script that drops the
 * procedure only if sys.procedures lists it. Scripts are built line by line, each ending in CR LF,
 * so the stored text keeps its layout. Several procedures call others from the list at run time:
 * spGetLagerstand computes stock for the inventory, year-end and reorganisation procedures, and
 * spTempReEnableConsistencyCheck runs both consistency checks before spUpdateChangesetInformation
 * refreshes the counters spGetJournalCS reads.
 */
using System.Collections.Generic;
using System.Linq;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion023 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members
        /// <summary>
        /// Builds definitions in memory only; nothing here runs CommandCreate or CommandDrop. Every
        /// block has to end with lstProcs.Add(proc), because the next block points proc at a new
        /// object and a block without its Add would simply be left out of the list. Procedures that
        /// call each other, such as spGetLagerstand and its callers, can be listed in any order,
        /// because SQL Server resolves the name of a called procedure when the call runs, not when
        /// the caller is created.
        /// </summary>
        public void InitProcs()
        {          
            // proc is reused for every definition. It starts null and gets a fresh DBDefinition at
            // the top of each block, so no Name or script text carries over from the block before.
            DBDefinition proc = null; 
            proc = new DBDefinition();
            proc.Name = "UpdateGesamtBezeichnung";
            proc.CommandCreate = "";
            // Builds the full display name of one StaerkeStueck row and stores it in
            // GesamtBezeichnung. T-SQL requires CREATE PROCEDURE to be the first statement of its
            // batch, so this string must stay a single statement with nothing before it. The same
            // holds for every CommandCreate in this method.
            proc.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            proc.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            proc.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // The strength is added only when it is present and is not the text '0'. The quantity
            // part sits inside that branch, so it never appears without a strength. Example:
            // Bezeichnung 'A', StaerkeAngabe ' 10 mg', HatStueckZahl 1, StueckZahl 20, Einheit
            // 'Stk' give 'A 10 mg - 20 Stk'; StaerkeAngabe '0' gives just 'A'. Under the default
            // CONCAT_NULL_YIELDS_NULL setting, a NULL @Bezeichnung, or a NULL @Einheit within the
            // quantity branch, makes the whole result NULL.
            proc.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            proc.CommandCreate += "    BEGIN \r\n";
            proc.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            proc.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            proc.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            proc.CommandCreate += "    END\r\n";
            // Only the row with the given key is written. An unknown @StaerkeStueckNr updates
            // nothing and raises no error.
            proc.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            // Each CommandDrop checks sys.procedures first, so the drop script can run whether or
            // not the procedure exists at that moment.
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetJournalCS";
            proc.CommandCreate = "";
            // Returns one text column, Col1, built from counts and highest LastChanged values
            // joined by '__'. It changes whenever any of those values changes. Its shape depends
            // on whether spUpdateChangesetInformation has already written a row for @Jahr.
            proc.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // With no ChangesetInformation row for the year, only two parts come back: the
            // Abschluss row count and the highest Abschluss LastChanged, or 0 when Abschluss is
            // empty.
            proc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            proc.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // With a row, four parts come back: PositionsCount, the Abschluss count, the highest
            // Abschluss LastChanged, and PosLastChanged plus BelegLastChanged. Example:
            // PositionsCount 40, 3 Abschluss rows, PosLastChanged 7000 and BelegLastChanged 6000
            // give '40__3__<highest>__13000'. The Abschluss parts are not filtered by year, unlike
            // the ChangesetInformation columns.
            proc.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            proc.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            proc.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
            proc.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetProtokollCS";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            // TOP 1 with descending order picks the highest ProtokollNr. On an empty table the
            // SELECT assigns nothing, so the variable keeps the NULL it got from DECLARE and the
            // 'empty' branch runs. Example: 120 rows with highest number 135 return '120__135'.
            // Deletions lower the count, so the text also changes when rows are removed.
            proc.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            proc.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            proc.CommandCreate += "    SELECT 'empty' as Result\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetAbschlussCS";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns a single unnamed column: the highest Abschluss LastChanged, or 0 for an
            // empty table. Unlike spGetJournalCS it ignores row counts.
            proc.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetLagerstand";
            proc.CommandCreate = "";
            // Computes stock (Anzahl) per StaerkeStueck as of @Stichtag. @StaerkeStueckNr -1 means
            // all items. @BelegNummerExclude -1 or -2 excludes no Beleg; a positive value leaves
            // that Beleg out and, for postings dated exactly @Stichtag, counts only Belege with a
            // lower number. @AddDetails 0 returns the five computed columns that several
            // procedures here capture with INSERT ... EXEC; 1 adds master data.
            proc.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @Jahr int\r\n";
            // Only the year of @Stichtag limits which Beleg years count. The date itself is
            // applied later, and only to Belege that are not opening Belege.
            proc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            proc.CommandCreate += "    \r\n";
            // The first pass builds one row per StaerkeStueck with its opening-balance year and
            // last order date. The second pass reads these rows.
            proc.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            proc.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            proc.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            // BestandsJahr is the latest year, not after @Jahr, in which the item appears on an
            // opening Beleg (IstEBBeleg = 1), or NULL if it never does. LastOrder is the latest
            // Datum among its Belege of BelegArt 0. Example: opening Belege in years N-2 and N-1
            // with @Jahr N give BestandsJahr N-1.
            proc.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            proc.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            proc.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            proc.CommandCreate += "    LEFT JOIN Position \r\n";
            proc.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            proc.CommandCreate += "    LEFT JOIN Beleg \r\n";
            proc.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // An item with no posting has NULL in every column reached through the LEFT JOINs.
            // This comparison is then not true, so the item gets no row, and items never booked
            // never appear in the result.
            proc.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            // -1 is the wildcard for all items. Any other value limits both passes to that one
            // item.
            proc.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            proc.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            proc.CommandCreate += "  \r\n";
            // The second pass sums Position.Menge per item under the opening-balance rules below.
            // decimal(10,3) keeps three decimal places.
            proc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            proc.CommandCreate += "  SELECT \r\n";
            proc.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            proc.CommandCreate += "     GesamtBezeichnung,\r\n";
            proc.CommandCreate += "     BestandsJahr, \r\n";
            proc.CommandCreate += "     LastOrder,\r\n";
            proc.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            proc.CommandCreate += "    FROM Position \r\n";
            proc.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN keeps every first-pass row only until the WHERE clause, and each
            // branch there requires Beleg.IstEBBeleg to be 0 or 1. An item with no qualifying
            // posting therefore yields no row at all, not an Anzahl of 0.
            proc.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            proc.CommandCreate += "    WHERE \r\n";
            proc.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            proc.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // -1 and -2 both turn the exclusion off. Any other value leaves the Beleg with that
            // BelegNr out completely, whatever its date.
            proc.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            proc.CommandCreate += "     AND\r\n";
            proc.CommandCreate += "     (\r\n";
            proc.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // Opening Belege count only from the BestandsJahr found in the first pass, so older
            // opening balances are ignored. Their date is never compared with @Stichtag.
            proc.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            proc.CommandCreate += "      OR\r\n";
            proc.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            proc.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            proc.CommandCreate += "      AND \r\n";
            proc.CommandCreate += "      (\t\r\n";
            proc.CommandCreate += "        (\r\n";
            proc.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // Without any opening balance, every ordinary posting up to @Jahr counts. With one,
            // only ordinary postings from BestandsJahr through @Jahr count. Example: BestandsJahr
            // N-1 and @Jahr N count the N-1 opening amounts plus the ordinary postings of N-1 and
            // N up to the cutoff.
            proc.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            proc.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads: dated before @Stichtag, or dated exactly
            // @Stichtag and (no exclusion given, or a lower BelegNr). Example: exclusion 500 on a
            // Beleg dated @Stichtag counts BelegNr 499 but not 501. Equality compares full
            // datetime values, time included.
            proc.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            proc.CommandCreate += "        )\r\n";
            proc.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            proc.CommandCreate += "        (\r\n";
            proc.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            proc.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            proc.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            proc.CommandCreate += "        )\r\n";
            proc.CommandCreate += "      )\r\n";
            proc.CommandCreate += "     )\r\n";
            proc.CommandCreate += "     )\r\n";
            // The first-pass columns are grouped as well so they can be returned beside the sum.
            // They are fixed per item, so they add no rows.
            proc.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            proc.CommandCreate += "       GesamtBezeichnung,\r\n";
            proc.CommandCreate += "       BestandsJahr, \r\n";
            proc.CommandCreate += "       LastOrder\r\n";
            proc.CommandCreate += "       \r\n";
            // With @AddDetails 0 the columns come out as StaerkeStueckNr, GesamtBezeichnung,
            // BestandsJahr, LastOrder, Anzahl. The callers' INSERT ... EXEC tables are declared in
            // exactly this order, so adding or moving a column here breaks them.
            proc.CommandCreate += "  IF @AddDetails = 0\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // Detail mode adds Suchtmittel and StaerkeStueck columns through LEFT JOINs, so an
            // item whose master rows are gone still returns its stock, with NULL details.
            // GesamtBezeichnung appears twice: once from the temp table and once from
            // StaerkeStueck.
            proc.CommandCreate += "  SELECT  L.*,\r\n";
            proc.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            proc.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            proc.CommandCreate += "          Suchtmittel.Typ,\r\n";
            proc.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            proc.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            proc.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            proc.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            proc.CommandCreate += "  FROM #ttLagerstand L\r\n";
            proc.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            proc.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            proc.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            proc.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            proc.CommandCreate += "  END\r\n";
            // #ttBestandInfo is not dropped here. Local temporary tables created in a procedure
            // are dropped automatically when it returns.
            proc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckCanDoInventur";
            proc.CommandCreate = "";
            // Returns one row of flags saying whether an inventory at @Stichtag is allowed. Every
            // check runs even after an earlier one failed, and each failing check sets its own
            // flag plus CanDo = 0, so the caller sees all reasons at once. CanDo stays 1 only if
            // no check fails.
            proc.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @Jahr int\r\n";
            proc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            proc.CommandCreate += "  SET @bCanDo = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            proc.CommandCreate += "  SET @bDBLeer = 0\r\n";
            proc.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            proc.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            proc.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
            proc.CommandCreate += "  IF(\r\n";
            // An ordinary Beleg counts as unsigned only if it has no signator and at least one
            // Position; an empty one is ignored. Abschluss rows with Status 1 and no signator
            // count too. Unlike the year-end check, no year limit applies here.
            proc.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            proc.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            proc.CommandCreate += "  ) \r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // The year of @Stichtag is treated as closed when a Beleg exists in that year or
            // earlier and an opening Beleg exists in a later year. Example: @Stichtag in year N
            // with an opening Beleg in N+1 sets JahrAbgeschlossen.
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            proc.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // A database with no Beleg, Abschluss or Position rows at all cannot take an
            // inventory.
            proc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bDBLeer = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // These columns must match the five-column output of spGetLagerstand with @AddDetails
            // 0, or INSERT ... EXEC fails.
            proc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // The arguments mean all items (-1), no excluded Beleg (-2) and no details (0).
            proc.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            proc.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            proc.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            // Negative stock blocks the inventory unless the item's Suchtmittel has Flunitrazepam
            // set. The INNER JOINs also skip items whose master rows are missing.
            proc.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            // These column names are the result the caller reads.
            proc.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckCanDoJahresabschluss";
            proc.CommandCreate = "";
            // Decides whether the year of @Stichtag may be closed and returns one row of flags.
            // The overall CanDo is also written to AbschlussCheck, which spDoJahresAbschluss
            // reads, so this check must run before each year-end close.
            proc.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @Jahr int\r\n";
            proc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            proc.CommandCreate += "  SET @bCanDo = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            proc.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            proc.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
            proc.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // The empty-database test is what sets Check_1_NAD_g_NULL.
            proc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // A year-end Abschluss already recorded for this year (Typ 2, Status 1) blocks a
            // second one. It sets an internal flag rather than a numbered check.
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // Blocks when an earlier year has Belege but no opening Beleg exists at or before this
            // year. Example: @Stichtag in N, with Belege in N-1 and no opening Beleg up to N,
            // means N-1 was never closed.
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            proc.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "  SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            proc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            proc.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            proc.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            proc.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            proc.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
            // Unlike the inventory check, unsigned Belege and Abschluss rows from years after the
            // one being closed are ignored.
            proc.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            proc.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            proc.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            proc.CommandCreate += "    )\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCanDo = 0\r\n";
            proc.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            // @aktJahr, @aktMonat and @aktTag hold today's date parts from the server clock. The
            // first branch below reads the year from getdate() directly.
            proc.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            proc.CommandCreate += "  SET @aktTime = getdate()\r\n";
            proc.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            proc.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            proc.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            proc.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
            // Timing rule: a @Stichtag in a year before the current one passes with Check_4. One
            // in the current year passes with Check_3 only when today is the last day of the year.
            // Anything else, including a @Stichtag in a future year, fails with Check_2. Example:
            // closing year N while still in N fails until its last day.
            proc.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "  SET @bCanDo = 0  \r\n";
            proc.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            // AbschlussCheck ends up with exactly one row holding the latest verdict.
            // spDoJahresAbschluss refuses while any row has CanDo 0, so an empty table, as before
            // the first check, does not block it.
            proc.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            proc.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            proc.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            proc.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            proc.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            proc.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            proc.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            proc.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            proc.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            proc.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDoJahresAbschluss";
            proc.CommandCreate = "";
            // Closes @Jahr by creating the opening Beleg of @Jahr + 1, dated the first day of that
            // year and signed with the given Erfasser and Signator. With @InsertSums 1 it also
            // writes one opening Position per item holding its stock, then checks that the stock
            // did not change. @AltbestandKey is copied onto the new Beleg and its Positions.
            proc.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            proc.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            proc.CommandCreate += "  \r\n";
            // RAISERROR with severity 16 reports an error but does not end the procedure. That is
            // why every refusal also clears @bCheckPossible: only this flag keeps the inserts
            // below from running.
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            proc.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            proc.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            proc.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            proc.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            proc.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            proc.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            proc.CommandCreate += " -- BEGIN\r\n";
            proc.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
            proc.CommandCreate += " -- END\r\n";
            proc.CommandCreate += "  \r\n";
            // From here on @Jahr is the year being opened. It is moved back before the stock sums.
            proc.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            // An opening Beleg for the new year already exists, which means the year was already
            // closed.
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // Taking N as the year being closed (@Jahr - 1): this refuses when Belege exist in N-1
            // or earlier but N has no opening Beleg, meaning the previous year was never closed.
            proc.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            proc.CommandCreate += "    BEGIN\r\n";
            proc.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            proc.CommandCreate += "    END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            proc.CommandCreate += "    SET @BelegNummer = 0\r\n";
            proc.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // These dates are built from text, '01.01.' or '05.01.' plus the year, and cast to
            // datetime. How day and month are read follows the session's date format and language,
            // so @Datum0501 is the fifth of January only under a day-first format.
            proc.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            proc.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            proc.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            proc.CommandCreate += "    DECLARE @BelegArt int\r\n";
            // BelegArt 102, BelegNummer 0 and IstEBBeleg 1 mark the new Beleg.
            // spCheckConsistencyBeleg accepts 102 among its known BelegArt values.
            proc.CommandCreate += "    SET @BelegArt = 102\r\n";
            proc.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            proc.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            proc.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the identity created by the INSERT in this scope, so rows
            // inserted by triggers in other scopes do not affect it.
            proc.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            proc.CommandCreate += "    \r\n";
            // The sums below must cover the closed year and earlier ones, hence the step back.
            proc.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            proc.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            proc.CommandCreate += "    BEGIN   \r\n";
            // @tmpLagerstandVorher is taken while the new opening Beleg still has no Positions, so
            // spGetLagerstand still bases stock on the previous opening balance. After the inserts
            // it bases stock on the new one. Equal Anzahl per item shows that the opening amounts
            // reproduce the running stock.
            proc.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            proc.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            proc.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Each opening Position gets JournalNummer 0, PositionsNummer 1000, Storniert 0 and
            // Bemerkung 'Eröffnungsbestand'. JournalNummer 0 keeps these rows out of the
            // uniqueness test in spCheckConsistencyPosition, which skips zeros.
            proc.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            proc.CommandCreate += "      SELECT \r\n";
            proc.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            proc.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            // Menge uses the same opening-balance rules as spGetLagerstand but has no date cutoff,
            // so every Beleg of the closed year counts, including the latest-dated ones. Coalesce
            // turns an item with no qualifying posting into an explicit 0.
            proc.CommandCreate += "         Coalesce(\r\n";
            proc.CommandCreate += "         (\r\n";
            proc.CommandCreate += "           SELECT Sum(Menge) \r\n";
            proc.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            proc.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            proc.CommandCreate += "           AND\r\n";
            proc.CommandCreate += "           (\r\n";
            proc.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            proc.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            proc.CommandCreate += "          OR\r\n";
            proc.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            proc.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            proc.CommandCreate += "            AND \r\n";
            proc.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            proc.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            proc.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            proc.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            proc.CommandCreate += "            )\r\n";
            proc.CommandCreate += "          )\r\n";
            proc.CommandCreate += "           )\r\n";
            proc.CommandCreate += "        ), 0),\r\n";
            proc.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            proc.CommandCreate += "      FROM \r\n";
            proc.CommandCreate += "      (\r\n";
            // AZ lists each item that has postings in the closed year or earlier, with its
            // BestandsJahr. Items never posted get no opening line, while an item whose stock sums
            // to 0 still gets a Position with Menge 0.
            proc.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            proc.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            proc.CommandCreate += "          LEFT JOIN Position \r\n";
            proc.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            proc.CommandCreate += "          LEFT JOIN Beleg \r\n";
            proc.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            proc.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            proc.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            proc.CommandCreate += "      ) AZ\r\n";
            proc.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            proc.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            proc.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Only items found in both snapshots are compared. An item that appears in just one of
            // them is not checked.
            proc.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            proc.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            proc.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            proc.CommandCreate += "      BEGIN\r\n";
            proc.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            // This error does not undo the Beleg and Positions already inserted. Whether they stay
            // depends on the caller's transaction.
            proc.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            proc.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            proc.CommandCreate += "      END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // This ELSE pairs with IF(@InsertSums = 1), so the new BelegNr is returned only when
            // no Positions were inserted. With @InsertSums 1 no result row is selected.
            proc.CommandCreate += "    SELECT @BelegNr\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDeleteJahresAbschluss";
            proc.CommandCreate = "";
            // Undoes the close of @Jahr by deleting the opening Beleg of @Jahr + 1 and its
            // Positions. Closes can only be undone from the latest year backwards.
            proc.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Clears ReorgFlag marks left by earlier runs. In these procedures rows get ReorgFlag
            // 1 just before they are changed or deleted; the SQL comment in spPositionsUmbuchung
            // notes that Menge can only be changed with the flag set.
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            proc.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            // Refuses when @Jahr was never closed.
            proc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            // Refuses while a later year has an opening Beleg. Example: with closes of N and N+1,
            // undoing N is refused until N+1 has been undone.
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            proc.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DECLARE @BelegNr int\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            proc.CommandCreate += "    \r\n";
            // The flag is set on the Positions and the Beleg before they are deleted. Positions go
            // first because they reference the Beleg.
            proc.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            proc.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spReOrderQueue";
            proc.CommandCreate = "";
            // Renumbers SortOrderId of unclaimed scans in queues 0 to 7 as 10, 20, 30 and so on.
            // Order: ordinary values first, then SortOrderId 0, then values at or below -50000;
            // ties go by SortOrderId, then TemporaryScanId. Example: 30, 0, 15, -60000 become 20,
            // 30, 10, 40. Afterwards every value is positive, so the 0 and -50000 groups do not
            // survive a renumbering.
            proc.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @iQueue INT\r\n";
            proc.CommandCreate += "  SET @iQueue = 0\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            proc.CommandCreate += "    FROM\r\n";
            proc.CommandCreate += "    (\r\n";
            proc.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            proc.CommandCreate += "             SortOrderID, \r\n";
            proc.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            proc.CommandCreate += "      FROM TemporaryScan \r\n";
            proc.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            // Scans claimed by a client (ClientAliveSystemId set) keep their SortOrderId and take
            // no number.
            proc.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            proc.CommandCreate += "    )x\r\n";
            proc.CommandCreate += "    WHERE\r\n";
            proc.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spFillDatendienstId";
            proc.CommandCreate = "";
            // Gives each Suchtmittel, StaerkeStueck and SubstanzUmrechnung row without a
            // DatendienstGuid a new GUID. Existing GUIDs stay as they are, so running it again
            // only fills new gaps.
            proc.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  UPDATE Suchtmittel\r\n";
            proc.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            proc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            proc.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            proc.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            proc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            proc.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            proc.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            proc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spKorrigiereStaerkeNr";
            proc.CommandCreate = "";
            // Recomputes StaerkeNr for every StaerkeStueck. Within each Suchtmittel the distinct
            // Staerke values are numbered from 1, shorter texts first and then alphabetically,
            // which puts '5 mg' before '10 mg'. Example: '10 mg', '5 mg' and '100 mg' get 2, 1 and
            // 3; rows with the same Staerke share a number.
            proc.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(SuchtmittelNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable \r\n";
            proc.CommandCreate += "  SELECT SuchtmittelNr, Staerke, \r\n";
            proc.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY SuchtmittelNr ORDER BY SuchtmittelNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
            proc.CommandCreate += "       FROM StaerkeStueck \r\n";
            proc.CommandCreate += "       GROUP BY SuchtmittelNr, LEN(Staerke), Staerke\r\n";
            proc.CommandCreate += "  UPDATE StaerkeStueck \r\n";
            proc.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
            proc.CommandCreate += "                          WHERE T.SuchtmittelNr = StaerkeStueck.SuchtmittelNr \r\n";
            // The explicit NULL test lets rows without a Staerke find their ranked row, since NULL
            // = NULL is not true. LEN(NULL) is NULL and sorts first in ascending order, so a NULL
            // Staerke gets number 1.
            proc.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
            proc.CommandCreate += "                            \r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spFillDatendienstIdLieferant";
            proc.CommandCreate = "";
            // The same GUID fill as spFillDatendienstId, for Lieferant rows.
            proc.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  UPDATE Lieferant\r\n";
            proc.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            proc.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spMarkAllStammdatenAsExported";
            proc.CommandCreate = "";
            // Marks Lieferant and Suchtmittel rows as exported (DD_Exportiert 1) when
            // DD_Eigenpflege is 0 and a GUID is present. Rows without a GUID stay unmarked, so the
            // GUID fill procedures have to run first for those rows to count.
            proc.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            proc.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spPositionsUmbuchung";
            proc.CommandCreate = "";
            // Moves all Positions of @oldStaerkeStueckNr to @newStaerkeStueckNr and returns
            // @TransId. Ordinary Positions are simply re-pointed. On opening Belege the two items
            // are merged, so a Beleg that had lines for both ends with one line for the new item.
            // Every moved row is logged under @TransId, which the caller gets beforehand, for
            // example from spGetUmbuchungTransaction.
            proc.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            proc.CommandCreate += "  --DECLARE @TransId int\r\n";
            proc.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            proc.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            proc.CommandCreate += "  -- vorher Protokollieren\r\n";
            proc.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            // Logging comes before the update, because afterwards the rows no longer carry the old
            // number and could not be found.
            proc.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            proc.CommandCreate += "    FROM Position\r\n";
            proc.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            proc.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "  --dann Umbuchen\r\n";
            // Only non-opening Belege are touched here. Opening lines still carry the old number
            // after this and are handled below.
            proc.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            proc.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            proc.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            proc.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            proc.CommandCreate += "  -- vorher Protokollieren\r\n";
            proc.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            proc.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            proc.CommandCreate += "    FROM Position\r\n";
            proc.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            proc.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            proc.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
            // One row per opening Beleg with a line for either item. SumMenge totals both items'
            // lines; OldPosNr and NewPosNr identify the lines and are NULL where an item has none.
            // Example: old 5 and new 3 in one Beleg give SumMenge 8, while a Beleg with only an
            // old line of 4 gives NewPosNr NULL.
            proc.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            proc.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            proc.CommandCreate += "  FROM\r\n";
            proc.CommandCreate += "  (\r\n";
            proc.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            proc.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            proc.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            proc.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            proc.CommandCreate += "  )BestandSum\r\n";
            proc.CommandCreate += "  LEFT JOIN\r\n";
            proc.CommandCreate += "  (\r\n";
            proc.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            proc.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            proc.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            proc.CommandCreate += "  )ZeilenOld\r\n";
            proc.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            proc.CommandCreate += "  LEFT JOIN   \r\n";
            proc.CommandCreate += "  (  \r\n";
            proc.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            proc.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            proc.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            proc.CommandCreate += "  )ZeilenNew\r\n";
            proc.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            proc.CommandCreate += "  \r\n";
            // The merge plan is stored in PosUmbuchungenEB, with the old and new amounts per
            // Beleg, before any opening line changes.
            proc.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            proc.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            proc.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
            proc.CommandCreate += "  UPDATE Position \r\n";
            proc.CommandCreate += "  SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            proc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            proc.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            proc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            proc.CommandCreate += "  \r\n";
            // The new item's line takes the combined amount. Example: new 3 becomes 8, and the old
            // line of 5 is deleted further down.
            proc.CommandCreate += "  UPDATE Position \r\n";
            proc.CommandCreate += "  SET Menge = SumMenge \r\n";
            proc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            proc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            proc.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            proc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            proc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // This reset covers the whole Position table, not just this move, so no row stays
            // flagged into the next step.
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE Position \r\n";
            proc.CommandCreate += "  SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            proc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            proc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            proc.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            proc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            proc.CommandCreate += "  \r\n";
            // Where the Beleg had no line for the new item, the old line is re-pointed and its
            // flag cleared in the same statement.
            proc.CommandCreate += "  UPDATE Position \r\n";
            proc.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            proc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            proc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            proc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            proc.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            proc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            proc.CommandCreate += "  \r\n";
            // Marks the old lines that were merged into a partner. The join uses only BelegNr and
            // PositionNr, because the old line's number was captured in OldPosNr.
            proc.CommandCreate += "  UPDATE Position \r\n";
            proc.CommandCreate += "  SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            proc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            proc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            proc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
            // Deletes every Position in the table flagged 1, which is why all flags were reset
            // just before the marking. At this point only the merged old lines carry the flag.
            proc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT @TransId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spPositionsUmbuchungLieferant";
            proc.CommandCreate = "";
            // Moves all Belege of @oldLiefNr to @newLiefNr, logs each affected BelegNr under
            // @TransId, and returns @TransId.
            proc.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --DECLARE @TransId int\r\n";
            proc.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            proc.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            proc.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            proc.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            proc.CommandCreate += "  \r\n";
            // The update runs between spTempDisableConsistencyCheck and
            // spTempReEnableConsistencyCheck. The second one reruns the Position and Beleg checks
            // and issues ROLLBACK when either fails.
            proc.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT @TransId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spInsTemporaryScan";
            proc.CommandCreate = "";
            // Stores one scanned document with its images and barcode values and returns the new
            // TemporaryScanId. SET NOCOUNT ON suppresses row-count messages, so only result sets
            // reach the client.
            proc.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SET NOCOUNT ON\r\n";
            proc.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            proc.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            proc.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            proc.CommandCreate += "  \r\n";
            // When the scan is inserted already claimed, the client's heartbeat is refreshed.
            // spClientAliveSystem_Alive returns its own row first, so in that case the caller gets
            // two result sets, the identity being the second.
            proc.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY still refers to the INSERT above after the nested call, because it
            // does not report identities created in other scopes.
            proc.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDeleteTemporaryDocumentQueue";
            proc.CommandCreate = "";
            // Empties a queue of its unclaimed scans only. Scans held by a client stay until they
            // are released or removed.
            proc.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SET NOCOUNT ON\r\n";
            proc.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClearDokumentsWithClientAliveSystemId";
            proc.CommandCreate = "";
            // Removes every scan claimed by the given client, in any queue.
            proc.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SET NOCOUNT ON\r\n";
            proc.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spActivateDokumentsWithClientAliveSystemId";
            proc.CommandCreate = "";
            // Releases the client's claims, so the scans become unclaimed again with their current
            // SortOrderId and queue.
            proc.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SET NOCOUNT ON\r\n";
            proc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckConsistencyBeleg";
            proc.CommandCreate = "";
            // Returns 1 when every Beleg check passes, otherwise 0. Each failing check raises its
            // own error, so one call can report several; severity 16 does not end the procedure.
            proc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            proc.CommandCreate += "  SET @AllOk = 1\r\n";
            // Any BelegArt outside this fixed list fails the check, so a new BelegArt must be
            // added here. The list includes 102, which spDoJahresAbschluss uses.
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  SELECT @AllOk\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckConsistencyPosition";
            proc.CommandCreate = "";
            // Returns 1 when every Position check passes, otherwise 0, raising one error per
            // failing check as spCheckConsistencyBeleg does.
            proc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            proc.CommandCreate += "  SET @AllOk = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            proc.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // JournalNummer must be unique across Position and Abschluss together, zeros excepted.
            // UNION ALL counts every number, UNION counts distinct ones, and a difference means
            // some number repeats. Example: Position 1, 2, 3 and Abschluss 3 give 4 against 3 and
            // raise the error. Skipping zeros lets all opening Positions share JournalNummer 0.
            proc.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            proc.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            proc.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            proc.CommandCreate += "    SET @AllOk = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  SELECT @AllOk\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spTempDisableConsistencyCheck";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Adds one row per call. The rows stay until spTempReEnableConsistencyCheck or
            // spUpdateChangesetInformation deletes all rows of TemporaryCheckDisable.
            proc.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spTempReEnableConsistencyCheck";
            proc.CommandCreate = "";
            // Ends a span opened by spTempDisableConsistencyCheck: it clears
            // TemporaryCheckDisable, runs both consistency checks and, only if both return 1,
            // refreshes ChangesetInformation.
            proc.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            proc.CommandCreate += "  SET @bAllOk = 1\r\n";
            proc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            proc.CommandCreate += "  \r\n";
            // Col1 captures the single 1 or 0 that each check selects. Error messages from a check
            // still reach the caller.
            proc.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            proc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bAllOk = 0\r\n";
            // ROLLBACK without a name undoes the caller's whole open transaction, including the
            // changes made while checks were off and the delete above. Execution then continues
            // with the next check.
            proc.CommandCreate += "    ROLLBACK\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            proc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            proc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SET @bAllOk = 0\r\n";
            proc.CommandCreate += "    ROLLBACK\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // spUpdateChangesetInformation runs both checks again itself before it recomputes the
            // per-year counters.
            proc.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdateChangesetInformation";
            proc.CommandCreate = "";
            // Keeps one ChangesetInformation row for each year that has Belege and refreshes its
            // counters, which spGetJournalCS turns into its change text.
            proc.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            proc.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            proc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            proc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            proc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            proc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            // @tmpJahre holds each distinct Beleg year once.
            proc.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            proc.CommandCreate += "  \r\n";
            // New years start at zero and years without Belege lose their row; the UPDATE below
            // then fills in the real values.
            proc.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            proc.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            proc.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            proc.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            proc.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            proc.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            proc.CommandCreate += "  FROM\r\n";
            proc.CommandCreate += "  (\r\n";
            proc.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            // Per year it takes the highest Position and Beleg LastChanged, cast to bigint, and
            // PosCount, which counts the joined Position rows of that year's Belege. A year whose
            // Belege have no Positions produces no row in x, so the UPDATE leaves its counters as
            // they were.
            proc.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            proc.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            proc.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            proc.CommandCreate += "    FROM Position \r\n";
            proc.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            proc.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            proc.CommandCreate += "  ) x\r\n";
            proc.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDoReorganisation";
            proc.CommandCreate = "";
            // Deletes all bookings of @Jahr and earlier, with their Abschluss rows, documents,
            // confirmation data and Protokoll rows. It runs only once @Jahr is closed, meaning an
            // opening Beleg exists for @Jahr + 1. Stock at the start of @Jahr + 1 is compared
            // before and after to check that the removal leaves it unchanged.
            proc.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --Zu löschende Informationen\r\n";
            proc.CommandCreate += "  --Abschluss -> OK\r\n";
            proc.CommandCreate += "  --Beleg -> OK\r\n";
            proc.CommandCreate += "  --BelegConf -> OK\r\n";
            proc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            proc.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            proc.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            proc.CommandCreate += "  --Dokument -> OK\r\n";
            proc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            proc.CommandCreate += "  --Position -> OK\r\n";
            proc.CommandCreate += "  --Protokoll -> OK\r\n";
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // The same text-to-date cast as in spDoJahresAbschluss, so the result follows the
            // session's date format.
            proc.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            proc.CommandCreate += "    \r\n";
            // The before-snapshot relies on the opening Beleg of @Jahr + 1. Once the earlier years
            // are gone, spGetLagerstand has to reach the same stock from that opening balance
            // alone.
            proc.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            proc.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
            // Flags from earlier runs are cleared so that the ReorgFlag = 1 deletes below remove
            // only rows marked in this run.
            proc.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
            proc.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
            // Positions are marked through their Beleg's year, so each Position follows its Beleg.
            proc.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            // BelegConf rows lose their link to Belege about to be deleted. They are removed later
            // only when their own BuchungsDatum falls in @Jahr or earlier.
            proc.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
            // Dokument rows are marked through DokumentZuordnung. They are deleted before their
            // DokumentZuordnung rows, which they point to.
            proc.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            proc.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            proc.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            proc.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            proc.CommandCreate += "                                                                )\r\n";
            proc.CommandCreate += "                   )\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Dokumenteinträge löschen\r\n";
            proc.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "                   \r\n";
            proc.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
            proc.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            proc.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            proc.CommandCreate += "                           )\r\n";
            proc.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
            // Links out of rows being deleted are cleared first, so links among those rows cannot
            // block the deletes. Links from kept rows into deleted ones are handled next.
            proc.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            proc.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            proc.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // Finds kept Belege (flag 0) whose Korrigiert points to a deleted original, for
            // example an original in @Jahr with its correction in @Jahr + 1. They are flagged 1
            // around the UPDATE that clears the link, then set back to 0 so they survive the final
            // delete.
            proc.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            proc.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            proc.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // The opposite case: a kept Beleg whose correction is deleted. Its KorrigiertVon is
            // cleared and its flag reset. Since these rows keep ReorgFlag 0, the DELETE below
            // leaves them in place.
            proc.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            proc.CommandCreate += "    \r\n";
            // Deletes run children first: Positions, then Belege, then Abschluss.
            proc.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
            // Confirmation data is removed by BuchungsDatum year, the two Position tables before
            // the BelegConf rows they reference.
            proc.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            proc.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            proc.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    --Protokolldaten löschen\r\n";
            // Protokoll rows go by the year of Zeitpunkt. The log entry written below carries the
            // current time and so stays.
            proc.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            proc.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            proc.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // The same before/after comparison as at the year-end close. A mismatch raises an
            // error and skips the success entry.
            proc.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            proc.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            proc.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            proc.CommandCreate += "     BEGIN\r\n";
            proc.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            proc.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            proc.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            proc.CommandCreate += "     END\r\n";
            proc.CommandCreate += "     ELSE\r\n";
            proc.CommandCreate += "     BEGIN\r\n";
            proc.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            // Writes a log entry with Typ 10001 and user 'SQL'. The year is appended to the text
            // with no space.
            proc.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            proc.CommandCreate += "      END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // Without a closed @Jahr nothing is deleted: the failure is logged, raised and
            // followed by ROLLBACK, which ends the caller's open transaction, including the log
            // row just written.
            proc.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            proc.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            proc.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            proc.CommandCreate += "    ROLLBACK\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spInsertPZNStrichcode";
            proc.CommandCreate = "";
            // Adds one PZN-EAN pair to PZNBarcode. spClearPZNStrichcode empties the table, so a
            // full reload means clearing it and then inserting each pair.
            proc.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClearPZNStrichcode";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetUmbuchungTransaction";
            proc.CommandCreate = "";
            // Opens a transfer record with the current time and the description and returns its
            // id. spPositionsUmbuchung, spPositionsUmbuchungLieferant and spInsUmbuchungOrigData
            // take this id as @TransId. SCOPE_IDENTITY returns numeric, hence the cast to INT.
            proc.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            proc.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spInsUmbuchungOrigData";
            proc.CommandCreate = "";
            // Stores the XML of one record, identified by @DataType and @OldId, under a transfer
            // id, with @XMLInformationDDVersion beside it.
            proc.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            proc.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDeleteNewData";
            proc.CommandCreate = "";
            // Removes every row whose AltbestandKey is NULL: bookings, Abschluss rows, their
            // documents, all confirmation data, and Kunde rows no Beleg references any more. Rows
            // with an AltbestandKey are kept.
            proc.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --Zu löschende Informationen\r\n";
            proc.CommandCreate += "  --Abschluss -> OK\r\n";
            proc.CommandCreate += "  --Beleg -> OK\r\n";
            proc.CommandCreate += "  --BelegConf -> OK\r\n";
            proc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            proc.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            proc.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            proc.CommandCreate += "  --Dokument -> OK\r\n";
            proc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            proc.CommandCreate += "  --Position -> OK\r\n";
            proc.CommandCreate += "  --Protokoll -> OK\r\n";
            proc.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            proc.CommandCreate += "  --Suchtmittel -> OK\r\n";
            proc.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // All ReorgFlag marks are cleared first, because the deletes below remove everything
            // flagged 1.
            proc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A document goes when its Beleg has at least one Position without an AltbestandKey,
            // or has no Position at all. The second case applies even when the Beleg itself has an
            // AltbestandKey.
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            proc.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            proc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                            WHERE \r\n";
            proc.CommandCreate += "                                 (\r\n";
            proc.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            proc.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            proc.CommandCreate += "                                  ) \r\n";
            proc.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            proc.CommandCreate += "                                 )\r\n";
            proc.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            proc.CommandCreate += "                          )\r\n";
            proc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            proc.CommandCreate += "              )\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                WHERE \r\n";
            proc.CommandCreate += "                   (\r\n";
            proc.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            proc.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            proc.CommandCreate += "                    ) \r\n";
            proc.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            proc.CommandCreate += "                   )\r\n";
            proc.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            proc.CommandCreate += "              )\r\n";
            proc.CommandCreate += "              \r\n";
            proc.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            // Documents of Abschluss rows without an AltbestandKey are marked the same way.
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            proc.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            proc.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            proc.CommandCreate += "                      )\r\n";
            proc.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            proc.CommandCreate += "              )\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            proc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            proc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            // Dokument rows are deleted before the DokumentZuordnung rows they reference.
            proc.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "              \r\n";
            // Position, Beleg and Abschluss rows are each chosen by their own AltbestandKey,
            // independently of one another.
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            proc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            proc.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            proc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            proc.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
            // A kept Beleg whose KorrigiertVon points to a Beleg about to be deleted loses that
            // link, so the delete is not blocked.
            proc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            // Confirmation data is removed entirely, with no AltbestandKey test.
            proc.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            proc.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            proc.CommandCreate += "  DELETE FROM BelegConf\r\n";
            proc.CommandCreate += "                 \r\n";
            proc.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            proc.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            proc.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            proc.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            proc.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            proc.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            proc.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            proc.CommandCreate += "  --\t\t\t\t)\r\n";
            proc.CommandCreate += "          \r\n";
            proc.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            proc.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            proc.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            // Kunde rows without an AltbestandKey go only when no remaining Beleg references them,
            // which is why this step runs after the Beleg delete.
            proc.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDeleteOldData";
            proc.CommandCreate = "";
            // The mirror of spDeleteNewData. It removes rows that carry an AltbestandKey, then
            // self-maintained master data (DD_Eigenpflege 1) left without dependants, then all
            // self-maintained Lieferant rows and the Kunde rows with an AltbestandKey.
            proc.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --Zu löschende Informationen\r\n";
            proc.CommandCreate += "  --Abschluss -> OK\r\n";
            proc.CommandCreate += "  --Beleg -> OK\r\n";
            proc.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            proc.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            proc.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            proc.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            proc.CommandCreate += "  --Dokument -> OK\r\n";
            proc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            proc.CommandCreate += "  --Lieferant -> OK\r\n";
            proc.CommandCreate += "  --Position -> OK\r\n";
            proc.CommandCreate += "  --Protokoll -> OK\r\n";
            proc.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            proc.CommandCreate += "  --Suchtmittel -> OK\r\n";
            proc.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Leftover flags are cleared so that the deletes below remove only rows marked in this
            // run.
            proc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            // Documents go when their Beleg has a Position with an AltbestandKey, or no Position
            // at all. Documents of Belege without Positions are therefore removed by both this
            // procedure and spDeleteNewData.
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            proc.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            proc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                            WHERE \r\n";
            proc.CommandCreate += "                              (\r\n";
            proc.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            proc.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            proc.CommandCreate += "                                      )\r\n";
            proc.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            proc.CommandCreate += "                                )\r\n";
            proc.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            proc.CommandCreate += "                          )\r\n";
            proc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            proc.CommandCreate += "            )\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            proc.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            proc.CommandCreate += "                    WHERE (\r\n";
            proc.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            proc.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            proc.CommandCreate += "                            ) \r\n";
            proc.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            proc.CommandCreate += "                        )\r\n";
            proc.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            proc.CommandCreate += "              )\r\n";
            proc.CommandCreate += "              \r\n";
            proc.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            proc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            proc.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            proc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            proc.CommandCreate += "                          )\r\n";
            proc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            proc.CommandCreate += "            )\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            proc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            proc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            proc.CommandCreate += "                              \r\n";
            proc.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "                              \r\n";
            // Bookings are chosen by their own AltbestandKey.
            proc.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            proc.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            // Master data is deleted in dependency order: StaerkeStueck rows without Positions,
            // then SubstanzUmrechnung rows of Suchtmittel left without StaerkeStueck, then those
            // Suchtmittel. Each step relies on the rows removed by the step before. Only master
            // data with DD_Eigenpflege 1 is touched.
            proc.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            proc.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            proc.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            proc.CommandCreate += "    WHERE EXISTS(\r\n";
            proc.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            proc.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            proc.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            proc.CommandCreate += "          )\r\n";
            proc.CommandCreate += "          \r\n";
            proc.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            proc.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            proc.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // Self-maintained Lieferant rows are removed with no further condition; Kunde rows go
            // by AltbestandKey.
            proc.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 \r\n";
            proc.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCreateDokDB";
            proc.CommandCreate = "";
            // Makes sure the document database for @Jahr exists and is registered in
            // DokumentDBInfo. Its name is the current database name plus 'Dok_' plus the year,
            // e.g. 'MainDok_N' for a database 'Main'. If it is already registered, nothing
            // happens. If the database exists without a registry row, it is relinked. If neither
            // exists, it is created and registered.
            proc.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            proc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            proc.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
            proc.CommandCreate += "    --> Wieder verknüpfen\r\n";
            proc.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
            proc.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name, DBVersion) '\r\n";
            // Relinking copies CreatedAt, DBGuid and Name from the document database's own
            // DokumentDBInfo table, and the version number from its DBVersion table, filtered on
            // the expected name.
            proc.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, ' + convert(nvarchar(max), @Jahr) + ', DBGuid, Name, Versionsnummer FROM ' +\r\n";
            proc.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    exec(@InsertInto1)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            proc.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    BEGIN TRY\r\n";
            proc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            proc.CommandCreate += "      SET @DBId = newid()\r\n";
            proc.CommandCreate += "    \r\n";
            // CREATE DATABASE cannot run inside a user transaction, so this branch has to be
            // reached outside one. A new database gets only DokumentDaten and DokumentDBInfo;
            // spUpdateDokDB with @SollVersion 101 adds DBVersion later.
            proc.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            proc.CommandCreate += "      '( ' + \r\n";
            proc.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            proc.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            proc.CommandCreate += "      ') ')\r\n";
            proc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            proc.CommandCreate += "      '('  + \r\n";
            proc.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            proc.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            proc.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            proc.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            proc.CommandCreate += "      ') ')\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
            proc.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            // The GUID created above is written into both the new database and the main registry,
            // which ties the two together.
            proc.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      exec(@InsertInto)\r\n";
            proc.CommandCreate += "      \r\n";
            // The main registry row is written last, so it exists only after every step inside the
            // new database has succeeded.
            proc.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            proc.CommandCreate += "    END TRY\r\n";
            proc.CommandCreate += "    BEGIN CATCH\r\n";
            // On failure the new database is dropped where possible. A failing drop is swallowed,
            // so the caller still receives one error naming the database.
            proc.CommandCreate += "      BEGIN TRY\r\n";
            proc.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            proc.CommandCreate += "      END TRY\r\n";
            proc.CommandCreate += "      BEGIN CATCH\r\n";
            proc.CommandCreate += "      END CATCH\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            proc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            proc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            proc.CommandCreate += "    END CATCH\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdateDokDB";
            proc.CommandCreate = "";
            // Applies one upgrade step to the registered document database for @Jahr. Step 101
            // adds UebungsModus to DokumentDaten and creates DBVersion holding 101. Step 102
            // changes the owner, adds three database users with role memberships, records 102 and
            // switches to the simple recovery model. Other @SollVersion values do nothing, so
            // going from none to 102 takes a call with 101, then one with 102. Unregistered years
            // are skipped silently.
            proc.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            proc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    BEGIN TRY\r\n";
            proc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            proc.CommandCreate += "      SET @DBId = newid()\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            proc.CommandCreate += "      BEGIN\r\n";
            // Adding a NOT NULL column with DEFAULT 0 fills every existing row with 0.
            proc.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            proc.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            proc.CommandCreate += "        '('  + \r\n";
            proc.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            proc.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            proc.CommandCreate += "        ') ')\r\n";
            proc.CommandCreate += "        \r\n";
            proc.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            proc.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            proc.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            proc.CommandCreate += "        \r\n";
            proc.CommandCreate += "        exec(@InsertInto)\r\n";
            proc.CommandCreate += "        \r\n";
            // The registry row is found by database name and records the new version.
            proc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            proc.CommandCreate += "      END\r\n";
            proc.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            proc.CommandCreate += "      BEGIN\r\n";
            // Each dynamic statement repeats 'use', because a USE inside exec lasts only for that
            // dynamic batch.
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            proc.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            proc.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            proc.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            proc.CommandCreate += "             \r\n";
            // The read and write roles go to one user; db_owner goes to the other two.
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            proc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            proc.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            proc.CommandCreate += "        \r\n";
            proc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            proc.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            proc.CommandCreate += "      END\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "    END TRY\r\n";
            // Any failure becomes a single error naming the database. Steps that completed before
            // it are not undone here.
            proc.CommandCreate += "    BEGIN CATCH\r\n";
            proc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            proc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            proc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            proc.CommandCreate += "    END CATCH\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            proc.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUploadSystemTryGetId";
            proc.CommandCreate = "";
            // Acquires the single upload lease in UploadSystem for @ThreadId on @Node. Stale
            // holders are removed first, or all holders when @KillOther is 1, and their BelegConf
            // rows in progress are released. The new lease row is returned only if the table is
            // empty afterwards. While another live holder remains, no result set comes back, so an
            // empty result means the lease was not taken.
            proc.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Reading UploadSystem with TABLOCKX and HOLDLOCK takes an exclusive table lock kept
            // until the surrounding transaction ends, so callers inside a transaction run one at a
            // time. @tmpTable only absorbs the rows. The other UploadSystem procedures open the
            // same way.
            proc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  -- alte Threads entfernen\r\n";
            proc.CommandCreate += "  IF(@KillOther = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // @KillOther takes the lease from every holder. Their BelegConf rows get ConfStatus 6
            // and lose their UploadSystemId.
            proc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            proc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            proc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            // Otherwise only holders whose last heartbeat is more than five minutes old, or more
            // than five minutes ahead of the server clock, are removed. Their BelegConf rows get
            // ConfStatus 2.
            proc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            proc.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            proc.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            proc.CommandCreate += "         \r\n";
            proc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            proc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            proc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "      \r\n";
            // Catches any BelegConf still linked to a flagged holder. After the @KillOther branch
            // those rows are already unlinked.
            proc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            proc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            proc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            proc.CommandCreate += "    \r\n";
            // Deleting the flagged holders before the emptiness test is what frees the lease.
            proc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            proc.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUploadSystemDie";
            proc.CommandCreate = "";
            // Gives up the lease of @ThreadId. Its BelegConf rows in progress go back to
            // ConfStatus 2 and its UploadSystem row is removed.
            proc.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  -- alte Threads entfernen\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            proc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            proc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUploadSystemAlive";
            proc.CommandCreate = "";
            // Heartbeat: refreshes ThreadLastAlive for @ThreadId and returns its row. An empty
            // result means the lease is gone, for example removed as stale by
            // spUploadSystemTryGetId.
            proc.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUploadSystemTakeBeleg";
            proc.CommandCreate = "";
            // Hands the next BelegConf to lease holder @ThreadId and marks it. With @Specific 0 it
            // picks the lowest BelegConfNr above @MinId with ConfStatus 1, 2 or 6, no try in the
            // last 60 minutes, and fewer than 15 tries. With @Specific 1 it takes exactly @MinId
            // if its status fits, ignoring the retry limits. No result set means nothing matched
            // or the caller holds no lease.
            proc.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --LOCKING\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  --LOCKING ENDE\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  \r\n";
            // Only a thread that holds the lease can take work. TOP 1 picks its UploadSystemId,
            // which is written onto the claimed row.
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            proc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    IF(@Specific = 0)\r\n";
            proc.CommandCreate += "    BEGIN\r\n";
            proc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            // Passing the last returned number as @MinId walks the rows in ascending order.
            // Example: a row with 14 tries can still be picked; at 15 it is no longer picked
            // automatically.
            proc.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            proc.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            proc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            proc.CommandCreate += "    END\r\n";
            proc.CommandCreate += "    ELSE\r\n";
            proc.CommandCreate += "    BEGIN\r\n";
            proc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            proc.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            proc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            proc.CommandCreate += "    END\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            proc.CommandCreate += "    BEGIN\r\n";
            // ConfStatus 5 and the owner are set in one UPDATE. spUploadSystemPutBeleg releases
            // the row later, or lease cleanup resets it to 2 or 6.
            proc.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            proc.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            proc.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            proc.CommandCreate += "    END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUploadSystemPutBeleg";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  --LOCKING\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  --LOCKING ENDE\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            proc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            proc.CommandCreate += "  \r\n";
            // Records the outcome of one upload try. The UploadSystemId test in the WHERE updates
            // the row only while this lease still owns it, so a row released in the meantime is
            // left alone. FirstTry is set on the first try only, LastTry every time, and
            // UploadTries counts up from 0 when NULL: NULL becomes 1, 14 becomes 15.
            proc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            proc.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            proc.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            proc.CommandCreate += "                 LastTry = getdate(),\r\n";
            proc.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            proc.CommandCreate += "                 \r\n";
            proc.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBelegConfGetChanged";
            proc.CommandCreate = "";
            // Returns BelegConf rows changed after the caller's watermark. LastChanged is cast to
            // bigint for the comparison and the output, so the caller can keep the highest
            // returned value as its next watermark.
            proc.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            proc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBelegConfGetStatusUpdates";
            proc.CommandCreate = "";
            // Same as spBelegConfGetChanged, with ConfStatus included.
            proc.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            proc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBelegConfGetUeberfaellige";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns unfinished BelegConf rows (ConfStatus not 3, 4 or 7) whose first try fell on
            // yesterday's calendar date and whose last try on today's. Dates are compared by day,
            // month and year parts, so the time of day is ignored. A row first tried two days ago
            // is not returned, and neither is one with no try today.
            proc.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            proc.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            proc.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            proc.CommandCreate += "  SET @tempDate = getdate()\r\n";
            proc.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            proc.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            proc.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            proc.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            proc.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            proc.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            proc.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            proc.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            proc.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            proc.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_GetId";
            proc.CommandCreate = "";
            // Registers a client under @ClientName and @Node, or refreshes the heartbeat of an
            // existing registration. A result row comes back only for a new registration; an
            // existing one just gets its ClientLastAlive updated.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Locks ClientAliveSystem exclusively in the same way as the upload procedures.
            // spClientAliveSystem_CleanupThreads takes no lock of its own and is called from
            // procedures that already hold this one.
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            proc.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            proc.CommandCreate += "    \r\n";
            proc.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_Alive";
            proc.CommandCreate = "";
            // Client heartbeat: refreshes ClientLastAlive, removes stale clients and releases
            // their scans, then returns the caller's row. That row was just refreshed, so it
            // survives the cleanup; an empty result means it had already been removed.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_Die";
            proc.CommandCreate = "";
            // Unregisters a client. The cleanup call then releases the scans it held, since they
            // now point to no remaining client.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            proc.CommandCreate = "";
            // Claims one scan for a client. Success 1 means claimed; 0 means the client is not
            // registered or the scan is already held.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  \r\n";
            // The claim requires both a registered client and an unclaimed scan, and the UPDATE
            // repeats the NULL test on the scan.
            proc.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            proc.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            proc.CommandCreate += "    SELECT 1 as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT 0 as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            proc.CommandCreate = "";
            // Releases a scan the client holds and sets its SortOrderId, which decides where it
            // returns in the queue. Success is text: @@ROWCOUNT of the UPDATE plus '_1', e.g.
            // '1_1'. It is 0 when the client does not hold the scan.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            proc.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT 0 as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            proc.CommandCreate = "";
            // Deletes a scan only while the given client holds it, returning Success 1 or 0.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            proc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "    SELECT 1 as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT 0 as Success\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_CleanupThreads";
            proc.CommandCreate = "";
            // Removes stale client registrations and releases their scans. @KillAll 1 removes
            // every client with Scan 0, whatever its heartbeat. Otherwise clients with Scan 0
            // expire after one minute without a heartbeat and clients with Scan 1 after 15
            // minutes; heartbeats further ahead in time than those spans also count as stale.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  IF(@KillAll = 1)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            proc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    -- alte Threads entfernen\r\n";
            proc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            proc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            proc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            proc.CommandCreate += "          AND Scan = 0\r\n";
            proc.CommandCreate += "         \r\n";
            proc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            proc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            proc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            proc.CommandCreate += "          AND Scan = 1\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  \r\n";
            // Releases every scan whose client is not among the surviving rows and adds 200000 to
            // its SortOrderId, so the next spReOrderQueue puts it after the queue's other ordinary
            // entries. Example: 30 becomes 200030. Unclaimed scans have a NULL id, for which NOT
            // IN is never true, so they are untouched. With no surviving clients, every claimed
            // scan is released.
            proc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            proc.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            proc.CommandCreate += "      \r\n";
            // The delete comes after the release, because the release needs the flags to tell
            // which clients are gone.
            proc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spClientAliveSystem_DeleteDBUpdLock";
            proc.CommandCreate = "";
            // Removes clients whose Node starts with @Node and later contains 'UPD', and releases
            // their scans as spClientAliveSystem_CleanupThreads does. In LIKE, '_' matches any
            // single character, so '%_UPD_%' needs at least one character before and after 'UPD'.
            // @Node 'PC1' matches 'PC1_UPD_1' and also 'PC1xUPDy'.
            proc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            proc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            proc.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            proc.CommandCreate += "      \r\n";
            proc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetBelegNummern";
            proc.CommandCreate = "";
            // Returns Belege changed after the watermark @LastChanged and dated within the last
            // three months, with LastChanged as bigint for the next call. Older Belege are never
            // returned, however recently they changed.
            proc.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            proc.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            proc.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            proc.CommandCreate += "    FROM Beleg \r\n";
            proc.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetEANPZNCS";
            proc.CommandCreate = "";
            // Returns one row with a single column, MX, built from the row count and highest
            // LastChanged of PZNBarcode.
            proc.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetEANPZN";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // The full EAN-to-PZN list, in no particular order.
            proc.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetTemporaryScanBarcodeInfo";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Barcode values of all scans the client currently holds; the images are left out.
            proc.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            proc.CommandCreate += "  FROM TemporaryScan \r\n";
            proc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spMoveTemporaryScansToOtherQueue";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Moves the client's held scans to @QueueId, keeping their SortOrderId and their
            // claim.
            proc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            proc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spMoveSingleTemporaryScanToOtherQueue";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // Puts the scan at the end of the target queue: the highest SortOrderId there plus 5,
            // or 10 for an empty queue. Example: highest 40 gives 45, which spReOrderQueue later
            // turns into a multiple of 10. The maximum includes claimed scans.
            proc.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            proc.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckLBBarcodeFound";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns 1 when any scan the client holds carries NAR or HERNAR, else 0.
            proc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCheckKBBarcodeFound";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // The same test on SVNr, RezeptNr or SGVignetteNr.
            proc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spDeleteAllSuchtmittelandLieferanten";
            proc.CommandCreate = "";
            // Empties SubstanzUmrechnung, StaerkeStueck, Suchtmittel, Lieferant and
            // Datendienstinfo, dependants first, but only when no Position exists and @Yes is 1.
            // With Positions present it raises an error and deletes nothing; with @Yes 0 it does
            // nothing and reports nothing.
            proc.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    IF (@Yes = 1)\r\n";
            proc.CommandCreate += "    BEGIN\r\n";
            proc.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            proc.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            proc.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            proc.CommandCreate += "      DELETE FROM Lieferant\r\n";
            proc.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            proc.CommandCreate += "    END\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCanDeleteAllSuchtmittelandLieferanten";
            proc.CommandCreate = "";
            // Returns, as a bit, whether spDeleteAllSuchtmittelandLieferanten would pass its
            // Position test.
            proc.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCanDeleteSuchtmittel";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any Position uses one of the Suchtmittel's StaerkeStueck rows, else
            // 1.
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spCanDeleteLieferant";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any Beleg names the Lieferant, else 1.
            proc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "  ELSE\r\n";
            proc.CommandCreate += "  BEGIN\r\n";
            proc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            proc.CommandCreate += "  END\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdate_GetLastUpdate";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns the latest entry of the given Typ, chosen by highest UpdateInfoId rather
            // than by LastModifiedDate.
            proc.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdate_InsLastUpdate";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Appends one row per call. spUpdateInfo_GetOldFilesToDelete later reports every row
            // except the newest of each Typ.
            proc.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            proc.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(proc);


            proc = new DBDefinition();
            proc.Name = "spGetLastEingespieltenDatendienst";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns the ten newest successful entries of Typ 3 or 4, ordered by Datum.
            proc.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            proc.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            proc.CommandCreate += "      AND Success = 1\r\n";
            proc.CommandCreate += "  ORDER BY Datum DESC\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdateInfo_GetOldFilesToDelete";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns every UpdateInfo row except the newest (highest id) of each Typ.
            // spUpdate_DeleteUpdateInfo removes such rows one id at a time.
            proc.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spUpdate_DeleteUpdateInfo";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_GetBackupHistory";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Lists every database with the finish time of its last full backup (type 'D') and its
            // creation date. Databases never backed up are added with a NULL LastBackup. The join
            // with sys.databases drops backup history of databases that no longer exist.
            proc.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            proc.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            proc.CommandCreate += "  SELECT  \r\n";
            proc.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            proc.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            proc.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            proc.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            proc.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            proc.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            proc.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            proc.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            proc.CommandCreate += "  GROUP BY \r\n";
            proc.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            proc.CommandCreate += "  ORDER BY  \r\n";
            proc.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            proc.CommandCreate += "     \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            proc.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            proc.CommandCreate += "  \r\n";
            // In LIKE, '_' matches any single character, so this removes any name ending in 'Upd'
            // after at least one other character, e.g. 'MainxUpd' as well as 'Main_Upd'. System
            // databases are removed next.
            proc.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            proc.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_GetBackupFiles";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            proc.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            // xp_dirtree with depth 1 and file flag 1 lists the entries directly inside @Path and
            // adds the IsFile column. Only files matching '%_at_%.bak' are returned, where each
            // '_' again matches any single character.
            proc.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            proc.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            proc.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_DeleteBackupFile";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Deletes the file named by @Path through xp_delete_file.
            proc.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_ListDrives";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // xp_fixeddrives fills drive and MBFree while Typ starts NULL, so each UPDATE labels
            // only the rows the preceding call added: 'Festplatte' first, then
            // 'Wechseldatenträger' for the call with argument 2. A drive returned by both calls
            // becomes one row, and Min(Typ) gives 'Festplatte' because 'F' sorts before 'W'.
            proc.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            proc.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            proc.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            proc.CommandCreate += "  \r\n";
            proc.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_GetSettings";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns backup path, time and generation count from Parameter, one row per Parameter
            // row.
            proc.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spSettings_GetURL";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Returns StammURL from Parameter, one row per Parameter row.
            proc.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(proc);


            proc = new DBDefinition();
            proc.Name = "spBackup_SetLastLogin";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Appends a login record with the server time. spBackup_GetLastLogin reads the newest
            // one by id.
            proc.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spBackup_GetLastLogin";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spSetLastDownloadInfo";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            // Appends one download check result. Rows stay until spGetLastDownloadInfo prunes
            // them.
            proc.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, LastModifiedDate, CheckedTime, ResultText)\r\n";
            proc.CommandCreate += "  VALUES(@Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
            lstProcs.Add(proc);

            proc = new DBDefinition();
            proc.Name = "spGetLastDownloadInfo";
            proc.CommandCreate = "";
            proc.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            proc.CommandCreate += "AS\r\n";
            proc.CommandCreate += "BEGIN\r\n";
            proc.CommandCreate += "  -- nach 10 Tagen Download erneut versuchen\r\n";
            // The prune ignores @Typ: 'Downloaded' rows of any Typ older than ten days are
            // removed. The newest remaining row of @Typ is then returned, which may be an older
            // row with another ResultText, or none at all.
            proc.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -10, getdate())) AND ResultText = 'Downloaded'\r\n";
            proc.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            proc.CommandCreate += "END\r\n";
            proc.CommandDrop = "";
            proc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            proc.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
            lstProcs.Add(proc);
        }
        #endregion
    }
}
