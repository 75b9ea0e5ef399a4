/*
 * Collects the SQL Server stored procedures of this schema version as text: InitProcs builds one
 * DBDefinition per procedure, holding its name, the complete CREATE PROCEDURE statement and an IF
 * EXISTS-guarded DROP, and appends it to lstProcs. The procedures compute stock per StaerkeStueck
 * (spGetLagerstand), gate inventory and year closing, create and remove year-opening Belege,
 * reorganise and purge data, rebook items and suppliers with audit rows, run the scan queue and
 * client heartbeats, hand confirmation records to a single upload worker, manage yearly document
 * databases and serve small lookups. Several of them call one another: the checks, the closing and
 * the reorganisation capture spGetLagerstand through INSERT ... EXEC, spCheckCanDoJahresabschluss
 * leaves its verdict in AbschlussCheck for spDoJahresAbschluss, and the consistency procedures
 * refresh ChangesetInformation, which spGetJournalCS reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion017: DBVersionBase, IDBVersionInit 
    {
        /// <summary>
        /// Fills lstProcs in source order, one block per procedure; the method only builds strings
        /// and sends nothing to the database. Each CommandCreate holds exactly one CREATE PROCEDURE
        /// statement, and SQL Server requires that statement to be the first in its batch, so each
        /// string has to be run as a batch of its own. Each CommandDrop first looks the name up in
        /// sys.procedures, so running it when the procedure does not exist does nothing. Procedures
        /// that call other procedures can be created before their callees, because SQL Server
        /// resolves procedure names when the call runs, not when the caller is created.
        /// </summary>
        public void InitProcs()
        {
            // One variable is reused for all blocks, but each block assigns a new DBDefinition
            // before filling it, so every entry added to lstProcs is a separate object and later
            // blocks do not overwrite earlier ones.
            DBDefinition tempProc = null;
			
			#region UpdateGesamtBezeichnung
			// UpdateGesamtBezeichnung stores a display name on one StaerkeStueck row. Example:
			// Bezeichnung 'Tabl', StaerkeAngabe ' 10 mg', HatStueckZahl 1, StueckZahl 20, Einheit
			// 'Stk' gives 'Tabl 10 mg - 20 Stk'; LTRIM removes the leading blank of the strength.
			// When StaerkeAngabe is NULL or exactly '0', the result is the Bezeichnung alone, and
			// the piece count is skipped too, because its test sits inside the strength branch.
			tempProc = new DBDefinition();
			tempProc.Name = "UpdateGesamtBezeichnung";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
			tempProc.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
			tempProc.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
			tempProc.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
			tempProc.CommandCreate += "    BEGIN \r\n";
			tempProc.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
			tempProc.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
			// Under the default CONCAT_NULL_YIELDS_NULL setting a NULL @Einheit turns the appended
			// piece into NULL, and with += the whole @GesamtBezeichnung becomes NULL, which the
			// UPDATE below then writes.
			tempProc.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
			tempProc.CommandCreate += "    END\r\n";
			// The parts can add up to more than the 250 characters of @GesamtBezeichnung (100 +
			// 100 + 10 + 50 plus separators); assignment to the variable cuts a longer value to
			// 250 characters. A @StaerkeStueckNr with no matching row updates nothing and raises
			// no error.
			tempProc.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetJournalCS
			// spGetJournalCS returns one text column Col1 for a year, made of four numbers joined
			// by '__': the year's PositionsCount, the number of Abschluss rows, the largest
			// Abschluss.LastChanged, and PosLastChanged plus BelegLastChanged, for example
			// '12__3__5000__9100'. A change in any part changes the string. The values come from
			// ChangesetInformation, which spUpdateChangesetInformation maintains; a year with no
			// row there yields no result row at all.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetJournalCS";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
			tempProc.CommandCreate += "  + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
			// Coalesce turns the Max over an empty Abschluss table into 0; without it the NULL
			// would make the whole concatenated Col1 NULL.
			tempProc.CommandCreate += "  + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
			tempProc.CommandCreate += "  + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetAbschlussCS
			// spGetAbschlussCS returns the same Abschluss component that spGetJournalCS embeds,
			// the largest LastChanged or 0 when the table is empty, as a single unnamed column.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetAbschlussCS";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
            #region spGetLagerstand
            // spGetLagerstand computes the stock (Anzahl) per StaerkeStueck as of @Stichtag.
            // @StaerkeStueckNr -1 means all items; @BelegNummerExclude -1 or -2 disables the Beleg
            // exclusion, 0 keeps every Beleg but is treated like -1 and -2 on the Stichtag itself,
            // and a positive number drops that Beleg and, on the Stichtag, every Beleg with a
            // higher number. @AddDetails picks between the bare five-column result and one joined
            // with master data. The work is done in two steps: first the latest opening year per
            // item, then the sum of the quantities that count from that year on.
            tempProc = new DBDefinition();
            tempProc.Name = "spGetLagerstand";
            tempProc.CommandCreate = "";
            tempProc.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @Jahr int\r\n";
			tempProc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
			tempProc.CommandCreate += "    \r\n";
			// First step: one row per StaerkeStueck with its display name, BestandsJahr (the
			// latest year in which an opening Beleg, IstEBBeleg = 1, holds a position for the
			// item) and LastOrder (the latest Datum of a Beleg with BelegArt 0). Both use Max over
			// a CASE that yields NULL for non-matching rows, so an item without an opening Beleg
			// gets BestandsJahr NULL.
			tempProc.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
			tempProc.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
			tempProc.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
			tempProc.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
			tempProc.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
			tempProc.CommandCreate += "  FROM StaerkeStueck SS \r\n";
			tempProc.CommandCreate += "    LEFT JOIN Position \r\n";
			tempProc.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
			tempProc.CommandCreate += "    LEFT JOIN Beleg \r\n";
			tempProc.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
			// Jahr is Beleg.Jahr. Rows where the LEFT JOINs found no position have a NULL Jahr and
			// fail this test, so an item appears in #ttBestandInfo only if it has at least one
			// position in a Beleg of a year up to @Jahr.
			tempProc.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
			tempProc.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
			tempProc.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "  \r\n";
			// This five-column layout is also the shape of the @AddDetails = 0 result.
			// spCheckCanDoInventur, spCheckCanDoJahresabschluss, spDoJahresAbschluss and
			// spDoReorganisation capture that result with INSERT ... EXEC into tables declared
			// with the same columns, so the column list and order must be changed in all of them
			// together.
			tempProc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
			tempProc.CommandCreate += "  SELECT \r\n";
			tempProc.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
			tempProc.CommandCreate += "     GesamtBezeichnung,\r\n";
			tempProc.CommandCreate += "     BestandsJahr, \r\n";
			tempProc.CommandCreate += "     LastOrder,\r\n";
			tempProc.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
			tempProc.CommandCreate += "    FROM Position \r\n";
			tempProc.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
			// The RIGHT JOIN starts from #ttBestandInfo, but the WHERE below tests Beleg columns,
			// so an item none of whose positions passes the filters produces no row at all rather
			// than a row with Anzahl 0.
			tempProc.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "    WHERE \r\n";
			tempProc.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
			tempProc.CommandCreate += "    AND Jahr <= @Jahr\r\n";
			// With -1 or -2 this filter is switched off. With 0 it keeps every Beleg whose BelegNr
			// is not 0. With a positive number that one Beleg is left out of the sum.
			tempProc.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
			tempProc.CommandCreate += "     AND\r\n";
			tempProc.CommandCreate += "     (\r\n";
			tempProc.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
			// An opening Beleg counts only for the year stored in BestandsJahr; opening Belege of
			// earlier years are ignored, because the latest opening Beleg already carries their
			// balance forward. Opening Belege are not cut by the Stichtag date.
			tempProc.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
			tempProc.CommandCreate += "      OR\r\n";
			tempProc.CommandCreate += "      -- wenn kein EBBeleg\r\n";
			tempProc.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
			tempProc.CommandCreate += "      AND \r\n";
			tempProc.CommandCreate += "      (\t\r\n";
			tempProc.CommandCreate += "        (\r\n";
			tempProc.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
			// Without an opening year every ordinary Beleg up to @Jahr counts, subject to the date
			// rule below. Example: postings of +100 in 2014 and -10 on 2015-03-01, Stichtag
			// 2015-06-30, no opening Beleg: Anzahl is 90.
			tempProc.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
			tempProc.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
			// AND binds tighter than OR, so this reads: Datum before the Stichtag, or Datum equal
			// to it and (no Beleg number given, or BelegNr below it). Example with
			// @BelegNummerExclude 500 and a Stichtag of 2015-06-30 00:00: a Beleg dated exactly
			// then counts with number 480 but not with 520. The equality is on the full datetime,
			// so a Beleg at 2015-06-30 10:00 is neither before nor equal and is left out.
			tempProc.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
			tempProc.CommandCreate += "        )\r\n";
			tempProc.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
			tempProc.CommandCreate += "        (\r\n";
			// With an opening year only ordinary Belege from that year up to @Jahr count. Example:
			// opening Beleg 2015 with Menge 40, earlier postings of +100 in 2014, -10 on
			// 2015-03-01 and -5 on 2015-07-01, Stichtag 2015-06-30: Anzahl is 40 - 10 = 30; the
			// 2014 posting is already inside the 40 and the July posting lies after the Stichtag.
			tempProc.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
			tempProc.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
			tempProc.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
			tempProc.CommandCreate += "        )\r\n";
			tempProc.CommandCreate += "      )\r\n";
			tempProc.CommandCreate += "     )\r\n";
			tempProc.CommandCreate += "     )\r\n";
			tempProc.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
			tempProc.CommandCreate += "       GesamtBezeichnung,\r\n";
			tempProc.CommandCreate += "       BestandsJahr, \r\n";
			tempProc.CommandCreate += "       LastOrder\r\n";
			tempProc.CommandCreate += "       \r\n";
			// @AddDetails = 0 returns #ttLagerstand unchanged, which is the form the INSERT ...
			// EXEC callers rely on. Any other value adds Suchtmittel and StaerkeStueck columns
			// through LEFT JOINs; since L.* already holds GesamtBezeichnung, that column name
			// appears twice in the detailed result.
			tempProc.CommandCreate += "  IF @AddDetails = 0\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT  L.*,\r\n";
			tempProc.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
			tempProc.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
			tempProc.CommandCreate += "          Suchtmittel.Typ,\r\n";
			tempProc.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
			tempProc.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
			tempProc.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
			tempProc.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
			tempProc.CommandCreate += "  FROM #ttLagerstand L\r\n";
			tempProc.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
			tempProc.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
			tempProc.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
			tempProc.CommandCreate += "  END\r\n";
			// Only #ttLagerstand is dropped explicitly; #ttBestandInfo is a local temporary table
			// and SQL Server drops it when the procedure ends.
			tempProc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
            #region spCheckCanDoInventur
            // spCheckCanDoInventur decides whether an inventory for @Stichtag may start and
            // returns one row: CanDo plus four flags giving the reasons. Every check runs
            // regardless of earlier failures, each failing check clears CanDo and sets its own
            // flag, so several flags can be 1 at once.
            tempProc = new DBDefinition();
            tempProc.Name = "spCheckCanDoInventur";
            tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @Jahr int\r\n";
			tempProc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
			tempProc.CommandCreate += "  SET @bCanDo = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
			tempProc.CommandCreate += "  SET @bDBLeer = 0\r\n";
			tempProc.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
			tempProc.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
			tempProc.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
			tempProc.CommandCreate += "  IF(\r\n";
			// Unsigned means Sig_Signator IS NULL. An ordinary Beleg is counted only if it has at
			// least one position, so empty Belege do not block; Abschluss rows are checked when
			// Status is 1. This check covers all years, not only the Stichtag's year.
			tempProc.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
			tempProc.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
			tempProc.CommandCreate += "  ) \r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
			// Example: Stichtag 2015-11-30 gives @Jahr 2015; if any Beleg of 2015 or earlier
			// exists and an opening Beleg of 2016 or later exists, the year counts as closed and
			// the inventory is refused.
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
			tempProc.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
			// A database with no Beleg, Abschluss or Position row is reported as empty, and this
			// also clears CanDo.
			tempProc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bDBLeer = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
			// Anzahl keeps three decimal places, as in the year-closing check, so fractions keep
			// their sign for the Anzahl < 0 test.
			tempProc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
			// Arguments: all items (-1), no Beleg exclusion (-2), plain five-column result (0), so
			// the rows fit #ttLagerstand.
			tempProc.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
			tempProc.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
			// Only items whose Suchtmittel has Flunitrazepam = 0 are considered here; a negative
			// Anzahl on any other item does not block.
			tempProc.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
			// One row with five bit columns: CanDo, DBLeer, JahrAbgeschlossen, NegativerBestand,
			// UnsignierteBelege.
			tempProc.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            tempProc.CommandCreate += "END\r\n";
					
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCheckCanDoJahresabschluss
			// spCheckCanDoJahresabschluss decides whether the year of @Stichtag may be closed and
			// returns CanDo with eight flags. Besides returning the row it replaces the content of
			// AbschlussCheck with the single CanDo value, which spDoJahresAbschluss reads, so this
			// check has to run before the closing for its result to take effect. Checks 3 and 4
			// set only their flag and leave CanDo untouched; every other failed check clears
			// CanDo.
			tempProc = new DBDefinition();
			tempProc.Name = "spCheckCanDoJahresabschluss";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @Jahr int\r\n";
			tempProc.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
			tempProc.CommandCreate += "  SET @bCanDo = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
			tempProc.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
			// With a NULL @Stichtag, YEAR(@Stichtag) and @Jahr are NULL as well, so the year
			// comparisons below are unknown; the date rule then falls to its ELSE branch and sets
			// Check_2 too.
			tempProc.CommandCreate += "  IF(@Stichtag IS NULL)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
			// Here an Abschluss with Typ 2 and Status 1 in the same year counts as an existing
			// closing for that year.
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
			// Example: for Stichtag 2016-12-31 the check fails if a Beleg of 2015 or earlier
			// exists but no opening Beleg of 2016 or earlier exists at all, meaning the previous
			// year was never closed.
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
			tempProc.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
			// Anzahl keeps three decimal places, so -0.4 stays negative and is reported.
			tempProc.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
			// Same call as in spCheckCanDoInventur; the negative-stock test below also leaves out
			// items flagged Flunitrazepam.
			tempProc.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
			tempProc.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
			tempProc.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
			// Unlike the inventory check, this one looks only at Belege and Abschluss rows up to
			// @Jahr; unsigned records of later years do not block the closing.
			tempProc.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
			tempProc.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
			tempProc.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
			tempProc.CommandCreate += "    )\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCanDo = 0\r\n";
			tempProc.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @aktTime datetime\r\n";
			tempProc.CommandCreate += "  SET @aktTime = getdate()\r\n";
			tempProc.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
			tempProc.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
			tempProc.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
			tempProc.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
			// Example with today 2016-03-10: Stichtag 2015-12-31 lies in an earlier year and sets
			// Check_4; Stichtag 2016-12-31 is in the current year and today is not 31 December, so
			// Check_2 is set and CanDo cleared. On 2016-12-31 itself a 2016 Stichtag sets Check_3
			// instead. A Stichtag in a later year than today also ends in the ELSE branch.
			tempProc.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "  SET @bCanDo = 0  \r\n";
			tempProc.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			// AbschlussCheck is emptied and refilled with one row, so it holds only the result of
			// the most recent check call.
			tempProc.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
			tempProc.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
			tempProc.CommandCreate += "    \r\n";
			// The column names are fixed by these aliases; callers reading the row by name depend
			// on them.
			tempProc.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
			tempProc.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
			tempProc.CommandCreate += "	 @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
			tempProc.CommandCreate += "	 @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
			tempProc.CommandCreate += "	 @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
			tempProc.CommandCreate += "	 @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
			tempProc.CommandCreate += "	 @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
			tempProc.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
			tempProc.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDoJahresAbschluss
			// spDoJahresAbschluss closes year @Jahr by inserting one opening Beleg dated 1 January
			// of the following year and, when @InsertSums is 1, one position per item carrying the
			// stock over. The Erfasser and Signator values and @AltbestandKey are written to the
			// Beleg and to every new position; spDeleteNewData and spDeleteOldData later split
			// data by whether AltbestandKey is NULL. Errors are raised, and the insert is skipped,
			// when AbschlussCheck says no, when the year already has its opening Beleg, or when
			// the previous year is still open.
			tempProc = new DBDefinition();
			tempProc.Name = "spDoJahresAbschluss";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
			tempProc.CommandCreate += "  SET @bCheckPossible = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The gate relies on AbschlussCheck as left by spCheckCanDoJahresabschluss. An empty
			// AbschlussCheck does not block, because EXISTS finds no row with CanDo = 0.
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
			// RAISERROR with severity 16 does not end the procedure, so it is @bCheckPossible, not
			// the error, that keeps the inserts from running; the remaining checks still execute
			// and can add further messages.
			tempProc.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
			tempProc.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
			tempProc.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
			tempProc.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
			tempProc.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
			tempProc.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
			tempProc.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
			tempProc.CommandCreate += " -- BEGIN\r\n";
			tempProc.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
			tempProc.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
			tempProc.CommandCreate += " -- END\r\n";
			tempProc.CommandCreate += "  \r\n";
			// From here @Jahr is the year of the new opening Beleg, for example 2016 when closing
			// 2015; the checks and the Beleg insert use this value.
			tempProc.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
			tempProc.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			// Example when closing 2015: if a Beleg of 2014 or earlier exists but no opening Beleg
			// of 2015, the year 2014 is still open and the closing is refused. The IF sits in the
			// ELSE, so @bCheckPossible is not reset to 1 after the AbschlussCheck gate cleared it.
			tempProc.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
			tempProc.CommandCreate += "    BEGIN\r\n";
			tempProc.CommandCreate += "      SET @bCheckPossible = 0\r\n";
			tempProc.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
			tempProc.CommandCreate += "    END\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DECLARE @BelegNummer int\r\n";
			tempProc.CommandCreate += "    SET @BelegNummer = 0\r\n";
			tempProc.CommandCreate += "    DECLARE @Datum datetime\r\n";
			// Both dates are built from strings; how '01.01.' and '05.01.' are read as day and
			// month depends on the session's DATEFORMAT and language settings.
			tempProc.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
			tempProc.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
			tempProc.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
			tempProc.CommandCreate += "    DECLARE @BelegArt int\r\n";
			tempProc.CommandCreate += "    SET @BelegArt = 102\r\n";
			// The opening Beleg gets BelegNummer 0, BelegArt 102 and IstEBBeleg 1, and
			// SCOPE_IDENTITY() picks up its generated BelegNr from this insert, unaffected by
			// inserts in other scopes.
			tempProc.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
			tempProc.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
			tempProc.CommandCreate += "    DECLARE @BelegNr int\r\n";
			tempProc.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
			tempProc.CommandCreate += "    \r\n";
			// Back to the closed year: the stock sums below must stop at that year, while the new
			// positions go into the Beleg of the next year.
			tempProc.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
			tempProc.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    IF(@InsertSums = 1)\r\n";
			tempProc.CommandCreate += "    BEGIN   \r\n";
			tempProc.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
			// This snapshot is taken after the opening Beleg exists but before it has positions;
			// spGetLagerstand derives BestandsJahr from positions only, so the empty Beleg does
			// not yet change any result.
			tempProc.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
			
			// Each item found in AZ gets one position with PositionsNummer 1000, JournalNummer 0,
			// not cancelled, and the text 'Eröffnungsbestand', even when its sum is 0, because
			// Coalesce turns a missing sum into 0.
			tempProc.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
			tempProc.CommandCreate += "      SELECT \r\n";
			tempProc.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
			tempProc.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
			// The sum uses the rules of spGetLagerstand without the date limit, so every posting
			// of the closed year counts. Example: opening Menge 40 in 2015, postings -10 and -5
			// during 2015: the new 2016 position gets 25. An item with no opening year sums all
			// its ordinary postings up to the closed year.
			tempProc.CommandCreate += "         Coalesce(\r\n";
			tempProc.CommandCreate += "         (\r\n";
			tempProc.CommandCreate += "           SELECT Sum(Menge) \r\n";
			tempProc.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
			tempProc.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
			tempProc.CommandCreate += "           AND\r\n";
			tempProc.CommandCreate += "           (\r\n";
			tempProc.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
			tempProc.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
			tempProc.CommandCreate += "          OR\r\n";
			tempProc.CommandCreate += "          -- wenn kein EBBeleg\r\n";
			tempProc.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
			tempProc.CommandCreate += "            AND \r\n";
			tempProc.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
			tempProc.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
			tempProc.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
			tempProc.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
			tempProc.CommandCreate += "            )\r\n";
			tempProc.CommandCreate += "          )\r\n";
			tempProc.CommandCreate += "           )\r\n";
			tempProc.CommandCreate += "        ), 0),\r\n";
			tempProc.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
			tempProc.CommandCreate += "      FROM \r\n";
			tempProc.CommandCreate += "      (\r\n";
			// AZ repeats the first step of spGetLagerstand for all items up to the closed year;
			// items whose positions all lie in later years are not in AZ and get no opening
			// position.
			tempProc.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
			tempProc.CommandCreate += "        FROM StaerkeStueck SS \r\n";
			tempProc.CommandCreate += "          LEFT JOIN Position \r\n";
			tempProc.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
			tempProc.CommandCreate += "          LEFT JOIN Beleg \r\n";
			tempProc.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
			tempProc.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
			tempProc.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
			tempProc.CommandCreate += "      ) AZ\r\n";
			
			
			tempProc.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
			// After the positions exist, BestandsJahr for those items becomes the new year, so
			// Anzahl is now the opening Menge plus postings of the new year before the date. With
			// correct carry-over this equals the earlier snapshot, which still added up all prior
			// years.
			tempProc.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
			
			// The comparison joins on StaerkeStueckNr, so an item present in only one of the two
			// snapshots is not compared. A mismatch raises the error, but the inserted Beleg and
			// positions stay in place.
			tempProc.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
			tempProc.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
			tempProc.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
			tempProc.CommandCreate += "      BEGIN\r\n";
			tempProc.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
			tempProc.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
			tempProc.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
			tempProc.CommandCreate += "      END\r\n";
			
			
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			// This SELECT is the ELSE of the @InsertSums test, so the new BelegNr is returned as a
			// result set only when @InsertSums is 0; with 1 the procedure returns no result set.
			tempProc.CommandCreate += "    SELECT @BelegNr\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDeleteJahresAbschluss
			// spDeleteJahresAbschluss undoes the closing of year @Jahr by deleting the opening
			// Beleg of the following year together with its positions. It refuses, with an error,
			// if that opening Beleg does not exist or if an opening Beleg of a later year exists,
			// so closings have to be undone from the newest year backwards. Abschluss rows are not
			// touched.
			tempProc = new DBDefinition();
			tempProc.Name = "spDeleteJahresAbschluss";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			// All ReorgFlag values left at 1 are cleared first, so that the flags set below mark
			// only the rows of this deletion.
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
			tempProc.CommandCreate += "  SET @bCheckPossible = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			// @Jahr now names the year of the opening Beleg; passing 2015 looks for the opening
			// Beleg of 2016.
			tempProc.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
			tempProc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
			tempProc.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			// Example: undoing 2015 while an opening Beleg of 2017 exists is refused, because 2016
			// is still closed. Both checks run, so both errors can be raised in one call;
			// @bCheckPossible stops the deletion either way.
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bCheckPossible = 0\r\n";
			tempProc.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DECLARE @BelegNr int\r\n";
			tempProc.CommandCreate += "    \r\n";
			// If several opening Belege of that year existed, the assignment would keep the
			// BelegNr of just one of them and only that one would be deleted.
			tempProc.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
			tempProc.CommandCreate += "    \r\n";
			// Rows are flagged with ReorgFlag = 1 before they are deleted; positions go first
			// because they point to the Beleg through BelegNr.
			tempProc.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
			tempProc.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spReOrderQueue
			// spReOrderQueue renumbers SortOrderId in queues 0 to 6 as 10, 20, 30 and so on, which
			// closes gaps and large offsets. Only unclaimed scans (ClientAliveSystemId NULL) are
			// renumbered; claimed ones keep their value.
			tempProc = new DBDefinition();
			tempProc.Name = "spReOrderQueue";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @iQueue INT\r\n";
			tempProc.CommandCreate += "  SET @iQueue = 0\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
			tempProc.CommandCreate += "    FROM\r\n";
			tempProc.CommandCreate += "    (\r\n";
			tempProc.CommandCreate += "      SELECT TemporaryScanId, \r\n";
			tempProc.CommandCreate += "             SortOrderID, \r\n";
			// Order: ordinary values first by SortOrderId, then 0, then values of -50000 or less,
			// ties broken by TemporaryScanId. Example: SortOrderIds 5, 0, -60000, 30 become 10,
			// 30, 40, 20. Scans moved back by +200000 in spClientAliveSystem_CleanupThreads stay
			// at the end but are pulled back into the 10-step sequence.
			tempProc.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
			tempProc.CommandCreate += "      FROM TemporaryScan \r\n";
			tempProc.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
			tempProc.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
			tempProc.CommandCreate += "    )x\r\n";
			tempProc.CommandCreate += "    WHERE\r\n";
			tempProc.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spFillDatendienstId
			// spFillDatendienstId gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung
			// row without a DatendienstGuid a new GUID from newid(). Rows that already have one
			// keep it, so running the procedure again changes nothing.
			tempProc = new DBDefinition();
			tempProc.Name = "spFillDatendienstId";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  UPDATE Suchtmittel\r\n";
			tempProc.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
			tempProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
			tempProc.CommandCreate += "  UPDATE StaerkeStueck\r\n";
			tempProc.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
			tempProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
			tempProc.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
			tempProc.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
			tempProc.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spFillDatendienstIdLieferant
			// spFillDatendienstIdLieferant does the same for Lieferant: a new GUID only where
			// DatendienstGuid is NULL, so repeated calls leave existing values unchanged.
			tempProc = new DBDefinition();
			tempProc.Name = "spFillDatendienstIdLieferant";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  UPDATE Lieferant\r\n";
			tempProc.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
			tempProc.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spMarkAllStammdatenAsExported
			// spMarkAllStammdatenAsExported sets DD_Exportiert = 1 on Lieferant and Suchtmittel
			// rows that have DD_Eigenpflege = 0 and a DatendienstGuid; rows without a GUID are
			// skipped, so the GUID procedures above have to run first for such rows to be marked.
			tempProc = new DBDefinition();
			tempProc.Name = "spMarkAllStammdatenAsExported";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
			tempProc.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spPositionsUmbuchung
			// spPositionsUmbuchung moves every position from @oldStaerkeStueckNr to
			// @newStaerkeStueckNr and writes audit rows under @TransId. Ordinary positions are
			// simply relabelled. In opening Belege the two items must not end up as two positions,
			// so where the new item already has one, it takes the sum and the old one is deleted;
			// where it has none, the old position is relabelled. @oldSMNr and @newSMNr are only
			// written to the audit tables.
			tempProc = new DBDefinition();
			tempProc.Name = "spPositionsUmbuchung";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --TransaktionsId ermitteln\r\n";
			tempProc.CommandCreate += "  --DECLARE @TransId int\r\n";
			tempProc.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
			tempProc.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
			tempProc.CommandCreate += "  -- vorher Protokollieren\r\n";
			// The audit rows are written before the UPDATE below, because afterwards these
			// positions no longer carry the old StaerkeStueckNr and could not be found.
			tempProc.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
			tempProc.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
			tempProc.CommandCreate += "    FROM Position\r\n";
			tempProc.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "  --dann Umbuchen\r\n";
			// Ordinary Belege are handled in one step; opening Belege are excluded here and
			// treated separately below.
			tempProc.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
			tempProc.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
			tempProc.CommandCreate += "  -- vorher Protokollieren\r\n";
			// The opening-Beleg positions of the old item are logged with IstEBBeleg 1 before any
			// of them is summed, moved or deleted.
			tempProc.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
			tempProc.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
			tempProc.CommandCreate += "    FROM Position\r\n";
			tempProc.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
			tempProc.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
			tempProc.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
			// One row per opening Beleg that holds either item, with the combined quantity and the
			// old and new position numbers and quantities; a missing side is NULL through the LEFT
			// JOINs. Example: opening Beleg of 2015 with old 10 and new 5 gives SumMenge 15, with
			// old only 10 gives SumMenge 10 and NewPosNr NULL.
			tempProc.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
			tempProc.CommandCreate += "  FROM\r\n";
			tempProc.CommandCreate += "  (\r\n";
			tempProc.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
			tempProc.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
			tempProc.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
			tempProc.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
			tempProc.CommandCreate += "  )BestandSum\r\n";
			tempProc.CommandCreate += "  LEFT JOIN\r\n";
			tempProc.CommandCreate += "  (\r\n";
			tempProc.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
			tempProc.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
			tempProc.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
			tempProc.CommandCreate += "  )ZeilenOld\r\n";
			tempProc.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
			tempProc.CommandCreate += "  LEFT JOIN   \r\n";
			tempProc.CommandCreate += "  (  \r\n";
			tempProc.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
			tempProc.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
			tempProc.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
			tempProc.CommandCreate += "  )ZeilenNew\r\n";
			tempProc.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
			tempProc.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
			tempProc.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
			// Opening Belege where the new item already has a position: that position is flagged
			// first, following the SQL comment's rule that the flag must be set before Menge may
			// change.
			tempProc.CommandCreate += "  UPDATE Position \r\n";
			tempProc.CommandCreate += "  SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
			tempProc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The new item's position takes the combined quantity; in the example it goes from 5
			// to 15. A Beleg that held only the new item gets its own quantity back.
			tempProc.CommandCreate += "  UPDATE Position \r\n";
			tempProc.CommandCreate += "  SET Menge = SumMenge \r\n";
			tempProc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
			tempProc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
			tempProc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
			// This clears ReorgFlag on every position in the table, not only on the rows just
			// flagged, so the flags set next mark exactly the rows of the following step.
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE Position \r\n";
			tempProc.CommandCreate += "  SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
			tempProc.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
			tempProc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
			tempProc.CommandCreate += "  \r\n";
			// Opening Belege without a partner: the old position is relabelled to the new item and
			// its flag cleared in the same statement, keeping its quantity, 10 in the example.
			tempProc.CommandCreate += "  UPDATE Position \r\n";
			tempProc.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
			tempProc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
			tempProc.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
			tempProc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
			// The reset again covers the whole table, which matters because the DELETE below
			// removes every position with ReorgFlag = 1.
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The old positions whose quantity has been merged into the new partner are marked; in
			// the example, the old position with 10 in the 2015 opening Beleg.
			tempProc.CommandCreate += "  UPDATE Position \r\n";
			tempProc.CommandCreate += "  SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
			tempProc.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
			tempProc.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
			tempProc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
			tempProc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The @TransId passed in is returned, so the caller gets back the key under which
			// PosUmbuchungen and PosUmbuchungenEB hold the audit rows.
			tempProc.CommandCreate += "  SELECT @TransId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spPositionsUmbuchungLieferant
			// spPositionsUmbuchungLieferant moves all Belege from supplier @oldLiefNr to
			// @newLiefNr. It first logs each affected BelegNr in PosUmbuchungenLieferant under
			// @TransId, then changes LieferantNr, and returns @TransId.
			tempProc = new DBDefinition();
			tempProc.Name = "spPositionsUmbuchungLieferant";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --DECLARE @TransId int\r\n";
			tempProc.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
			tempProc.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
			tempProc.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
			tempProc.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The update is bracketed by spTempDisableConsistencyCheck and
			// spTempReEnableConsistencyCheck; the re-enable call runs both consistency checks and
			// rolls back the open transaction when one fails.
			tempProc.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SELECT @TransId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";
			lstProcs.Add(tempProc);
			#endregion

            #region spInsTemporaryScan
            // spInsTemporaryScan inserts one scan with its images and barcode fields into
            // TemporaryScan and returns the new TemporaryScanId. SET NOCOUNT ON suppresses
            // row-count messages so they do not appear between the result sets.
            tempProc = new DBDefinition();
            tempProc.Name = "spInsTemporaryScan";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SET NOCOUNT ON\r\n";
			tempProc.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
			tempProc.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
			tempProc.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
			tempProc.CommandCreate += "  \r\n";
			// With a client id, the call to spClientAliveSystem_Alive refreshes that client's
			// heartbeat and also returns its ClientAliveSystem row, so the caller then receives
			// that row as a result set before the one holding the new id. SCOPE_IDENTITY() still
			// reports the insert above, since the nested procedure runs in another scope.
			tempProc.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
			lstProcs.Add(tempProc);
            #endregion

            #region spDeleteTemporaryDocumentQueue
            // spDeleteTemporaryDocumentQueue deletes the scans of one queue that no client has
            // claimed; scans currently held by a client stay.
            tempProc = new DBDefinition();
            tempProc.Name = "spDeleteTemporaryDocumentQueue";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SET NOCOUNT ON\r\n";
			tempProc.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
			lstProcs.Add(tempProc);
            #endregion

            #region spClearDokumentsWithClientAliveSystemId
            // spClearDokumentsWithClientAliveSystemId deletes every scan held by the given client,
            // whatever queue it is in.
            tempProc = new DBDefinition();
            tempProc.Name = "spClearDokumentsWithClientAliveSystemId";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SET NOCOUNT ON\r\n";
			tempProc.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
			lstProcs.Add(tempProc);
            #endregion

            #region spActivateDokumentsWithClientAliveSystemId
            // spActivateDokumentsWithClientAliveSystemId releases the given client's scans by
            // clearing ClientAliveSystemId, which makes them visible to queue operations that work
            // only on unclaimed scans, such as spReOrderQueue and spDeleteTemporaryDocumentQueue.
            tempProc = new DBDefinition();
            tempProc.Name = "spActivateDokumentsWithClientAliveSystemId";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SET NOCOUNT ON\r\n";
			tempProc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
			lstProcs.Add(tempProc);
            #endregion
			
			#region spCheckConsistencyBeleg
			// spCheckConsistencyBeleg checks Beleg for an unlisted BelegArt, a missing
			// Sig_Erfasser or a missing Sig_Erfasser_Datum and returns one unnamed bit, 1 when all
			// pass. RAISERROR with severity 16 does not stop execution, so all three checks run
			// and each failure adds its own message before the final SELECT.
			tempProc = new DBDefinition();
			tempProc.Name = "spCheckConsistencyBeleg";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
			tempProc.CommandCreate += "  SET @AllOk = 1\r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  SELECT @AllOk\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCheckConsistencyPosition
			// spCheckConsistencyPosition checks that journal numbers are unique across Position
			// and Abschluss, and that every position has Erfasser and Erfassungsdatum, returning
			// one bit like spCheckConsistencyBeleg.
			tempProc = new DBDefinition();
			tempProc.Name = "spCheckConsistencyPosition";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @AllOk BIT\r\n";
			tempProc.CommandCreate += "  SET @AllOk = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
			tempProc.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
			// JournalNummer 0 is excluded, and the <> test also drops NULLs. UNION ALL counts
			// every value, UNION counts distinct values, so a duplicate anywhere makes them
			// differ. Example: Position holds 5 and 6, Abschluss holds 6: the first count is 3,
			// the second 2, and the error is raised.
			tempProc.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
			tempProc.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
			tempProc.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
			tempProc.CommandCreate += "    SET @AllOk = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  SELECT @AllOk\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spTempDisableConsistencyCheck
			// spTempDisableConsistencyCheck inserts one marker row into TemporaryCheckDisable;
			// spTempReEnableConsistencyCheck and spUpdateChangesetInformation delete all rows of
			// that table.
			tempProc = new DBDefinition();
			tempProc.Name = "spTempDisableConsistencyCheck";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spTempReEnableConsistencyCheck
			// spTempReEnableConsistencyCheck removes the marker, runs spCheckConsistencyPosition
			// and then spCheckConsistencyBeleg, rolls back the open transaction when one of them
			// returns 0, and refreshes ChangesetInformation when both pass.
			tempProc = new DBDefinition();
			tempProc.Name = "spTempReEnableConsistencyCheck";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
			tempProc.CommandCreate += "  SET @bAllOk = 1\r\n";
			// All marker rows are removed, not just one, so several disable calls are cleared by a
			// single re-enable.
			tempProc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The check procedures end with SELECT @AllOk, and that row is inserted into this
			// table. Their RAISERROR calls reach the caller directly.
			tempProc.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
			tempProc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The subquery is an error if it returns more than one row, so the table is emptied
			// before the second INSERT.
			tempProc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bAllOk = 0\r\n";
			// ROLLBACK inside a procedure undoes the whole open transaction, including work the
			// caller did before this call; execution then continues with the next check.
			tempProc.CommandCreate += "    ROLLBACK\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
			tempProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
			tempProc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SET @bAllOk = 0\r\n";
			tempProc.CommandCreate += "    ROLLBACK\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			// Both checks have to pass; spUpdateChangesetInformation then clears the marker once
			// more, runs both checks again and rebuilds ChangesetInformation.
			tempProc.CommandCreate += "  IF(@bAllOk = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdateChangesetInformation
			// spUpdateChangesetInformation rebuilds ChangesetInformation, one row per Beleg year
			// with the latest Position and Beleg LastChanged values and a position count, which
			// spGetJournalCS turns into its change string.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdateChangesetInformation";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			// The marker table is emptied here too, so calling this procedure on its own also ends
			// a disabled-check phase.
			tempProc.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
			// The checks' result rows are captured, so none reaches the caller; their errors still do.
			tempProc.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
			tempProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
			tempProc.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
			tempProc.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
			tempProc.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
			tempProc.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
			// Years that have Belege but no row yet get one with zeros; years without any Beleg
			// are deleted next, so the table follows the set of Beleg years.
			tempProc.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
			tempProc.CommandCreate += "  UPDATE ChangesetInformation\r\n";
			tempProc.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
			tempProc.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
			tempProc.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
			tempProc.CommandCreate += "  FROM\r\n";
			tempProc.CommandCreate += "  (\r\n";
			tempProc.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
			tempProc.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
			tempProc.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
			// The figures come from Position joined with Beleg, so a year whose Belege have no
			// position is not matched by the UPDATE and keeps the values already stored, 0 for a
			// newly added row. PosCount counts joined rows with a non-NULL Beleg.LastChanged, and
			// COUNT never returns NULL, so the Coalesce has no effect.
			tempProc.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
			tempProc.CommandCreate += "    FROM Position \r\n";
			tempProc.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
			tempProc.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
			tempProc.CommandCreate += "  ) x\r\n";
			tempProc.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDoReorganisation
			// spDoReorganisation deletes all booking data up to year @Jahr: Abschluss rows, Belege
			// with their positions, documents and their assignments, confirmation data and log
			// entries. It runs only if the opening Beleg of @Jahr + 1 exists, because that Beleg
			// carries the stock forward. The stock as of the date built from '05.01.' and @Jahr +
			// 1 is captured before and after, and a difference raises an error; otherwise a
			// success entry is logged.
			tempProc = new DBDefinition();
			tempProc.Name = "spDoReorganisation";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --Zu löschende Informationen\r\n";
			tempProc.CommandCreate += "  --Abschluss -> OK\r\n";
			tempProc.CommandCreate += "  --Beleg -> OK\r\n";
			tempProc.CommandCreate += "  --BelegConf -> OK\r\n";
			tempProc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
			tempProc.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
			tempProc.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
			tempProc.CommandCreate += "  --Dokument -> OK\r\n";
			tempProc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
			tempProc.CommandCreate += "  --Position -> OK\r\n";
			tempProc.CommandCreate += "  --Protokoll -> OK\r\n";
			// Example: @Jahr 2012 needs an opening Beleg of 2013. Only this one year is checked;
			// whether earlier years were closed is not tested.
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
			// The same date string as in spDoJahresAbschluss, built for the year after @Jahr, so
			// both snapshots measure the stock carried by that year's opening Beleg.
			tempProc.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
			tempProc.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
			// Stale flags are cleared first, because the DELETE statements below remove every row
			// that has ReorgFlag = 1.
			tempProc.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
			// Everything of @Jahr and earlier is marked, the 2013 opening Beleg of the example
			// excluded; positions are marked through their Beleg's year, as Position has no year
			// of its own here.
			tempProc.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
			tempProc.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
			// Confirmation records stay but lose their link to a Beleg about to be deleted; their
			// own deletion follows by BuchungsDatum further below.
			tempProc.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
			// Documents are removed through DokumentZuordnung: a document goes when its assignment
			// points to a marked Beleg. Documents go before the assignments because the match
			// needs the assignment rows.
			tempProc.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
			tempProc.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
			tempProc.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
			tempProc.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "                                                                )\r\n";
			tempProc.CommandCreate += "                   )\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Dokumenteinträge löschen\r\n";
			tempProc.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "                   \r\n";
			tempProc.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
			tempProc.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
			tempProc.CommandCreate += "                                AND ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "                           )\r\n";
			tempProc.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
			// Links stored on the marked rows are cleared before deletion, so no deleted Beleg or
			// position still points to another row at the moment it is removed.
			tempProc.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
			tempProc.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
			tempProc.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    INSERT INTO @tmpTable\r\n";
			// A kept Beleg whose Korrigiert points to a Beleg being deleted would be left pointing
			// to a missing row; these Belege are collected first. Example from the SQL comment:
			// reorganising 2012 with the original booked in 2012 and its correction in 2013.
			tempProc.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
			tempProc.CommandCreate += "    \r\n";
			// The flag is set to 1 only around the update and put back to 0 right after; if it
			// stayed at 1 the DELETE FROM Beleg below would remove these kept Belege.
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    DELETE FROM @tmpTable\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
			tempProc.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
			tempProc.CommandCreate += "    INSERT INTO @tmpTable\r\n";
			// The reverse case: a kept original whose correction is being deleted loses its
			// KorrigiertVon link. ReorgFlag is toggled around the update in the same way.
			tempProc.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    DELETE FROM @tmpTable\r\n";
			tempProc.CommandCreate += "    \r\n";
			// Positions are deleted before Belege and Belege before Abschluss rows, so no
			// remaining position points to a deleted Beleg.
			tempProc.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
			// The year of BuchungsDatum and Zeitpunkt is compared with @Jahr, so every row up to
			// the end of that year is removed.
			tempProc.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
			tempProc.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
			tempProc.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    --Protokolldaten löschen\r\n";
			tempProc.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
			tempProc.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
			tempProc.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
			// Same before-and-after comparison as in spDoJahresAbschluss, joined on
			// StaerkeStueckNr. A mismatch raises an error, but the rows already deleted stay
			// deleted unless the caller's transaction is rolled back.
			tempProc.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
			tempProc.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
			tempProc.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
			tempProc.CommandCreate += "     BEGIN\r\n";
			tempProc.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
			tempProc.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
			tempProc.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
			tempProc.CommandCreate += "     END\r\n";
			tempProc.CommandCreate += "     ELSE\r\n";
			tempProc.CommandCreate += "     BEGIN\r\n";
			// On success an entry with Typ 10001 and user 'SQL' is written; its text ends with the
			// year, for example 'Reorganisation abgeschlossen.2012'.
			tempProc.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
			tempProc.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
			tempProc.CommandCreate += "      END\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			// Without the opening Beleg the procedure logs, raises an error and issues ROLLBACK;
			// when these run inside an open transaction, the ROLLBACK also removes the log entry
			// just written.
			tempProc.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
			tempProc.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
			tempProc.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
			tempProc.CommandCreate += "    ROLLBACK\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spInsertPZNStrichcode
			// spInsertPZNStrichcode adds one PZN/EAN pair to PZNBarcode without checking for an
			// existing pair; spClearPZNStrichcode empties the table, and spGetEANPZN reads all
			// pairs back.
			tempProc = new DBDefinition();
			tempProc.Name = "spInsertPZNStrichcode";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClearPZNStrichcode
			// spClearPZNStrichcode deletes every row of PZNBarcode; it takes no parameter and has
			// no filter.
			tempProc = new DBDefinition();
			tempProc.Name = "spClearPZNStrichcode";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetUmbuchungTransaction
			// spGetUmbuchungTransaction creates a row in UmbuchungTransaction with the current
			// time and @Beschreibung and returns its identity cast to INT, the type of the
			// @TransId parameter taken by spPositionsUmbuchung, spPositionsUmbuchungLieferant and
			// spInsUmbuchungOrigData.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetUmbuchungTransaction";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
			tempProc.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spInsUmbuchungOrigData
			// spInsUmbuchungOrigData stores one record of original data under @TransId, with a
			// data type, the old id, a version number and the text in XMLInformation; the
			// procedure does not parse or check the content.
			tempProc = new DBDefinition();
			tempProc.Name = "spInsUmbuchungOrigData";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
			tempProc.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDeleteNewData
			// spDeleteNewData removes all data that carries no AltbestandKey and keeps rows that
			// have one. Documents and assignments go first, selected through Belege that have a
			// position without AltbestandKey or no position at all; then positions, Belege and
			// Abschluss rows without the key, all confirmation data, and log entries whose Typ
			// differs from @ALTDATEN.
			tempProc = new DBDefinition();
			tempProc.Name = "spDeleteNewData";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --Zu löschende Informationen\r\n";
			tempProc.CommandCreate += "  --Abschluss -> OK\r\n";
			tempProc.CommandCreate += "  --Beleg -> OK\r\n";
			tempProc.CommandCreate += "  --BelegConf -> OK\r\n";
			tempProc.CommandCreate += "  --BelegConfPosition -> OK\r\n";
			tempProc.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
			tempProc.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
			tempProc.CommandCreate += "  --Dokument -> OK\r\n";
			tempProc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
			tempProc.CommandCreate += "  --Position -> OK\r\n";
			tempProc.CommandCreate += "  --Protokoll -> OK\r\n";
			tempProc.CommandCreate += "  --StaerkeStueck -> OK\r\n";
			tempProc.CommandCreate += "  --Suchtmittel -> OK\r\n";
			tempProc.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
			// Stale flags are cleared first, because every DELETE below removes rows with
			// ReorgFlag = 1.
			tempProc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
			// A Beleg counts as new when one of its positions lacks AltbestandKey; a Beleg without
			// any position also qualifies, and spDeleteOldData applies the same no-position rule,
			// so documents of empty Belege are removed by either procedure.
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
			tempProc.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
			tempProc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                            WHERE \r\n";
			tempProc.CommandCreate += "                                 (\r\n";
			tempProc.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
			tempProc.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
			tempProc.CommandCreate += "                                  ) \r\n";
			tempProc.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
			tempProc.CommandCreate += "                                 )\r\n";
			tempProc.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
			tempProc.CommandCreate += "                          )\r\n";
			tempProc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
			tempProc.CommandCreate += "              )\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                WHERE \r\n";
			tempProc.CommandCreate += "                   (\r\n";
			tempProc.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
			tempProc.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
			tempProc.CommandCreate += "                    ) \r\n";
			tempProc.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
			tempProc.CommandCreate += "                   )\r\n";
			tempProc.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
			tempProc.CommandCreate += "              )\r\n";
			tempProc.CommandCreate += "              \r\n";
			tempProc.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
			tempProc.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
			tempProc.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
			tempProc.CommandCreate += "                      )\r\n";
			tempProc.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
			tempProc.CommandCreate += "              )\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
			tempProc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
			tempProc.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "              \r\n";
			// Positions and Belege are chosen by their own AltbestandKey here, not through each
			// other; a position without the key is deleted even if its Beleg carries one.
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
			// Confirmation records lose their link to Belege being deleted; the confirmation
			// tables are emptied completely a few steps later in any case.
			tempProc.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
			tempProc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
			tempProc.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
			// Kept Belege whose KorrigiertVon points to a Beleg being deleted lose that link, so
			// the DELETE below leaves no reference to a missing row.
			tempProc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
			// Detail rows are deleted before BelegConf, as both detail tables point to BelegConf
			// through BelegConfNr.
			tempProc.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
			tempProc.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
			tempProc.CommandCreate += "  DELETE FROM BelegConf\r\n";
			tempProc.CommandCreate += "                 \r\n";
			tempProc.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
			tempProc.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
			tempProc.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
			tempProc.CommandCreate += "  --\tWHERE EXISTS(\r\n";
			tempProc.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
			tempProc.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
			tempProc.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
			tempProc.CommandCreate += "  --\t\t\t\t)\r\n";
			tempProc.CommandCreate += "          \r\n";
			tempProc.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
			tempProc.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
			tempProc.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
			tempProc.CommandCreate += "    \r\n";
			// Log entries with Typ @ALTDATEN survive; every other entry is deleted.
			tempProc.CommandCreate += "  DELETE FROM Protokoll WHERE Typ <> @ALTDATEN\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDeleteOldData
			// spDeleteOldData is the counterpart of spDeleteNewData: it removes the data that
			// carries an AltbestandKey, plus Belege without positions, together with their
			// documents. It then deletes self-maintained master data (DD_Eigenpflege = 1) that is
			// no longer used, unused suppliers and old-data customers, and the log entries of Typ
			// @ALTDATEN.
			tempProc = new DBDefinition();
			tempProc.Name = "spDeleteOldData";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --Zu löschende Informationen\r\n";
			tempProc.CommandCreate += "  --Abschluss -> OK\r\n";
			tempProc.CommandCreate += "  --Beleg -> OK\r\n";
			tempProc.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
			tempProc.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
			tempProc.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
			tempProc.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
			tempProc.CommandCreate += "  --Dokument -> OK\r\n";
			tempProc.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
			tempProc.CommandCreate += "  --Lieferant -> OK\r\n";
			tempProc.CommandCreate += "  --Position -> OK\r\n";
			tempProc.CommandCreate += "  --Protokoll -> OK\r\n";
			tempProc.CommandCreate += "  --StaerkeStueck -> OK\r\n";
			tempProc.CommandCreate += "  --Suchtmittel -> OK\r\n";
			tempProc.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
			// The flag reset comes first for the same reason as in spDeleteNewData: the DELETE
			// statements act on every row flagged 1.
			tempProc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
			tempProc.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
			tempProc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                            WHERE \r\n";
			tempProc.CommandCreate += "                              (\r\n";
			tempProc.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
			tempProc.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
			tempProc.CommandCreate += "                                      )\r\n";
			tempProc.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
			tempProc.CommandCreate += "                                )\r\n";
			tempProc.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
			tempProc.CommandCreate += "                          )\r\n";
			tempProc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
			tempProc.CommandCreate += "            )\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
			tempProc.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
			tempProc.CommandCreate += "                    WHERE (\r\n";
			tempProc.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
			tempProc.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
			tempProc.CommandCreate += "                            ) \r\n";
			tempProc.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
			tempProc.CommandCreate += "                        )\r\n";
			tempProc.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
			tempProc.CommandCreate += "              )\r\n";
			tempProc.CommandCreate += "              \r\n";
			tempProc.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
			tempProc.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
			tempProc.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
			tempProc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
			tempProc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
			tempProc.CommandCreate += "                          )\r\n";
			tempProc.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
			tempProc.CommandCreate += "            )\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
			tempProc.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
			tempProc.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
			tempProc.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
			tempProc.CommandCreate += "                              \r\n";
			tempProc.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "                              \r\n";
			// Rows are flagged by their own AltbestandKey, so a Beleg with the key is deleted even
			// when it still has positions without it; those positions remain.
			tempProc.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
			tempProc.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
			// Links on the flagged rows are cleared before deletion, as in spDoReorganisation;
			// unlike spDeleteNewData, this procedure also clears Beleg.AnbruchZu in this block.
			tempProc.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			// Master data is deleted bottom-up: StaerkeStueck rows without positions first, then
			// conversions and Suchtmittel that have no StaerkeStueck left. Reversing the order
			// would keep Suchtmittel whose StaerkeStueck rows are only removed afterwards.
			tempProc.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
			tempProc.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
			tempProc.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
			tempProc.CommandCreate += "    WHERE EXISTS(\r\n";
			tempProc.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
			tempProc.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
			tempProc.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
			tempProc.CommandCreate += "          )\r\n";
			tempProc.CommandCreate += "          \r\n";
			tempProc.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
			tempProc.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
			tempProc.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
			// Self-maintained suppliers and old-data customers are deleted only if no remaining
			// Beleg references them.
			tempProc.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
			tempProc.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
			tempProc.CommandCreate += "    \r\n";
			// Log entries of Typ @ALTDATEN are removed here, the ones spDeleteNewData keeps.
			tempProc.CommandCreate += "  DELETE FROM Protokoll WHERE Typ = @ALTDATEN\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCreateDokDB
			// spCreateDokDB creates the document database of one year: a database, its
			// DokumentDaten and DokumentDBInfo tables, an info row inside it, and a matching row
			// in DokumentDBInfo of the main database, both sharing one GUID. Nothing happens if
			// the year is already registered or a database of that name exists.
			tempProc = new DBDefinition();
			tempProc.Name = "spCreateDokDB";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
			// The name is the current database name plus 'Dok_' and the year; for a database
			// called Main and year 2015 it is MainDok_2015.
			tempProc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
			tempProc.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    BEGIN TRY\r\n";
			tempProc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
			tempProc.CommandCreate += "      SET @DBId = newid()\r\n";
			tempProc.CommandCreate += "    \r\n";
			// CREATE DATABASE is not allowed inside a user transaction, so this procedure has to
			// be called outside one. The names are built into dynamic SQL, since CREATE DATABASE
			// and three-part table names do not accept variables.
			tempProc.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
			tempProc.CommandCreate += "      \r\n"; 
			tempProc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
			tempProc.CommandCreate += "      '( ' + \r\n";
			tempProc.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
			tempProc.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
			tempProc.CommandCreate += "      ') ')\r\n";
			tempProc.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
			tempProc.CommandCreate += "      '('  + \r\n";
			tempProc.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
			tempProc.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
			tempProc.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
			tempProc.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
			tempProc.CommandCreate += "      ') ')\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
			tempProc.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
			tempProc.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "      exec(@InsertInto)\r\n";
			tempProc.CommandCreate += "      \r\n";
			// The main database is registered last, so the NOT EXISTS test above still passes on a
			// retry if an earlier step failed.
			tempProc.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
			tempProc.CommandCreate += "    END TRY\r\n";
			// On any error the new database is dropped, ignoring a failed drop, and one error
			// naming the database is raised; the original error text is not passed on.
			tempProc.CommandCreate += "    BEGIN CATCH\r\n";
			tempProc.CommandCreate += "      BEGIN TRY\r\n";
			tempProc.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
			tempProc.CommandCreate += "      END TRY\r\n";
			tempProc.CommandCreate += "      BEGIN CATCH\r\n";
			tempProc.CommandCreate += "      END CATCH\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
			tempProc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
			tempProc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
			tempProc.CommandCreate += "    END CATCH\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdateDokDB
			// spUpdateDokDB applies one upgrade step to the registered document database of @Jahr,
			// chosen by @SollVersion (101 or 102), and records the new version in
			// DokumentDBInfo.DBVersion. A year without a DokumentDBInfo row is skipped silently;
			// any other @SollVersion does nothing.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdateDokDB";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
			tempProc.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    BEGIN TRY\r\n";
			tempProc.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
			tempProc.CommandCreate += "      SET @DBId = newid()\r\n";
			tempProc.CommandCreate += "      \r\n";
			//101
			tempProc.CommandCreate += "      IF(@SollVersion = 101)\r\n";
			tempProc.CommandCreate += "      BEGIN\r\n";
			tempProc.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
			tempProc.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
			tempProc.CommandCreate += "        '('  + \r\n";
			tempProc.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
			tempProc.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
			tempProc.CommandCreate += "        ') ')\r\n";
			tempProc.CommandCreate += "        \r\n";
			tempProc.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
			tempProc.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
			tempProc.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
			tempProc.CommandCreate += "        \r\n";
			tempProc.CommandCreate += "        exec(@InsertInto)\r\n";
			tempProc.CommandCreate += "        \r\n";
			tempProc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
			tempProc.CommandCreate += "      END\r\n";
			//102
			tempProc.CommandCreate += "      IF(@SollVersion = 102)\r\n";
			tempProc.CommandCreate += "      BEGIN\r\n";
			// Each string starts with 'use' and the database name, because the context switch
			// holds only for the dynamic batch it is part of; the calling procedure stays in the
			// main database.
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
			tempProc.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
			tempProc.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
			tempProc.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
			tempProc.CommandCreate += "             \r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
			tempProc.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
			tempProc.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
			tempProc.CommandCreate += "        \r\n";
			tempProc.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
			tempProc.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
			tempProc.CommandCreate += "      END\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "    END TRY\r\n";
			// Any failing step jumps here and raises one error naming the database; steps already
			// run are not undone, and the version in DokumentDBInfo is written only by a fully
			// completed step.
			tempProc.CommandCreate += "    BEGIN CATCH\r\n";
			tempProc.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
			tempProc.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
			tempProc.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
			tempProc.CommandCreate += "    END CATCH\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
			tempProc.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUploadSystemTryGetId
			// spUploadSystemTryGetId lets one upload worker at a time hold the single UploadSystem
			// row. It removes dead or, with @KillOther, all registered workers, returns their
			// claimed BelegConf records to a retry state, and registers the caller only if the
			// table is then empty, returning the new row. When another live worker remains, no
			// result set is returned.
			tempProc = new DBDefinition();
			tempProc.Name = "spUploadSystemTryGetId";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			// Reading the table with TABLOCKX and HOLDLOCK takes an exclusive table lock held to
			// the end of the transaction; it serializes the following statements against the other
			// UploadSystem procedures only when the call runs inside a transaction.
			tempProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  -- alte Threads entfernen\r\n";
			// With @KillOther every worker is removed and its records get status 6
			// (UPLOAD_CANCELED); otherwise only workers whose ThreadLastAlive is more than five
			// minutes old or more than five minutes ahead are removed, and their records get
			// status 2.
			tempProc.CommandCreate += "  IF(@KillOther = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
			tempProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
			tempProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
			tempProc.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
			tempProc.CommandCreate += "         \r\n";
			tempProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
			tempProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
			tempProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "      \r\n";
			// This repeats the status 2 update for every row still flagged; after the @KillOther
			// branch those records have already been detached, so it finds none of them.
			tempProc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
			tempProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
			tempProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			// Example: a worker that reported alive two minutes ago survives the cleanup, the
			// table is not empty, and the caller gets no row. Registration records the start time,
			// the first alive time, @ThreadId and @Node.
			tempProc.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
			tempProc.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUploadSystemDie
			// spUploadSystemDie removes the caller's registration by @ThreadId under the same
			// table lock and sets the BelegConf records it held back to status 2 with no owner, so
			// they can be taken again. @Node is not used.
			tempProc = new DBDefinition();
			tempProc.Name = "spUploadSystemDie";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  -- alte Threads entfernen\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
			tempProc.CommandCreate += "            ,UploadSystemId = NULL\r\n";
			tempProc.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUploadSystemAlive
			// spUploadSystemAlive refreshes ThreadLastAlive for @ThreadId and returns the row. If
			// another worker's cleanup already removed the registration, the UPDATE changes
			// nothing and the SELECT returns an empty result, so an empty result means the caller
			// no longer holds the upload slot.
			tempProc = new DBDefinition();
			tempProc.Name = "spUploadSystemAlive";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUploadSystemTakeBeleg
			// spUploadSystemTakeBeleg claims one BelegConf record for the registered worker
			// @ThreadId: it sets status 5 (UPLOADING) with the worker's UploadSystemId and returns
			// BelegConfNr. An unregistered thread, or no record that qualifies, gives no result
			// set.
			tempProc = new DBDefinition();
			tempProc.Name = "spUploadSystemTakeBeleg";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --LOCKING\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  --LOCKING ENDE\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
			tempProc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    IF(@Specific = 0)\r\n";
			tempProc.CommandCreate += "    BEGIN\r\n";
			// Normal mode takes the lowest BelegConfNr above @MinId in status 1, 2 or 6 that has
			// not been tried in the last 60 minutes and has fewer than 15 tries. Example: @MinId
			// 0, record 3 with 15 tries, record 7 tried 20 minutes ago, record 9 never tried:
			// record 9 is taken.
			tempProc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
			tempProc.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
			tempProc.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
			tempProc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
			tempProc.CommandCreate += "    END\r\n";
			tempProc.CommandCreate += "    ELSE\r\n";
			tempProc.CommandCreate += "    BEGIN\r\n";
			// With @Specific = 1, @MinId names the exact record; the status must still be 1, 2 or
			// 6, but the 60-minute wait and the 15-try limit are not applied.
			tempProc.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
			tempProc.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
			tempProc.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
			tempProc.CommandCreate += "    END\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)\r\n";
			tempProc.CommandCreate += "    BEGIN\r\n";
			tempProc.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
			tempProc.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
			tempProc.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
			tempProc.CommandCreate += "    END\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUploadSystemPutBeleg
			// spUploadSystemPutBeleg returns a claimed record with the outcome @Status. It
			// releases the owner, sets FirstTry on the first try only, sets LastTry to now and
			// adds one to UploadTries (NULL counts as 0); these fields drive the retry rules of
			// spUploadSystemTakeBeleg and spBelegConfGetUeberfaellige.
			tempProc = new DBDefinition();
			tempProc.Name = "spUploadSystemPutBeleg";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  --LOCKING\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  --LOCKING ENDE\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
			tempProc.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
			tempProc.CommandCreate += "                 UploadSystemId = NULL, \r\n";
			tempProc.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
			tempProc.CommandCreate += "                 LastTry = getdate(),\r\n";
			tempProc.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
			tempProc.CommandCreate += "                 \r\n";
			// The UploadSystemId test makes the update apply only while the record is still held
			// by this worker; after a cleanup reset it, a late report changes nothing.
			tempProc.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBelegConfGetChanged
			// spBelegConfGetChanged returns BelegConfNr and LastChanged as bigint for records
			// whose LastChanged exceeds @currentLastChanged; passing the largest value of one
			// result as the next argument returns only later changes.
			tempProc = new DBDefinition();
			tempProc.Name = "spBelegConfGetChanged";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
			tempProc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBelegConfGetStatusUpdates
			// spBelegConfGetStatusUpdates applies the same LastChanged filter and also returns
			// ConfStatus for each changed record.
			tempProc = new DBDefinition();
			tempProc.Name = "spBelegConfGetStatusUpdates";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
			tempProc.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBelegConfGetUeberfaellige
			// spBelegConfGetUeberfaellige returns the records not in status 3, 4 or 7 whose first
			// try was yesterday and whose last try was today, compared by calendar date through
			// DAY, MONTH and YEAR.
			tempProc = new DBDefinition();
			tempProc.Name = "spBelegConfGetUeberfaellige";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
			tempProc.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
			tempProc.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
			tempProc.CommandCreate += "  SET @tempDate = getdate()\r\n";
			tempProc.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
			tempProc.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
			tempProc.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
			tempProc.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
			tempProc.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
			tempProc.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
			tempProc.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
			tempProc.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
			// Yesterday comes from dateadd, so month and year boundaries work. Example on
			// 2016-03-01: a record first tried on 2016-02-29 at any time and last tried on
			// 2016-03-01 is returned; one first tried on 2016-02-28 is not.
			tempProc.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
			tempProc.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_GetId
			// spClientAliveSystem_GetId registers a client by @ClientName and @Node. An existing
			// registration only has its ClientLastAlive refreshed and no result set is returned; a
			// new one is inserted with @Scan and its row is returned. @KillOther is not used.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_GetId";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			// DeleteFlag is reset to 0 on every row before the DELETE below, so that DELETE
			// removes no rows in this procedure.
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
			tempProc.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
			tempProc.CommandCreate += "    \r\n";
			tempProc.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_Alive
			// spClientAliveSystem_Alive refreshes the client's heartbeat, runs the regular cleanup
			// and returns the client's row. If the cleanup removed this client, the result is
			// empty, and its scans have already been put back into the queue.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_Alive";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_Die
			// spClientAliveSystem_Die deletes the client's row first, so that the following
			// cleanup finds its scans held by an id that is no longer live and returns them to the
			// queue.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_Die";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_MarkTemporaryScanWithThread
			// spClientAliveSystem_MarkTemporaryScanWithThread lets a client claim one scan: it
			// refreshes the heartbeat and, when the client is registered and the scan is
			// unclaimed, stores the client id on the scan and returns Success 1; otherwise it
			// returns 0.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
			tempProc.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			// The UPDATE repeats the IS NULL test, so a scan that is claimed in the meantime is
			// not taken over from its holder.
			tempProc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
			tempProc.CommandCreate += "    SELECT 1 as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT 0 as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_GiveBackTemporaryScanWithThread
			// spClientAliveSystem_GiveBackTemporaryScanWithThread returns a scan held by this
			// client to the queue with the given @SortOrderId; a scan held by another client or
			// unclaimed is not touched and the result is 0.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
			tempProc.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "      \r\n";
			// On success the result is text: the number of updated rows followed by '_1', normally
			// '1_1'. The failure branch returns the number 0, so the Success column has a
			// different type depending on the branch.
			tempProc.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT 0 as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_DeleteTemporaryScanWithThread
			// spClientAliveSystem_DeleteTemporaryScanWithThread deletes a scan only while this
			// client holds it and reports 1; otherwise it reports 0 and deletes nothing.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable\r\n";
			tempProc.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "    SELECT 1 as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT 0 as Success\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_CleanupThreads
			// spClientAliveSystem_CleanupThreads removes expired clients and puts their scans
			// back. @KillAll = 1 removes every client with Scan = 0; otherwise clients with Scan =
			// 0 expire after one minute and clients with Scan = 1 after 15 minutes without a
			// heartbeat. Returned scans are released and their SortOrderId raised by 200000, then
			// the flagged clients are deleted.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_CleanupThreads";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF(@KillAll = 1)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
			tempProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    -- alte Threads entfernen\r\n";
			tempProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
			// A ClientLastAlive more than the same span in the future also expires, so a clock
			// jump does not keep a client alive. Example: with Scan = 0 and a last heartbeat 90
			// seconds ago the client is removed; with Scan = 1 it stays.
			tempProc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
			tempProc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
			tempProc.CommandCreate += "          AND Scan = 0\r\n";
			tempProc.CommandCreate += "         \r\n";
			tempProc.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
			tempProc.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
			tempProc.CommandCreate += "          AND Scan = 1\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  \r\n";
			// The +200000 puts returned scans behind the others in their queue; spReOrderQueue
			// later brings them back into its 10-step numbering. When no client has DeleteFlag =
			// 0, the subquery is empty and NOT IN is true for every scan, unclaimed ones included,
			// so all of them are moved back by 200000.
			tempProc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
			tempProc.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spClientAliveSystem_DeleteDBUpdLock
			// spClientAliveSystem_DeleteDBUpdLock removes clients whose Node matches @Node +
			// '%_UPD_%' and returns their scans to the queue the same way as the cleanup. In LIKE
			// the underscore matches any single character, so for @Node 'PC1' both 'PC1_UPD_7' and
			// 'PC1xUPDy' match.
			tempProc = new DBDefinition();
			tempProc.Name = "spClientAliveSystem_DeleteDBUpdLock";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
			tempProc.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
			tempProc.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
			tempProc.CommandCreate += "      \r\n";
			tempProc.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetBelegNummern
			// spGetBelegNummern returns number fields of Belege changed after @LastChanged and
			// dated within the last three months; older Belege are left out even when they
			// changed.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetBelegNummern";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
			tempProc.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
			tempProc.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
			tempProc.CommandCreate += "    FROM Beleg \r\n";
			tempProc.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetEANPZNCS
			// spGetEANPZNCS returns one value MX computed from the row count and the largest
			// LastChanged of PZNBarcode, with 0 in place of a missing maximum on an empty table.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetEANPZNCS";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetEANPZN
			// spGetEANPZN returns every EAN/PZN pair in PZNBarcode without filter or ordering.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetEANPZN";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetTemporaryScanBarcodeInfo
			// spGetTemporaryScanBarcodeInfo returns the barcode fields of the scans held by one
			// client, without the image columns.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetTemporaryScanBarcodeInfo";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
			tempProc.CommandCreate += "  FROM TemporaryScan \r\n";
			tempProc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spMoveTemporaryScansToOtherQueue
			// spMoveTemporaryScansToOtherQueue moves every scan held by the client to @QueueId;
			// the scans stay claimed and keep their SortOrderId.
			tempProc = new DBDefinition();
			tempProc.Name = "spMoveTemporaryScansToOtherQueue";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
			tempProc.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spMoveSingleTemporaryScanToOtherQueue
			// spMoveSingleTemporaryScanToOtherQueue moves one scan to @QueueId and gives it a
			// SortOrderId taken from a scan already in that queue; when the target queue has no
			// scans, the variable is never assigned and stays NULL.
			tempProc = new DBDefinition();
			tempProc.Name = "spMoveSingleTemporaryScanToOtherQueue";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
			tempProc.CommandCreate += "  SELECT @SortOrderId = Coalesce(SortOrderId, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
			tempProc.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCheckLBBarcodeFound
			// spCheckLBBarcodeFound returns a bit Result: 1 when one of the client's scans has NAR
			// or HERNAR set, else 0.
			tempProc = new DBDefinition();
			tempProc.Name = "spCheckLBBarcodeFound";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCheckKBBarcodeFound
			// spCheckKBBarcodeFound returns 1 when one of the client's scans has SVNr, RezeptNr or
			// SGVignetteNr set, else 0.
			tempProc = new DBDefinition();
			tempProc.Name = "spCheckKBBarcodeFound";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spDeleteAllSuchtmittelandLieferanten
			// spDeleteAllSuchtmittelandLieferanten empties the master data, but only when no
			// position exists at all and @Yes is 1. Conversions and StaerkeStueck rows go before
			// Suchtmittel because they point to it through SuchtmittelNr.
			tempProc = new DBDefinition();
			tempProc.Name = "spDeleteAllSuchtmittelandLieferanten";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			// RAISERROR with severity 16 reports the refusal; the ELSE keeps the deletes from
			// running. With @Yes other than 1 and no positions, nothing happens and no error is
			// raised.
			tempProc.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    IF (@Yes = 1)\r\n";
			tempProc.CommandCreate += "    BEGIN\r\n";
			tempProc.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
			tempProc.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
			tempProc.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
			tempProc.CommandCreate += "      DELETE FROM Lieferant\r\n";
			tempProc.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
			tempProc.CommandCreate += "    END\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCanDeleteAllSuchtmittelandLieferanten
			// spCanDeleteAllSuchtmittelandLieferanten answers in advance what
			// spDeleteAllSuchtmittelandLieferanten would do: Result 0 when any position exists,
			// else 1.
			tempProc = new DBDefinition();
			tempProc.Name = "spCanDeleteAllSuchtmittelandLieferanten";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCanDeleteSuchtmittel
			// spCanDeleteSuchtmittel returns 0 when a position uses any StaerkeStueck of the given
			// Suchtmittel, else 1.
			tempProc = new DBDefinition();
			tempProc.Name = "spCanDeleteSuchtmittel";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spCanDeleteLieferant
			// spCanDeleteLieferant returns 0 when any Beleg refers to the supplier, else 1.
			tempProc = new DBDefinition();
			tempProc.Name = "spCanDeleteLieferant";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "  ELSE\r\n";
			tempProc.CommandCreate += "  BEGIN\r\n";
			tempProc.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
			tempProc.CommandCreate += "  END\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdate_GetLastUpdate
			// spUpdate_GetLastUpdate returns the UpdateInfo row with the highest UpdateInfoId for
			// @Typ, or no row for an unknown type.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdate_GetLastUpdate";
			tempProc.CommandCreate = "";
			// A char parameter declared without a length is char(1), so only the first character
			// of the passed value is compared; 'AB' is read as 'A'. spUpdate_InsLastUpdate
			// declares @Typ the same way.
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdate_InsLastUpdate
			// spUpdate_InsLastUpdate appends one UpdateInfo row with file size, modification date,
			// type, file id and file version; earlier rows stay and are selected later by
			// spUpdateInfo_GetOldFilesToDelete.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdate_InsLastUpdate";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
			tempProc.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spGetLastEingespieltenDatendienst
			// spGetLastEingespieltenDatendienst returns the ten newest DatendienstInfo rows by
			// Datum among types 3 and 4, both types mixed in one list.
			tempProc = new DBDefinition();
			tempProc.Name = "spGetLastEingespieltenDatendienst";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
			tempProc.CommandCreate += "    WHERE Typ = 3 OR Typ = 4 -- TYP_XML_LIEF, TYP_XML_SM\r\n";
			tempProc.CommandCreate += "  ORDER BY Datum DESC\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdateInfo_GetOldFilesToDelete
			// spUpdateInfo_GetOldFilesToDelete returns every UpdateInfo row except the newest per
			// Typ. Example: Typ 'A' with ids 3, 5, 8 and Typ 'B' with id 4 yields ids 3 and 5.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdateInfo_GetOldFilesToDelete";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spUpdate_DeleteUpdateInfo
			// spUpdate_DeleteUpdateInfo deletes a single UpdateInfo row by id; an unknown id
			// deletes nothing.
			tempProc = new DBDefinition();
			tempProc.Name = "spUpdate_DeleteUpdateInfo";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBackup_GetBackupHistory
			// spBackup_GetBackupHistory lists user databases with the finish time of their latest
			// full backup from the msdb history, or NULL when none is recorded, ordered by name.
			tempProc = new DBDefinition();
			tempProc.Name = "spBackup_GetBackupHistory";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime)\r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup)\r\n";
			tempProc.CommandCreate += "  SELECT  \r\n";
			tempProc.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
			tempProc.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
			tempProc.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date \r\n";
			tempProc.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
			tempProc.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
			// Type 'D' in msdb.dbo.backupset marks full database backups; differential and log
			// backups are not counted.
			tempProc.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
			tempProc.CommandCreate += "  GROUP BY \r\n";
			tempProc.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
			tempProc.CommandCreate += "  ORDER BY  \r\n";
			tempProc.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
			tempProc.CommandCreate += "     \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
			// Databases with database_id above 4, which excludes master, tempdb, model and msdb,
			// are added with NULL when they have no recorded full backup.
			tempProc.CommandCreate += "  SELECT name, NULL FROM sys.databases WHERE database_id > 4 AND name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
			// The leading underscore is a LIKE wildcard for one character, so every name ending in
			// 'Upd' with at least one character before it is removed, including names that come
			// from the backup history.
			tempProc.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
			tempProc.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBackup_ListDrives
			// spBackup_ListDrives combines two xp_fixeddrives calls, the plain call and the one
			// with argument 2, into one row per drive with a type label and free megabytes.
			tempProc = new DBDefinition();
			tempProc.Name = "spBackup_ListDrives";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
			tempProc.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
			tempProc.CommandCreate += "  \r\n";
			// Typ is filled right after each call, so rows from the first call get 'Festplatte'
			// before the second call adds rows with Typ NULL.
			tempProc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
			tempProc.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
			tempProc.CommandCreate += "  \r\n";
			tempProc.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
			tempProc.CommandCreate += "  \r\n";
			// A drive returned by both calls appears once; Min picks 'Festplatte' because it sorts
			// before 'Wechseldatenträger', and the smaller free-space value.
			tempProc.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spBackup_GetSettings
			// spBackup_GetSettings returns path, time and number of generations of the backup
			// settings from Parameter, one row per Parameter row.
			tempProc = new DBDefinition();
			tempProc.Name = "spBackup_GetSettings";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
			lstProcs.Add(tempProc);
			#endregion
			
			#region spSettings_GetURL
			// spSettings_GetURL returns StammURL from Parameter, again one row per Parameter row.
			tempProc = new DBDefinition();
			tempProc.Name = "spSettings_GetURL";
			tempProc.CommandCreate = "";
			tempProc.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
			tempProc.CommandCreate += "AS\r\n";
			tempProc.CommandCreate += "BEGIN\r\n";
			tempProc.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
			tempProc.CommandCreate += "END\r\n";
			
			tempProc.CommandDrop = "";
			tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
			tempProc.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
			lstProcs.Add(tempProc);
			#endregion

            #region spBackup_SetLastLogin
            // spBackup_SetLastLogin appends a LoginInfo row for @UserId with the current server
            // time; earlier rows are kept.
            tempProc = new DBDefinition();
            tempProc.Name = "spBackup_SetLastLogin";
            tempProc.CommandCreate = "";
            tempProc.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            tempProc.CommandCreate += "AS\r\n";
            tempProc.CommandCreate += "BEGIN\r\n";
            tempProc.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            tempProc.CommandCreate += "END\r\n";

            tempProc.CommandDrop = "";
            tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            tempProc.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(tempProc);
            #endregion

            #region spBackup_GetLastLogin
            // spBackup_GetLastLogin returns the LastLoginTime of the newest LoginInfo row by id,
            // whichever user it belongs to, or no row when the table is empty.
            tempProc = new DBDefinition();
            tempProc.Name = "spBackup_GetLastLogin";
            tempProc.CommandCreate = "";
            tempProc.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            tempProc.CommandCreate += "AS\r\n";
            tempProc.CommandCreate += "BEGIN\r\n";
            tempProc.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            tempProc.CommandCreate += "END\r\n";

            tempProc.CommandDrop = "";
            tempProc.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            tempProc.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(tempProc);
            #endregion

        }
    }
}
