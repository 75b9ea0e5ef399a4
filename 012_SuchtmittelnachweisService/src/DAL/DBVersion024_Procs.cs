/*
 * Registers the T-SQL stored procedures of this database version. InitProcs builds one
 * DBDefinition per procedure with a Name, a CREATE script assembled fragment by fragment in
 * CommandCreate and an existence-guarded DROP script in CommandDrop, then appends it to lstProcs.
 * The inventory check, the year-end check, the year-end close and the reorganisation all capture
 * spGetLagerstand's stock figures through INSERT...EXEC. The year-end close reads its go-ahead
 * from the AbschlussCheck row that spCheckCanDoJahresabschluss writes, so the check has to run
 * first. Other groups cover rebookings wrapped in the consistency-check pair, scan queues with
 * client and upload heartbeats, per-year document databases, and bulk deletion, backup and update
 * bookkeeping.
 */
using System.Collections.Generic;
using BLL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion024 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersions Members

        /// <summary>
        /// Only fills lstProcs and executes nothing itself. Every block follows the same pattern: a
        /// new DBDefinition, its Name, the CREATE text, the guarded DROP text, then lstProcs.Add.
        /// Procedures in this list call each other by name inside their CREATE text, so renaming
        /// one means finding every CommandCreate that EXECs it and changing that text too.
        /// </summary>
        public void InitProcs()
        {
            // One variable is reused for every block. Each block assigns a fresh DBDefinition
            // before setting any field, so entries already added to lstProcs are not changed when
            // the next block starts.
            DBDefinition tmpDef;

            // UpdateGesamtBezeichnung builds the display text of one StaerkeStueck row from parts
            // passed in as parameters and stores it in that row's GesamtBezeichnung column.
            tmpDef = new DBDefinition();
            // Name repeats the procedure name that both scripts also spell out as literal text, so
            // a rename has to change all three places together.
            tmpDef.Name = "UpdateGesamtBezeichnung";
            // CommandCreate starts empty and grows by +=. Every fragment ends in \r\n, and the
            // T-SQL depends on it: several fragments end in a -- comment, and without the line
            // break that comment would swallow the code of the next fragment.
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            // The inputs can add up to 265 characters (100 + 1 + 100 + 3 + 10 + 1 + 50), more than
            // the 250 this variable holds. T-SQL cuts longer text assigned to a variable without
            // raising an error.
            tmpDef.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            tmpDef.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // Example: Bezeichnung 'Tablette', StaerkeAngabe ' 10 mg', HatStueckZahl 1, StueckZahl
            // 20 and Einheit 'Stk' give 'Tablette 10 mg - 20 Stk', and LTRIM removes the
            // strength's leading blank. With StaerkeAngabe NULL or '0' the result is just
            // 'Tablette'. The piece count never appears without a strength, because its IF sits
            // inside the strength block.
            tmpDef.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            tmpDef.CommandCreate += "    BEGIN \r\n";
            tmpDef.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            tmpDef.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            tmpDef.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            // Only the StaerkeStueck row with the given number is rewritten. An unknown number
            // updates nothing and raises no error.
            tmpDef.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            // The DROP script looks in sys.procedures first, so it can also run against a database
            // where the procedure was never created. Every block in this method ends with the same
            // guard.
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetJournalCS returns one text column, Col1, built from counts and highest
            // LastChanged values joined by '__'. The text changes whenever any of those values
            // changes, so it can be compared with an earlier result.
            tmpDef.Name = "spGetJournalCS";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Without a ChangesetInformation row for @Jahr, only the Abschluss part is returned:
            // the number of Abschluss rows and their highest LastChanged, or 0 for an empty table.
            // For example, this gives '2__5000'.
            tmpDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            tmpDef.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            // With a row for @Jahr, four parts are joined. Example: PositionsCount 120, two
            // Abschluss rows, highest Abschluss LastChanged 5000, PosLastChanged 9000 and
            // BelegLastChanged 8000 give '120__2__5000__17000'. spUpdateChangesetInformation,
            // further down, maintains these ChangesetInformation columns.
            tmpDef.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            tmpDef.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            tmpDef.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
            tmpDef.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";


            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetProtokollCS returns 'empty' for an empty Protokoll table. Otherwise it returns
            // the row count and the highest ProtokollNr joined by '__': 42 rows with highest
            // number 57 give '42__57'.
            tmpDef.Name = "spGetProtokollCS";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            // A SELECT that assigns a variable but finds no row leaves the variable unchanged.
            // @ProtokollNr therefore stays NULL from its declaration, and the IF below takes the
            // 'empty' branch.
            tmpDef.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            tmpDef.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            tmpDef.CommandCreate += "    SELECT 'empty' as Result\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetAbschlussCS returns only the highest Abschluss LastChanged, or 0 for an empty
            // table, as one unnamed column.
            tmpDef.Name = "spGetAbschlussCS";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetLagerstand computes each StaerkeStueck's stock (Anzahl) as of @Stichtag by
            // summing Position.Menge over qualifying vouchers. @StaerkeStueckNr -1 selects every
            // item, any other value only that item. @BelegNummerExclude -1 or -2 leaves no voucher
            // out; any other value removes the voucher with that number and limits same-day
            // bookings to lower numbers. @AddDetails 0 returns only the five working columns, 1
            // adds master data.
            tmpDef.Name = "spGetLagerstand";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            // @Jahr is the calendar year of @Stichtag. The year filters below compare Beleg.Jahr
            // with it, while the date cutoff uses the full @Stichtag value including its time.
            tmpDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // The first pass yields one row per item. BestandsJahr is the highest Beleg.Jahr among
            // the item's opening vouchers (IstEBBeleg = 1) up to @Jahr, or NULL if there are none.
            // LastOrder is the latest Datum among its BelegArt 0 vouchers.
            tmpDef.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            tmpDef.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            tmpDef.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            // Example: opening vouchers for the item in years N-2 and N-1, with @Stichtag in year
            // N, give BestandsJahr N-1. LastOrder looks at every voucher up to @Jahr, including
            // vouchers dated after @Stichtag in the same year.
            tmpDef.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            tmpDef.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            tmpDef.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            tmpDef.CommandCreate += "    LEFT JOIN Position \r\n";
            tmpDef.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "    LEFT JOIN Beleg \r\n";
            tmpDef.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The joins are LEFT JOINs, but this filter on Jahr rejects the NULL rows of items
            // that have no position. An item therefore only appears once it has at least one
            // booking in a year up to @Jahr.
            tmpDef.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            tmpDef.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            tmpDef.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The second pass keeps the same columns and adds Anzahl, decimal(10,3). This
            // five-column layout is relied on by every caller that captures the result with
            // INSERT...EXEC into a table shaped the same way.
            tmpDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            tmpDef.CommandCreate += "  SELECT \r\n";
            tmpDef.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            tmpDef.CommandCreate += "     GesamtBezeichnung,\r\n";
            tmpDef.CommandCreate += "     BestandsJahr, \r\n";
            tmpDef.CommandCreate += "     LastOrder,\r\n";
            tmpDef.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            tmpDef.CommandCreate += "    FROM Position \r\n";
            tmpDef.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN attaches positions to the first-pass rows. The WHERE clause then
            // tests Beleg columns, so rows without a matching voucher drop out. An item appears in
            // the result only if at least one of its positions passes every condition below.
            tmpDef.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "    WHERE \r\n";
            tmpDef.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            tmpDef.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // -1 and -2 switch the exclusion off. Any other value, including 0, removes the
            // voucher whose BelegNr equals it from the sum.
            tmpDef.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            tmpDef.CommandCreate += "     AND\r\n";
            tmpDef.CommandCreate += "     (\r\n";
            tmpDef.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // Opening vouchers count only for the single year BestandsJahr. Older opening vouchers
            // are skipped, because the newest one already carries the stock brought forward. The
            // opening voucher's own date is not tested against @Stichtag.
            tmpDef.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            tmpDef.CommandCreate += "      OR\r\n";
            tmpDef.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            tmpDef.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            tmpDef.CommandCreate += "      AND \r\n";
            tmpDef.CommandCreate += "      (\t\r\n";
            tmpDef.CommandCreate += "        (\r\n";
            tmpDef.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // Without any opening voucher, every ordinary booking from any year up to @Jahr
            // counts, subject to the date cutoff on the line below.
            tmpDef.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            tmpDef.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads: Datum before @Stichtag, or Datum equal to
            // @Stichtag and passing the number test. Example with 500: earlier bookings count
            // whatever their number; bookings dated exactly @Stichtag count for BelegNr 480 but
            // not for 510. With 0, -1 or -2 every booking dated exactly @Stichtag counts. The
            // comparison uses the full datetime, so a booking with a later time on that day counts
            // in neither branch.
            tmpDef.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            tmpDef.CommandCreate += "        )\r\n";
            tmpDef.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            tmpDef.CommandCreate += "        (\r\n";
            // With an opening year, ordinary bookings from BestandsJahr through @Jahr are added to
            // the opening quantity. Example: opening Menge 100 in year N-1, plus bookings of -20
            // in N-1 and -30 in N before @Stichtag, give Anzahl 50.
            tmpDef.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            tmpDef.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            tmpDef.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            tmpDef.CommandCreate += "        )\r\n";
            tmpDef.CommandCreate += "      )\r\n";
            tmpDef.CommandCreate += "     )\r\n";
            tmpDef.CommandCreate += "     )\r\n";
            // Grouping by all four first-pass columns still yields one row per item, because the
            // first pass produced exactly one row per StaerkeStueckNr.
            tmpDef.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            tmpDef.CommandCreate += "       GesamtBezeichnung,\r\n";
            tmpDef.CommandCreate += "       BestandsJahr, \r\n";
            tmpDef.CommandCreate += "       LastOrder\r\n";
            tmpDef.CommandCreate += "       \r\n";
            // With @AddDetails = 0, exactly #ttLagerstand's five columns are returned. Every
            // caller in this list passes 0 and inserts the rows into a five-column table. Those
            // callers use INSERT...EXEC, which SQL Server cannot nest, so this procedure must
            // never capture another procedure's output that way itself.
            tmpDef.CommandCreate += "  IF @AddDetails = 0\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            // The detail variant adds substance and item master data through LEFT JOINs, so a
            // stock row survives even without a StaerkeStueck or Suchtmittel match.
            // GesamtBezeichnung then appears twice, once from L.* and once from StaerkeStueck.
            tmpDef.CommandCreate += "  SELECT  L.*,\r\n";
            tmpDef.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            tmpDef.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            tmpDef.CommandCreate += "          Suchtmittel.Typ,\r\n";
            tmpDef.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            tmpDef.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            tmpDef.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            tmpDef.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            tmpDef.CommandCreate += "  FROM #ttLagerstand L\r\n";
            tmpDef.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            tmpDef.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            tmpDef.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            // Only #ttLagerstand is dropped explicitly. #ttBestandInfo, like any local temporary
            // table created inside a procedure, is removed when the procedure ends.
            tmpDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spCheckCanDoInventur returns one row of flags for an inventory at @Stichtag. Every
            // test runs even after an earlier one has failed, so the caller receives all reasons
            // at once, each with its own flag.
            tmpDef.Name = "spCheckCanDoInventur";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            tmpDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            // @bCanDo starts at 1, and each failing test below clears it. No test sets it back to
            // 1.
            tmpDef.CommandCreate += "  SET @bCanDo = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            tmpDef.CommandCreate += "  SET @bDBLeer = 0\r\n";
            tmpDef.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            tmpDef.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            tmpDef.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
            tmpDef.CommandCreate += "  IF(\r\n";
            // A voucher counts as unsigned when it is not an opening voucher, has no Sig_Signator
            // and has at least one position; empty vouchers are ignored. Abschluss rows with
            // Status 1 and no signer count as well. Unlike the year-end check, no year limit
            // applies here.
            tmpDef.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            tmpDef.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            tmpDef.CommandCreate += "  ) \r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // The year of @Stichtag counts as closed when vouchers exist up to that year and an
            // opening voucher exists in any later year. Example: @Stichtag in year N plus an
            // opening voucher for N+1 sets JahrAbgeschlossen.
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            tmpDef.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // The database counts as empty only when Beleg, Abschluss and Position all have no
            // rows.
            tmpDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bDBLeer = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            tmpDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Stock is computed for every item (-1), with no voucher excluded (-2) and no details
            // (0), and captured into the five-column temporary table. This table's layout must
            // stay in step with the result of spGetLagerstand.
            tmpDef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            tmpDef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            // The INNER JOINs keep only items that have master data. Items whose substance has
            // Flunitrazepam = 1 are left out of the test. A single remaining item below zero is
            // enough to block.
            tmpDef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            tmpDef.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spCheckCanDoJahresabschluss checks whether the year of @Stichtag may be closed and
            // returns CanDo with eight detail flags. It also stores CanDo in AbschlussCheck for
            // spDoJahresAbschluss to read. As in the inventory check, every test runs, so all
            // reasons are reported together.
            tmpDef.Name = "spCheckCanDoJahresabschluss";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @Jahr int\r\n";
            tmpDef.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            tmpDef.CommandCreate += "  SET @bCanDo = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The date test near the end sets Check_3 or Check_4 without clearing @bCanDo. They
            // only report which date case let the close pass. All other flags go together with a
            // cleared @bCanDo.
            tmpDef.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            tmpDef.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
            tmpDef.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // An empty database, with no Beleg, Abschluss or Position rows, blocks the close and
            // is reported through Check_1.
            tmpDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // An Abschluss with Typ 2 and Status 1 for the year of @Stichtag means that year
            // already has one. The internal flag is set and the close is blocked.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // The previous year counts as open when vouchers exist up to year N-1 but no opening
            // voucher exists in any year up to N. Example: bookings in N-1 and no opening voucher
            // at all block closing N; an opening voucher for N, made by closing N-1, lets this
            // test pass.
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            tmpDef.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "  SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            tmpDef.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // This is the same negative-stock test as in spCheckCanDoInventur: all items at
            // @Stichtag, with Flunitrazepam substances excluded.
            tmpDef.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            tmpDef.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            tmpDef.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
            // Unsigned vouchers and unsigned Abschluss rows block only when they belong to the
            // year being closed or an earlier one. Later years are not examined.
            tmpDef.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            tmpDef.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            tmpDef.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            tmpDef.CommandCreate += "    )\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCanDo = 0\r\n";
            tmpDef.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            // The date test uses the server clock, so the result depends on the database server's
            // date, not the client's.
            tmpDef.CommandCreate += "  SET @aktTime = getdate()\r\n";
            tmpDef.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            tmpDef.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            tmpDef.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            tmpDef.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
            // There are three cases. @Stichtag in a year before the current one sets Check_4.
            // @Stichtag in the current year, with today being 31 December, sets Check_3. Anything
            // else, including a @Stichtag in a later year, clears CanDo and sets Check_2. Example:
            // closing year N is refused on 30 December N, but passes this test on 31 December N or
            // any day of N+1.
            tmpDef.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "  SET @bCanDo = 0  \r\n";
            tmpDef.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // AbschlussCheck is emptied and then receives exactly one row with the final CanDo, so
            // spDoJahresAbschluss sees the outcome of the most recent check. The INSERT has no
            // column list, so it needs a table with a single insertable column.
            tmpDef.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            tmpDef.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            tmpDef.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            tmpDef.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            tmpDef.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            tmpDef.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            tmpDef.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            tmpDef.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            tmpDef.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            tmpDef.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spDoJahresAbschluss closes year @Jahr by creating the opening voucher for @Jahr + 1.
            // With @InsertSums = 1 it also adds one opening position per item carrying that item's
            // stock. RAISERROR with severity 16 does not stop a procedure, so the refusals below
            // only clear @bCheckPossible, and that flag gates the actual work. The errors still
            // reach the caller.
            tmpDef.Name = "spDoJahresAbschluss";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            // @bCheckPossible starts at 1, and each refusal below clears it.
            tmpDef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // This reads the row left by spCheckCanDoJahresabschluss, and a CanDo = 0 row refuses.
            // An empty AbschlussCheck table does not refuse, so this gate relies on the check
            // having run beforehand.
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            tmpDef.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            tmpDef.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            tmpDef.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            tmpDef.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            tmpDef.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            tmpDef.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            tmpDef.CommandCreate += " -- BEGIN\r\n";
            tmpDef.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
            tmpDef.CommandCreate += " -- END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // From here on, @Jahr is the new year N+1, the year the opening voucher belongs to. It
            // is set back to N before the stock sums are computed.
            tmpDef.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            // An existing opening voucher for N+1 means that year N has already been closed.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            // With @Jahr now N+1, this refuses when vouchers exist up to N-1 but there is no
            // opening voucher for N. In that case the year before the one being closed is still
            // open. The test only runs when no opening voucher for N+1 exists.
            tmpDef.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            tmpDef.CommandCreate += "    BEGIN\r\n";
            tmpDef.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            tmpDef.CommandCreate += "    SET @BelegNummer = 0\r\n";
            tmpDef.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // The date text has the form 'dd.mm.yyyy'. For '01.01.' the order of day and month
            // does not matter. The '05.01.' text on the next lines follows the session's date
            // format: 5 January with day first, 1 May with month first.
            tmpDef.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            tmpDef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            tmpDef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            tmpDef.CommandCreate += "    DECLARE @BelegArt int\r\n";
            // 102 is the BelegArt that opening vouchers get here. spCheckConsistencyBeleg lists it
            // among the known values, so any other number would make that check fail.
            tmpDef.CommandCreate += "    SET @BelegArt = 102\r\n";
            tmpDef.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            // The opening voucher gets BelegNummer 0, IstEBBeleg 1, the current server time as
            // ErfassungsDatum, and the signer data and AltbestandKey passed in as parameters.
            tmpDef.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            tmpDef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the identity created by the INSERT in this procedure.
            // Identities created in other scopes, such as triggers, do not affect it.
            tmpDef.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // @Jahr goes back to N, so that AZ and the sums below cover bookings up to the closed
            // year.
            tmpDef.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            tmpDef.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            tmpDef.CommandCreate += "    BEGIN   \r\n";
            // Stock is taken at @Datum0501 of year N+1 before any opening position exists. The new
            // opening voucher has no positions yet, and spGetLagerstand reaches vouchers only
            // through positions, so this figure still comes from the old opening year plus all
            // bookings since then.
            tmpDef.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            tmpDef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Each item gets one position on the new voucher: JournalNummer 0, which
            // spCheckConsistencyPosition ignores in its uniqueness test; PositionsNummer 1000; not
            // cancelled; and Menge equal to the item's stock at the end of year N.
            tmpDef.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            tmpDef.CommandCreate += "      SELECT \r\n";
            tmpDef.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            tmpDef.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            // The sum follows the opening-year rules of spGetLagerstand but has no date cutoff, so
            // every booking of year N counts. An item with no qualifying booking still gets a
            // position, with Menge 0 from Coalesce.
            tmpDef.CommandCreate += "         Coalesce(\r\n";
            tmpDef.CommandCreate += "         (\r\n";
            tmpDef.CommandCreate += "           SELECT Sum(Menge) \r\n";
            tmpDef.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            tmpDef.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "           AND\r\n";
            tmpDef.CommandCreate += "           (\r\n";
            tmpDef.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            tmpDef.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            tmpDef.CommandCreate += "          OR\r\n";
            tmpDef.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            tmpDef.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            tmpDef.CommandCreate += "            AND \r\n";
            tmpDef.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            tmpDef.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            tmpDef.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            tmpDef.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            tmpDef.CommandCreate += "            )\r\n";
            tmpDef.CommandCreate += "          )\r\n";
            tmpDef.CommandCreate += "           )\r\n";
            tmpDef.CommandCreate += "        ), 0),\r\n";
            tmpDef.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            tmpDef.CommandCreate += "      FROM \r\n";
            tmpDef.CommandCreate += "      (\r\n";
            // AZ repeats the first pass of spGetLagerstand for all items: one row per item with
            // bookings up to year N, together with its latest opening year.
            tmpDef.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            tmpDef.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            tmpDef.CommandCreate += "          LEFT JOIN Position \r\n";
            tmpDef.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "          LEFT JOIN Beleg \r\n";
            tmpDef.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            tmpDef.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            tmpDef.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            tmpDef.CommandCreate += "      ) AZ\r\n";
            // Stock is computed again at the same date. Items with a new position now have
            // BestandsJahr N+1, so their stock is the opening quantity plus bookings from N+1
            // onward. It must equal the earlier figure.
            tmpDef.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            tmpDef.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Any item in both lists with a different Anzahl raises an error. Items present in
            // only one list are not compared. The error does not by itself undo the voucher and
            // positions inserted above.
            tmpDef.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            tmpDef.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            tmpDef.CommandCreate += "      BEGIN\r\n";
            tmpDef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            tmpDef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            tmpDef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            tmpDef.CommandCreate += "      END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            // This ELSE belongs to IF(@InsertSums = 1). The new BelegNr is returned as a result
            // set only when no sums were inserted; with @InsertSums = 1 no row is selected.
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT @BelegNr\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spDeleteJahresAbschluss reopens year @Jahr by deleting the opening voucher of @Jahr
            // + 1 together with its positions. Abschluss rows are not touched.
            tmpDef.Name = "spDeleteJahresAbschluss";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // All ReorgFlag values are cleared first, so that during the deletes only the rows
            // marked below carry the flag.
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            tmpDef.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            // Without an opening voucher for @Jahr + 1 there is nothing to reopen.
            tmpDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Closings must be undone newest first. Any opening voucher after @Jahr + 1 refuses
            // the request.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            tmpDef.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DECLARE @BelegNr int\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // If the year had several opening vouchers, the variable would end up holding one of
            // them, and only that one would be removed.
            tmpDef.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // The flag is raised on exactly the rows about to be deleted. spPositionsUmbuchung's
            // inline note says ReorgFlag must be set before Menge may change, and the delete
            // procedures here raise it on every row before removing it.
            tmpDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // Positions are deleted before their voucher, children first.
            tmpDef.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            tmpDef.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";

            lstProcs.Add(tmpDef);


            tmpDef = new DBDefinition();
            // spReOrderQueue renumbers SortOrderId to 10, 20, 30 and so on within each queue. Only
            // scans that no client has claimed (ClientAliveSystemId NULL) are renumbered; claimed
            // scans keep their values.
            tmpDef.Name = "spReOrderQueue";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @iQueue INT\r\n";
            tmpDef.CommandCreate += "  SET @iQueue = 0\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // Queue ids 0 through 7 are processed. Scans in any other queue are left unchanged.
            tmpDef.CommandCreate += "  WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            tmpDef.CommandCreate += "    FROM\r\n";
            tmpDef.CommandCreate += "    (\r\n";
            tmpDef.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            tmpDef.CommandCreate += "             SortOrderID, \r\n";
            // Sort order: values other than 0 and above -50000 come first, in their own order;
            // then 0; then values at or below -50000. TemporaryScanId breaks ties. Example: -5,
            // 12, 35, 0 and -60000 become 10, 20, 30, 40 and 50 in that order.
            tmpDef.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            tmpDef.CommandCreate += "      FROM TemporaryScan \r\n";
            tmpDef.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            tmpDef.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            tmpDef.CommandCreate += "    )x\r\n";
            tmpDef.CommandCreate += "    WHERE\r\n";
            tmpDef.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spFillDatendienstId gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung
            // row that lacks a DatendienstGuid a new one. newid() is evaluated per row, so each
            // row gets its own value. Existing GUIDs are kept, so repeated calls change nothing
            // further.
            tmpDef.Name = "spFillDatendienstId";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  UPDATE Suchtmittel\r\n";
            tmpDef.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            tmpDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            tmpDef.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            tmpDef.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            tmpDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            tmpDef.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            tmpDef.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            tmpDef.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";

            lstProcs.Add(tmpDef);



            tmpDef = new DBDefinition();
            // spKorrigiereStaerkeNr renumbers StaerkeNr from 1 within each Suchtmittel, ordered by
            // length of Staerke and then by text. '5 mg', '10 mg' and '100 mg' get 1, 2 and 3,
            // whereas a plain text sort would put '10 mg' first.
            tmpDef.Name = "spKorrigiereStaerkeNr";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spKorrigiereStaerkeNr\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(SuchtmittelNr int, Staerke nvarchar(50), NewStaerkeNr int)\r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable \r\n";
            tmpDef.CommandCreate += "  SELECT SuchtmittelNr, Staerke, \r\n";
            tmpDef.CommandCreate += "       ROW_NUMBER() OVER (PARTITION BY SuchtmittelNr ORDER BY SuchtmittelNr, LEN(Staerke), Staerke) as NewStaerkeNr\r\n";
            tmpDef.CommandCreate += "       FROM StaerkeStueck \r\n";
            // Grouping merges items of one substance that share a Staerke into one row, so they
            // get the same number. A NULL Staerke has NULL length, which sorts before any value in
            // ascending order, so it gets number 1.
            tmpDef.CommandCreate += "       GROUP BY SuchtmittelNr, LEN(Staerke), Staerke\r\n";
            tmpDef.CommandCreate += "  UPDATE StaerkeStueck \r\n";
            tmpDef.CommandCreate += "  SET StaerkeNr = (SELECT NewStaerkeNr FROM @tmpTable T \r\n";
            tmpDef.CommandCreate += "                          WHERE T.SuchtmittelNr = StaerkeStueck.SuchtmittelNr \r\n";
            // The explicit IS NULL pair is needed because NULL = NULL is not true. Without it,
            // items with no Staerke would be set to NULL instead of their number.
            tmpDef.CommandCreate += "                            AND (T.Staerke = StaerkeStueck.Staerke OR (T.Staerke IS NULL AND StaerkeStueck.Staerke IS NULL)))\r\n";
            tmpDef.CommandCreate += "                            \r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spKorrigiereStaerkeNr')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spKorrigiereStaerkeNr\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // Does the same as spFillDatendienstId, for Lieferant rows.
            tmpDef.Name = "spFillDatendienstIdLieferant";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  UPDATE Lieferant\r\n";
            tmpDef.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            tmpDef.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // Sets DD_Exportiert on suppliers and substances that have a DatendienstGuid and
            // DD_Eigenpflege 0. Rows with DD_Eigenpflege 1 or without a GUID are left unchanged.
            tmpDef.Name = "spMarkAllStammdatenAsExported";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spPositionsUmbuchung moves every booking from @oldStaerkeStueckNr to
            // @newStaerkeStueckNr, logging each step under @TransId first. Ordinary positions are
            // simply reassigned. On opening vouchers, the old quantity is merged into an existing
            // position of the new item, or the old position is moved when the new item has none.
            // @oldSMNr and @newSMNr are only written into the log tables.
            tmpDef.Name = "spPositionsUmbuchung";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            tmpDef.CommandCreate += "  --DECLARE @TransId int\r\n";
            tmpDef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            tmpDef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            tmpDef.CommandCreate += "  -- vorher Protokollieren\r\n";
            // Logging runs before the UPDATE, while the positions still carry the old item number
            // that the SELECT filters on. Swapping the two steps would log nothing.
            tmpDef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            tmpDef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            tmpDef.CommandCreate += "    FROM Position\r\n";
            tmpDef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "  --dann Umbuchen\r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            tmpDef.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            tmpDef.CommandCreate += "  -- vorher Protokollieren\r\n";
            tmpDef.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            tmpDef.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            tmpDef.CommandCreate += "    FROM Position\r\n";
            tmpDef.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            tmpDef.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
            // @Umbuchung gets one row per opening voucher holding either item, with the combined
            // quantity and each item's position and Menge. Example: voucher 77 with old position 1
            // (30) and new position 2 (20) gives 77, 50, 1, 30, 2, 20. Voucher 78 with only old
            // position 5 (10) gives 78, 10, 5, 10, NULL, NULL.
            tmpDef.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            tmpDef.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            tmpDef.CommandCreate += "  FROM\r\n";
            tmpDef.CommandCreate += "  (\r\n";
            tmpDef.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            tmpDef.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            tmpDef.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            tmpDef.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            tmpDef.CommandCreate += "  )BestandSum\r\n";
            tmpDef.CommandCreate += "  LEFT JOIN\r\n";
            tmpDef.CommandCreate += "  (\r\n";
            tmpDef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            tmpDef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            tmpDef.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            tmpDef.CommandCreate += "  )ZeilenOld\r\n";
            tmpDef.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            tmpDef.CommandCreate += "  LEFT JOIN   \r\n";
            tmpDef.CommandCreate += "  (  \r\n";
            tmpDef.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            tmpDef.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            tmpDef.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            tmpDef.CommandCreate += "  )ZeilenNew\r\n";
            tmpDef.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The merge plan is logged to PosUmbuchungenEB before any opening position changes.
            tmpDef.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            tmpDef.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            tmpDef.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
            // Where the new item already has a position, that position is flagged and its Menge is
            // set to the combined sum. In the example, position 2 on voucher 77 goes from 20 to
            // 50.
            tmpDef.CommandCreate += "  UPDATE Position \r\n";
            tmpDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            tmpDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE Position \r\n";
            tmpDef.CommandCreate += "  SET Menge = SumMenge \r\n";
            tmpDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            tmpDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // Flags are cleared between the steps, so each later UPDATE or DELETE acts only on the
            // rows it marked itself.
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Where the new item has no position, the old position is flagged and then reassigned
            // to the new item, with its flag cleared in the same UPDATE. In the example, position
            // 5 on voucher 78 becomes a new-item position with Menge 10.
            tmpDef.CommandCreate += "  UPDATE Position \r\n";
            tmpDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            tmpDef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            tmpDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE Position \r\n";
            tmpDef.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            tmpDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            tmpDef.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            tmpDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // On vouchers that held both items, the old position is flagged, for example position
            // 1 on voucher 77. Its quantity already sits in the merged row.
            tmpDef.CommandCreate += "  UPDATE Position \r\n";
            tmpDef.CommandCreate += "  SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            tmpDef.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            tmpDef.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
            // This deletes every Position with ReorgFlag 1. The flag reset just before the marking
            // is what keeps other rows out of this delete.
            tmpDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The caller's @TransId is returned unchanged. spGetUmbuchungTransaction is the
            // procedure in this list that creates UmbuchungTransaction ids.
            tmpDef.CommandCreate += "  SELECT @TransId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spPositionsUmbuchungLieferant moves every voucher from supplier @oldLiefNr to
            // @newLiefNr. It first logs each affected BelegNr under @TransId and finally returns
            // @TransId.
            tmpDef.Name = "spPositionsUmbuchungLieferant";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --DECLARE @TransId int\r\n";
            tmpDef.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            tmpDef.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            tmpDef.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            tmpDef.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The UPDATE runs between spTempDisableConsistencyCheck and
            // spTempReEnableConsistencyCheck. The second call runs the consistency checks, may
            // roll back the open transaction, and refreshes ChangesetInformation. Both calls are
            // needed, in this order.
            tmpDef.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SELECT @TransId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spInsTemporaryScan stores one scanned document and returns its new TemporaryScanId.
            // When a client id is passed, the scan is inserted already claimed by that client.
            // Queue operations that only handle unclaimed scans then ignore it until it is
            // released.
            tmpDef.Name = "spInsTemporaryScan";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // NOCOUNT suppresses the row-count messages of the INSERT, so the caller receives only
            // the selected results.
            tmpDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            tmpDef.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            tmpDef.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            tmpDef.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            // The heartbeat procedure ends with its own SELECT. With a client id, the caller
            // therefore receives that client row first and the new scan id as a second result set.
            tmpDef.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY is limited to this procedure's own scope, so identities created
            // inside the nested call cannot replace the scan's id. It returns a numeric value, not
            // an int.
            tmpDef.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spDeleteTemporaryDocumentQueue";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Scans claimed by a client survive. Only the unclaimed scans of the queue are
            // removed.
            tmpDef.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spClearDokumentsWithClientAliveSystemId";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Removes every scan the client has claimed, whatever queue it is in.
            tmpDef.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spActivateDokumentsWithClientAliveSystemId";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SET NOCOUNT ON\r\n";
            // Releases the client's scans into their queues with their current SortOrderId. This
            // is how scans inserted with a client id become visible to operations that only handle
            // unclaimed scans.
            tmpDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";

            lstProcs.Add(tmpDef);

            // Raises an error for each inconsistency in Beleg: an unknown voucher type, a missing
            // recorder, or a missing recording date. Every failing test raises its own error, and
            // the procedure keeps going after each one. @AllOk is returned as a single row at the
            // end.
            tmpDef = new DBDefinition();
            tmpDef.Name = "spCheckConsistencyBeleg";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            tmpDef.CommandCreate += "  SET @AllOk = 1\r\n";
            // The list of valid BelegArt values includes 102, the type that spDoJahresAbschluss
            // gives to opening vouchers.
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            // Every voucher, opening vouchers included, needs Sig_Erfasser and Sig_Erfasser_Datum.
            // spDoJahresAbschluss fills both from its parameters, so a NULL passed to it would
            // make these checks fail afterwards.
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  SELECT @AllOk\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spCheckConsistencyPosition follows the same pattern as spCheckConsistencyBeleg, for
            // Position. Each failing test raises its own error, and the procedure ends by
            // selecting @AllOk as one unnamed column.
            tmpDef.Name = "spCheckConsistencyPosition";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            tmpDef.CommandCreate += "  SET @AllOk = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            tmpDef.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // Journal numbers must be unique across Position and Abschluss together, with zeros
            // excluded because opening positions use 0. UNION ALL counts every value, UNION only
            // distinct ones, and the two counts differ exactly when a number repeats. Example:
            // Position 5, 6, 7 and Abschluss 7 give 4 against 3 and raise the error. A repeat
            // within Position alone is caught the same way.
            tmpDef.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            tmpDef.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            tmpDef.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            tmpDef.CommandCreate += "    SET @AllOk = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  SELECT @AllOk\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // Switches checking off by adding a row to TemporaryCheckDisable. Two calls add two
            // rows; the single DELETE in spTempReEnableConsistencyCheck removes them all at once.
            tmpDef.Name = "spTempDisableConsistencyCheck";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spTempReEnableConsistencyCheck ends a section opened by
            // spTempDisableConsistencyCheck. It removes the marker rows, runs the Position and
            // Beleg checks, rolls back on failure, and refreshes ChangesetInformation only when
            // both checks pass.
            tmpDef.Name = "spTempReEnableConsistencyCheck";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            tmpDef.CommandCreate += "  SET @bAllOk = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Col1 receives the single @AllOk row that each check selects.
            tmpDef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            tmpDef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // The scalar subquery needs exactly one row. That holds because each check returns one
            // row and the table is emptied before the second capture. A 0 triggers ROLLBACK, which
            // undoes the caller's whole open transaction, not just this procedure's work.
            // Execution then continues with the Beleg check.
            tmpDef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bAllOk = 0\r\n";
            tmpDef.CommandCreate += "    ROLLBACK\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            tmpDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            tmpDef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SET @bAllOk = 0\r\n";
            tmpDef.CommandCreate += "    ROLLBACK\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // spUpdateChangesetInformation runs both checks again and then updates the per-year
            // figures that spGetJournalCS reads.
            tmpDef.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUpdateChangesetInformation brings ChangesetInformation in line with Beleg: one row
            // per voucher year, holding the highest Position and Beleg LastChanged as bigint and
            // the number of positions. It first clears TemporaryCheckDisable and runs both
            // consistency checks.
            tmpDef.Name = "spUpdateChangesetInformation";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Clearing the marker here as well means a direct call also ends any section in which
            // checking was switched off.
            tmpDef.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            tmpDef.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            tmpDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            tmpDef.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            tmpDef.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            tmpDef.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            tmpDef.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            // Years that gain vouchers get a row of zeros, and rows for years with no vouchers
            // left are deleted. The table therefore ends with exactly the distinct Beleg years.
            tmpDef.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            tmpDef.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            tmpDef.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            tmpDef.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            tmpDef.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            tmpDef.CommandCreate += "  FROM\r\n";
            tmpDef.CommandCreate += "  (\r\n";
            tmpDef.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            tmpDef.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            tmpDef.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            // This counts non-NULL Beleg.LastChanged values over the join, which is the number of
            // positions whose voucher has a LastChanged value. Example: a year with 120 such
            // positions gets PositionsCount 120.
            tmpDef.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            tmpDef.CommandCreate += "    FROM Position \r\n";
            tmpDef.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            tmpDef.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            tmpDef.CommandCreate += "  ) x\r\n";
            // Only years with at least one position are updated. A year whose vouchers have no
            // positions keeps its earlier figures, or the zeros it was inserted with.
            tmpDef.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";


            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spDoReorganisation deletes bookings, closings, documents, confirmation data and log
            // entries up to year @Jahr, but only when an opening voucher for @Jahr + 1 exists,
            // i.e. the year has been closed. Stock at @Datum0501 of @Jahr + 1 is taken before and
            // after the deletion and must match. Without that opening voucher, the procedure logs
            // the failure, raises an error and rolls back.
            tmpDef.Name = "spDoReorganisation";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            tmpDef.CommandCreate += "  --Abschluss -> OK\r\n";
            tmpDef.CommandCreate += "  --Beleg -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegConf -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            tmpDef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            tmpDef.CommandCreate += "  --Dokument -> OK\r\n";
            tmpDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            tmpDef.CommandCreate += "  --Position -> OK\r\n";
            tmpDef.CommandCreate += "  --Protokoll -> OK\r\n";
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // '05.01.' follows the session's date format, as noted in spDoJahresAbschluss. Under
            // either reading the date falls in @Jahr + 1, after the opening voucher dated the
            // first of January.
            tmpDef.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            tmpDef.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
            // Leftover flags are cleared, so only rows marked during this run get deleted.
            tmpDef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
            tmpDef.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
            // Positions are marked through their voucher's year, vouchers and Abschluss rows by
            // their own Jahr. The opening voucher for @Jahr + 1 lies after @Jahr and survives,
            // which keeps the later stock unchanged.
            tmpDef.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            // BelegConf rows pointing at vouchers about to go lose that reference but are not
            // deleted here. They are deleted later, by the year of their BuchungsDatum.
            tmpDef.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
            // A Dokument is marked when its DokumentZuordnung belongs to a marked voucher.
            // Dokument rows are deleted first and the assignments afterwards, so no Dokument is
            // left pointing at a deleted assignment.
            tmpDef.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            tmpDef.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            tmpDef.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            tmpDef.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "                                                                )\r\n";
            tmpDef.CommandCreate += "                   )\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Dokumenteinträge löschen\r\n";
            tmpDef.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "                   \r\n";
            tmpDef.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
            tmpDef.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            tmpDef.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "                           )\r\n";
            tmpDef.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
            // References between rows about to be deleted are cleared first, so the deletes below
            // are not blocked by marked rows that point at each other.
            tmpDef.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            tmpDef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            // A kept correction voucher may still point through Korrigiert at a deleted original,
            // for example an original in the reorganised year corrected in the following year. Its
            // flag is raised for the edit, Korrigiert is cleared, and the flag is lowered again so
            // the delete below spares the voucher.
            tmpDef.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            tmpDef.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            tmpDef.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // The reverse case: a kept original whose KorrigiertVon points at a deleted correction.
            // The flag is raised and lowered around the KorrigiertVon edit just as before.
            tmpDef.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            tmpDef.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            // Setting ReorgFlag back to 0 here keeps these kept vouchers out of the delete below.
            tmpDef.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // Children before parents: positions first, then vouchers, then closings.
            tmpDef.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
            // BelegConf data is selected by the year of BuchungsDatum, independently of the
            // voucher marks. Both kinds of child position are deleted before BelegConf itself.
            tmpDef.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            tmpDef.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            tmpDef.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    --Protokolldaten löschen\r\n";
            // Log entries are removed by the year of Zeitpunkt. The success entry written below is
            // dated now, so it stays.
            tmpDef.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            tmpDef.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            tmpDef.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Items are matched by StaerkeStueckNr. An item present in only one of the two lists
            // is not reported.
            tmpDef.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            tmpDef.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            tmpDef.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            tmpDef.CommandCreate += "     BEGIN\r\n";
            tmpDef.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            tmpDef.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            tmpDef.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            tmpDef.CommandCreate += "     END\r\n";
            tmpDef.CommandCreate += "     ELSE\r\n";
            tmpDef.CommandCreate += "     BEGIN\r\n";
            tmpDef.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            // The year is appended directly after the period, giving text such as 'Reorganisation
            // abgeschlossen.N'. Typ 10001 is the value the inline note names SQL_REORG.
            tmpDef.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            tmpDef.CommandCreate += "      END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            tmpDef.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            tmpDef.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            // ROLLBACK undoes the caller's open transaction. That includes the log row written
            // just before, if it was written inside that transaction.
            tmpDef.CommandCreate += "    ROLLBACK\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";


            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spInsertPZNStrichcode adds one PZN/EAN pair without checking for duplicates.
            // spClearPZNStrichcode empties the table, so a full reload is one clear followed by
            // one insert per pair.
            tmpDef.Name = "spInsertPZNStrichcode";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spClearPZNStrichcode";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetUmbuchungTransaction creates an UmbuchungTransaction row stamped with the
            // server time and returns its id. The CAST turns the numeric result of SCOPE_IDENTITY
            // into an int.
            tmpDef.Name = "spGetUmbuchungTransaction";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            tmpDef.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spInsUmbuchungOrigData stores a record's XML text as it was before a rebooking. The
            // row is keyed by data type, old id and transaction, and also records the version of
            // the XML layout.
            tmpDef.Name = "spInsUmbuchungOrigData";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            tmpDef.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spDeleteNewData removes everything without an AltbestandKey: bookings, closings,
            // their documents, all BelegConf data and unused customers. Rows with an AltbestandKey
            // stay. Master data (items, substances, conversions and suppliers) is not deleted
            // here.
            tmpDef.Name = "spDeleteNewData";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            tmpDef.CommandCreate += "  --Abschluss -> OK\r\n";
            tmpDef.CommandCreate += "  --Beleg -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegConf -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            tmpDef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            tmpDef.CommandCreate += "  --Dokument -> OK\r\n";
            tmpDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            tmpDef.CommandCreate += "  --Position -> OK\r\n";
            tmpDef.CommandCreate += "  --Protokoll -> OK\r\n";
            tmpDef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            tmpDef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            tmpDef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Leftover flags on all five tables are cleared first.
            tmpDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A document is marked when its voucher has at least one position without
            // AltbestandKey, or has no positions at all. The second branch ignores the voucher's
            // own AltbestandKey, so documents of vouchers without positions are removed even when
            // the voucher has a key.
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            tmpDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            tmpDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                            WHERE \r\n";
            tmpDef.CommandCreate += "                                 (\r\n";
            tmpDef.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            tmpDef.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            tmpDef.CommandCreate += "                                  ) \r\n";
            tmpDef.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            tmpDef.CommandCreate += "                                 )\r\n";
            tmpDef.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            tmpDef.CommandCreate += "                          )\r\n";
            tmpDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            tmpDef.CommandCreate += "              )\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                WHERE \r\n";
            tmpDef.CommandCreate += "                   (\r\n";
            tmpDef.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            tmpDef.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            tmpDef.CommandCreate += "                    ) \r\n";
            tmpDef.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            tmpDef.CommandCreate += "                   )\r\n";
            tmpDef.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            tmpDef.CommandCreate += "              )\r\n";
            tmpDef.CommandCreate += "              \r\n";
            tmpDef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            // Documents linked to an Abschluss are handled separately, according to that Abschluss
            // row's AltbestandKey.
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            tmpDef.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            tmpDef.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            tmpDef.CommandCreate += "                      )\r\n";
            tmpDef.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            tmpDef.CommandCreate += "              )\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            tmpDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            // Documents are deleted before their assignments, as in spDoReorganisation.
            tmpDef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "              \r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            // BelegConf rows lose their link to vouchers that are about to be deleted. The three
            // BelegConf tables are emptied completely a few lines later.
            tmpDef.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            tmpDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
            // Kept vouchers whose KorrigiertVon points at a voucher about to be deleted lose that
            // reference. Inside the subquery, the unqualified ReorgFlag resolves to BelegNeu, the
            // innermost table, so the test applies to the referenced voucher.
            tmpDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Children before parents again: positions, then vouchers, then closings.
            tmpDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            tmpDef.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            tmpDef.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            tmpDef.CommandCreate += "  DELETE FROM BelegConf\r\n";
            tmpDef.CommandCreate += "                 \r\n";
            tmpDef.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            tmpDef.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            tmpDef.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            tmpDef.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            tmpDef.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            tmpDef.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            tmpDef.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            tmpDef.CommandCreate += "  --\t\t\t\t)\r\n";
            tmpDef.CommandCreate += "          \r\n";
            tmpDef.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            tmpDef.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            tmpDef.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            // Customers without an AltbestandKey are deleted only when no remaining voucher refers
            // to them.
            tmpDef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spDeleteOldData mirrors spDeleteNewData for rows that have an AltbestandKey, then
            // cleans up self-maintained master data. The BelegConf tables are not touched.
            tmpDef.Name = "spDeleteOldData";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --Zu löschende Informationen\r\n";
            tmpDef.CommandCreate += "  --Abschluss -> OK\r\n";
            tmpDef.CommandCreate += "  --Beleg -> OK\r\n";
            tmpDef.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            tmpDef.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            tmpDef.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            tmpDef.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            tmpDef.CommandCreate += "  --Dokument -> OK\r\n";
            tmpDef.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            tmpDef.CommandCreate += "  --Lieferant -> OK\r\n";
            tmpDef.CommandCreate += "  --Position -> OK\r\n";
            tmpDef.CommandCreate += "  --Protokoll -> OK\r\n";
            tmpDef.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            tmpDef.CommandCreate += "  --Suchtmittel -> OK\r\n";
            tmpDef.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            tmpDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            // The marking matches spDeleteNewData with the test reversed: vouchers that have a
            // position with an AltbestandKey, or that have no positions at all.
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            tmpDef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            tmpDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                            WHERE \r\n";
            tmpDef.CommandCreate += "                              (\r\n";
            tmpDef.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            tmpDef.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            tmpDef.CommandCreate += "                                      )\r\n";
            tmpDef.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            tmpDef.CommandCreate += "                                )\r\n";
            tmpDef.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            tmpDef.CommandCreate += "                          )\r\n";
            tmpDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            tmpDef.CommandCreate += "            )\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            tmpDef.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            tmpDef.CommandCreate += "                    WHERE (\r\n";
            tmpDef.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            tmpDef.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            tmpDef.CommandCreate += "                            ) \r\n";
            tmpDef.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            tmpDef.CommandCreate += "                        )\r\n";
            tmpDef.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            tmpDef.CommandCreate += "              )\r\n";
            tmpDef.CommandCreate += "              \r\n";
            tmpDef.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            tmpDef.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            tmpDef.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            tmpDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            tmpDef.CommandCreate += "                          )\r\n";
            tmpDef.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            tmpDef.CommandCreate += "            )\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            tmpDef.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            tmpDef.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            tmpDef.CommandCreate += "                              \r\n";
            tmpDef.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "                              \r\n";
            // Every Position, Beleg and Abschluss with an AltbestandKey is marked, independently
            // of the document marking above.
            tmpDef.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // References among the marked rows are cleared before the deletes, as in the other
            // delete procedures.
            tmpDef.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Locally maintained items go only when no position still uses them. The same goes for
            // conversions and substances that have no items left, and for suppliers that no
            // remaining voucher refers to. The order matters: items first, then
            // conversions, then substances.
            tmpDef.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            tmpDef.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            tmpDef.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            tmpDef.CommandCreate += "    WHERE EXISTS(\r\n";
            tmpDef.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            tmpDef.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            tmpDef.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            tmpDef.CommandCreate += "          )\r\n";
            tmpDef.CommandCreate += "          \r\n";
            tmpDef.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            tmpDef.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            tmpDef.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // Self-maintained suppliers are deleted when no remaining voucher refers to them.
            tmpDef.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
            // Every customer with an AltbestandKey is deleted, without checking whether vouchers
            // still refer to it.
            tmpDef.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spCreateDokDB makes sure the document database for @Jahr exists and is registered in
            // DokumentDBInfo. Its name is the current database name followed by 'Dok_' and the
            // year, so database 'Main' and year N give 'MainDok_N'. A year that is already
            // registered is left alone.
            tmpDef.Name = "spCreateDokDB";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            tmpDef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // If the database exists but is not registered, the registry row is rebuilt from that
            // database's own DokumentDBInfo and DBVersion tables. The DBVersion table has to exist
            // already; step 101 of spUpdateDokDB creates it.
            tmpDef.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "     AND EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    -- Datenbank existiert, aber entsprechender Eintrag in Tabelle nicht (passiert bei Übungsdatenbank: Kopie von leerer Haupt-DB, Buchung mit Dokument, Kopie von leerer Haupt-DB)\r\n";
            tmpDef.CommandCreate += "    --> Wieder verknüpfen\r\n";
            tmpDef.CommandCreate += "    DECLARE @InsertInto1 nvarchar(300)\r\n";
            tmpDef.CommandCreate += "    SET @InsertInto1 = 'INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name, DBVersion) '\r\n";
            // The database name is spliced into the statement without brackets, so it must be a
            // valid plain identifier. The two remote tables are cross-joined and filtered on the
            // stored Name.
            tmpDef.CommandCreate += "    SET @InsertInto1 = @InsertInto1 + 'SELECT CreatedAt, ' + convert(nvarchar(max), @Jahr) + ', DBGuid, Name, Versionsnummer FROM ' +\r\n";
            tmpDef.CommandCreate += "                       @DBName + '.dbo.DokumentDBInfo, ' + @DBName + '.dbo.DBVersion ' + ' WHERE Name = ''' + @DBName + ''''\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    exec(@InsertInto1)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "          AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    BEGIN TRY\r\n";
            tmpDef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            tmpDef.CommandCreate += "      SET @DBId = newid()\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // CREATE DATABASE cannot run inside a user transaction, so this branch only works when
            // the caller has no transaction open. The new database gets DokumentDaten and
            // DokumentDBInfo but no DBVersion table, and the registry row is written without a
            // DBVersion value.
            tmpDef.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            tmpDef.CommandCreate += "      '( ' + \r\n";
            tmpDef.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            tmpDef.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            tmpDef.CommandCreate += "      ') ')\r\n";
            tmpDef.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            tmpDef.CommandCreate += "      '('  + \r\n";
            tmpDef.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            tmpDef.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            tmpDef.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            tmpDef.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            tmpDef.CommandCreate += "      ') ')\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      DECLARE @InsertInto nvarchar(300)\r\n";
            tmpDef.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            // The GUID and the name are spliced into the statement as quoted literals.
            tmpDef.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      exec(@InsertInto)\r\n";
            tmpDef.CommandCreate += "      \r\n";
            // The same GUID is written to the new database and to the registry, which ties the two
            // rows together.
            tmpDef.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            tmpDef.CommandCreate += "    END TRY\r\n";
            tmpDef.CommandCreate += "    BEGIN CATCH\r\n";
            // On any failure the half-built database is dropped. The inner TRY swallows a failing
            // DROP, so the message below is still raised, and it replaces the original error text.
            tmpDef.CommandCreate += "      BEGIN TRY\r\n";
            tmpDef.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            tmpDef.CommandCreate += "      END TRY\r\n";
            tmpDef.CommandCreate += "      BEGIN CATCH\r\n";
            tmpDef.CommandCreate += "      END CATCH\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            tmpDef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            tmpDef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            tmpDef.CommandCreate += "    END CATCH\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUpdateDokDB upgrades the registered document database of @Jahr to @SollVersion.
            // Only 101 and 102 have a step, and each call runs just one step. A database must
            // therefore receive 101 before 102, because step 102 updates the DBVersion table that
            // step 101 creates. Other values and unregistered years do nothing.
            tmpDef.Name = "spUpdateDokDB";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            tmpDef.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    BEGIN TRY\r\n";
            tmpDef.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            tmpDef.CommandCreate += "      SET @DBId = newid()\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            tmpDef.CommandCreate += "      BEGIN\r\n";
            // Step 101 adds the UebungsModus column, default 0, to DokumentDaten; creates
            // DBVersion holding 101; and records the new version in the registry.
            tmpDef.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            tmpDef.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            tmpDef.CommandCreate += "        '('  + \r\n";
            tmpDef.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            tmpDef.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            tmpDef.CommandCreate += "        ') ')\r\n";
            tmpDef.CommandCreate += "        \r\n";
            tmpDef.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            tmpDef.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            tmpDef.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            tmpDef.CommandCreate += "        \r\n";
            tmpDef.CommandCreate += "        exec(@InsertInto)\r\n";
            tmpDef.CommandCreate += "        \r\n";
            tmpDef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            tmpDef.CommandCreate += "      END\r\n";
            tmpDef.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            tmpDef.CommandCreate += "      BEGIN\r\n";
            // Each 'use' sits inside its own dynamic batch and applies only there, so every
            // statement names the database again. Step 102 sets the owner, creates three database
            // users for server logins of the same names where missing, and assigns them
            // reader/writer or owner roles.
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            tmpDef.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            tmpDef.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            tmpDef.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            tmpDef.CommandCreate += "             \r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            tmpDef.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            // This writes the version number into the document database itself; the registry row
            // is updated on the next line.
            tmpDef.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            tmpDef.CommandCreate += "        \r\n";
            tmpDef.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            // Runs last in step 102. Like other ALTER DATABASE statements, it cannot run inside a
            // user transaction.
            tmpDef.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            tmpDef.CommandCreate += "      END\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "    END TRY\r\n";
            tmpDef.CommandCreate += "    BEGIN CATCH\r\n";
            tmpDef.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            tmpDef.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            tmpDef.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            tmpDef.CommandCreate += "    END CATCH\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            tmpDef.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUploadSystemTryGetId tries to make the caller the single registered upload thread.
            // Stale registrations are removed, or all of them with @KillOther, and the BelegConf
            // rows they held are released. If UploadSystem is then empty, the caller is inserted
            // and its row returned; otherwise no result set comes back.
            tmpDef.Name = "spUploadSystemTryGetId";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // Reading UploadSystem with TABLOCKX and HOLDLOCK takes an exclusive table lock that
            // is held until the surrounding transaction ends, which serialises the upload
            // procedures. The table variable only gives the SELECT a target. The other upload and
            // client procedures open with the same pattern.
            tmpDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  -- alte Threads entfernen\r\n";
            tmpDef.CommandCreate += "  IF(@KillOther = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            // @KillOther = 1 flags every registration. The BelegConf rows those registrations held
            // get ConfStatus 6 (UPLOAD_CANCELED) and are detached.
            tmpDef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            tmpDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            tmpDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            // Otherwise a registration counts as stale when its heartbeat is more than five
            // minutes old or more than five minutes ahead of the server clock. Example: a last
            // heartbeat 7 minutes ago is removed. One 3 minutes ago is kept, and the caller then
            // gets no row.
            tmpDef.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            tmpDef.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            tmpDef.CommandCreate += "         \r\n";
            tmpDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            tmpDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            tmpDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "      \r\n";
            // A final pass releases any BelegConf row still linked to a flagged registration, with
            // status 2. After the @KillOther branch those rows are already detached, so this pass
            // changes nothing there.
            tmpDef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            tmpDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            tmpDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            tmpDef.CommandCreate += "    \r\n";
            // Registrations are deleted only after their BelegConf rows have been released,
            // because the release steps find them through DeleteFlag = 1.
            tmpDef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Only one registration can exist at a time, so the caller gets a row only when none
            // remained.
            tmpDef.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            tmpDef.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            tmpDef.CommandCreate += "    \r\n";
            // SCOPE_IDENTITY gives the id of the row just inserted, so exactly that row is
            // returned.
            tmpDef.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUploadSystemDie removes the caller's registration by ThreadId. Its BelegConf rows
            // go back to status 2 (ERROR_UPLOAD), detached, so they can be taken again.
            tmpDef.Name = "spUploadSystemDie";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  -- alte Threads entfernen\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            tmpDef.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            tmpDef.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            tmpDef.CommandCreate += "    \r\n";
            // The delete comes after the release for the same reason as in spUploadSystemTryGetId:
            // the release finds rows through DeleteFlag = 1.
            tmpDef.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUploadSystemAlive is the upload heartbeat: it refreshes ThreadLastAlive and
            // returns the caller's row. If another caller's clean-up has removed the registration,
            // no row comes back.
            tmpDef.Name = "spUploadSystemAlive";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUploadSystemTakeBeleg gives the calling registered thread the next BelegConf row
            // to upload. It sets that row to ConfStatus 5 (UPLOADING) and links it to the thread's
            // UploadSystemId. An unregistered thread, or one with no candidate available, gets no
            // result set.
            tmpDef.Name = "spUploadSystemTakeBeleg";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --LOCKING\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  --LOCKING ENDE\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            // If several registrations share the ThreadId, TOP 1 picks one of them.
            tmpDef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    IF(@Specific = 0)\r\n";
            tmpDef.CommandCreate += "    BEGIN\r\n";
            // Normal mode picks the lowest BelegConfNr above @MinId that has status 1, 2 or 6, was
            // not tried in the last 60 minutes, and has fewer than 15 tries. Example with @MinId
            // 10: 12 was tried 30 minutes ago, 15 was never tried, 18 was tried 2 hours ago, so 15
            // is chosen.
            tmpDef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            tmpDef.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            tmpDef.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            tmpDef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            tmpDef.CommandCreate += "    ELSE\r\n";
            tmpDef.CommandCreate += "    BEGIN\r\n";
            // Specific mode takes exactly @MinId if its status is 1, 2 or 6, ignoring the retry
            // time and count limits.
            tmpDef.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            tmpDef.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            tmpDef.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            tmpDef.CommandCreate += "    BEGIN\r\n";
            tmpDef.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            tmpDef.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            tmpDef.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spUploadSystemPutBeleg records an upload outcome. It sets ConfStatus to @Status,
            // detaches the row, sets FirstTry only once, sets LastTry to now, and increments
            // UploadTries, counting NULL as 0.
            tmpDef.Name = "spUploadSystemPutBeleg";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  --LOCKING\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  --LOCKING ENDE\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            tmpDef.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            tmpDef.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            tmpDef.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            tmpDef.CommandCreate += "                 LastTry = getdate(),\r\n";
            tmpDef.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            tmpDef.CommandCreate += "                 \r\n";
            // The update applies only while the row is still linked to this thread's registration.
            // After a takeover has cleared the link, a late report changes nothing.
            tmpDef.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spBelegConfGetChanged returns BelegConf rows whose LastChanged, read as bigint, is
            // above the value passed in. Passing the highest value seen so far yields only later
            // changes: 500 returns rows from 501 upward.
            tmpDef.Name = "spBelegConfGetChanged";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            tmpDef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // Uses the same filter as spBelegConfGetChanged and adds ConfStatus to each row.
            tmpDef.Name = "spBelegConfGetStatusUpdates";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            tmpDef.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spBelegConfGetUeberfaellige returns BelegConf rows outside status 3, 4 and 7 whose
            // first try was yesterday and whose last try is today, both by server calendar day.
            tmpDef.Name = "spBelegConfGetUeberfaellige";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            tmpDef.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            tmpDef.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            tmpDef.CommandCreate += "  SET @tempDate = getdate()\r\n";
            tmpDef.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            tmpDef.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            tmpDef.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            tmpDef.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            tmpDef.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            tmpDef.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            tmpDef.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            // Days are compared by their day, month and year parts, so the time of day is ignored.
            // Example: a first try yesterday at 23:50 with a last try today at 00:10 qualifies; a
            // first try two days ago does not.
            tmpDef.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            tmpDef.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            tmpDef.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spClientAliveSystem_GetId registers client @ClientName on @Node while holding the
            // exclusive ClientAliveSystem lock. An existing registration with the same name and
            // node gets a fresh ClientLastAlive and no result set. Otherwise a row with the @Scan
            // flag is inserted and returned.
            tmpDef.Name = "spClientAliveSystem_GetId";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            tmpDef.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            tmpDef.CommandCreate += "    \r\n";
            tmpDef.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spClientAliveSystem_Alive is the client heartbeat. It refreshes ClientLastAlive
            // before the clean-up runs, so the caller's own row is not judged stale, and then
            // returns that row. No row comes back if the registration no longer exists.
            tmpDef.Name = "spClientAliveSystem_Alive";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";

            lstProcs.Add(tmpDef);

            // spClientAliveSystem_Die removes the client's registration. The clean-up that follows
            // finds scans owned by an id that is no longer in ClientAliveSystem and returns them
            // to the end of their queues.
            tmpDef = new DBDefinition();
            tmpDef.Name = "spClientAliveSystem_Die";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spClientAliveSystem_MarkTemporaryScanWithThread claims one unclaimed scan for the
            // client and returns Success 1. It returns 0 when the client is not registered, or the
            // scan is missing or already claimed. The UPDATE repeats the unclaimed test, so it
            // never overwrites another client's claim.
            tmpDef.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            tmpDef.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            tmpDef.CommandCreate += "    SELECT 1 as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT 0 as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spClientAliveSystem_GiveBackTemporaryScanWithThread releases a scan the client owns
            // and places it at @SortOrderId. Success is text made of the updated row count plus
            // '_1', for example '1_1'. When the client does not own the scan, Success is the
            // integer 0.
            tmpDef.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            tmpDef.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT 0 as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";

            lstProcs.Add(tmpDef);

            // Deletes a scan only if this client owns it, returning Success 1, otherwise 0.
            tmpDef = new DBDefinition();
            tmpDef.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            tmpDef.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "    SELECT 1 as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT 0 as Success\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";

            lstProcs.Add(tmpDef);


            tmpDef = new DBDefinition();
            // spClientAliveSystem_CleanupThreads removes stale client registrations and returns
            // their scans to the queues. It takes no lock itself; spClientAliveSystem_Alive and
            // spClientAliveSystem_Die call it while they hold the exclusive ClientAliveSystem
            // lock.
            tmpDef.Name = "spClientAliveSystem_CleanupThreads";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  IF(@KillAll = 1)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            // @KillAll = 1 flags every non-scan client (Scan = 0) whatever its heartbeat. Scan
            // clients are kept.
            tmpDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    -- alte Threads entfernen\r\n";
            tmpDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            // Otherwise a non-scan client is stale after 1 minute without a heartbeat, or when its
            // heartbeat is more than 1 minute ahead of the server clock; scan clients get 15
            // minutes in either direction. Example: a scan client last seen 10 minutes ago stays,
            // while a non-scan client last seen 2 minutes ago is removed.
            tmpDef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            tmpDef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            tmpDef.CommandCreate += "          AND Scan = 0\r\n";
            tmpDef.CommandCreate += "         \r\n";
            tmpDef.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            tmpDef.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            tmpDef.CommandCreate += "          AND Scan = 1\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // Scans owned by a client that is not kept are released and moved back by 200000, so
            // SortOrderId 30 becomes 200030 and sorts after the normal entries until
            // spReOrderQueue renumbers it. Unclaimed scans are untouched, because NULL NOT IN
            // (...) is never true.
            tmpDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            tmpDef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            tmpDef.CommandCreate += "      \r\n";
            // Flagged clients are deleted only after their scans have been released, because the
            // release step identifies the surviving clients through DeleteFlag = 0.
            tmpDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spClientAliveSystem_DeleteDBUpdLock";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // This flags clients whose Node starts with @Node, followed later by 'UPD' with at
            // least one character on each side. In LIKE, underscores match any single character,
            // so 'PC1xUPDy' matches as well as 'PC1_UPD_1'. Their scans are then released to the
            // end of their queues, as in spClientAliveSystem_CleanupThreads.
            tmpDef.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            tmpDef.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            tmpDef.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            tmpDef.CommandCreate += "      \r\n";
            tmpDef.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            // spGetBelegNummern returns voucher numbers and reference fields of vouchers that
            // changed after @LastChanged. LastChanged comes back as bigint, so it can be passed in
            // as the next watermark.
            tmpDef.Name = "spGetBelegNummern";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            tmpDef.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            tmpDef.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, LagerAuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            tmpDef.CommandCreate += "    FROM Beleg \r\n";
            // Both filters must hold: a voucher dated more than three months back is omitted even
            // if it changed recently.
            tmpDef.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spGetEANPZNCS";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns one value, MX, computed from PZNBarcode's row count and highest LastChanged,
            // with 0 standing in for the maximum when the table is empty.
            tmpDef.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spGetEANPZN";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns every EAN/PZN pair, in no particular order.
            tmpDef.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spGetTemporaryScanBarcodeInfo";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns only the barcode fields of the scans the client has claimed, without the
            // image columns.
            tmpDef.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            tmpDef.CommandCreate += "  FROM TemporaryScan \r\n";
            tmpDef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spMoveTemporaryScansToOtherQueue";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Moves all of a client's claimed scans to another queue. Their SortOrderId values are
            // kept, so their relative order is unchanged.
            tmpDef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            tmpDef.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spMoveSingleTemporaryScanToOtherQueue";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // Places the scan at the end of the target queue: the highest SortOrderId there plus
            // 5, or 10 for an empty queue. Example: a highest value of 40 gives 45. Claimed scans
            // and scans pushed back by 200000 count toward that maximum.
            tmpDef.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            tmpDef.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spCheckLBBarcodeFound";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns 1 as soon as any scan the client has claimed carries a NAR or HERNAR value.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spCheckKBBarcodeFound";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns 1 as soon as any scan the client has claimed carries an SVNr, RezeptNr or
            // SGVignetteNr value.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spDeleteAllSuchtmittelandLieferanten";
            tmpDef.CommandCreate = "";
            // spDeleteAllSuchtmittelandLieferanten refuses with an error whenever any Position
            // exists. Without positions nothing happens unless @Yes = 1. Then master data is
            // deleted dependents first: conversions, items, substances, suppliers, and finally
            // Datendienstinfo.
            tmpDef.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    IF (@Yes = 1)\r\n";
            tmpDef.CommandCreate += "    BEGIN\r\n";
            tmpDef.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            tmpDef.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            tmpDef.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            tmpDef.CommandCreate += "      DELETE FROM Lieferant\r\n";
            tmpDef.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            tmpDef.CommandCreate += "    END\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spCanDeleteAllSuchtmittelandLieferanten";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Reports in advance whether spDeleteAllSuchtmittelandLieferanten would pass its
            // Position test: 0 when any position exists, otherwise 1.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spCanDeleteSuchtmittel";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any item of the substance has a position, otherwise 1.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spCanDeleteLieferant";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns 0 when any voucher refers to the supplier, otherwise 1.
            tmpDef.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "  ELSE\r\n";
            tmpDef.CommandCreate += "  BEGIN\r\n";
            tmpDef.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            tmpDef.CommandCreate += "  END\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spUpdate_GetLastUpdate";
            tmpDef.CommandCreate = "";
            // spUpdate_GetLastUpdate returns the UpdateInfo row of the given type with the highest
            // id. A char parameter declared without a length is char(1), so only the first
            // character of @Typ is compared.
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spUpdate_InsLastUpdate";
            tmpDef.CommandCreate = "";
            // @Typ is char(1) here as well. Each call adds a row, and
            // spUpdateInfo_GetOldFilesToDelete later lists all rows except the newest of each
            // type.
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            tmpDef.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spGetLastEingespieltenDatendienst";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns up to ten successful entries of Typ 3 or 4, newest Datum first.
            tmpDef.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            tmpDef.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            tmpDef.CommandCreate += "      AND Success = 1\r\n";
            tmpDef.CommandCreate += "  ORDER BY Datum DESC\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spUpdateInfo_GetOldFilesToDelete";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Lists every UpdateInfo row except the newest of each Typ. Example: a type with rows
            // 3, 7 and 9 returns 3 and 7.
            tmpDef.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";

            lstProcs.Add(tmpDef);


            tmpDef = new DBDefinition();
            tmpDef.Name = "spUpdate_DeleteUpdateInfo";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";

            lstProcs.Add(tmpDef);


            tmpDef = new DBDefinition();
            // spBackup_GetBackupHistory lists every database on the server with its latest full
            // backup (type 'D' rows of msdb's backupset) and a creation date. Databases never
            // backed up appear with a NULL LastBackup.
            tmpDef.Name = "spBackup_GetBackupHistory";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            tmpDef.CommandCreate += "  SELECT  \r\n";
            tmpDef.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            tmpDef.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            tmpDef.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            tmpDef.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            tmpDef.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            tmpDef.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            tmpDef.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            tmpDef.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            tmpDef.CommandCreate += "  GROUP BY \r\n";
            tmpDef.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            tmpDef.CommandCreate += "  ORDER BY  \r\n";
            tmpDef.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            tmpDef.CommandCreate += "     \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            // Databases missing from the first step are added with NULL as their last backup and
            // their create_date from sys.databases.
            tmpDef.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // In LIKE, the underscore matches any single character, so every name ending in 'Upd'
            // with at least one character before it is removed. The next line drops the four
            // system databases.
            tmpDef.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            tmpDef.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";

            lstProcs.Add(tmpDef);


            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_GetBackupFiles";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            tmpDef.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            // xp_dirtree with depth 1 and the file flag 1 lists the direct entries of @Path, each
            // marked as file or not. Only files matching '%_at_%.bak' are returned; the
            // underscores again match any single character.
            tmpDef.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            tmpDef.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            tmpDef.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_DeleteBackupFile";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // xp_delete_file with type 0 deletes the backup file at @Path.
            tmpDef.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_ListDrives";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // xp_fixeddrives returns only the drive and its free megabytes, so Typ is filled in
            // afterwards. Rows from the first call become 'Festplatte', rows from the second call
            // (argument 2, removable drives according to the inline note) become
            // 'Wechseldatenträger'.
            tmpDef.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            tmpDef.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            tmpDef.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            tmpDef.CommandCreate += "  \r\n";
            tmpDef.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            tmpDef.CommandCreate += "  \r\n";
            // A drive listed by both calls collapses into one row. Min(Typ) picks 'Festplatte'
            // because F sorts before W, and Min(MBFree) takes the smaller figure.
            tmpDef.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_GetSettings";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns the backup columns of every Parameter row.
            tmpDef.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spSettings_GetURL";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_SetLastLogin";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Adds one row per login, stamped with the server time. spBackup_GetLastLogin reads
            // the newest row by id.
            tmpDef.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spBackup_GetLastLogin";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Returns the newest login row by LoginInfoId, or no row when LoginInfo is empty.
            tmpDef.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spSetLastDownloadInfo";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            // Adds one check record per call. spGetLastDownloadInfo reads the newest one per type.
            tmpDef.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, LastModifiedDate, CheckedTime, ResultText)\r\n";
            tmpDef.CommandCreate += "  VALUES(@Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";

            lstProcs.Add(tmpDef);

            tmpDef = new DBDefinition();
            tmpDef.Name = "spGetLastDownloadInfo";
            tmpDef.CommandCreate = "";
            tmpDef.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            tmpDef.CommandCreate += "AS\r\n";
            tmpDef.CommandCreate += "BEGIN\r\n";
            tmpDef.CommandCreate += "  -- nach 10 Tagen Download erneut versuchen\r\n";
            // Entries with ResultText 'Downloaded' that were checked more than ten days ago are
            // deleted before the read. If a type's newest entry was one of them, an older
            // remaining entry or no row is returned. Example: 'Downloaded' checked 12 days ago
            // with nothing later leaves the next read with no record of a download.
            tmpDef.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -10, getdate())) AND ResultText = 'Downloaded'\r\n";
            tmpDef.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            tmpDef.CommandCreate += "END\r\n";
            tmpDef.CommandDrop = "";
            tmpDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            tmpDef.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";

            lstProcs.Add(tmpDef);
        }

        #endregion
    }
}
