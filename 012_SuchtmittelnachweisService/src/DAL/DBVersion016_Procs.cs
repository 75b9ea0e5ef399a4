/*
 * Registers the T-SQL stored procedures of this database version. InitProcs fills one DBDefinition
 * per procedure and appends it to the inherited lstProcs list in declaration order. Each
 * definition holds a name, a CREATE PROCEDURE script joined from CRLF-terminated lines, and a drop
 * script that checks sys.procedures first. Several procedures call others by name. The stock query
 * spGetLagerstand feeds the inventory, year-end and reorganisation procedures, and the
 * consistency-check pair wraps supplier rebooking, so renamed procedures or changed result shapes
 * must be changed in every caller. The C# side only builds strings and opens no connection.
 */
using System.Windows.Forms;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion016 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Each region creates a fresh DBDefinition, fills it and adds it to lstProcs before the
        /// next region replaces the local reference, so every procedure keeps its own object in the
        /// list. Nothing here clears lstProcs, so a second call of this method appends every
        /// definition again.
        /// </summary>
        public void InitProcs()
        {
            // This one local reference serves all regions. Every region follows the same steps:
            // assign a new DBDefinition, set Name, build CommandCreate by appending lines to an
            // empty string, build CommandDrop the same way, then add the object to the list.
            // Because the list stores the reference before it is reassigned, later regions never
            // overwrite earlier entries.
            DBDefinition definition;

            #region UpdateGesamtBezeichnung

            // Builds the display name of one StaerkeStueck row from its parts and writes it to
            // GesamtBezeichnung. The procedure reads nothing from the table, so every part arrives
            // as a parameter. The stored name is only as current as the arguments the caller
            // passes.
            definition = new DBDefinition();
            definition.Name = "UpdateGesamtBezeichnung";

            definition.CommandCreate = "";
            // @StaerkeAngabe is compared as text. Only NULL and the exact string '0' suppress the
            // strength part; a value such as ' 0' with a leading blank or '0.0' is still appended.
            // The count part needs @HatStueckZahl = 1 and a non-null @StueckZahl.
            definition.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            definition.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            // Worked example: @Bezeichnung 'Mittel', @StaerkeAngabe '  10 mg', @HatStueckZahl 1,
            // @StueckZahl 20 and @Einheit 'Stk' give 'Mittel 10 mg - 20 Stk'; LTRIM strips the
            // leading blanks of the strength only. With @HatStueckZahl 0 the same call gives
            // 'Mittel 10 mg', and with @StaerkeAngabe '0' just 'Mittel'.
            definition.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // The count test is nested inside the strength block, so a count is never shown
            // without a strength. When the strength test fails, @StueckZahl and @Einheit are
            // ignored entirely.
            definition.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            definition.CommandCreate += "    BEGIN \r\n";
            definition.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            definition.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            // Under the default CONCAT_NULL_YIELDS_NULL setting, a NULL @Einheit with a present
            // count turns the whole name into NULL. The parts can also exceed the 250 characters
            // of the variable: 100 + 1 + 100 + 3 + 10 + 1 + 50 = 265. In that case SET keeps the
            // first 250 characters and raises no error.
            definition.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            definition.CommandCreate += "    END\r\n";
            // Only the row with the matching key changes. An unknown @StaerkeStueckNr updates no
            // rows and raises no error.
            definition.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            // The IF EXISTS guard makes each drop script repeatable. When the procedure is
            // missing, the DROP is skipped instead of failing, so a drop can run before the
            // matching create on a database that never had the procedure.
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";

            // The definition is added only after both scripts are complete. Any later change to
            // the same object would show up in the list entry too, because the list holds the
            // reference and not a copy.
            this.lstProcs.Add(definition);

            #endregion

            #region spGetJournalCS

            // Returns, for one year, a single text column that combines four change indicators,
            // for use as a change fingerprint. If ChangesetInformation has no row for @Jahr, the
            // result set is empty. spUpdateChangesetInformation keeps one row per year that occurs
            // in Beleg.
            definition = new DBDefinition();
            definition.Name = "spGetJournalCS";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // Col1 is built as A__B__C__D. A is PositionsCount of the year, B the number of
            // Abschluss rows, C the largest Abschluss.LastChanged or 0, and D is PosLastChanged +
            // BelegLastChanged. Example: counts 120 and 3, Abschluss value 5001 and changeset
            // values 9000 and 876 give '120__3__5001__9876'.
            definition.CommandCreate += "  SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            definition.CommandCreate += "  + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            // Parts B and C read the whole Abschluss table, not only @Jahr. Any Abschluss change
            // therefore alters the string of every year, while A and D follow only the year's own
            // positions and Belege.
            definition.CommandCreate += "  + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
            definition.CommandCreate += "  + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetAbschlussCS

            // Returns only the largest Abschluss.LastChanged, the same value spGetJournalCS puts
            // in its third part, as a single row. Coalesce turns the NULL that MAX yields on an
            // empty table into 0, so a result row always exists.
            definition = new DBDefinition();
            definition.Name = "spGetAbschlussCS";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region GetLagerstand

            // Computes stock per StaerkeStueck as of @Stichtag. The base is the latest opening
            // (EB) Beleg up to that year, and later non-EB postings up to the cut-off date are
            // added to it. @StaerkeStueckNr -1 selects every item and any other value one item.
            // @BelegNummerExclude -1 and -2 switch the exclusion off, while a positive number
            // removes that Beleg and limits same-day postings to lower BelegNr. @AddDetails 1 adds
            // master-data columns.
            definition = new DBDefinition();
            definition.Name = "spGetLagerstand";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @Jahr int\r\n";
            // YEAR(@Stichtag) drives every year filter below. A NULL @Stichtag makes @Jahr NULL,
            // so each comparison with it is unknown, both temporary tables stay empty and the
            // procedure returns no rows.
            definition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            definition.CommandCreate += "    \r\n";
            // #ttBestandInfo holds one row per item with BestandsJahr, the latest year up to @Jahr
            // with an EB position for it, and LastOrder, the latest Datum of a BelegArt 0 Beleg.
            // Example: EB positions in Y-3 and Y-1 with @Jahr Y give BestandsJahr Y-1. Without any
            // EB position BestandsJahr is NULL. LastOrder covers whole years up to @Jahr, so it
            // can lie after @Stichtag.
            definition.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            definition.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            definition.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            definition.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            definition.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            definition.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            definition.CommandCreate += "    LEFT JOIN Position \r\n";
            definition.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            definition.CommandCreate += "    LEFT JOIN Beleg \r\n";
            definition.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The Jahr filter applies to the left-joined Beleg. Where the joins found no Beleg,
            // Jahr is NULL and the row is dropped. An item without any posting up to @Jahr
            // therefore gets no row here and no stock line in the result.
            definition.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            definition.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            definition.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            definition.CommandCreate += "  \r\n";
            // These five columns, in this order and with these types, are the shape the INSERT ...
            // EXEC callers capture. Those callers are spCheckCanDoInventur,
            // spCheckCanDoJahresabschluss, spDoJahresAbschluss and spDoReorganisation. Adding,
            // removing or reordering a column here needs the same change in each of their tables,
            // or their INSERT fails.
            definition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            definition.CommandCreate += "  SELECT \r\n";
            definition.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            definition.CommandCreate += "     GesamtBezeichnung,\r\n";
            definition.CommandCreate += "     BestandsJahr, \r\n";
            definition.CommandCreate += "     LastOrder,\r\n";
            definition.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            definition.CommandCreate += "    FROM Position \r\n";
            definition.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN keeps #ttBestandInfo as the driving side. The WHERE clause below
            // tests Beleg columns, which are NULL on the outer-joined side, so an info row
            // survives only when at least one posting of that item passes every test. The grouping
            // then adds up that item's qualifying Menge.
            definition.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            definition.CommandCreate += "    WHERE \r\n";
            definition.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            definition.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // Values -1 and -2 switch the single-Beleg exclusion off. Any other value, 0 included,
            // removes the Beleg whose BelegNr equals it from the sum, on every date and not only
            // on @Stichtag.
            definition.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            definition.CommandCreate += "     AND\r\n";
            definition.CommandCreate += "     (\r\n";
            definition.CommandCreate += "      -- EBBeleg dazuz\u00e4hlen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // EB branch: an opening Beleg counts only when it belongs to BestandsJahr, the newest
            // EB year of the item. Older EB Belege are skipped, because spDoJahresAbschluss writes
            // each opening quantity as the sum of everything before it. EB postings have no date
            // test, so one dated on @Stichtag itself still counts.
            definition.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            definition.CommandCreate += "      OR\r\n";
            definition.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            definition.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            definition.CommandCreate += "      AND \r\n";
            definition.CommandCreate += "      (\t\r\n";
            definition.CommandCreate += "        (\r\n";
            definition.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // Non-EB branch without a base year: every posting in a year up to @Jahr that passes
            // the date test counts. That is the item's whole history, since no opening quantity
            // exists to start from.
            definition.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            definition.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (nat\u00fcrlich nur, wenn eine \u00fcbergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads as Datum < @Stichtag OR (Datum = @Stichtag
            // AND (code in 0, -1, -2 OR BelegNr < @BelegNummerExclude)). Example with
            // @BelegNummerExclude 500: same-day Belege 498 and 499 count, while 500 and 501 do
            // not. With -2 every same-day Beleg counts.
            definition.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            definition.CommandCreate += "        )\r\n";
            definition.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            definition.CommandCreate += "        (\r\n";
            // Non-EB branch with a base year: only postings from BestandsJahr onward are added, so
            // movements already folded into the opening quantity are not counted twice. Example:
            // BestandsJahr Y-1 and @Jahr Y give the EB quantity of Y-1 plus postings of Y-1 and Y
            // before the cut-off.
            definition.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            definition.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (nat\u00fcrlich nur, wenn eine \u00fcbergeben wurde)\r\n";
            definition.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            definition.CommandCreate += "        )\r\n";
            definition.CommandCreate += "      )\r\n";
            definition.CommandCreate += "     )\r\n";
            definition.CommandCreate += "     )\r\n";
            definition.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            definition.CommandCreate += "       GesamtBezeichnung,\r\n";
            definition.CommandCreate += "       BestandsJahr, \r\n";
            definition.CommandCreate += "       LastOrder\r\n";
            definition.CommandCreate += "       \r\n";
            // @AddDetails 0 returns exactly the five #ttLagerstand columns that the INSERT ...
            // EXEC callers expect. Any other value, NULL included, takes the ELSE branch, because
            // IF NULL = 0 is not true.
            definition.CommandCreate += "  IF @AddDetails = 0\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // The detail branch adds Suchtmittel and StaerkeStueck columns through left joins. A
            // stock row therefore stays even when its master rows are missing, with NULLs in the
            // added columns. GesamtBezeichnung appears twice, once from L.* and once from
            // StaerkeStueck.
            definition.CommandCreate += "  SELECT  L.*,\r\n";
            definition.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            definition.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            definition.CommandCreate += "          Suchtmittel.Typ,\r\n";
            definition.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            definition.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            definition.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            definition.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            definition.CommandCreate += "  FROM #ttLagerstand L\r\n";
            definition.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            definition.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            definition.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            definition.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            definition.CommandCreate += "  END\r\n";
            // Only #ttLagerstand is dropped explicitly. #ttBestandInfo, like any local temporary
            // table created inside a procedure, is removed by SQL Server when the procedure ends.
            definition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckCanDoInventur

            // Decides whether an inventory may be taken at @Stichtag and returns one row with the
            // verdict CanDo and four reason flags. Each check runs on its own and sets its own
            // flag, so several reasons can be reported together. CanDo is cleared only together
            // with a flag, so it stays 1 exactly when all four flags stay 0.
            definition = new DBDefinition();
            definition.Name = "spCheckCanDoInventur";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @Jahr int\r\n";
            definition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            definition.CommandCreate += "  SET @bCanDo = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            definition.CommandCreate += "  SET @bDBLeer = 0\r\n";
            definition.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            definition.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            definition.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob unsignierte Belege vorhanden sind\r\n";
            // Unsigned-document check across all years: a non-EB Beleg that has at least one
            // position but no Sig_Signator, or an Abschluss with Status 1 and no Sig_Signator.
            // Belege without positions and EB Belege never trip it. spCheckCanDoJahresabschluss
            // runs the same test limited to years up to @Jahr.
            definition.CommandCreate += "  IF(\r\n";
            definition.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            definition.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            definition.CommandCreate += "  ) \r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "    --Pr\u00fcft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // Closed-year check: true when some Beleg lies in a year up to @Jahr and an EB Beleg
            // exists in a later year. Example: postings in Y plus an EB Beleg for Y+1, written
            // when Y was closed, set JahrAbgeschlossen for a Stichtag in Y. A database whose only
            // Belege are later EB Belege does not trip it.
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            definition.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Er\u00f6ffnungsbeleg im n\u00e4chsten Jahr\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // Empty-database check: Beleg, Abschluss and Position must all be empty. A database
            // holding only master data counts as empty and cannot take an inventory.
            definition.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bDBLeer = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob es negativen Bestand gibt\r\n";
            // Anzahl is declared as decimal(10,3), the same as in spGetLagerstand, so fractional
            // stock values such as -0.4 keep their sign and are reported as negative.
            definition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Stock of all items (-1) at @Stichtag, with no Beleg excluded and every same-day
            // posting included (-2), without details (0). This matches the five-column
            // #ttLagerstand declared just above.
            definition.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            definition.CommandCreate += "  \r\n";
            // Because of the inner joins, only items whose StaerkeStueck and Suchtmittel rows both
            // exist are examined. Only rows with Flunitrazepam = 0 are tested; 1 and NULL are
            // skipped even when their stock is negative. Any value below zero, -0.001 included,
            // sets NegativerBestand.
            definition.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            definition.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            definition.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            definition.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschlie\u00dfen\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            // The result is one row with five bit columns. Unlike the year-end check, nothing is
            // stored in AbschlussCheck, so this verdict does not affect spDoJahresAbschluss.
            definition.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckCanDoJahresabschluss

            // Decides whether the year of @Stichtag may be closed. It returns one row with CanDo,
            // six numbered checks and two internal flags. It also replaces the content of
            // AbschlussCheck with CanDo, and that table is the only thing spDoJahresAbschluss
            // reads of this check. The stored verdict is always that of the latest call, whatever
            // date was passed.
            definition = new DBDefinition();
            definition.Name = "spCheckCanDoJahresabschluss";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @Jahr int\r\n";
            definition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            definition.CommandCreate += "  SET @bCanDo = 1\r\n";
            definition.CommandCreate += "  \r\n";
            // Not every flag blocks. Checks 3 and 4 are permissive outcomes of the date test and
            // leave CanDo untouched, while every other flag clears it. A caller must therefore
            // read CanDo, not whether any flag is set.
            definition.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            definition.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft ob NAD = NULL\r\n";
            // NULL @Stichtag sets check 1. Every later comparison with the NULL year is unknown,
            // so the database tests stay 0 and spGetLagerstand returns nothing. The date test then
            // falls through to its ELSE branch. The result is CanDo 0 with checks 1 and 2 both
            // set.
            definition.CommandCreate += "  IF(@Stichtag IS NULL)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SET @bCanDo = 0\r\n";
            definition.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // Blocks when an Abschluss of Typ 2 with Status 1 already exists for the year. Only
            // Abschluss rows are inspected here; an existing EB Beleg for the next year is caught
            // by spDoJahresAbschluss's own test.
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // Previous-year check: Belege exist up to Y-1, but no EB Beleg exists in any year up
            // to Y. Example: postings start in Y-2 and no year was ever closed, so the flag is set
            // for Y. An EB Beleg from any year up to Y clears it, and a database whose first
            // postings fall in Y is never flagged.
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            definition.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Er\u00f6ffnungsbeleg im aktuellen Jahr\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob es negativen Bestand gibt\r\n";
            // Same column types as in spCheckCanDoInventur: Anzahl keeps three decimal places.
            definition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Same stock call as in spCheckCanDoInventur, evaluated at the date passed in.
            // Postings dated after @Stichtag in the same year are therefore left out of the
            // negative-stock test.
            definition.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            definition.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            definition.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            definition.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschlie\u00dfen\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob es unsignierte Belege gibt\r\n";
            // Same unsigned-document test as in spCheckCanDoInventur, limited to Belege and
            // Abschluss rows up to @Jahr. Unsigned postings already made in the following year
            // therefore do not block closing the current one.
            definition.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            definition.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            definition.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            definition.CommandCreate += "    )\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCanDo = 0\r\n";
            definition.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            // Year, month and day come from one getdate() value, so all three parts refer to the
            // same instant. The server clock decides the date test, not the client's.
            definition.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            definition.CommandCreate += "  SET @aktTime = getdate()\r\n";
            definition.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            definition.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            definition.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            definition.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Pr\u00fcft, ob Abschluss schon durchgef\u00fchrt werden kann\r\n";
            // Date test, first match wins. A @Stichtag in an earlier calendar year than today sets
            // check 4. A @Stichtag in the current year while today is 31 December sets check 3.
            // Anything else, such as an earlier day of the current year or a future year, clears
            // CanDo and sets check 2. Example: closing Y works on 31 December of Y or in Y+1, but
            // not on 30 November of Y.
            definition.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "  SET @bCanDo = 0  \r\n";
            definition.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < n\u00e4chstes Abschlussdatum\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            // AbschlussCheck is emptied and refilled with one row holding the verdict.
            // spDoJahresAbschluss refuses to run while that row holds 0, so this table is the link
            // between the two procedures.
            definition.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            definition.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            definition.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            definition.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            definition.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            definition.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            definition.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            definition.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            definition.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            definition.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            definition.CommandCreate += "END\r\n";


            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDoJahresAbschluss

            // Closes year @Jahr. It creates the opening (EB) Beleg dated 1 January of the
            // following year and, when @InsertSums is 1, one opening position per item with the
            // stock carried over. Refusals use raiserror at severity 16, which does not stop
            // execution in SQL Server, so @bCheckPossible gates the insert block instead.
            definition = new DBDefinition();
            definition.Name = "spDoJahresAbschluss";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            definition.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            definition.CommandCreate += "  \r\n";
            // Reads the verdict stored by spCheckCanDoJahresabschluss. Only a stored 0 blocks; an
            // empty AbschlussCheck lets the procedure continue to its own tests.
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht m\u00f6glich!', 16, 2)\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            definition.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            definition.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            definition.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            definition.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            definition.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            definition.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            definition.CommandCreate += " -- BEGIN\r\n";
            definition.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += " --   raiserror('Abschluss nicht m\u00f6glich!', 16, 2)\r\n";
            definition.CommandCreate += " -- END\r\n";
            definition.CommandCreate += "  \r\n";
            // From here @Jahr is the year of the opening Beleg, Y+1 when closing Y. An EB Beleg
            // already present in Y+1 means Y is closed and stops the procedure.
            definition.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += "    raiserror('Ein Jahresabschluss existiert f\u00fcr dieses Jahr bereits!', 16, 2)\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // Previous-year test in shifted terms: Belege exist up to Y-1 (@Jahr - 2), but there
            // is no EB Beleg in Y (@Jahr - 1), so Y-1 was never closed. It sits in the ELSE
            // branch, so one call reports at most one of the two messages.
            definition.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            definition.CommandCreate += "    BEGIN\r\n";
            definition.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += "      raiserror('Schlie\u00dfen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            definition.CommandCreate += "    END\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            definition.CommandCreate += "    SET @BelegNummer = 0\r\n";
            definition.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // The dates are cast from text such as '01.01.' + year + ' 00:00', so their meaning
            // follows the session's DATEFORMAT. '01.01.' is 1 January either way, while '05.01.'
            // is 5 January under dmy and 1 May under mdy. @Datum becomes the EB Beleg's date, and
            // @Datum0501 is the cut-off for the before/after stock comparison.
            definition.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            definition.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            definition.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            definition.CommandCreate += "    DECLARE @BelegArt int\r\n";
            // The insert below writes BelegArt 102 together with IstEBBeleg 1 and BelegNummer 0.
            // 102 is one of the values spCheckConsistencyBeleg accepts. The signature fields come
            // from the parameters unchanged.
            definition.CommandCreate += "    SET @BelegArt = 102\r\n";
            definition.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            definition.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            definition.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the identity created by the INSERT in this scope, which is
            // the new BelegNr. The opening positions reference it, and it is returned when
            // @InsertSums is 0.
            definition.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            definition.CommandCreate += "    \r\n";
            // @Jahr goes back to the closed year Y, so that the quantity subquery and the AZ list
            // sum postings up to Y only.
            definition.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zur\u00fcck\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            definition.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            definition.CommandCreate += "    BEGIN   \r\n";
            // The "before" snapshot is taken while the EB Beleg exists but has no positions yet.
            // BestandsJahr is derived from positions, so the empty Beleg does not change the
            // result. The snapshot is the stock at @Datum0501 computed from the old base.
            definition.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            definition.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            definition.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            definition.CommandCreate += "      SELECT \r\n";
            // JournalNummer 0, PositionsNummer 1000 and Storniert 0 are fixed for every opening
            // position. spCheckConsistencyPosition ignores JournalNummer 0 in its uniqueness test,
            // so these many rows with 0 do not count as duplicates.
            definition.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            definition.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            // Opening quantity per item: the EB positions of its BestandsJahr plus all non-EB
            // postings from that year, or from the start when there is none, through Y. Unlike
            // spGetLagerstand there is no date cut-off, so every posting of Y counts. Coalesce
            // turns a NULL sum into 0, so every item listed in AZ receives a position, zero
            // quantities included.
            definition.CommandCreate += "         Coalesce(\r\n";
            definition.CommandCreate += "         (\r\n";
            definition.CommandCreate += "           SELECT Sum(Menge) \r\n";
            definition.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            definition.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            definition.CommandCreate += "           AND\r\n";
            definition.CommandCreate += "           (\r\n";
            definition.CommandCreate += "          -- EBBeleg dazuz\u00e4hlen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            definition.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            definition.CommandCreate += "          OR\r\n";
            definition.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            definition.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            definition.CommandCreate += "            AND \r\n";
            definition.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            definition.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            definition.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            definition.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            definition.CommandCreate += "            )\r\n";
            definition.CommandCreate += "          )\r\n";
            definition.CommandCreate += "           )\r\n";
            definition.CommandCreate += "        ), 0),\r\n";
            definition.CommandCreate += "        'Er\u00f6ffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            definition.CommandCreate += "      FROM \r\n";
            definition.CommandCreate += "      (\r\n";
            // AZ lists every StaerkeStueck with a posting in a year up to Y, together with its
            // latest EB year up to Y. As in spGetLagerstand, the Jahr filter on the left-joined
            // Beleg drops items that have no postings, so those items receive no opening position.
            definition.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            definition.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            definition.CommandCreate += "          LEFT JOIN Position \r\n";
            definition.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            definition.CommandCreate += "          LEFT JOIN Beleg \r\n";
            definition.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            definition.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            definition.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            definition.CommandCreate += "      ) AZ\r\n";
            definition.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            definition.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // The stock at @Datum0501 must be the same before and after the opening positions
            // exist. Afterwards BestandsJahr becomes Y+1 for the items with a new position, so
            // spGetLagerstand adds the new opening quantity to postings of Y+1 only. Equal results
            // show the opening quantity equals the carried-forward stock. Only items present in
            // both snapshots are compared.
            definition.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            definition.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            definition.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            definition.CommandCreate += "      BEGIN\r\n";
            definition.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            definition.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzpr\u00fcfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            // The message ends with CR LF. This procedure rolls nothing back, so the EB Beleg and
            // its positions remain unless the caller's transaction is undone.
            definition.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            definition.CommandCreate += "      END\r\n";
            definition.CommandCreate += "  END\r\n";
            // This ELSE belongs to IF(@InsertSums = 1). The new BelegNr is returned as a result
            // set only when no sums were inserted, so a caller that asks for sums receives no
            // BelegNr from this procedure.
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT @BelegNr\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDeleteJahresAbschluss

            // Reopens year @Jahr by deleting the EB Beleg of @Jahr + 1 and its positions. Refusals
            // use raiserror, which does not end the procedure, so @bCheckPossible guards the
            // delete.
            definition = new DBDefinition();
            definition.Name = "spDeleteJahresAbschluss";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // Every ReorgFlag of 1 in Position and Beleg is reset table-wide first. Afterwards the
            // only rows carrying flag 1 are those this call marks.
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            definition.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            definition.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += "    raiserror('Ein Jahresabschluss existiert f\u00fcr dieses Jahr nicht!', 16, 2)\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            // Closings must be undone newest first: an EB Beleg in any year after @Jahr + 1
            // blocks. Example: with Y and Y+1 both closed, reopening Y is refused until Y+1 has
            // been reopened. Both tests run independently, so both messages can appear in one
            // call.
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            definition.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DECLARE @BelegNr int\r\n";
            definition.CommandCreate += "    \r\n";
            // If more than one EB Beleg exists for that year, SELECT assigns from one of them, and
            // only that Beleg is removed.
            definition.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            definition.CommandCreate += "    \r\n";
            // Rows are flagged before they change, the same pattern spPositionsUmbuchung documents
            // for changing Menge. Positions are deleted before their Beleg because they reference
            // it by BelegNr. The matching Abschluss row is not touched here.
            definition.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            definition.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Hier wird nur der EB-Beleg gel\u00f6scht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spReOrderQueue

            // Renumbers SortOrderId within each of the queues 0 to 6, for scans no client holds
            // (ClientAliveSystemId NULL). Claimed scans keep their values during the renumbering,
            // and queues 7 and higher are not visited.
            definition = new DBDefinition();
            definition.Name = "spReOrderQueue";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @iQueue INT\r\n";
            definition.CommandCreate += "  SET @iQueue = 0\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // Multiplying the row number by 10 gives 10, 20, 30, … and leaves nine free values
            // between neighbours. A scan can therefore be given a place between two others without
            // renumbering the queue.
            definition.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            definition.CommandCreate += "    FROM\r\n";
            definition.CommandCreate += "    (\r\n";
            definition.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            definition.CommandCreate += "             SortOrderID, \r\n";
            // Ordinary values sort first by SortOrderId, then rows with SortOrderId 0, then rows
            // at or below -50000, with TemporaryScanId breaking ties. Example: 30, 0, -60000 and
            // 10 become 10→10, 30→20, 0→30, -60000→40. A NULL SortOrderId falls into the first
            // group and sorts ahead of all values there.
            definition.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            definition.CommandCreate += "      FROM TemporaryScan \r\n";
            definition.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            definition.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            definition.CommandCreate += "    )x\r\n";
            definition.CommandCreate += "    WHERE\r\n";
            definition.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spFillDatendienstId

            // Gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row that lacks one a
            // new GUID. newid() is evaluated per row, so each row gets its own value. Existing
            // GUIDs are never replaced, so repeated calls touch only rows added since.
            definition = new DBDefinition();
            definition.Name = "spFillDatendienstId";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  UPDATE Suchtmittel\r\n";
            definition.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            definition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            definition.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            definition.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            definition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            definition.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            definition.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            definition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spFillDatendienstIdLieferant

            // Same as spFillDatendienstId, for the Lieferant table only.
            definition = new DBDefinition();
            definition.Name = "spFillDatendienstIdLieferant";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  UPDATE Lieferant\r\n";
            definition.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            definition.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spMarkAllAsExported

            definition = new DBDefinition();
            // Sets DD_Exportiert on Lieferant and Suchtmittel rows with DD_Eigenpflege 0 and a
            // DatendienstGuid. Rows without a GUID are skipped, so they qualify only after the
            // fill procedures have run. StaerkeStueck and SubstanzUmrechnung rows are not marked.
            definition.Name = "spMarkAllStammdatenAsExported";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            definition.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region PositionsUmbuchung

            // Moves all postings from one StaerkeStueck to another and logs each change under
            // @TransId, which the caller supplies; spGetUmbuchungTransaction creates such ids.
            // Ordinary postings are simply re-pointed. Opening (EB) postings are merged, because
            // an EB Beleg may already hold a position for the target item. @oldSMNr and @newSMNr
            // are only written to the logs.
            definition = new DBDefinition();
            definition.Name = "spPositionsUmbuchung";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            definition.CommandCreate += "  --DECLARE @TransId int\r\n";
            definition.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            definition.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            definition.CommandCreate += "  -- vorher Protokollieren\r\n";
            // Logging precedes the update in each step. The log query finds rows through the old
            // StaerkeStueckNr, which the update then replaces, so swapping the two would log
            // nothing.
            definition.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            definition.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            definition.CommandCreate += "    FROM Position\r\n";
            definition.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            definition.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "  --dann Umbuchen\r\n";
            definition.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            definition.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            definition.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            // At this point only EB positions still carry @oldStaerkeStueckNr, because the update
            // above touched non-EB Belege only.
            definition.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            definition.CommandCreate += "  -- vorher Protokollieren\r\n";
            definition.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            definition.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            definition.CommandCreate += "    FROM Position\r\n";
            definition.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            definition.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            definition.CommandCreate += "  --Er\u00f6ffnungsbestandsbuchungen verschieben\r\n";
            // @Umbuchung holds one row per EB Beleg that has the old item, the new item or both.
            // SumMenge is their total, and OldPosNr/OldMenge and NewPosNr/NewMenge describe the
            // matching positions or are NULL. Example: old 5 and new 3 in one Beleg give SumMenge
            // 8 and both numbers; old 4 alone gives SumMenge 4 and NewPosNr NULL.
            definition.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            definition.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            definition.CommandCreate += "  FROM\r\n";
            definition.CommandCreate += "  (\r\n";
            definition.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            definition.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            definition.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            definition.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            definition.CommandCreate += "  )BestandSum\r\n";
            definition.CommandCreate += "  LEFT JOIN\r\n";
            definition.CommandCreate += "  (\r\n";
            definition.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            definition.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            definition.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            definition.CommandCreate += "  )ZeilenOld\r\n";
            definition.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            definition.CommandCreate += "  LEFT JOIN   \r\n";
            definition.CommandCreate += "  (  \r\n";
            definition.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            definition.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            definition.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            definition.CommandCreate += "  )ZeilenNew\r\n";
            definition.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            definition.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  -- Er\u00f6ffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            definition.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge ge\u00e4ndert werden kann\r\n";
            // Merge case, NewPosNr present: the target position first gets ReorgFlag 1, then its
            // Menge is set to SumMenge, as the SQL comment requires. In the example the new
            // position becomes 8. A Beleg holding only the new item also falls into this case and
            // gets its own Menge written back unchanged.
            definition.CommandCreate += "  UPDATE Position \r\n";
            definition.CommandCreate += "  SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            definition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            definition.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            definition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE Position \r\n";
            definition.CommandCreate += "  SET Menge = SumMenge \r\n";
            definition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            definition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            definition.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            definition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            definition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  -- Er\u00f6ffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // All Position flags are reset between steps, because the final DELETE removes every
            // row with ReorgFlag 1. Without this reset, the target positions flagged for the merge
            // would be deleted as well.
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            // Move case, NewPosNr NULL: the old position is flagged, then re-pointed to the new
            // item, and its flag is cleared in the same UPDATE. In the example the position
            // holding 4 simply changes its StaerkeStueckNr.
            definition.CommandCreate += "  UPDATE Position \r\n";
            definition.CommandCreate += "  SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            definition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            definition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            definition.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            definition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE Position \r\n";
            definition.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            definition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            definition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            definition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            definition.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            definition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum L\u00f6schen markieren\r\n";
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            definition.CommandCreate += "  \r\n";
            // The old positions of merged Belege now duplicate quantity already held by the target
            // position, so they are flagged. The join uses only BelegNr and PositionNr, which is
            // enough because OldPosNr came from an old-item row.
            definition.CommandCreate += "  UPDATE Position \r\n";
            definition.CommandCreate += "  SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            definition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            definition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            definition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  --Summenzeilen des alten StaerkeStueck l\u00f6schen\r\n";
            // The DELETE works table-wide on ReorgFlag = 1, which is why each earlier step reset
            // the flags. Only the merged-away old positions are removed. The procedure returns
            // @TransId as its result set.
            definition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SELECT @TransId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region PositionsUmbuchungLieferant

            // Moves every Beleg from one Lieferant to another, logging the affected BelegNr under
            // the caller's @TransId first. The update sits between spTempDisableConsistencyCheck
            // and spTempReEnableConsistencyCheck. The re-enable step runs both consistency checks,
            // refreshes ChangesetInformation when they pass, and issues ROLLBACK when one fails.
            definition = new DBDefinition();
            definition.Name = "spPositionsUmbuchungLieferant";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --DECLARE @TransId int\r\n";
            definition.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            definition.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            definition.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            definition.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            definition.CommandCreate += "  \r\n";
            // The disable call only adds a row to TemporaryCheckDisable. The re-enable call
            // removes it and runs the checks, so the two calls must always come as a pair around
            // the update.
            definition.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SELECT @TransId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spInsTemporaryScan

            // Stores one scanned document with its three image versions and barcode fields, and
            // returns the new TemporaryScanId. SET NOCOUNT ON suppresses the row-count messages,
            // so the caller reads result sets only.
            definition = new DBDefinition();
            definition.Name = "spInsTemporaryScan";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SET NOCOUNT ON\r\n";
            definition.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            definition.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            definition.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            definition.CommandCreate += "  \r\n";
            // When a client id is given, spClientAliveSystem_Alive refreshes that client's
            // heartbeat. It also releases scans of stale clients and returns the client row as its
            // own result set. The caller then receives two result sets: the client row first, the
            // new id second.
            definition.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY is read after the nested call and still returns the TemporaryScan id.
            // Identities created inside spClientAliveSystem_Alive belong to another scope and do
            // not affect it.
            definition.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDeleteTemporaryDocumentQueue

            // Empties queue @QueueId of scans no client holds. Claimed scans stay until their
            // client releases or deletes them.
            definition = new DBDefinition();
            definition.Name = "spDeleteTemporaryDocumentQueue";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SET NOCOUNT ON\r\n";
            definition.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClearDokumentsWithClientAliveSystemId

            // Deletes every scan claimed by the given client, in whatever queue it lies.
            definition = new DBDefinition();
            definition.Name = "spClearDokumentsWithClientAliveSystemId";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SET NOCOUNT ON\r\n";
            definition.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spActivateDokumentsWithClientAliveSystemId

            // Releases every scan claimed by the given client back to its queue. SortOrderId is
            // kept, unlike the cleanup procedures, which add 200000.
            definition = new DBDefinition();
            definition.Name = "spActivateDokumentsWithClientAliveSystemId";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SET NOCOUNT ON\r\n";
            definition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckConsistencyBeleg

            // Runs three independent tests on Beleg and returns @AllOk as a single row. RAISERROR
            // at severity 16 does not end the procedure, so each failing test sends its own
            // message and the final SELECT still runs.
            definition = new DBDefinition();
            definition.Name = "spCheckConsistencyBeleg";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            definition.CommandCreate += "  SET @AllOk = 1\r\n";
            // A new BelegArt must be added to this list before any Beleg of that kind is written,
            // or the check fails. The list includes 102, which spDoJahresAbschluss writes.
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  SELECT @AllOk\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckConsistencyPosition

            // Checks journal-number uniqueness and the presence of Erfasser data on Position. It
            // reports through RAISERROR messages plus a single @AllOk row, in the same way as
            // spCheckConsistencyBeleg.
            definition = new DBDefinition();
            definition.Name = "spCheckConsistencyPosition";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            definition.CommandCreate += "  SET @AllOk = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            definition.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // Journal numbers must be unique across Position and Abschluss together. UNION ALL
            // counts every occurrence and UNION counts distinct values, and the two differ exactly
            // when a number repeats. Example: Position 1, 2, 3 and Abschluss 3 give 4 against 3.
            // The <> 0 test drops 0 and NULL, so the opening positions written with 0 never
            // collide.
            definition.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            definition.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            definition.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzpr\u00fcfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            definition.CommandCreate += "    SET @AllOk = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  SELECT @AllOk\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spTempDisableConsistencyCheck

            // Adds one row with value 1 to TemporaryCheckDisable. spTempReEnableConsistencyCheck
            // and spUpdateChangesetInformation both delete every row of that table, so any number
            // of disable calls is undone by one of them.
            definition = new DBDefinition();
            definition.Name = "spTempDisableConsistencyCheck";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spTempReEnableConsistencyCheck

            // Ends a disabled phase. It empties TemporaryCheckDisable, runs the position check and
            // then the Beleg check, and calls spUpdateChangesetInformation only when both returned
            // 1. Each check's single @AllOk row is captured with INSERT ... EXEC.
            definition = new DBDefinition();
            definition.Name = "spTempReEnableConsistencyCheck";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            definition.CommandCreate += "  SET @bAllOk = 1\r\n";
            definition.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            definition.CommandCreate += "  \r\n";
            // The subquery must return at most one row. Each check returns @AllOk as one row, and
            // the table variable is emptied before the second check, so each test reads its own.
            definition.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bAllOk = 0\r\n";
            // ROLLBACK without a name undoes the open transaction back to its outermost BEGIN
            // TRAN, the caller's changes included. @bAllOk makes sure the changeset refresh is
            // skipped afterwards.
            definition.CommandCreate += "    ROLLBACK\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SET @bAllOk = 0\r\n";
            definition.CommandCreate += "    ROLLBACK\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdateChangesetInformation

            // Rebuilds ChangesetInformation so that it has one row per year occurring in Beleg.
            // First it clears TemporaryCheckDisable and runs both consistency checks, whose @AllOk
            // results do not influence what follows.
            definition = new DBDefinition();
            definition.Name = "spUpdateChangesetInformation";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";

            definition.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            definition.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            definition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            definition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            definition.CommandCreate += "  \r\n";

            definition.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            definition.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            definition.CommandCreate += "  \r\n";
            // Years are synchronised in two steps: missing years are inserted with zeros, and rows
            // for years no longer found in Beleg are deleted. With the update below,
            // spGetJournalCS then finds a row for every year that has Belege.
            definition.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            definition.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            // x holds per year the largest Position and Beleg LastChanged as bigint, plus the
            // number of joined rows. Each joined row is one position, so PosCount counts
            // positions, not Belege. Years whose Belege have no positions are missing from x, so
            // their rows keep their previous values, zeros for newly inserted years.
            definition.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            definition.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            definition.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            definition.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            definition.CommandCreate += "  FROM\r\n";
            definition.CommandCreate += "  (\r\n";
            definition.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            definition.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            definition.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            definition.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            definition.CommandCreate += "    FROM Position \r\n";
            definition.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            definition.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            definition.CommandCreate += "  ) x\r\n";
            definition.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDoReorganisation

            // Deletes all bookings and related data of years up to @Jahr, but only when @Jahr is
            // closed, meaning an EB Beleg exists for @Jahr + 1. That opening Beleg holds the
            // carried-forward stock, so removing older years must not change stock computed in
            // @Jahr + 1. Before/after snapshots at @Datum0501 verify this.
            definition = new DBDefinition();
            definition.Name = "spDoReorganisation";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";

            definition.CommandCreate += "  --Zu l\u00f6schende Informationen\r\n";
            definition.CommandCreate += "  --Abschluss -> OK\r\n";
            definition.CommandCreate += "  --Beleg -> OK\r\n";
            definition.CommandCreate += "  --BelegConf -> OK\r\n";
            definition.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            definition.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            definition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            definition.CommandCreate += "  --Dokument -> OK\r\n";
            definition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            definition.CommandCreate += "  --Position -> OK\r\n";
            definition.CommandCreate += "  --Protokoll -> OK\r\n";

            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // @Datum0501 lies in @Jahr + 1, after the opening Beleg's date, so both snapshots use
            // that opening Beleg as their base. As in spDoJahresAbschluss, the text cast follows
            // the session's DATEFORMAT.
            definition.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            definition.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "    --Alle zur Sicherheit zur\u00fccksetzen\r\n";
            // All four tables are reset before anything is flagged, because the deletes below
            // remove every row with ReorgFlag 1. A flag left from an earlier run would otherwise
            // delete unrelated rows.
            definition.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchf\u00fchren ... z.B.: 31.12.2008 -> alles <= 31.12.2008 l\u00f6schen\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "    --Abschl\u00fcsse zum L\u00f6schen markieren\r\n";
            definition.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Positionen und Belege zum L\u00f6schen markieren\r\n";
            // Positions are flagged through their Beleg's year, not a year of their own, so every
            // position of a deleted Beleg goes with it.
            definition.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Referenz in Beleg-R\u00fcckbest\u00e4tigungsinformationen l\u00f6schen\r\n";
            // BelegConf rows are kept but lose their link to deleted Belege. They are deleted
            // later by their own BuchungsDatum year, so a BelegConf can outlive its Beleg.
            definition.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Dokumenteintr\u00e4ge zum L\u00f6schen markieren\r\n";
            // Documents are flagged and deleted while DokumentZuordnung still exists, because the
            // link from a Beleg to its documents runs through that table. Deleting the assignments
            // first would leave this query no path to the documents.
            definition.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            definition.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            definition.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            definition.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            definition.CommandCreate += "                                                                )\r\n";
            definition.CommandCreate += "                   )\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Dokumenteintr\u00e4ge l\u00f6schen\r\n";
            definition.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "                   \r\n";
            definition.CommandCreate += "    --Dokumentzuordnungen l\u00f6schen\r\n";
            // The assignments are found through flagged Belege directly; DokumentZuordnung has no
            // ReorgFlag of its own in this procedure.
            definition.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            definition.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            definition.CommandCreate += "                           )\r\n";
            definition.CommandCreate += "    --Positionen, Belege, Abschl\u00fcsse l\u00f6schen\r\n";
            // References held by flagged rows are cleared before the deletes. A deleted Beleg or
            // position then no longer points at another row removed in the same pass.
            definition.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Setze KorrigiertVon auf NULL f\u00fcr alle Belege, f\u00fcr die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            definition.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            definition.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // First cross-year case: a kept correction Beleg whose Korrigiert points to a deleted
            // original. Its link is cleared while ReorgFlag is briefly 1, and the flag returns to
            // 0 before the deletes run, so the Beleg itself survives. The reset must come before
            // DELETE FROM Beleg, or these kept rows would be removed too.
            definition.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Setze Korrigiert auf NULL f\u00fcr alle Belege, f\u00fcr die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            definition.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            definition.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // Kept originals that still reference a deleted correction Beleg have their
            // KorrigiertVon cleared. ReorgFlag is toggled around the update in the same way.
            definition.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            definition.CommandCreate += "    \r\n";
            // Rows are deleted child first: Position, then Beleg, then Abschluss.
            definition.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --R\u00fcckbest\u00e4tigungsinformationen an SAP l\u00f6schen\r\n";
            // BelegConf data goes by the year of BuchungsDatum. Both child tables are cleared
            // before the BelegConf rows they reference.
            definition.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            definition.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            definition.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    --Protokolldaten l\u00f6schen\r\n";
            definition.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            definition.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            definition.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // Only items present in both snapshots are compared. A different Anzahl for any of
            // them raises the error and skips the success entry. No ROLLBACK is issued on this
            // path.
            definition.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            definition.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            definition.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            definition.CommandCreate += "     BEGIN\r\n";
            definition.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            definition.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzpr\u00fcfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            definition.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            definition.CommandCreate += "     END\r\n";
            definition.CommandCreate += "     ELSE\r\n";
            definition.CommandCreate += "     BEGIN\r\n";
            definition.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            // Success is logged as Protokoll Typ 10001 with user 'SQL'. The year follows the
            // period directly, without a space.
            definition.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            definition.CommandCreate += "      END\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // Without a closing for @Jahr, nothing has been flagged or deleted. The failure is
            // written to Protokoll and raised, then ROLLBACK ends the caller's open transaction.
            definition.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            definition.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schlie\u00dfen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            definition.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schlie\u00dfen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            definition.CommandCreate += "    ROLLBACK\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spInsertPZNStrichcode

            // Adds one PZN/EAN pair. Longer values are cut to 7 and 13 characters without an
            // error, because SQL Server truncates string arguments to the parameter length.
            definition = new DBDefinition();
            definition.Name = "spInsertPZNStrichcode";
            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClearPZNStrichcode

            // Removes every PZNBarcode row, so together with spInsertPZNStrichcode the table can
            // be reloaded from scratch.
            definition = new DBDefinition();
            definition.Name = "spClearPZNStrichcode";
            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region Umbuchungsaktion: Ins-/SELECT-Prozeduren

            #region spGetUmbuchungTransaction

            // Creates an UmbuchungTransaction row stamped with server time and returns its
            // identity cast to INT. INT is the type of the @TransId parameters of the rebooking
            // and logging procedures.
            definition = new DBDefinition();
            definition.Name = "spGetUmbuchungTransaction";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            definition.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spInsUmbuchungOrigData

            // Stores one original record as text, keyed by @DataType, @OldId and @TransId,
            // together with the version number of its XML.
            definition = new DBDefinition();
            definition.Name = "spInsUmbuchungOrigData";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            definition.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #endregion

            #region Umbuchungsaktion: Delete-Prozeduren

            #region spDeleteNewData

            // Removes everything that lacks an AltbestandKey: the documents and assignments of
            // such Belege and Abschluss rows, the rows themselves, all BelegConf data, and every
            // Protokoll entry whose Typ differs from @ALTDATEN. Master data is left in place.
            // Flags are reset first, then the flag-then-delete pattern of spDoReorganisation
            // follows.
            definition = new DBDefinition();
            definition.Name = "spDeleteNewData";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --Zu l\u00f6schende Informationen\r\n";
            definition.CommandCreate += "  --Abschluss -> OK\r\n";
            definition.CommandCreate += "  --Beleg -> OK\r\n";
            definition.CommandCreate += "  --BelegConf -> OK\r\n";
            definition.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            definition.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            definition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            definition.CommandCreate += "  --Dokument -> OK\r\n";
            definition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            definition.CommandCreate += "  --Position -> OK\r\n";
            definition.CommandCreate += "  --Protokoll -> OK\r\n";
            definition.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            definition.CommandCreate += "  --Suchtmittel -> OK\r\n";
            definition.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            definition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Markieren der zu l\u00f6schenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A Beleg's documents are removed when it has at least one position without
            // AltbestandKey, or no positions at all. A Beleg mixing both kinds loses its documents
            // here. Belege without positions also match in spDeleteOldData.
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            definition.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            definition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                            WHERE \r\n";
            definition.CommandCreate += "                                 (\r\n";
            definition.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            definition.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            definition.CommandCreate += "                                  ) \r\n";
            definition.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            definition.CommandCreate += "                                 )\r\n";
            definition.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            definition.CommandCreate += "                          )\r\n";
            definition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            definition.CommandCreate += "              )\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Markieren der zu l\u00f6schenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                WHERE \r\n";
            definition.CommandCreate += "                   (\r\n";
            definition.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            definition.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            definition.CommandCreate += "                    ) \r\n";
            definition.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            definition.CommandCreate += "                   )\r\n";
            definition.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            definition.CommandCreate += "              )\r\n";
            definition.CommandCreate += "              \r\n";
            definition.CommandCreate += "  --Dokumente von Abschl\u00fcssen l\u00f6schen\r\n";
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            definition.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            definition.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            definition.CommandCreate += "                      )\r\n";
            definition.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            definition.CommandCreate += "              )\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Dokumentzuordnungen von Abschl\u00fcssen l\u00f6schen\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            definition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            definition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            definition.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "              \r\n";
            // Positions and Belege are flagged independently by their own AltbestandKey. A
            // position without a key inside a Beleg that has one is therefore deleted, while the
            // Beleg stays.
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            definition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            definition.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            definition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Referenzen entfernen, damit es beim L\u00f6schen nicht zu Problemen kommt\r\n";
            definition.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) l\u00f6schen\r\n";
            // Kept Belege whose KorrigiertVon points at a Beleg about to be deleted have that link
            // cleared first, so no surviving row refers to a deleted one.
            definition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Alle R\u00fcckbest\u00e4tigungs-Daten an SAP l\u00f6schen\r\n";
            // All BelegConf-related data is removed regardless of year or key, child tables first.
            definition.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            definition.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            definition.CommandCreate += "  DELETE FROM BelegConf\r\n";
            definition.CommandCreate += "                 \r\n";
            definition.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            definition.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            definition.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            definition.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            definition.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            definition.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            definition.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            definition.CommandCreate += "  --\t\t\t\t)\r\n";
            definition.CommandCreate += "          \r\n";
            definition.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            definition.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            definition.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            definition.CommandCreate += "    \r\n";
            // Protokoll rows of any Typ other than @ALTDATEN are deleted. Rows with NULL Typ stay,
            // because NULL <> @ALTDATEN is unknown.
            definition.CommandCreate += "  DELETE FROM Protokoll WHERE Typ <> @ALTDATEN\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDeleteOldData

            // Counterpart of spDeleteNewData: removes what carries an AltbestandKey, then
            // self-maintained master data (DD_Eigenpflege 1) that nothing references any more, and
            // finally the Protokoll rows of Typ @ALTDATEN.
            definition = new DBDefinition();
            definition.Name = "spDeleteOldData";

            definition.CommandCreate = "";

            definition.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --Zu l\u00f6schende Informationen\r\n";
            definition.CommandCreate += "  --Abschluss -> OK\r\n";
            definition.CommandCreate += "  --Beleg -> OK\r\n";
            definition.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            definition.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            definition.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            definition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
            definition.CommandCreate += "  --Dokument -> OK\r\n";
            definition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            definition.CommandCreate += "  --Lieferant -> OK\r\n";
            definition.CommandCreate += "  --Position -> OK\r\n";
            definition.CommandCreate += "  --Protokoll -> OK\r\n";
            definition.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            definition.CommandCreate += "  --Suchtmittel -> OK\r\n";
            definition.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            definition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Markieren der zu l\u00f6schenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            definition.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            definition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                            WHERE \r\n";
            definition.CommandCreate += "                              (\r\n";
            definition.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            definition.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            definition.CommandCreate += "                                      )\r\n";
            definition.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            definition.CommandCreate += "                                )\r\n";
            definition.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            definition.CommandCreate += "                          )\r\n";
            definition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            definition.CommandCreate += "            )\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Markieren der zu l\u00f6schenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            definition.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            definition.CommandCreate += "                    WHERE (\r\n";
            definition.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            definition.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            definition.CommandCreate += "                            ) \r\n";
            definition.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            definition.CommandCreate += "                        )\r\n";
            definition.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            definition.CommandCreate += "              )\r\n";
            definition.CommandCreate += "              \r\n";
            definition.CommandCreate += "  --Dokumente von Abschl\u00fcssen l\u00f6schen\r\n";
            definition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            definition.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            definition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            definition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            definition.CommandCreate += "                          )\r\n";
            definition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            definition.CommandCreate += "            )\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Dokumentzuordnungen von Abschl\u00fcssen l\u00f6schen\r\n";
            definition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            definition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            definition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            definition.CommandCreate += "                              \r\n";
            definition.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "                              \r\n";
            definition.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            definition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  --Referenzen entfernen, damit es beim L\u00f6schen nicht zu Problemen kommt\r\n";
            definition.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            // Master data is removed bottom-up: first StaerkeStueck without positions, then
            // SubstanzUmrechnung and Suchtmittel whose StaerkeStueck rows are all gone. Deleting
            // StaerkeStueck first is what lets a Suchtmittel become unreferenced within the same
            // call.
            definition.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            definition.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            definition.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            definition.CommandCreate += "    WHERE EXISTS(\r\n";
            definition.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            definition.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            definition.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            definition.CommandCreate += "          )\r\n";
            definition.CommandCreate += "          \r\n";
            definition.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            definition.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            definition.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // Lieferant rows go only when no Beleg references them, which the Beleg deletes above
            // can bring about.
            definition.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
            definition.CommandCreate += "    \r\n";
            // Only Protokoll rows whose Typ equals @ALTDATEN are removed; rows with NULL Typ stay
            // here as well.
            definition.CommandCreate += "  DELETE FROM Protokoll WHERE Typ = @ALTDATEN\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #endregion
            
            #region spCreateDokDB

            // Creates a separate document database for year @Jahr, named after the current
            // database plus 'Dok_' and the year: database X and year Y give XDok_Y. It does
            // nothing when a DokumentDBInfo row for the year or a database with that name already
            // exists, so repeated calls for one year are harmless.
            definition = new DBDefinition();
            definition.Name = "spCreateDokDB";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            definition.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            definition.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    BEGIN TRY\r\n";
            definition.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            definition.CommandCreate += "      SET @DBId = newid()\r\n";
            definition.CommandCreate += "    \r\n";
            // Database and table names cannot be parameters, so each statement is built as text
            // and run with exec. Three-part names such as @DBName.dbo.DokumentDaten reach the new
            // database without switching to it.
            definition.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            definition.CommandCreate += "      '( ' + \r\n";
            definition.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            definition.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            definition.CommandCreate += "      ') ')\r\n";
            definition.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            definition.CommandCreate += "      '('  + \r\n";
            definition.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            definition.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            definition.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            definition.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            definition.CommandCreate += "      ') ')\r\n";
            definition.CommandCreate += "      \r\n";
            // The insert text embeds the GUID and name inside doubled single quotes. @InsertInto
            // holds 200 characters, and SET cuts off anything longer, which a long database name
            // can reach.
            definition.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
            definition.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            definition.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "      exec(@InsertInto)\r\n";
            definition.CommandCreate += "      \r\n";
            // The local registry row is written last, after the new database is complete. Its
            // existence then marks the year as created for both the guard above and spUpdateDokDB.
            definition.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            definition.CommandCreate += "    END TRY\r\n";
            definition.CommandCreate += "    BEGIN CATCH\r\n";
            // On failure the half-built database is dropped. The inner TRY swallows any error from
            // that drop, so the procedure still reaches its own raiserror. The caller sees only
            // this message with the database name, not the original error text.
            definition.CommandCreate += "      BEGIN TRY\r\n";
            definition.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrt\u00fcmliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            definition.CommandCreate += "      END TRY\r\n";
            definition.CommandCreate += "      BEGIN CATCH\r\n";
            definition.CommandCreate += "      END CATCH\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            definition.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            definition.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            definition.CommandCreate += "    END CATCH\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdateDokDB

            // Upgrades the document database of @Jahr by one step. @SollVersion 101 and 102 each
            // run their own block, and any other value changes nothing. Steps are not cumulative,
            // so 101 must be applied before 102 in separate calls. Nothing happens when
            // DokumentDBInfo has no row for the year.
            definition = new DBDefinition();
            definition.Name = "spUpdateDokDB";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            definition.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    BEGIN TRY\r\n";
            definition.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            definition.CommandCreate += "      SET @DBId = newid()\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            definition.CommandCreate += "      BEGIN\r\n";
            // Version 101 adds a bit column UebungsModus with default 0, creates a DBVersion table
            // holding 101, and records the version in DokumentDBInfo. A second run fails at the
            // ALTER, because the column exists, and ends in the CATCH message.
            definition.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            definition.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            definition.CommandCreate += "        '('  + \r\n";
            definition.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            definition.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            definition.CommandCreate += "        ') ')\r\n";
            definition.CommandCreate += "        \r\n";
            definition.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            definition.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            definition.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            definition.CommandCreate += "        \r\n";
            definition.CommandCreate += "        exec(@InsertInto)\r\n";
            definition.CommandCreate += "        \r\n";
            definition.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            definition.CommandCreate += "      END\r\n";
            definition.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            definition.CommandCreate += "      BEGIN\r\n";
            // A 'use' inside exec switches the database only for that dynamic batch, so every
            // statement here repeats it. The block sets the owner, creates three database users
            // for their logins when missing, and grants reader and writer roles to one user and
            // db_owner to the others. It records version 102 there and locally, then sets recovery
            // to SIMPLE.
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            definition.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            definition.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            definition.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            definition.CommandCreate += "             \r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            definition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            definition.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            definition.CommandCreate += "        \r\n";
            definition.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            definition.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            definition.CommandCreate += "      END\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "    END TRY\r\n";
            // Any error in either block lands here and is replaced by one message naming the
            // database. Statements that completed before the error are not undone.
            definition.CommandCreate += "    BEGIN CATCH\r\n";
            definition.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            definition.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            definition.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            definition.CommandCreate += "    END CATCH\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            definition.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUploadSystemTryGetId

            // Lets one upload worker register as the single active one. Stale registrations, or
            // with @KillOther all of them, are removed, and their claimed BelegConf rows are
            // released. A row is inserted and returned only when no registration remains, so an
            // empty result means another live worker holds the slot.
            definition = new DBDefinition();
            definition.Name = "spUploadSystemTryGetId";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // The rows are copied into a throwaway table variable so that HOLDLOCK and TABLOCKX
            // take an exclusive lock on UploadSystem. The lock lasts until the surrounding
            // transaction ends, which in autocommit mode is the end of this statement. The other
            // upload procedures take the same lock first.
            definition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  -- alte Threads entfernen\r\n";
            definition.CommandCreate += "  IF(@KillOther = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // @KillOther 1 removes every registration, the caller's earlier one included. Their
            // BelegConf rows get status 6, which the SQL comment names UPLOAD_CANCELED, and lose
            // their owner.
            definition.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            definition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            definition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            // Without @KillOther, a registration is stale when its ThreadLastAlive lies more than
            // 5 minutes before or after server time, and its BelegConf rows get status 2. Example:
            // a worker last seen 6 minutes ago is removed, while one seen 4 minutes ago keeps the
            // slot and this call returns nothing.
            definition.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            definition.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten G\u00fcltigkeit pro Thread\r\n";
            definition.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            definition.CommandCreate += "         \r\n";
            definition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            definition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            definition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            definition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            definition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            definition.CommandCreate += "    \r\n";
            // The delete comes after the BelegConf updates, because those updates find the
            // affected rows through UploadSystem rows with DeleteFlag 1.
            definition.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            definition.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUploadSystemDie

            // Removes the caller's registration by ThreadId and returns its claimed BelegConf rows
            // to status 2, so another worker can take them. Rows flagged by an earlier call are
            // removed as well.
            definition = new DBDefinition();
            definition.Name = "spUploadSystemDie";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  -- alte Threads entfernen\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            definition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            definition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            definition.CommandCreate += "END\r\n";


            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUploadSystemAlive

            // Heartbeat: refreshes ThreadLastAlive and returns the caller's row. An empty result
            // means the registration is gone, for example after another worker's stale cleanup,
            // and the caller no longer holds the slot.
            definition = new DBDefinition();
            definition.Name = "spUploadSystemAlive";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUploadSystemTakeBeleg

            // Hands one BelegConf to a registered worker by setting status 5 and the worker's
            // UploadSystemId, then returns its number. Unregistered callers, and calls that find
            // no candidate, get no result set.
            definition = new DBDefinition();
            definition.Name = "spUploadSystemTakeBeleg";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --LOCKING\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  --LOCKING ENDE\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            definition.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    IF(@Specific = 0)\r\n";
            definition.CommandCreate += "    BEGIN\r\n";
            // @Specific 0 takes the lowest BelegConfNr above @MinId that is in status 1, 2 or 6,
            // untried within the last 60 minutes and below 15 tries. Example: with @MinId 100, 101
            // tried 10 minutes ago and 105 never tried, 105 is taken. Passing the last returned
            // number as @MinId walks through the queue.
            definition.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            definition.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            definition.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            definition.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            definition.CommandCreate += "    END\r\n";
            definition.CommandCreate += "    ELSE\r\n";
            definition.CommandCreate += "    BEGIN\r\n";
            // @Specific 1 takes exactly @MinId if its status is 1, 2 or 6, without the retry-time
            // and try-count limits.
            definition.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            definition.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            definition.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            definition.CommandCreate += "    END\r\n";
            definition.CommandCreate += "      \r\n";
            // @BelegConfNr stays NULL when the SELECT matched no row, so nothing is claimed and no
            // result set is returned.
            definition.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)\r\n";
            definition.CommandCreate += "    BEGIN\r\n";
            definition.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            definition.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            definition.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            definition.CommandCreate += "    END\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUploadSystemPutBeleg

            // Records the outcome of an upload: the new status, release of ownership, FirstTry set
            // only once, LastTry now and UploadTries plus one. Once 15 tries are counted, the
            // non-specific take in spUploadSystemTakeBeleg skips the row.
            definition = new DBDefinition();
            definition.Name = "spUploadSystemPutBeleg";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  --LOCKING\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  --LOCKING ENDE\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            definition.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            definition.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            definition.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            definition.CommandCreate += "                 LastTry = getdate(),\r\n";
            definition.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            definition.CommandCreate += "                 \r\n";
            // The update matches only while this worker still owns the BelegConf. A result that
            // arrives after a cleanup released the row changes nothing.
            definition.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBelegConfGetChanged

            // Returns BelegConf rows whose LastChanged, read as bigint, exceeds the value passed
            // in. Passing the largest value received so far yields only newer changes.
            definition = new DBDefinition();
            definition.Name = "spBelegConfGetChanged";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            definition.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBelegConfGetStatusUpdates

            // Same filter as spBelegConfGetChanged, with ConfStatus added to each row.
            definition = new DBDefinition();
            definition.Name = "spBelegConfGetStatusUpdates";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            definition.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBelegConfGetUeberfaellige

            // Lists BelegConf rows outside status 3, 4 and 7 whose first try was yesterday and
            // whose last try is today, by server calendar date. Comparing day, month and year
            // separately equals comparing the date part. Example: a first try late yesterday with
            // a last try early today qualifies, while a first try two days ago does not.
            definition = new DBDefinition();
            definition.Name = "spBelegConfGetUeberfaellige";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            definition.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            definition.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            definition.CommandCreate += "  SET @tempDate = getdate()\r\n";
            definition.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            definition.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            definition.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            definition.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            definition.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            definition.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            definition.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            definition.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            definition.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            definition.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_GetId

            // Registers a client by ClientName and Node. An existing registration only gets its
            // heartbeat refreshed and returns no row; otherwise a new row with @Scan is inserted
            // and returned. The exclusive lock on ClientAliveSystem, taken the same way by the
            // procedures below, orders competing calls for the duration of the transaction.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_GetId";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            definition.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            definition.CommandCreate += "    \r\n";
            definition.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_Alive

            // Heartbeat for one client: it refreshes ClientLastAlive, runs the stale cleanup for
            // all clients, then returns this client's row. The refresh comes first, so the caller
            // is not removed by its own cleanup. An unknown id returns an empty result.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_Alive";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_Die

            // Deletes the client's registration. The cleanup then returns its claimed scans to
            // their queues, because their ClientAliveSystemId no longer matches a live client.
            // Running the cleanup before the delete would leave those scans claimed.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_Die";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_MarkTemporaryScanWithThread

            // Claims one scan for a client. Success is 1 only when the client is registered and
            // the scan unclaimed; otherwise it is 0. The UPDATE repeats the unclaimed test, so a
            // scan that is already claimed stays with its holder.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            definition.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            definition.CommandCreate += "    SELECT 1 as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT 0 as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_GiveBackTemporaryScanWithThread

            // Releases a scan this client holds and sets the SortOrderId the client passes. A scan
            // held by another client, or no client at all, is left alone and 0 is returned.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            definition.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "      \r\n";
            // Success is text here: @@ROWCOUNT of the UPDATE plus '_1', so one released row gives
            // '1_1', while the other branch returns the number 0. @@ROWCOUNT must be read directly
            // after the UPDATE, because any statement in between resets it.
            definition.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT 0 as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_DeleteTemporaryScanWithThread

            // Deletes a scan only while this client holds it, and reports Success 1 or 0.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            definition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "    SELECT 1 as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT 0 as Success\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spClientAliveSystem_CleanupThreads

            // Removes stale client registrations and releases their scans. It takes no lock
            // itself; spClientAliveSystem_Alive and spClientAliveSystem_Die hold the
            // ClientAliveSystem lock when they call it.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_CleanupThreads";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // @KillAll 1 removes every non-scanning client (Scan 0), whatever its age. Otherwise
            // the limits are 1 minute either side of server time for Scan 0 and 15 minutes for
            // Scan 1. Example: a scanning client silent for 10 minutes stays, while a non-scanning
            // one silent for 2 minutes is removed.
            definition.CommandCreate += "  IF(@KillAll = 1)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            definition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    -- alte Threads entfernen\r\n";
            definition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            definition.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten G\u00fcltigkeit pro Thread\r\n";
            definition.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            definition.CommandCreate += "          AND Scan = 0\r\n";
            definition.CommandCreate += "         \r\n";
            definition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            definition.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten G\u00fcltigkeit pro Thread f\u00fcr Scans\r\n";
            definition.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            definition.CommandCreate += "          AND Scan = 1\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  \r\n";
            // Scans whose holder is not a live, unflagged client are released and their
            // SortOrderId raised by 200000, so 30 becomes 200030 and sorts after ordinary entries
            // until spReOrderQueue renumbers. Unclaimed scans are untouched, because NULL NOT IN
            // (…) is unknown.
            definition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            definition.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            definition.CommandCreate += "END\r\n";


            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";

            this.lstProcs.Add(definition);

            #endregion


            #region spClientAliveSystem_DeleteDBUpdLock

            // Removes clients whose Node starts with @Node followed by a pattern around UPD, then
            // releases their scans like the cleanup does. In LIKE, '_' matches any one character,
            // so '%_UPD_%' needs 'UPD' with at least one character before and after it. Unlike the
            // other client procedures, this one takes no table lock.
            definition = new DBDefinition();
            definition.Name = "spClientAliveSystem_DeleteDBUpdLock";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            definition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            definition.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            definition.CommandCreate += "      \r\n";
            definition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetBelegNummern

            // Returns Belege changed since @LastChanged whose Datum lies within the last three
            // months by server time. Older Belege are left out even when they have changed.
            definition = new DBDefinition();
            definition.Name = "spGetBelegNummern";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            definition.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            definition.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            definition.CommandCreate += "    FROM Beleg \r\n";
            definition.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetEANPZNCS

            // Returns one nvarchar(20) value MX derived from COUNT(*) and MAX(LastChanged) of
            // PZNBarcode. On an empty table the maximum contributes 0 through Coalesce.
            definition = new DBDefinition();
            definition.Name = "spGetEANPZNCS";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetEANPZN

            // Returns every EAN/PZN pair, with no filter and no defined order.
            definition = new DBDefinition();
            definition.Name = "spGetEANPZN";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetTemporaryScanBarcodeInfo

            // Returns the barcode fields of the scans a client holds, without the three image
            // columns.
            definition = new DBDefinition();
            definition.Name = "spGetTemporaryScanBarcodeInfo";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            definition.CommandCreate += "  FROM TemporaryScan \r\n";
            definition.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spMoveTemporaryScansToOtherQueue

            // Moves all scans held by a client to another queue. The claim and SortOrderId stay
            // unchanged.
            definition = new DBDefinition();
            definition.Name = "spMoveTemporaryScansToOtherQueue";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            definition.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spMoveSingleTemporaryScanToOtherQueue

            // Moves one scan to @QueueId and gives it the SortOrderId of a row already in that
            // queue. If the queue holds several rows, the assignment keeps one of their values in
            // no specified order; if it is empty, @SortOrderId stays NULL. Coalesce supplies 10
            // only for a row whose SortOrderId is NULL.
            definition = new DBDefinition();
            definition.Name = "spMoveSingleTemporaryScanToOtherQueue";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            definition.CommandCreate += "  SELECT @SortOrderId = Coalesce(SortOrderId, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            definition.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckLBBarcodeFound

            // Answers with one bit whether any scan held by the client has NAR or HERNAR set.
            definition = new DBDefinition();
            definition.Name = "spCheckLBBarcodeFound";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCheckKBBarcodeFound

            // Same as spCheckLBBarcodeFound, testing SVNr, RezeptNr or SGVignetteNr instead.
            definition = new DBDefinition();
            definition.Name = "spCheckKBBarcodeFound";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spDeleteAllSuchtmittelandLieferanten

            // Deletes all master data, but only while no Position exists; otherwise it raises an
            // error. @Yes must be 1, and any other value deletes nothing. Tables go from dependent
            // to referenced: SubstanzUmrechnung, StaerkeStueck, Suchtmittel, Lieferant, then
            // DatendienstInfo.
            definition = new DBDefinition();
            definition.Name = "spDeleteAllSuchtmittelandLieferanten";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gel\u00f6scht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    IF (@Yes = 1)\r\n";
            definition.CommandCreate += "    BEGIN\r\n";
            definition.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            definition.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            definition.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            definition.CommandCreate += "      DELETE FROM Lieferant\r\n";
            definition.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            definition.CommandCreate += "    END\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCanDeleteAllSuchtmittelandLieferanten

            // Applies the same Position test as spDeleteAllSuchtmittelandLieferanten and returns
            // it as a bit: 1 when that delete would be allowed.
            definition = new DBDefinition();
            definition.Name = "spCanDeleteAllSuchtmittelandLieferanten";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCanDeleteSuchtmittel

            // Returns 0 when any Position uses one of the Suchtmittel's StaerkeStueck rows, else
            // 1. An unknown SuchtmittelNr yields 1.
            definition = new DBDefinition();
            definition.Name = "spCanDeleteSuchtmittel";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spCanDeleteLieferant

            // Returns 0 when any Beleg references the Lieferant, else 1.
            definition = new DBDefinition();
            definition.Name = "spCanDeleteLieferant";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "  ELSE\r\n";
            definition.CommandCreate += "  BEGIN\r\n";
            definition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            definition.CommandCreate += "  END\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdate_GetLastUpdate

            // @Typ is declared as char without a length, which SQL Server reads as char(1), so
            // only the first character of the argument is compared. Returns the newest row of that
            // Typ by UpdateInfoId, or no row.
            definition = new DBDefinition();
            definition.Name = "spUpdate_GetLastUpdate";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdate_InsLastUpdate

            // Adds one UpdateInfo row. @Typ is char(1) here too, so longer values are cut to their
            // first character.
            definition = new DBDefinition();
            definition.Name = "spUpdate_InsLastUpdate";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            definition.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spGetLastEingespieltenDatendienst

            // Returns the ten newest DatendienstInfo rows of Typ 3 or 4, ordered by Datum.
            definition = new DBDefinition();
            definition.Name = "spGetLastEingespieltenDatendienst";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            definition.CommandCreate += "    WHERE Typ = 3 OR Typ = 4 -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            definition.CommandCreate += "  ORDER BY Datum DESC\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdateInfo_GetOldFilesToDelete

            // Returns every UpdateInfo row except the newest of each Typ. Example: Typ 'A' with
            // ids 3, 7 and 9 yields 3 and 7.
            definition = new DBDefinition();
            definition.Name = "spUpdateInfo_GetOldFilesToDelete";


            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spUpdate_DeleteUpdateInfo

            // Deletes one UpdateInfo row by id; an unknown id deletes nothing.
            definition = new DBDefinition();
            definition.Name = "spUpdate_DeleteUpdateInfo";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBackup_GetBackupHistory

            // Lists the last full backup (type 'D') per database from the msdb history, then adds
            // user databases with no recorded backup with NULL; database_id > 4 skips the four
            // system databases. '%_Upd' removes any name of at least four characters ending in
            // 'Upd', since '_' matches any character. The insert's ORDER BY fixes nothing; the
            // final SELECT sorts.
            definition = new DBDefinition();
            definition.Name = "spBackup_GetBackupHistory";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime)\r\n";
            definition.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup)\r\n";
            definition.CommandCreate += "  SELECT  \r\n";
            definition.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            definition.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            definition.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date \r\n";
            definition.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            definition.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            definition.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            definition.CommandCreate += "  GROUP BY \r\n";
            definition.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            definition.CommandCreate += "  ORDER BY  \r\n";
            definition.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            definition.CommandCreate += "     \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            definition.CommandCreate += "  SELECT name, NULL FROM sys.databases WHERE database_id > 4 AND name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            definition.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            definition.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBackup_ListDrives

            // Collects drives from two xp_fixeddrives calls. Each batch is labelled right after
            // its insert by filling Typ where it is still NULL. A drive returned by both calls
            // appears once: Min picks 'Festplatte', which sorts before the other label, and the
            // smaller free-space value.
            definition = new DBDefinition();
            definition.Name = "spBackup_ListDrives";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            definition.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            definition.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatentr\u00e4ger\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatentr\u00e4ger' WHERE Typ IS NULL\r\n";
            definition.CommandCreate += "  \r\n";
            definition.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBackup_GetSettings

            // Returns the backup path, time and generation count from Parameter, one row per
            // Parameter row.
            definition = new DBDefinition();
            definition.Name = "spBackup_GetSettings";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spSettings_GetURL

            // Returns StammURL from Parameter, one row per Parameter row.
            definition = new DBDefinition();
            definition.Name = "spSettings_GetURL";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBackup_SetLastLogin

            // Adds one row per login with server time, so LoginInfo keeps the full history.
            definition = new DBDefinition();
            definition.Name = "spBackup_SetLastLogin";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";

            this.lstProcs.Add(definition);

            #endregion

            #region spBackup_GetLastLogin

            // Returns the time of the most recently inserted login row, chosen by LoginInfoId
            // rather than by the time value.
            definition = new DBDefinition();
            definition.Name = "spBackup_GetLastLogin";

            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            definition.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";

            this.lstProcs.Add(definition);

            #endregion
        }
    }
}
