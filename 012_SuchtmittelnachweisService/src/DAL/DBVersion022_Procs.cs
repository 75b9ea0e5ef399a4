/*
 * Builds the list of stored procedures for this database version. InitProcs creates one
 * DBDefinition per procedure, sets its Name, a CREATE PROCEDURE script and a guarded DROP script,
 * and appends it to lstProcs; no SQL runs here. The scripts cover several areas: stock
 * calculation, year-end closing and its undo, reorganisation and bulk data removal, consistency
 * checks and change signatures, scan queues with client heartbeats, a single upload-worker slot,
 * per-year document databases, backup helpers and small settings lookups. Many procedures call
 * each other at run time. spGetLagerstand is reused through INSERT ... EXEC by the checks, the
 * closing and the reorganisation. spCheckCanDoJahresabschluss leaves its verdict in AbschlussCheck
 * for spDoJahresAbschluss. spTempReEnableConsistencyCheck runs both consistency checks before it
 * refreshes ChangesetInformation.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion022 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstProcs in source order. Each block begins with a fresh DBDefinition, so the
        /// shared dbdef variable never points at an entry already in the list. Every SQL line ends
        /// with \r\n. This matters because a T-SQL "--" comment runs to the end of its line:
        /// without the breaks, an inline comment such as the one in spGetLagerstand would swallow
        /// all the SQL after it.
        /// </summary>
        public void InitProcs()
        {
            DBDefinition dbdef = null;

            // Builds GesamtBezeichnung for one StaerkeStueck row from name, strength and pack
            // size. The strength is appended with its leading spaces trimmed. The count part is
            // added only when the strength is present and not '0', @HatStueckZahl is 1 and
            // @StueckZahl is set. Example: 'X', ' 10 mg', 1, 20, 'Stk' gives 'X 10 mg - 20 Stk'.
            // With strength '0' the result is just 'X', even if a count is given.
            dbdef = new DBDefinition();
            dbdef.Name = "UpdateGesamtBezeichnung";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate +=
            "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n" +
                "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n" +
                "    SET @GesamtBezeichnung = @Bezeichnung\r\n" +
                "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n" +
                "    BEGIN \r\n" +
                "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n" +
                "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n" +
                "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n" +
                "    END\r\n" +
                "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n" +
                "END\r\n";

            // The drop script checks sys.procedures first, so dropping a procedure that does not
            // exist does nothing instead of failing. Every entry in this method uses the same
            // guard.
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";

            lstProcs.Add(dbdef);


            // Returns one row whose column Col1 is a change signature for year @Jahr, with its
            // parts joined by '__'. Without a ChangesetInformation row for the year it has two
            // parts: the Abschluss row count and the largest Abschluss.LastChanged (0 for an empty
            // table). With such a row it has four parts. Example: 12 Abschluss rows and a maximum
            // of 900 give '12__900'. PositionsCount 40 with PosLastChanged 5000 and
            // BelegLastChanged 4000 gives '40__12__900__9000'.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetJournalCS";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate +=
                "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n" +
                "  BEGIN\r\n" +
                "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n" +
                "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n" +
                "  END\r\n" +
                "  ELSE\r\n" +
                "  BEGIN\r\n" +
                "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n" +
                "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n" +
                "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n" +
                "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n" +
                "    \r\n" +
                "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n" +
                "  END\r\n" +
                "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
            lstProcs.Add(dbdef);


            // TOP 1 with ORDER BY ProtokollNr DESC leaves @ProtokollNr NULL only when Protokoll
            // has no rows, and that case returns the text 'empty'. Otherwise the row count and the
            // highest ProtokollNr are joined by '__', so inserts and deletes both change the
            // result. Example: 250 rows with 260 as the highest number give '250__260'.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetProtokollCS";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate +=
                "CREATE PROCEDURE spGetProtokollCS\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  DECLARE @ProtokollNr INT\r\n" +
                "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n" +
                "  IF @ProtokollNr IS NULL\r\n" +
                "    SELECT 'empty' as Result\r\n" +
                "  ELSE\r\n" +
                "  BEGIN\r\n" +
                "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n" +
                "  END\r\n" +
                "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";

            lstProcs.Add(dbdef);
            
            // Returns the largest Abschluss.LastChanged as a single unnamed column, or 0 when the
            // table is empty.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetAbschlussCS";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate +=
                "CREATE PROCEDURE spGetAbschlussCS\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n" +
                "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";
            lstProcs.Add(dbdef);

            // Computes the stock (Anzahl) of each StaerkeStueck as of @Stichtag. @StaerkeStueckNr
            // is -1 for all items or one item number. @BelegNummerExclude is -1 or -2 for no
            // exclusion; otherwise it is a BelegNr that is left out and that also caps postings on
            // the same day. @AddDetails 0 gives the five-column result that other procedures
            // capture with INSERT ... EXEC; 1 adds master data. The work runs in two passes: first
            // the opening-balance year of each item, then the summed quantities.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetLagerstand";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @Jahr int\r\n";
            // Only the year of @Stichtag limits which documents belong to the stock period. The
            // full date is applied later, and only to non-EB postings.
            dbdef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbdef.CommandCreate += "    \r\n";
            // #ttBestandInfo holds one row per item: its name, BestandsJahr and LastOrder. The
            // second pass joins on it.
            dbdef.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            dbdef.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            dbdef.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            // BestandsJahr is the latest year, up to @Jahr, in which an opening-balance document
            // (IstEBBeleg = 1) carries a position for the item. It is NULL when there is none.
            // Example: EB documents in years Y-2 and Y with @Jahr = Y+1 give Y.
            dbdef.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            // LastOrder is the latest Datum among the item's documents with BelegArt 0 in the same
            // year range, or NULL when there are none.
            dbdef.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            dbdef.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            dbdef.CommandCreate += "    LEFT JOIN Position \r\n";
            dbdef.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            dbdef.CommandCreate += "    LEFT JOIN Beleg \r\n";
            dbdef.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // This filter sits in the WHERE clause, so an item without any position on a document
            // in or before @Jahr has Jahr NULL and drops out. Such an item gets no row at all
            // rather than a stock of zero.
            dbdef.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            // -1 selects every item; any other value restricts both passes to that one
            // StaerkeStueckNr.
            dbdef.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            dbdef.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "  \r\n";
            // #ttLagerstand has the same five columns, in the same order, that the @AddDetails = 0
            // branch returns and that callers' INSERT ... EXEC targets expect.
            dbdef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            dbdef.CommandCreate += "  SELECT \r\n";
            dbdef.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            dbdef.CommandCreate += "     GesamtBezeichnung,\r\n";
            dbdef.CommandCreate += "     BestandsJahr, \r\n";
            dbdef.CommandCreate += "     LastOrder,\r\n";
            dbdef.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            dbdef.CommandCreate += "    FROM Position \r\n";
            dbdef.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN attaches each position to its item's BestandsJahr. The WHERE clause
            // then tests Beleg columns, so only items with at least one qualifying posting reach
            // #ttLagerstand.
            dbdef.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "    WHERE \r\n";
            dbdef.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            dbdef.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // When @BelegNummerExclude is a real document number, that document is left out.
            // Example: 500 drops document 500 itself. -1 and -2 keep every document, and 0
            // excludes only a BelegNr of 0.
            dbdef.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            dbdef.CommandCreate += "     AND\r\n";
            dbdef.CommandCreate += "     (\r\n";
            dbdef.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // An opening-balance document counts only if it is the one from BestandsJahr. Each
            // newer EB document written by spDoJahresAbschluss already holds the summed stock of
            // earlier years, so older EB documents are ignored. The EB document counts whatever
            // its Datum is relative to @Stichtag.
            dbdef.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            dbdef.CommandCreate += "      OR\r\n";
            dbdef.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            dbdef.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            dbdef.CommandCreate += "      AND \r\n";
            dbdef.CommandCreate += "      (\t\r\n";
            dbdef.CommandCreate += "        (\r\n";
            dbdef.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // Without any EB document, every non-EB posting up to @Jahr counts, subject to the
            // date test below.
            dbdef.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            dbdef.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads as Datum < @Stichtag OR (Datum = @Stichtag
            // AND (...)). Example with @BelegNummerExclude 500: a posting dated the day before
            // counts; on @Stichtag itself BelegNr 480 counts and 510 does not. With 0, -1 or -2,
            // every posting on @Stichtag counts.
            dbdef.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            dbdef.CommandCreate += "        )\r\n";
            dbdef.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            dbdef.CommandCreate += "        (\r\n";
            // With an EB year, only non-EB postings from BestandsJahr through @Jahr are added to
            // it. Example: an EB of 100 in year Y, a posting of -30 in Y and one of -20 in Y+1,
            // with @Stichtag in Y+1 after both, gives 100 - 30 - 20 = 50. Postings before Y are
            // ignored.
            dbdef.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            dbdef.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            dbdef.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            dbdef.CommandCreate += "        )\r\n";
            dbdef.CommandCreate += "      )\r\n";
            dbdef.CommandCreate += "     )\r\n";
            dbdef.CommandCreate += "     )\r\n";
            // Each item has exactly one row in #ttBestandInfo, so grouping by all four carried
            // columns still yields one row per item.
            dbdef.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            dbdef.CommandCreate += "       GesamtBezeichnung,\r\n";
            dbdef.CommandCreate += "       BestandsJahr, \r\n";
            dbdef.CommandCreate += "       LastOrder\r\n";
            dbdef.CommandCreate += "       \r\n";
            // @AddDetails = 0 returns the raw five columns. 1 joins StaerkeStueck and Suchtmittel;
            // the LEFT JOINs keep a stock row even when its master rows are missing.
            dbdef.CommandCreate += "  IF @AddDetails = 0\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT  L.*,\r\n";
            dbdef.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            dbdef.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            dbdef.CommandCreate += "          Suchtmittel.Typ,\r\n";
            dbdef.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            dbdef.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            dbdef.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            dbdef.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            dbdef.CommandCreate += "  FROM #ttLagerstand L\r\n";
            dbdef.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            dbdef.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            dbdef.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            dbdef.CommandCreate += "  END\r\n";
            // #ttLagerstand is dropped explicitly. #ttBestandInfo, like any local temporary table
            // created inside a procedure, is dropped by SQL Server when the procedure ends.
            dbdef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";

            lstProcs.Add(dbdef);
            
            // Decides whether an Inventur can be done at @Stichtag. Four independent checks each
            // clear CanDo and set their own flag, so several reasons can be reported in one
            // answer.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckCanDoInventur";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @Jahr int\r\n";
            dbdef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            // CanDo starts at 1, and any check may only lower it. The order of the checks does not
            // change the result.
            dbdef.CommandCreate += "  SET @bCanDo = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            dbdef.CommandCreate += "  SET @bDBLeer = 0\r\n";
            dbdef.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            dbdef.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            dbdef.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
            dbdef.CommandCreate += "  IF(\r\n";
            // "Unsigned" means Sig_Signator is NULL. Only non-EB documents that have positions
            // count, plus Abschluss rows with Status 1. This check ignores @Stichtag, so an
            // unsigned document in any year blocks.
            dbdef.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            dbdef.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            dbdef.CommandCreate += "  ) \r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // The year counts as closed when some document lies in or before @Jahr and an EB
            // document exists in a later year. Example: @Stichtag in year Y with an EB document in
            // Y+1 sets JahrAbgeschlossen.
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            dbdef.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // A database with no Beleg, Abschluss or Position rows also blocks, through DBLeer.
            dbdef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bDBLeer = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // The columns mirror the spGetLagerstand result so that INSERT ... EXEC matches by
            // position. Anzahl is decimal(10,3) here, as in spGetLagerstand, so fractional stock
            // is kept on insert. Example: -0.4 stays -0.4 and is still seen as negative.
            dbdef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Arguments: -1 for all items, -2 for no excluded document, 0 for the plain
            // five-column result that fits #ttLagerstand column by column.
            dbdef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            dbdef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            // Any negative stock blocks, except for items whose Suchtmittel has Flunitrazepam set.
            // The inner joins also skip stock rows that have no master data.
            dbdef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            // Returns one row of bits. CanDo is 1 only when none of the four checks fired.
            dbdef.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";

            lstProcs.Add(dbdef);
            
            // Decides whether the year of @Stichtag can be closed and returns the reasons as one
            // row. It also stores the verdict in AbschlussCheck, where spDoJahresAbschluss reads
            // it, so this check has to run before each closing. Checks 3 and 4 only report which
            // date case applied; they never clear CanDo.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckCanDoJahresabschluss";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @Jahr int\r\n";
            dbdef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            dbdef.CommandCreate += "  SET @bCanDo = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            dbdef.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            dbdef.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
            dbdef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // The Check_1 flag is set for an empty database, meaning no Beleg, Abschluss or
            // Position rows exist.
            dbdef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // Only an Abschluss with Typ 2 and Status 1 in the year of @Stichtag blocks here.
            // Other types or statuses in the same year do not.
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // The previous year is treated as open when documents exist in or before @Jahr - 1 but
            // no EB document exists in any year up to @Jahr. Example: documents in Y-1 and no EB
            // anywhere means closing Y is refused. A database whose first documents fall in @Jahr
            // passes.
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            dbdef.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // This has the same column layout, and the same decimal(10,3) type of Anzahl, as
            // the copy in spCheckCanDoInventur.
            dbdef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Same call and arguments as in spCheckCanDoInventur, so both checks judge negative
            // stock the same way.
            dbdef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            dbdef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            dbdef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
            // Unlike the check in spCheckCanDoInventur, this one is limited to Jahr <= @Jahr, so
            // unsigned documents of later years do not block closing an earlier year.
            dbdef.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            dbdef.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            dbdef.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            dbdef.CommandCreate += "    )\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCanDo = 0\r\n";
            dbdef.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            // The date cases below use the server clock, so the answer depends on the day the
            // procedure runs, not only on the data.
            dbdef.CommandCreate += "  SET @aktTime = getdate()\r\n";
            dbdef.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            dbdef.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            dbdef.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            dbdef.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
            // There are three cases. @Stichtag in an earlier year than today sets Check_4 and
            // allows closing. @Stichtag in the current year allows it only on 31 December, through
            // Check_3. Any other case, including a future year, sets Check_2 and blocks. Example:
            // in the middle of year Y, a @Stichtag in Y-1 passes and one in Y is refused.
            dbdef.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "  SET @bCanDo = 0  \r\n";
            dbdef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // AbschlussCheck is emptied and refilled with this single verdict on every call,
            // including refusals, so spDoJahresAbschluss sees only the latest check.
            dbdef.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            dbdef.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            dbdef.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            dbdef.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            dbdef.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            dbdef.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            dbdef.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            dbdef.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            dbdef.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            dbdef.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            dbdef.CommandCreate += "END\r\n";
            
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";

            lstProcs.Add(dbdef);
            
            // Closes year @Jahr. It writes an opening-balance document (BelegArt 102, IstEBBeleg
            // 1) dated 1 January of @Jahr + 1. With @InsertSums = 1 it also writes one position
            // per item holding the item's summed stock. It depends on the verdict
            // spCheckCanDoJahresabschluss left in AbschlussCheck, and it also checks that the next
            // year has no EB document yet and that the previous year was closed. The signature
            // fields and AltbestandKey are copied to the new document and to every new position.
            dbdef = new DBDefinition();
            dbdef.Name = "spDoJahresAbschluss";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            dbdef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // A CanDo = 0 row left by the last spCheckCanDoJahresabschluss call blocks the
            // closing. If AbschlussCheck is empty, nothing blocks at this point.
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            // RAISERROR with severity 16 reports the error but does not end the procedure.
            // @bCheckPossible is what keeps the inserts below from running.
            dbdef.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            dbdef.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbdef.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            dbdef.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            dbdef.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            dbdef.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            dbdef.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            dbdef.CommandCreate += " -- BEGIN\r\n";
            dbdef.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            dbdef.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
            dbdef.CommandCreate += " -- END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // From here on @Jahr is the year of the new EB document, the closed year plus one. It
            // is moved back before the stock sums are computed.
            dbdef.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            // An EB document already present in the new year means this year was closed before.
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbdef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // @Jahr is now the next year. Documents in or before the closed year minus one, with
            // no EB document in the closed year, mean the previous year is still open. Example:
            // closing Y when documents exist in Y-1 requires an EB document in Y.
            dbdef.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            dbdef.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            dbdef.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            dbdef.CommandCreate += "    SET @BelegNummer = 0\r\n";
            dbdef.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // '01.01.' reads the same in day-month and month-day order, so @Datum is 1 January of
            // the new year under either date format setting.
            dbdef.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbdef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // This text depends on the session's date format: day-month order parses it as 5
            // January, month-day order as 1 May. The result is the cut-off for the
            // before-and-after stock comparison.
            dbdef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbdef.CommandCreate += "    DECLARE @BelegArt int\r\n";
            // BelegArt 102 is on the list of types spCheckConsistencyBeleg accepts. The EB
            // document is stored with BelegNummer 0.
            dbdef.CommandCreate += "    SET @BelegArt = 102\r\n";
            dbdef.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            dbdef.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            dbdef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the BelegNr that the insert above generated in this scope.
            // That number links the positions below to the new document.
            dbdef.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            dbdef.CommandCreate += "    \r\n";
            // The sums below must cover postings up to and including the closed year, so @Jahr
            // goes back to it.
            dbdef.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            dbdef.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            dbdef.CommandCreate += "    \r\n";
            // With @InsertSums = 0 only the empty EB document is written.
            dbdef.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            dbdef.CommandCreate += "    BEGIN   \r\n";
            dbdef.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            // This snapshot is taken before any EB position exists. The new document has no
            // positions yet, so spGetLagerstand still derives BestandsJahr from the older EB
            // documents, and the snapshot becomes the reference for the comparison below.
            dbdef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            dbdef.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            dbdef.CommandCreate += "      SELECT \r\n";
            // JournalNummer 0 keeps these positions out of the uniqueness test in
            // spCheckConsistencyPosition, which ignores 0. PositionsNummer is fixed at 1000 and
            // Storniert at 0.
            dbdef.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            dbdef.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            dbdef.CommandCreate += "         Coalesce(\r\n";
            dbdef.CommandCreate += "         (\r\n";
            dbdef.CommandCreate += "           SELECT Sum(Menge) \r\n";
            dbdef.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbdef.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            dbdef.CommandCreate += "           AND\r\n";
            dbdef.CommandCreate += "           (\r\n";
            dbdef.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // Uses the same EB and year rules as spGetLagerstand but with no date cut-off, so
            // every posting of the closed year counts. Example: an EB of 100 in BestandsJahr and
            // postings of -30 and -20 from then up to the closed year give a position of 50.
            // Without any postings, Coalesce yields 0.
            dbdef.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            dbdef.CommandCreate += "          OR\r\n";
            dbdef.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            dbdef.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            dbdef.CommandCreate += "            AND \r\n";
            dbdef.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            dbdef.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            dbdef.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            dbdef.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            dbdef.CommandCreate += "            )\r\n";
            dbdef.CommandCreate += "          )\r\n";
            dbdef.CommandCreate += "           )\r\n";
            dbdef.CommandCreate += "        ), 0),\r\n";
            dbdef.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            dbdef.CommandCreate += "      FROM \r\n";
            dbdef.CommandCreate += "      (\r\n";
            // AZ lists every item that has a position on a document up to the closed year,
            // together with its latest EB year. Items without such a position get no EB line.
            dbdef.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            dbdef.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            dbdef.CommandCreate += "          LEFT JOIN Position \r\n";
            dbdef.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            dbdef.CommandCreate += "          LEFT JOIN Beleg \r\n";
            dbdef.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            dbdef.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            dbdef.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            dbdef.CommandCreate += "      ) AZ\r\n";
            dbdef.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            // Recomputed once the EB positions exist. Because @Datum0501 lies in the new year,
            // spGetLagerstand now takes the new document as the opening balance, so each item's
            // stock is expected to equal the figure taken before.
            dbdef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // An item present in both snapshots with a different Anzahl raises an error. Items
            // present in only one snapshot are not compared. Undoing the inserted rows depends on
            // a surrounding transaction.
            dbdef.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            dbdef.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            dbdef.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            dbdef.CommandCreate += "      BEGIN\r\n";
            dbdef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            dbdef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            dbdef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            dbdef.CommandCreate += "      END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // This SELECT belongs to the ELSE of IF(@InsertSums = 1), so the new BelegNr is
            // returned only when no sums were inserted. With @InsertSums = 1 a successful call
            // returns no result set.
            dbdef.CommandCreate += "    SELECT @BelegNr\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";

            lstProcs.Add(dbdef);
            
            // Undoes the closing of @Jahr by deleting the EB document of @Jahr + 1 together with
            // its positions. It refuses when no such document exists or when a later year is also
            // closed, so closings can only be undone newest first. Abschluss rows are left
            // unchanged.
            dbdef = new DBDefinition();
            dbdef.Name = "spDeleteJahresAbschluss";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // Leftover ReorgFlag marks from earlier runs are cleared first, so only the rows
            // flagged below are affected. The reset runs even when the checks that follow fail.
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            dbdef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // @Jahr now names the year that holds the EB document to remove.
            dbdef.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            dbdef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbdef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Any EB document in a year after that one means the following year is still closed.
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            dbdef.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            dbdef.CommandCreate += "    \r\n";
            // Rows are flagged with ReorgFlag = 1 before they are deleted, the same flag-first
            // order spPositionsUmbuchung uses before it changes a Menge.
            dbdef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            dbdef.CommandCreate += "    \r\n";
            // Positions go first because they reference the document by BelegNr.
            dbdef.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            dbdef.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";

            lstProcs.Add(dbdef);
            
            // Renumbers SortOrderId in steps of 10 within each queue, leaving gaps for the +5 used
            // by spMoveSingleTemporaryScanToOtherQueue. Scans that a client currently holds
            // (ClientAliveSystemId not NULL) keep their values.
            dbdef = new DBDefinition();
            dbdef.Name = "spReOrderQueue";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @iQueue INT\r\n";
            dbdef.CommandCreate += "  SET @iQueue = 0\r\n";
            dbdef.CommandCreate += "    \r\n";
            // The loop covers queues 0 to 6. Rows with any other QueueId are never renumbered.
            dbdef.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbdef.CommandCreate += "    FROM\r\n";
            dbdef.CommandCreate += "    (\r\n";
            dbdef.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            dbdef.CommandCreate += "             SortOrderID, \r\n";
            // Sort key: ordinary values first, then 0, then values at or below -50000; ties go by
            // SortOrderId and then TemporaryScanId. Example: 35, 0, -60000, 12 and -5 become
            // -5→10, 12→20, 35→30, 0→40 and -60000→50.
            dbdef.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbdef.CommandCreate += "      FROM TemporaryScan \r\n";
            dbdef.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            dbdef.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            dbdef.CommandCreate += "    )x\r\n";
            dbdef.CommandCreate += "    WHERE\r\n";
            dbdef.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";

            lstProcs.Add(dbdef);
            
            // Gives a new GUID to every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row that
            // has no DatendienstGuid. Rows that have one keep it, so repeated calls change
            // nothing.
            dbdef = new DBDefinition();
            dbdef.Name = "spFillDatendienstId";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  UPDATE Suchtmittel\r\n";
            dbdef.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            dbdef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbdef.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            dbdef.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            dbdef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbdef.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            dbdef.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            dbdef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";

            lstProcs.Add(dbdef);
            
            // Recomputes StaerkeNr as a 1-based rank of each distinct Staerke within its
            // Suchtmittel.
            dbdef = new DBDefinition();
            dbdef.Name = "spKorrigiereStaerkeNr";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(SuchtmittelNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable \r\n";
            dbdef.CommandCreate += "  SELECT SuchtmittelNr, Staerke, \r\n";
            // Sorting by LEN first puts shorter texts first. Example: '10 mg', '5 mg' and '100 mg'
            // have lengths 5, 4 and 6 and get 2, 1 and 3. A NULL Staerke sorts first and gets 1.
            // GROUP BY makes rows with equal Staerke share one number.
            dbdef.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY SuchtmittelNr ORDER BY SuchtmittelNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
            dbdef.CommandCreate += "       FROM StaerkeStueck \r\n";
            dbdef.CommandCreate += "       GROUP BY SuchtmittelNr, LEN(Staerke), Staerke\r\n";
            dbdef.CommandCreate += "  UPDATE StaerkeStueck \r\n";
            dbdef.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
            dbdef.CommandCreate += "                          WHERE T.SuchtmittelNr = StaerkeStueck.SuchtmittelNr \r\n";
            // Plain equality never matches NULL, so the extra IS NULL test lets rows without a
            // Staerke receive their number too.
            dbdef.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
            dbdef.CommandCreate += "                            \r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";

            lstProcs.Add(dbdef);

            // The same GUID fill as spFillDatendienstId, for Lieferant rows.
            dbdef = new DBDefinition();
            dbdef.Name = "spFillDatendienstIdLieferant";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  UPDATE Lieferant\r\n";
            dbdef.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            dbdef.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";
            lstProcs.Add(dbdef);


            // Sets DD_Exportiert on every Lieferant and Suchtmittel row that has DD_Eigenpflege =
            // 0 and a DatendienstGuid.
            dbdef = new DBDefinition();
            dbdef.Name = "spMarkAllStammdatenAsExported";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            dbdef.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
            lstProcs.Add(dbdef);



            // Moves all bookings from item @oldStaerkeStueckNr to @newStaerkeStueckNr and logs
            // each step under @TransId, which the caller gets beforehand from
            // spGetUmbuchungTransaction. Ordinary positions are simply relabelled. On
            // opening-balance documents, the old and new lines of one document are merged. The
            // Suchtmittel numbers are only written to the log tables.
            dbdef = new DBDefinition();
            dbdef.Name = "spPositionsUmbuchung";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            dbdef.CommandCreate += "  --DECLARE @TransId int\r\n";
            dbdef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            dbdef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            dbdef.CommandCreate += "  -- vorher Protokollieren\r\n";
            // The log rows are written before the update because both statements select by the old
            // StaerkeStueckNr, which the update overwrites.
            dbdef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            dbdef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            dbdef.CommandCreate += "    FROM Position\r\n";
            dbdef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "  --dann Umbuchen\r\n";
            // The IstEBBeleg = 0 test leaves EB lines to the merge steps below.
            dbdef.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            dbdef.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            dbdef.CommandCreate += "  -- vorher Protokollieren\r\n";
            // EB positions are logged here with IstEBBeleg 1. They are moved by the merge steps,
            // not by the plain update above.
            dbdef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            dbdef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            dbdef.CommandCreate += "    FROM Position\r\n";
            dbdef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            dbdef.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
            dbdef.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            // @Umbuchung has one row per EB document that holds either item. It carries SumMenge
            // over both items' lines and, through the LEFT JOINs, the old and new line when
            // present. Example: old 30 and new 20 give SumMenge 50 with both PosNr set. Old 30
            // alone gives NewPosNr NULL. New 20 alone gives OldPosNr NULL.
            dbdef.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            dbdef.CommandCreate += "  FROM\r\n";
            dbdef.CommandCreate += "  (\r\n";
            dbdef.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            dbdef.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            dbdef.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            dbdef.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            dbdef.CommandCreate += "  )BestandSum\r\n";
            dbdef.CommandCreate += "  LEFT JOIN\r\n";
            dbdef.CommandCreate += "  (\r\n";
            dbdef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            dbdef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            dbdef.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            dbdef.CommandCreate += "  )ZeilenOld\r\n";
            dbdef.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            dbdef.CommandCreate += "  LEFT JOIN   \r\n";
            dbdef.CommandCreate += "  (  \r\n";
            dbdef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            dbdef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            dbdef.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            dbdef.CommandCreate += "  )ZeilenNew\r\n";
            dbdef.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The merge plan itself is logged to PosUmbuchungenEB before any EB line changes.
            dbdef.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            dbdef.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            dbdef.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
            // Step 1, where a new line exists: the line is flagged so its Menge can then be
            // changed.
            dbdef.CommandCreate += "  UPDATE Position \r\n";
            dbdef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            dbdef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The new line receives SumMenge. Example: old 30 and new 20 give a new line of 50.
            // When only the new line exists, SumMenge equals its own Menge, so it stays the same.
            dbdef.CommandCreate += "  UPDATE Position \r\n";
            dbdef.CommandCreate += "  SET Menge = SumMenge \r\n";
            dbdef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            dbdef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbdef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // The flags from step 1 must be cleared here. The final DELETE removes every Position
            // with ReorgFlag = 1, and without this reset it would also remove the merged new
            // lines.
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Step 2, where only the old line exists: the line is flagged here and relabelled to
            // the new item in the next update, which also resets its flag.
            dbdef.CommandCreate += "  UPDATE Position \r\n";
            dbdef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbdef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            dbdef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE Position \r\n";
            dbdef.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            dbdef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbdef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            dbdef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
            // A second full reset, so step 3 starts with no flagged positions.
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Step 3: the old lines whose amounts were merged into a new line are flagged. The
            // join matches them through the OldPosNr recorded in @Umbuchung.
            dbdef.CommandCreate += "  UPDATE Position \r\n";
            dbdef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            dbdef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            dbdef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            dbdef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
            // This DELETE is not limited to @Umbuchung. It relies on the resets above having left
            // only the step 3 lines flagged.
            dbdef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Returns the transaction id so that both log tables can be traced back to this move.
            dbdef.CommandCreate += "  SELECT @TransId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";
            lstProcs.Add(dbdef);

            // Moves every document from supplier @oldLiefNr to @newLiefNr, logging each affected
            // BelegNr under @TransId first. The update runs between spTempDisableConsistencyCheck
            // and spTempReEnableConsistencyCheck; the latter runs the consistency checks and can
            // roll back the caller's transaction.
            dbdef = new DBDefinition();
            dbdef.Name = "spPositionsUmbuchungLieferant";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --DECLARE @TransId int\r\n";
            dbdef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            dbdef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            dbdef.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            dbdef.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The disable and re-enable calls must stay paired around the update: the re-enable
            // procedure deletes the TemporaryCheckDisable row that the disable call adds.
            dbdef.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SELECT @TransId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";
            lstProcs.Add(dbdef);
            
            // Stores one scanned page, with its images and barcode values, in TemporaryScan and
            // returns the new TemporaryScanId. SET NOCOUNT ON keeps row-count messages out of what
            // the caller reads.
            dbdef = new DBDefinition();
            dbdef.Name = "spInsTemporaryScan";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SET NOCOUNT ON\r\n";
            dbdef.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            dbdef.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            dbdef.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            dbdef.CommandCreate += "  \r\n";
            // When the scan is tied to a client, that client's heartbeat is refreshed. This also
            // runs the stale-client cleanup and returns the client's row as an extra result set
            // ahead of the id.
            dbdef.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY sees only inserts made in this procedure's own scope, so the nested
            // exec above cannot change the returned id.
            dbdef.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";

            lstProcs.Add(dbdef);

            // Empties queue @QueueId but keeps the scans a client currently holds.
            dbdef = new DBDefinition();
            dbdef.Name = "spDeleteTemporaryDocumentQueue";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SET NOCOUNT ON\r\n";
            dbdef.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";

            lstProcs.Add(dbdef);



            // Deletes every scan held by the given client, whatever its queue.
            dbdef = new DBDefinition();
            dbdef.Name = "spClearDokumentsWithClientAliveSystemId";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SET NOCOUNT ON\r\n";
            dbdef.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";

            lstProcs.Add(dbdef);
            

            // Releases every scan held by the client back to its queue, keeping QueueId and
            // SortOrderId unchanged.
            dbdef = new DBDefinition();
            dbdef.Name = "spActivateDokumentsWithClientAliveSystemId";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SET NOCOUNT ON\r\n";
            dbdef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";

            lstProcs.Add(dbdef);


            // Checks Beleg for unknown BelegArt values and for missing Sig_Erfasser or
            // Sig_Erfasser_Datum. Each failed test raises its own error and every test still runs.
            // The single-row result is 1 when all tests passed and 0 otherwise, and
            // spTempReEnableConsistencyCheck captures it.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckConsistencyBeleg";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            dbdef.CommandCreate += "  SET @AllOk = 1\r\n";
            // The allowed list includes 102, which spDoJahresAbschluss writes for EB documents. A
            // new document type has to be added here, or every later check fails.
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            // Returned as the only result row, so INSERT ... EXEC into a one-column table can read
            // it.
            dbdef.CommandCreate += "  SELECT @AllOk\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";

            lstProcs.Add(dbdef);




            // Journal numbers must be unique across Position and Abschluss taken together. The
            // value 0 is excluded, which is how the EB positions written by spDoJahresAbschluss
            // pass.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckConsistencyPosition";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            dbdef.CommandCreate += "  SET @AllOk = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            dbdef.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // UNION ALL counts every non-zero journal number, while UNION counts the distinct
            // ones, so any duplicate makes the two counts differ. Example: Position has 5 and 6
            // and Abschluss has 6, giving all = 3, distinct = 2, and an error.
            dbdef.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            dbdef.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            dbdef.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            dbdef.CommandCreate += "    SET @AllOk = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  SELECT @AllOk\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";

            lstProcs.Add(dbdef);

            // Adds a row to TemporaryCheckDisable. Each call adds another row;
            // spTempReEnableConsistencyCheck and spUpdateChangesetInformation delete all of them
            // at once.
            dbdef = new DBDefinition();
            dbdef.Name = "spTempDisableConsistencyCheck";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";

            lstProcs.Add(dbdef);

            // Deletes all TemporaryCheckDisable rows, then runs spCheckConsistencyPosition and
            // spCheckConsistencyBeleg, capturing each one's one-column result through INSERT ...
            // EXEC. A result of 0 issues ROLLBACK, which undoes the whole outer transaction,
            // including the changes the caller made before this call.
            dbdef = new DBDefinition();
            dbdef.Name = "spTempReEnableConsistencyCheck";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            dbdef.CommandCreate += "  SET @bAllOk = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The check's own errors still reach the caller. The captured value only decides
            // whether to roll back.
            dbdef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "    ROLLBACK\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The table variable is emptied so that the scalar subquery below reads only the
            // second check's single row.
            dbdef.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "    ROLLBACK\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // The per-year change counters are recalculated only after both checks passed.
            dbdef.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";

            lstProcs.Add(dbdef);


            // Keeps one ChangesetInformation row for each year that has documents and refreshes
            // its counters, which spGetJournalCS turns into the journal signature. It first clears
            // TemporaryCheckDisable and runs both consistency checks.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdateChangesetInformation";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            dbdef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            // The checks' result rows are captured here; a failing check still raises its error.
            dbdef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            dbdef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            dbdef.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            // New years get a row with zero counters. Years that no longer have any Beleg lose
            // their row in the next statement.
            dbdef.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            dbdef.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            dbdef.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            dbdef.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            dbdef.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            dbdef.CommandCreate += "  FROM\r\n";
            dbdef.CommandCreate += "  (\r\n";
            dbdef.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            // Per year: the highest Position and Beleg LastChanged, cast to bigint, and the number
            // of joined position rows. Years whose documents have no positions are missing from x
            // and keep their previous counters, or zeros for a new row.
            dbdef.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            dbdef.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            dbdef.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            dbdef.CommandCreate += "    FROM Position \r\n";
            dbdef.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            dbdef.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            dbdef.CommandCreate += "  ) x\r\n";
            dbdef.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";

            lstProcs.Add(dbdef);


            // Removes all data of @Jahr and earlier: Abschluss, Beleg, Position, Dokument,
            // DokumentZuordnung, the BelegConf tables and Protokoll. It runs only when the year
            // after @Jahr has an EB document, and it compares stock snapshots taken before and
            // after the deletions. The document databases are not touched.
            dbdef = new DBDefinition();
            dbdef.Name = "spDoReorganisation";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbdef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbdef.CommandCreate += "  --Beleg -> OK\r\n";
            dbdef.CommandCreate += "  --BelegConf -> OK\r\n";
            dbdef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            dbdef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            dbdef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            dbdef.CommandCreate += "  --Dokument -> OK\r\n";
            dbdef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbdef.CommandCreate += "  --Position -> OK\r\n";
            dbdef.CommandCreate += "  --Protokoll -> OK\r\n";
            // Without an EB document in @Jahr + 1, the ELSE branch logs, raises an error and rolls
            // back instead.
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // Parsed from text in the same way as in spDoJahresAbschluss, here for the year after
            // @Jahr, so the cut-off falls after that year's EB document.
            dbdef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            // Snapshot of every item's stock in the following year, taken before anything is
            // deleted.
            dbdef.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
            // Clears stale ReorgFlag marks so that only rows flagged below get deleted.
            dbdef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
            // Abschluss rows are flagged by their own Jahr.
            dbdef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
            // Positions take their year from their Beleg.
            dbdef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            // BelegConf rows lose their link to documents about to be deleted. Their own deletion
            // below goes by BuchungsDatum, not by this link.
            dbdef.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
            // Dokument rows are found through DokumentZuordnung, so they are flagged and deleted
            // before the assignments that lead to them.
            dbdef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            dbdef.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            dbdef.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            dbdef.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "                                                                )\r\n";
            dbdef.CommandCreate += "                   )\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Dokumenteinträge löschen\r\n";
            dbdef.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "                   \r\n";
            dbdef.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
            // Assignments are removed after their Dokument rows, while the Beleg flags they are
            // matched on still exist.
            dbdef.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            dbdef.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "                           )\r\n";
            dbdef.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
            // Clears AnbruchZu, Korrigiert and KorrigiertVon on flagged rows, so no row that is
            // about to be deleted still points at another through these columns.
            dbdef.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            dbdef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            dbdef.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // Finds kept documents whose Korrigiert points at a flagged original. Example: an
            // original in @Jahr and its correction in @Jahr + 1 — the correction stays but must
            // lose the link.
            dbdef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            dbdef.CommandCreate += "    \r\n";
            // The kept rows are briefly flagged, changed and then unflagged, the same
            // flag-before-change order used on Position in spPositionsUmbuchung.
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            dbdef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            dbdef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // The mirror case: flagged documents with KorrigiertVon set that a kept correction
            // still points at are handled with the same toggle.
            dbdef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 1 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE KorrekturBeleg.Korrigiert = Beleg.BelegNr AND KorrekturBeleg.ReorgFlag = 0)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            dbdef.CommandCreate += "    \r\n";
            // Deletion order is Position, then Beleg, then Abschluss.
            dbdef.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
            // BuchungsDatum and Protokoll.Zeitpunkt are compared by their year with @Jahr, so the
            // cut-off lies at the end of @Jahr.
            dbdef.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            dbdef.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            dbdef.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    --Protokolldaten löschen\r\n";
            dbdef.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            dbdef.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            dbdef.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Items present in both snapshots must keep the same Anzahl. Otherwise an error is
            // raised and no success entry is written.
            dbdef.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            dbdef.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            dbdef.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            dbdef.CommandCreate += "     BEGIN\r\n";
            dbdef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            dbdef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            dbdef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            dbdef.CommandCreate += "     END\r\n";
            dbdef.CommandCreate += "     ELSE\r\n";
            dbdef.CommandCreate += "     BEGIN\r\n";
            // Typ 10001 marks these log rows. The entry is written after the Protokoll cleanup
            // above, so it is kept. The year follows the period directly, with no space.
            dbdef.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            dbdef.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            dbdef.CommandCreate += "      END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // Nothing has been deleted on this path. A log row is written, an error raised and
            // ROLLBACK issued.
            dbdef.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            dbdef.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            dbdef.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            dbdef.CommandCreate += "    ROLLBACK\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
            lstProcs.Add(dbdef);


            // Adds one PZN and EAN pair to PZNBarcode.
            dbdef = new DBDefinition();
            dbdef.Name = "spInsertPZNStrichcode";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(dbdef);

            // Deletes every PZNBarcode row.
            dbdef = new DBDefinition();
            dbdef.Name = "spClearPZNStrichcode";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(dbdef);

            // Creates an UmbuchungTransaction row stamped with the current time and returns its
            // identity as int. That value is the @TransId the move procedures log under.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetUmbuchungTransaction";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            dbdef.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(dbdef);

            // Stores the original data of a moved record as XML text, keyed by data type, old id
            // and transaction id.
            dbdef = new DBDefinition();
            dbdef.Name = "spInsUmbuchungOrigData";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            dbdef.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(dbdef);

            // Removes the data that has no AltbestandKey, so only rows with one remain. It also
            // removes all BelegConf data and customers without AltbestandKey that no remaining
            // document references. The order is fixed: clear old flags, flag and delete documents
            // and their assignments, flag bookings, cut references, then delete. Master data is
            // kept.
            dbdef = new DBDefinition();
            dbdef.Name = "spDeleteNewData";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbdef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbdef.CommandCreate += "  --Beleg -> OK\r\n";
            dbdef.CommandCreate += "  --BelegConf -> OK\r\n";
            dbdef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            dbdef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            dbdef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            dbdef.CommandCreate += "  --Dokument -> OK\r\n";
            dbdef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbdef.CommandCreate += "  --Position -> OK\r\n";
            dbdef.CommandCreate += "  --Protokoll -> OK\r\n";
            dbdef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            dbdef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            dbdef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Leftover flags from any earlier run are cleared on all five flagged tables first.
            dbdef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A Beleg's documents are flagged when it has at least one position without
            // AltbestandKey or no positions at all, so a Beleg with mixed positions also loses its
            // documents.
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbdef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbdef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                            WHERE \r\n";
            dbdef.CommandCreate += "                                 (\r\n";
            dbdef.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            dbdef.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbdef.CommandCreate += "                                  ) \r\n";
            dbdef.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbdef.CommandCreate += "                                 )\r\n";
            dbdef.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbdef.CommandCreate += "                          )\r\n";
            dbdef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbdef.CommandCreate += "              )\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // Assignments follow the same rule. They must still exist while the Dokument rows
            // above are being flagged through them.
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                WHERE \r\n";
            dbdef.CommandCreate += "                   (\r\n";
            dbdef.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            dbdef.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbdef.CommandCreate += "                    ) \r\n";
            dbdef.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbdef.CommandCreate += "                   )\r\n";
            dbdef.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbdef.CommandCreate += "              )\r\n";
            dbdef.CommandCreate += "              \r\n";
            dbdef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            // Documents of Abschluss rows without AltbestandKey are flagged the same way.
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbdef.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            dbdef.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            dbdef.CommandCreate += "                      )\r\n";
            dbdef.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbdef.CommandCreate += "              )\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            dbdef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            // Dokument rows are deleted before DokumentZuordnung, matching the way they were
            // found.
            dbdef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "              \r\n";
            // Positions and documents are flagged by their own AltbestandKey here, independently
            // of each other.
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            // BelegConf links to flagged documents are cut. The BelegConf rows themselves are all
            // deleted further down.
            dbdef.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            dbdef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // References between flagged rows are cleared before the bulk deletes.
            dbdef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
            // A kept document whose KorrigiertVon points at a flagged document loses that link, so
            // no kept row refers to a deleted one.
            dbdef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Deletes in the same order as the reorganisation: Position, Beleg, Abschluss.
            dbdef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            // Confirmation data is removed completely, detail tables before BelegConf.
            dbdef.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            dbdef.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            dbdef.CommandCreate += "  DELETE FROM BelegConf\r\n";
            dbdef.CommandCreate += "                 \r\n";
            dbdef.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            dbdef.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            dbdef.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            dbdef.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            dbdef.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            dbdef.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            dbdef.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbdef.CommandCreate += "  --\t\t\t\t)\r\n";
            dbdef.CommandCreate += "          \r\n";
            dbdef.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            dbdef.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            dbdef.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            // A customer is removed only when it has no AltbestandKey and no remaining document
            // refers to it, which is why this runs after the document deletes.
            dbdef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(dbdef);

            // Counterpart of spDeleteNewData. It removes rows that have an AltbestandKey, then
            // master data maintained by the user (DD_Eigenpflege = 1) that nothing references any
            // more, and then every customer with an AltbestandKey.
            dbdef = new DBDefinition();
            dbdef.Name = "spDeleteOldData";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --Zu löschende Informationen\r\n";
            dbdef.CommandCreate += "  --Abschluss -> OK\r\n";
            dbdef.CommandCreate += "  --Beleg -> OK\r\n";
            dbdef.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            dbdef.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            dbdef.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            dbdef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            dbdef.CommandCreate += "  --Dokument -> OK\r\n";
            dbdef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            dbdef.CommandCreate += "  --Lieferant -> OK\r\n";
            dbdef.CommandCreate += "  --Position -> OK\r\n";
            dbdef.CommandCreate += "  --Protokoll -> OK\r\n";
            dbdef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            dbdef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            dbdef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Leftover flags from any earlier run are cleared first, as in spDeleteNewData.
            dbdef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            // A Beleg's documents are flagged when it has a position with AltbestandKey or no
            // positions at all. A Beleg without positions therefore matches in both procedures.
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbdef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbdef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                            WHERE \r\n";
            dbdef.CommandCreate += "                              (\r\n";
            dbdef.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            dbdef.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbdef.CommandCreate += "                                      )\r\n";
            dbdef.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbdef.CommandCreate += "                                )\r\n";
            dbdef.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbdef.CommandCreate += "                          )\r\n";
            dbdef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbdef.CommandCreate += "            )\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            dbdef.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            dbdef.CommandCreate += "                    WHERE (\r\n";
            dbdef.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            dbdef.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            dbdef.CommandCreate += "                            ) \r\n";
            dbdef.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            dbdef.CommandCreate += "                        )\r\n";
            dbdef.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            dbdef.CommandCreate += "              )\r\n";
            dbdef.CommandCreate += "              \r\n";
            dbdef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            dbdef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            dbdef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            dbdef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            dbdef.CommandCreate += "                          )\r\n";
            dbdef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            dbdef.CommandCreate += "            )\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            dbdef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            dbdef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            dbdef.CommandCreate += "                              \r\n";
            dbdef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "                              \r\n";
            // Flagging on AltbestandKey IS NOT NULL mirrors the IS NULL test in spDeleteNewData.
            dbdef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // Clears references between flagged rows before the bulk deletes.
            dbdef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Master data is removed bottom up, with bookings already gone. Strengths without
            // positions go first; the SubstanzUmrechnung and Suchtmittel tests then see those
            // StaerkeStueck rows as removed.
            dbdef.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            dbdef.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            dbdef.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            dbdef.CommandCreate += "    WHERE EXISTS(\r\n";
            dbdef.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            dbdef.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            dbdef.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            dbdef.CommandCreate += "          )\r\n";
            dbdef.CommandCreate += "          \r\n";
            // A Suchtmittel is removed only when it is user-maintained and has no strength left
            // after the delete above.
            dbdef.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            dbdef.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            dbdef.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // A supplier is removed only when it is user-maintained and no remaining document
            // names it.
            dbdef.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
            // Unlike spDeleteNewData, customers with an AltbestandKey are removed whether or not a
            // document refers to them.
            dbdef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";
            lstProcs.Add(dbdef);

            // Creates the separate document database for year @Jahr and registers it. It does
            // nothing if a DokumentDBInfo row for the year or a database of that name already
            // exists. The new database gets the tables DokumentDaten and DokumentDBInfo, and both
            // the new and the local DokumentDBInfo receive the same new GUID.
            dbdef = new DBDefinition();
            dbdef.Name = "spCreateDokDB";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            // For a current database named X and @Jahr Y, the name becomes XDok_Y. The year is
            // cast to at most four characters.
            dbdef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            dbdef.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    BEGIN TRY\r\n";
            dbdef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            dbdef.CommandCreate += "      SET @DBId = newid()\r\n";
            dbdef.CommandCreate += "    \r\n";
            // CREATE DATABASE and the statements that follow use dynamic SQL because the database
            // name is only known at run time.
            dbdef.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            dbdef.CommandCreate += "      '( ' + \r\n";
            dbdef.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            dbdef.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            dbdef.CommandCreate += "      ') ')\r\n";
            dbdef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            dbdef.CommandCreate += "      '('  + \r\n";
            dbdef.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            dbdef.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            dbdef.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            dbdef.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            dbdef.CommandCreate += "      ') ')\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
            // The GUID and the name are embedded as quoted text. The whole statement, including
            // the database name, has to fit into nvarchar(200).
            dbdef.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            dbdef.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "      exec(@InsertInto)\r\n";
            dbdef.CommandCreate += "      \r\n";
            // The local row carries the year, which is what the existence test above and
            // spUpdateDokDB look up.
            dbdef.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            dbdef.CommandCreate += "    END TRY\r\n";
            dbdef.CommandCreate += "    BEGIN CATCH\r\n";
            dbdef.CommandCreate += "      BEGIN TRY\r\n";
            // Errors from this drop are swallowed, so the original failure is still the one
            // reported.
            dbdef.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            dbdef.CommandCreate += "      END TRY\r\n";
            dbdef.CommandCreate += "      BEGIN CATCH\r\n";
            dbdef.CommandCreate += "      END CATCH\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            dbdef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            // Severity 16 reports the failure to the caller, naming the database.
            dbdef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            dbdef.CommandCreate += "    END CATCH\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
            lstProcs.Add(dbdef);

            // Upgrades the document database of @Jahr to @SollVersion, but only if the year is
            // registered in DokumentDBInfo. Each call applies exactly one step. Step 102 updates
            // the DBVersion table that step 101 creates, so the steps must be applied in order.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdateDokDB";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            dbdef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    BEGIN TRY\r\n";
            dbdef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            dbdef.CommandCreate += "      SET @DBId = newid()\r\n";
            dbdef.CommandCreate += "      \r\n";
            // Step 101 adds UebungsModus with default 0, so existing rows get 0. It also creates
            // DBVersion with a single row holding 101.
            dbdef.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            dbdef.CommandCreate += "      BEGIN\r\n";
            dbdef.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            dbdef.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            dbdef.CommandCreate += "        '('  + \r\n";
            dbdef.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            dbdef.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            dbdef.CommandCreate += "        ') ')\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            dbdef.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            dbdef.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        exec(@InsertInto)\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            dbdef.CommandCreate += "      END\r\n";
            // Step 102 sets the database owner, creates database users for three logins, grants
            // their roles, writes 102 into DBVersion, records the version locally and switches to
            // the simple recovery model.
            dbdef.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            dbdef.CommandCreate += "      BEGIN\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            dbdef.CommandCreate += "      \r\n";
            // Each user is created only if it is missing. 'use' inside the dynamic batch switches
            // the database for that batch alone.
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            dbdef.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            dbdef.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            dbdef.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            dbdef.CommandCreate += "             \r\n";
            // One login receives the read and write roles; the other two receive db_owner.
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            dbdef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            dbdef.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            // The local version is recorded before the recovery change. If this last statement
            // fails, the CATCH reports an error although both version markers already read 102.
            dbdef.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            dbdef.CommandCreate += "      END\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "    END TRY\r\n";
            // Any error in the step is replaced by one message naming the database. Statements of
            // the step that already ran are not undone here.
            dbdef.CommandCreate += "    BEGIN CATCH\r\n";
            dbdef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            dbdef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            dbdef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            dbdef.CommandCreate += "    END CATCH\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            dbdef.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
            lstProcs.Add(dbdef);

            // Grants the single upload-worker slot. It first removes stale workers, or every
            // worker when @KillOther = 1, and resets their BelegConf rows in flight. It then
            // inserts the caller only if no worker remains and returns the new UploadSystem row.
            // An empty result means another live worker holds the slot.
            dbdef = new DBDefinition();
            dbdef.Name = "spUploadSystemTryGetId";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Reading the whole table WITH(HOLDLOCK, TABLOCKX) takes an exclusive table lock that
            // is kept until the current transaction ends, serializing the upload procedures for
            // that long. The table variable only absorbs the rows.
            dbdef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  -- alte Threads entfernen\r\n";
            // @KillOther = 1 evicts every registered worker, and their BelegConf rows get status
            // 6.
            dbdef.CommandCreate += "  IF(@KillOther = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            dbdef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbdef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // Otherwise only workers whose ThreadLastAlive lies more than five minutes in the past
            // or more than five minutes in the future are evicted, and their rows get status 2.
            // Example: a heartbeat three minutes old keeps the slot; one seven minutes old loses
            // it.
            dbdef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            dbdef.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbdef.CommandCreate += "         \r\n";
            dbdef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbdef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbdef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "      \r\n";
            // Rows already reset by either branch have UploadSystemId NULL and are not matched
            // again, so they keep the status the branch gave them.
            dbdef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbdef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbdef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The slot is free only when no worker row is left, so a live worker makes this call
            // return no result set.
            dbdef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            dbdef.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            dbdef.CommandCreate += "    \r\n";
            // SCOPE_IDENTITY picks the row just inserted, so the caller receives its own row.
            dbdef.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(dbdef);

            // Removes the caller's worker row and resets its BelegConf rows in flight to status 2
            // with no owner. It takes the same table lock as spUploadSystemTryGetId.
            dbdef = new DBDefinition();
            dbdef.Name = "spUploadSystemDie";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  -- alte Threads entfernen\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            dbdef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            dbdef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(dbdef);

            // Refreshes ThreadLastAlive for the caller and returns its row. An empty result means
            // the row was removed, for example by another caller's eviction in
            // spUploadSystemTryGetId, and the caller no longer holds the slot.
            dbdef = new DBDefinition();
            dbdef.Name = "spUploadSystemAlive";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(dbdef);

            // Hands the calling worker one BelegConf row to upload and marks it status 5 under the
            // worker's UploadSystemId. A caller without a worker row gets nothing.
            dbdef = new DBDefinition();
            dbdef.Name = "spUploadSystemTakeBeleg";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --LOCKING\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  --LOCKING ENDE\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            dbdef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    IF(@Specific = 0)\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            // Normal mode takes the lowest BelegConfNr above @MinId in status 1, 2 or 6 that was
            // not tried in the last 60 minutes and has fewer than 15 tries. Example: with @MinId
            // 100, row 101 tried 30 minutes ago and row 105 never tried, 105 is taken. Passing the
            // last number returned as @MinId moves on to the next candidate.
            dbdef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            dbdef.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            dbdef.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            dbdef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "    ELSE\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            // Specific mode takes exactly @MinId if it is in status 1, 2 or 6, ignoring the retry
            // time and count limits.
            dbdef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            dbdef.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            dbdef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "      \r\n";
            // When no row qualifies, @BelegConfNr stays NULL and no result set is returned.
            dbdef.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            dbdef.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            dbdef.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            dbdef.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(dbdef);

            // Records the outcome of an upload. It sets @Status and releases the row, stamps
            // FirstTry only once and LastTry every time, and counts UploadTries, which
            // spUploadSystemTakeBeleg caps at 15.
            dbdef = new DBDefinition();
            dbdef.Name = "spUploadSystemPutBeleg";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  --LOCKING\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  --LOCKING ENDE\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            dbdef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Coalesce turns a NULL count into 0 before adding one, so the first report stores 1.
            dbdef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            dbdef.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            dbdef.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            dbdef.CommandCreate += "                 LastTry = getdate(),\r\n";
            dbdef.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            dbdef.CommandCreate += "                 \r\n";
            // Only a row still owned by the caller's worker changes. A worker that was evicted,
            // and whose rows were reset, cannot overwrite them.
            dbdef.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(dbdef);

            // Returns BelegConf rows changed after @currentLastChanged, with LastChanged cast to
            // bigint so the highest value can be passed back as the next starting point.
            dbdef = new DBDefinition();
            dbdef.Name = "spBelegConfGetChanged";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            dbdef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(dbdef);

            // Same filter as spBelegConfGetChanged, also returning ConfStatus.
            dbdef = new DBDefinition();
            dbdef.Name = "spBelegConfGetStatusUpdates";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            dbdef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(dbdef);

            // Returns BelegConf rows outside the statuses 3, 4 and 7 whose first try was yesterday
            // and whose last try is today, judged by calendar day on the server clock.
            dbdef = new DBDefinition();
            dbdef.Name = "spBelegConfGetUeberfaellige";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            dbdef.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            dbdef.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            dbdef.CommandCreate += "  SET @tempDate = getdate()\r\n";
            dbdef.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            dbdef.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            dbdef.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            dbdef.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            dbdef.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            dbdef.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            dbdef.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            dbdef.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            // Comparing day, month and year separately ignores the time of day, and dateadd
            // handles month and year boundaries for yesterday.
            dbdef.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            dbdef.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(dbdef);


            // Registers a client by name and node. It clears every DeleteFlag mark and refreshes
            // the heartbeat of a matching row. Only when no matching row exists is one inserted
            // and returned, so an already registered client gets no result set.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_GetId";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The Scan value of the new row decides which timeout
            // spClientAliveSystem_CleanupThreads applies to it.
            dbdef.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            dbdef.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(dbdef);

            // Refreshes the client's heartbeat, runs the stale-client cleanup and returns the
            // client's row. An empty result means the row has been removed.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_Alive";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Cleanup with 0 removes only stale clients and returns their held scans to the
            // queues.
            dbdef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(dbdef);

            // Removes the client and then runs the cleanup. Its id is then missing from
            // ClientAliveSystem, so the cleanup releases every scan it held.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_Die";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(dbdef);

            // Claims one scan for a client. The result is 1 only if the client is registered and
            // the scan is unclaimed, and 0 otherwise.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  \r\n";
            // The UPDATE repeats the ClientAliveSystemId IS NULL test, so the claim never
            // overwrites another client's.
            dbdef.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            dbdef.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            dbdef.CommandCreate += "    SELECT 1 as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(dbdef);

            // Returns a scan the client holds to its queue with a new SortOrderId. Only the holder
            // can do this.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            dbdef.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "      \r\n";
            // Success is text: the update's @@ROWCOUNT followed by '_1', for example '1_1'.
            // Failure returns the number 0.
            dbdef.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(dbdef);

            // Deletes a scan only when the calling client holds it; returns 1 on success and 0
            // otherwise.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            dbdef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "    SELECT 1 as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT 0 as Success\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(dbdef);


            // Removes clients and releases the scans they held. @KillAll = 1 removes every client
            // with Scan = 0, regardless of heartbeat. 0 removes only stale clients.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_CleanupThreads";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF(@KillAll = 1)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            dbdef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    -- alte Threads entfernen\r\n";
            // Clients with Scan = 0 expire when their heartbeat is more than one minute old or
            // lies more than one minute in the future.
            dbdef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            dbdef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbdef.CommandCreate += "          AND Scan = 0\r\n";
            dbdef.CommandCreate += "         \r\n";
            // Clients with Scan = 1 get fifteen minutes in either direction.
            dbdef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            dbdef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            dbdef.CommandCreate += "          AND Scan = 1\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Every scan held by a client that does not survive the cleanup goes back to its
            // queue, moved behind the rest. Example: 30 becomes 200030, and a later spReOrderQueue
            // renumbers it near the end. Unclaimed scans have NULL, which NOT IN does not match,
            // so they are left alone.
            dbdef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            dbdef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            dbdef.CommandCreate += "      \r\n";
            // Flagged clients are deleted only after their scans were released, while the subquery
            // above could still see them.
            dbdef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(dbdef);

            // Removes clients whose Node matches the pattern and releases their scans the same way
            // the cleanup does.
            dbdef = new DBDefinition();
            dbdef.Name = "spClientAliveSystem_DeleteDBUpdLock";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // In LIKE, _ matches any single character, so the pattern needs the Node to start with
            // @Node and contain UPD with at least one character before and after it.
            dbdef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            dbdef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            dbdef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            dbdef.CommandCreate += "      \r\n";
            dbdef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(dbdef);


            // Returns document numbers changed after @LastChanged and dated within the last three
            // months.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetBelegNummern";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            // The window is measured from the server clock at call time.
            dbdef.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            dbdef.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            dbdef.CommandCreate += "    FROM Beleg \r\n";
            dbdef.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
            lstProcs.Add(dbdef);

            // Returns one row, column MX, built from the row count and the largest LastChanged of
            // PZNBarcode.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetEANPZNCS";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
            lstProcs.Add(dbdef);

            // Returns the full EAN and PZN mapping.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetEANPZN";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
            lstProcs.Add(dbdef);


            // Returns the barcode values of every scan the client holds.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetTemporaryScanBarcodeInfo";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            dbdef.CommandCreate += "  FROM TemporaryScan \r\n";
            dbdef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(dbdef);


            // Moves every scan the client holds to @QueueId; SortOrderId and the claim stay.
            dbdef = new DBDefinition();
            dbdef.Name = "spMoveTemporaryScansToOtherQueue";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            dbdef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(dbdef);


            // Appends one scan at the end of @QueueId.
            dbdef = new DBDefinition();
            dbdef.Name = "spMoveSingleTemporaryScanToOtherQueue";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // The new value is 5 above the current maximum of the target queue, or 10 for an empty
            // queue. Example: a maximum of 40 gives 45, which lies between the steps of 10 that
            // spReOrderQueue uses.
            dbdef.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            dbdef.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(dbdef);


            // Returns bit 1 when any scan the client holds has NAR or HERNAR set.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckLBBarcodeFound";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(dbdef);


            // Returns bit 1 when any scan the client holds has SVNr, RezeptNr or SGVignetteNr set.
            dbdef = new DBDefinition();
            dbdef.Name = "spCheckKBBarcodeFound";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(dbdef);


            // Deletes all master data, but only when no Position exists. With bookings present it
            // raises an error and deletes nothing.
            dbdef = new DBDefinition();
            dbdef.Name = "spDeleteAllSuchtmittelandLieferanten";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            // Without @Yes = 1 the call does nothing, even when deletion would be allowed.
            dbdef.CommandCreate += "    IF (@Yes = 1)\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            // Tables are emptied child first: conversions, strengths, Suchtmittel, suppliers, then
            // Datendienstinfo.
            dbdef.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            dbdef.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            dbdef.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            dbdef.CommandCreate += "      DELETE FROM Lieferant\r\n";
            dbdef.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(dbdef);


            // Returns bit 0 when any Position exists and 1 otherwise, the same condition
            // spDeleteAllSuchtmittelandLieferanten tests.
            dbdef = new DBDefinition();
            dbdef.Name = "spCanDeleteAllSuchtmittelandLieferanten";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(dbdef);


            // Returns bit 0 when any position books one of the Suchtmittel's strengths, and 1
            // otherwise.
            dbdef = new DBDefinition();
            dbdef.Name = "spCanDeleteSuchtmittel";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
            lstProcs.Add(dbdef);


            // Returns bit 0 when any document references the supplier, and 1 otherwise.
            dbdef = new DBDefinition();
            dbdef.Name = "spCanDeleteLieferant";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "  ELSE\r\n";
            dbdef.CommandCreate += "  BEGIN\r\n";
            dbdef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            dbdef.CommandCreate += "  END\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
            lstProcs.Add(dbdef);


            // Returns the newest UpdateInfo row of type @Typ by id, or no row.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdate_GetLastUpdate";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(dbdef);

            // Records one file entry; the newest row of each Typ is what spUpdate_GetLastUpdate
            // returns.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdate_InsLastUpdate";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            dbdef.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(dbdef);


            // Returns the ten most recent successful imports of Typ 3 or 4, newest first.
            dbdef = new DBDefinition();
            dbdef.Name = "spGetLastEingespieltenDatendienst";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            dbdef.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            dbdef.CommandCreate += "      AND Success = 1\r\n";
            dbdef.CommandCreate += "  ORDER BY Datum DESC\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(dbdef);


            // Returns every UpdateInfo row except the newest of each Typ. Example: ids 3, 5 and 8
            // of type A plus 4 of type B return 3 and 5.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdateInfo_GetOldFilesToDelete";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(dbdef);

            // Deletes one UpdateInfo row by id.
            dbdef = new DBDefinition();
            dbdef.Name = "spUpdate_DeleteUpdateInfo";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(dbdef);



            // Lists every database on the server with the finish time of its latest full backup
            // and its creation date. Names ending in Upd and the system databases are left out.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_GetBackupHistory";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            dbdef.CommandCreate += "  SELECT  \r\n";
            dbdef.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            dbdef.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            dbdef.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            dbdef.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            dbdef.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            dbdef.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            dbdef.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            // Type 'D' in msdb's backupset marks full database backups, so differential and log
            // backups are ignored.
            dbdef.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            dbdef.CommandCreate += "  GROUP BY \r\n";
            dbdef.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            dbdef.CommandCreate += "  ORDER BY  \r\n";
            dbdef.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            dbdef.CommandCreate += "     \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            // Databases that were never backed up are added with LastBackup NULL.
            dbdef.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            dbdef.CommandCreate += "  \r\n";
            // In LIKE, '_' matches any one character, so this removes any name ending in Upd that
            // has at least one character before it.
            dbdef.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            dbdef.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(dbdef);


            // Lists the backup files directly inside @Path.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_GetBackupFiles";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            dbdef.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            // xp_dirtree with depth 1 and the file flag fills Name, Depth and IsFile for the
            // entries of that one folder.
            dbdef.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            // The underscores are LIKE wildcards, so this keeps .bak files whose names contain
            // 'at' with at least one character on each side.
            dbdef.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            dbdef.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
            lstProcs.Add(dbdef);


            // xp_delete_file with type 0 deletes the backup file at @Path.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_DeleteBackupFile";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
            lstProcs.Add(dbdef);


            // Lists drives with their free space in MB and a type label.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_ListDrives";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            dbdef.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            dbdef.CommandCreate += "  \r\n";
            // The first call filled fixed drives, and all its rows get the first label.
            dbdef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            dbdef.CommandCreate += "  \r\n";
            dbdef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            dbdef.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Rows added by the second call are the only ones still unlabelled, so they get the
            // second label.
            dbdef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            dbdef.CommandCreate += "  \r\n";
            // Grouping by drive with Min collapses a drive listed by both calls. 'Festplatte'
            // sorts before 'Wechseldatenträger', so that label wins.
            dbdef.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(dbdef);

            // Returns the backup path, time and number of generations from Parameter.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_GetSettings";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(dbdef);

            // Returns StammURL from Parameter.
            dbdef = new DBDefinition();
            dbdef.Name = "spSettings_GetURL";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(dbdef);


            // Adds one login entry per call, stamped with the server time.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_SetLastLogin";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(dbdef);

            // Returns the latest login time by insertion order, or no row.
            dbdef = new DBDefinition();
            dbdef.Name = "spBackup_GetLastLogin";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(dbdef);

            // Records one download check.
            dbdef = new DBDefinition();
            dbdef.Name = "spSetLastDownloadInfo";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, LastModifiedDate, CheckedTime, ResultText)\r\n";
            dbdef.CommandCreate += "  VALUES(@Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
            lstProcs.Add(dbdef);

            dbdef = new DBDefinition();
            dbdef.Name = "spGetLastDownloadInfo";
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "  -- nach 10 Tagen Download erneut versuchen\r\n";
            // Entries marked 'Downloaded' and older than ten days are purged before reading. After
            // that, the newest remaining entry for @Typ, or none, is returned, so a download can
            // be attempted again.
            dbdef.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -10, getdate())) AND ResultText = 'Downloaded'\r\n";
            dbdef.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            dbdef.CommandCreate += "END\r\n";
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            dbdef.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
            lstProcs.Add(dbdef);
        }
    }
}
