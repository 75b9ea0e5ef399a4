/*
 * Registers the T-SQL stored procedures of this schema version. InitProcs builds one DBDefinition
 * per procedure, holding its name, the full CREATE PROCEDURE text in CommandCreate and a guarded
 * DROP in CommandDrop, and appends each one to lstProcs. The procedures call each other in groups.
 * spGetLagerstand computes stock and is captured by the inventory, year-end and reorganisation
 * procedures, which use it to check preconditions or to compare stock before and after a change.
 * The two consistency checks feed spTempReEnableConsistencyCheck and spUpdateChangesetInformation,
 * whose per-year stamps spGetJournalCS reads. The upload and client heartbeat procedures share a
 * lock-and-flag cleanup that also releases claimed TemporaryScan rows, and
 * spCheckCanDoJahresabschluss stores its verdict in AbschlussCheck, which spDoJahresAbschluss
 * reads, so the check has to run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion018 : DBVersionBase, IDBVersionInit
  {
    #region IDBVersionInit Members

    /// <summary>
    /// Fills lstProcs with one entry per procedure; the method itself only builds text and runs no
    /// SQL. Every block has the same shape: a new DBDefinition, a Name equal to the procedure name,
    /// the CREATE text appended line by line with CR LF endings, a DROP text that first looks the
    /// procedure up in sys.procedures, and then Add. When adding or renaming a procedure, keep
    /// Name, the name in the CREATE header and both names in the DROP text identical.
    /// </summary>
    public void InitProcs()
    {
      // Reused for every block. Each block assigns a fresh DBDefinition before filling it, and
      // that matters: lstProcs keeps the reference it was given, so filling the same object a
      // second time would overwrite the entry already added.
      DBDefinition dbDefinition = null;

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "UpdateGesamtBezeichnung";
      // CommandCreate must reach the server as a batch of its own, because CREATE PROCEDURE has to
      // be the first statement in its batch. For that reason none of these texts contains GO
      // separators or anything before the CREATE line.
      dbDefinition.CommandCreate = "";
      // Recomputes the display name stored in StaerkeStueck.GesamtBezeichnung from parts the
      // caller passes in; it reads no other table. Example: Bezeichnung 'Tropfen', StaerkeAngabe '
      // 10 mg', HatStueckZahl 1, StueckZahl 20 and Einheit 'ml' give 'Tropfen 10 mg - 20 ml'. The
      // result fits the 250-character variable when the parts stay within their declared sizes.
      dbDefinition.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
      dbDefinition.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
      dbDefinition.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
      // A strength of NULL or the literal '0' counts as no strength. The name then stays the bare
      // Bezeichnung, and the piece count is skipped as well even when HatStueckZahl is 1, because
      // that test sits inside this block.
      dbDefinition.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
      dbDefinition.CommandCreate += "    BEGIN \r\n";
      // LTRIM removes leading blanks only, so exactly one space separates name and strength
      // however the strength was padded on the left.
      dbDefinition.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
      dbDefinition.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      // An unknown StaerkeStueckNr updates no row and raises no error, so a caller cannot tell a
      // missing item from a successful update by errors alone.
      dbDefinition.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      // The DROP is guarded by a lookup in sys.procedures, so it can run even when the procedure
      // was never created. The name in the lookup must match the name in CREATE, or the drop
      // silently does nothing and a later CREATE fails because the procedure still exists.
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetJournalCS";
      dbDefinition.CommandCreate = "";
      // Returns one string column, Col1, built from counts and change stamps joined by '__'. The
      // string changes whenever any of its parts changes, so comparing two readings shows whether
      // journal data of @Jahr or closing data changed in between.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // ChangesetInformation gets a row for every year that has receipts when
      // spUpdateChangesetInformation runs. Without such a row only two parts are joined: the
      // number of Abschluss rows and their highest LastChanged, with Coalesce supplying 0 when
      // Abschluss is empty.
      dbDefinition.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
      dbDefinition.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // With a row for the year the string has four parts in this order: the stored position
      // count, the Abschluss count, the highest Abschluss LastChanged, and the sum of the stored
      // Position and Beleg stamps. Adding the two stamps folds them into one number that grows
      // when either of them grows.
      dbDefinition.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
      dbDefinition.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
      dbDefinition.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
      dbDefinition.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetProtokollCS";
      dbDefinition.CommandCreate = "";
      // Returns a single Result string: 'empty' when Protokoll has no rows, otherwise the row
      // count and the highest ProtokollNr joined by '__', e.g. 12 rows with highest number 57 give
      // '12__57'. Because the count is included, removing old entries, as spDoReorganisation does,
      // changes the string even when no new entry was written.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
      // TOP 1 in descending order assigns nothing when the table is empty, so @ProtokollNr keeps
      // its initial NULL, which the IS NULL test below relies on.
      dbDefinition.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
      dbDefinition.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
      dbDefinition.CommandCreate += "    SELECT 'empty' as Result\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetAbschlussCS";
      dbDefinition.CommandCreate = "";
      // Returns only the highest LastChanged of Abschluss as an unnamed column, or 0 through
      // Coalesce when the table has no rows.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetLagerstand";
      dbDefinition.CommandCreate = "";
      // Computes the stock of each StaerkeStueck at @Stichtag. @StaerkeStueckNr -1 selects every
      // item. @BelegNummerExclude -1 or -2 excludes nothing; any other value drops that receipt
      // and, at the exact reference time, counts only receipts with a lower BelegNr, while 0 keeps
      // the full tie rule. @AddDetails 0 returns exactly the five #ttLagerstand columns, which
      // other procedures capture with INSERT ... EXEC; 1 adds master data for display.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @Jahr int\r\n";
      // Only the year of @Stichtag bounds the first step; the exact cut-off at @Stichtag is
      // applied later against Beleg.Datum.
      dbDefinition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Holds one row per item with its latest opening-balance year up to @Jahr and its latest
      // order date. The stock sum below is driven by this table, so an item missing here gets no
      // stock row.
      dbDefinition.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
      dbDefinition.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
      dbDefinition.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
      // BestandsJahr is the newest year, not after @Jahr, of an opening-balance receipt
      // (IstEBBeleg = 1) that holds this item. It is NULL when the item has none, and then the sum
      // below counts all ordinary history instead.
      dbDefinition.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
      // LastOrder is the latest Datum among receipts with BelegArt 0. It is only carried through
      // to the result and does not affect Anzahl.
      dbDefinition.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
      dbDefinition.CommandCreate += "  FROM StaerkeStueck SS \r\n";
      dbDefinition.CommandCreate += "    LEFT JOIN Position \r\n";
      dbDefinition.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "    LEFT JOIN Beleg \r\n";
      dbDefinition.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
      // Jahr resolves to Beleg's year here. A row whose joins found no receipt has a NULL year,
      // which never satisfies <=, so items without any receipt up to @Jahr drop out here and do
      // not reach the result at all.
      dbDefinition.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
      dbDefinition.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
      dbDefinition.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
      dbDefinition.CommandCreate += "  SELECT \r\n";
      dbDefinition.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
      dbDefinition.CommandCreate += "     GesamtBezeichnung,\r\n";
      dbDefinition.CommandCreate += "     BestandsJahr, \r\n";
      dbDefinition.CommandCreate += "     LastOrder,\r\n";
      dbDefinition.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
      dbDefinition.CommandCreate += "    FROM Position \r\n";
      dbDefinition.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
      // The RIGHT JOIN starts from #ttBestandInfo so every item is a candidate, but the conditions
      // on Beleg columns below still remove rows without a matching posting. An item therefore
      // appears only if at least one of its postings passes every filter; otherwise it is absent
      // rather than listed with zero.
      dbDefinition.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "    WHERE \r\n";
      dbDefinition.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
      dbDefinition.CommandCreate += "    AND Jahr <= @Jahr\r\n";
      // A positive @BelegNummerExclude removes that one receipt from the sum, whatever its date.
      dbDefinition.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
      dbDefinition.CommandCreate += "     AND\r\n";
      dbDefinition.CommandCreate += "     (\r\n";
      dbDefinition.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
      // An opening-balance receipt counts only when it belongs to BestandsJahr itself, so older
      // balances, which the newest balance already includes, are not added again. Example:
      // balances of 100 in Y-1 and 80 in Y with @Jahr = Y count only the 80.
      dbDefinition.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
      dbDefinition.CommandCreate += "      OR\r\n";
      dbDefinition.CommandCreate += "      -- wenn kein EBBeleg\r\n";
      dbDefinition.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
      dbDefinition.CommandCreate += "      AND \r\n";
      dbDefinition.CommandCreate += "      (\t\r\n";
      dbDefinition.CommandCreate += "        (\r\n";
      dbDefinition.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
      dbDefinition.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
      dbDefinition.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
      // AND binds tighter than OR here, so the test reads Datum < @Stichtag OR (Datum = @Stichtag
      // AND tie rule). A receipt exactly at @Stichtag counts when no receipt number is given (0,
      // -1, -2) or when its BelegNr is lower; e.g. with 50 passed, receipts 48 and 49 at that
      // moment count and 51 does not.
      dbDefinition.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
      dbDefinition.CommandCreate += "        )\r\n";
      dbDefinition.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
      dbDefinition.CommandCreate += "        (\r\n";
      // With a balance, only ordinary receipts from BestandsJahr onward are added on top of it.
      // Example: balance 80 in year Y, movements of -10 before @Stichtag and -5 after it give
      // Anzahl 70.
      dbDefinition.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
      dbDefinition.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
      dbDefinition.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
      dbDefinition.CommandCreate += "        )\r\n";
      dbDefinition.CommandCreate += "      )\r\n";
      dbDefinition.CommandCreate += "     )\r\n";
      dbDefinition.CommandCreate += "     )\r\n";
      // Grouping by the carried columns keeps them in the output. They hold one value per item, so
      // the result still has one row per StaerkeStueckNr.
      dbDefinition.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
      dbDefinition.CommandCreate += "       GesamtBezeichnung,\r\n";
      dbDefinition.CommandCreate += "       BestandsJahr, \r\n";
      dbDefinition.CommandCreate += "       LastOrder\r\n";
      dbDefinition.CommandCreate += "       \r\n";
      dbDefinition.CommandCreate += "  IF @AddDetails = 0\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // The column order (StaerkeStueckNr, GesamtBezeichnung, BestandsJahr, LastOrder, Anzahl) is
      // a contract. spCheckCanDoInventur, spCheckCanDoJahresabschluss, spDoJahresAbschluss and
      // spDoReorganisation insert this result by position into tables of the same shape, so adding
      // or reordering columns breaks all four. INSERT ... EXEC cannot be nested, so this procedure
      // must keep filling its own temp tables with plain INSERT ... SELECT.
      dbDefinition.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // The detail variant adds master data for display. GesamtBezeichnung then appears twice,
      // once from the temp table and once from StaerkeStueck, and the LEFT JOINs keep stock rows
      // even when no matching master row is found.
      dbDefinition.CommandCreate += "  SELECT  L.*,\r\n";
      dbDefinition.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
      dbDefinition.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
      dbDefinition.CommandCreate += "          Suchtmittel.Typ,\r\n";
      dbDefinition.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
      dbDefinition.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
      dbDefinition.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
      dbDefinition.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
      dbDefinition.CommandCreate += "  FROM #ttLagerstand L\r\n";
      dbDefinition.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
      dbDefinition.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
      dbDefinition.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      // Only #ttLagerstand is dropped explicitly; #ttBestandInfo, like any local temp table
      // created inside a procedure, disappears when the procedure ends.
      dbDefinition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckCanDoInventur";
      dbDefinition.CommandCreate = "";
      // Decides whether an inventory at @Stichtag may be taken and returns one row: CanDo plus one
      // flag per reason. Every failed check clears CanDo and sets its own flag, and no check skips
      // the others, so several flags can be 1 in the same result.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @Jahr int\r\n";
      dbDefinition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bCanDo = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bDBLeer = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
      dbDefinition.CommandCreate += "  IF(\r\n";
      // Counted as unsigned: an ordinary receipt that has at least one position but no
      // Sig_Signator, or a closing with Status 1 and no signer. Receipts without positions and
      // opening balances are ignored, and the check spans all years, not only the year of
      // @Stichtag.
      dbDefinition.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
      dbDefinition.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
      dbDefinition.CommandCreate += "  ) \r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
      // The year counts as closed when some receipt exists up to that year and an opening balance
      // exists in any later year. Example: @Jahr = Y with an opening balance for Y+1 blocks the
      // inventory. When every receipt lies after @Jahr the first condition fails and this check
      // passes.
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
      dbDefinition.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
      // Empty means Beleg, Abschluss and Position all have no rows; a single row in any one of
      // them is enough to pass.
      dbDefinition.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bDBLeer = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
      // Column order and count must match the result of spGetLagerstand with @AddDetails = 0,
      // because INSERT ... EXEC maps columns by position. Anzahl keeps three decimal places, so
      // fractional stock keeps its sign for the test afterwards.
      dbDefinition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
      // -1 asks for every item, -2 excludes no receipt, and 0 requests the bare five-column result
      // that matches #ttLagerstand.
      dbDefinition.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Any item with negative stock blocks, except items whose Suchtmittel has Flunitrazepam set.
      // Items without a matching StaerkeStueck or Suchtmittel row drop out through the inner joins
      // and cannot block.
      dbDefinition.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
      dbDefinition.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
      dbDefinition.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      // Single result row; when CanDo is 0 the flags tell which checks failed.
      dbDefinition.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckCanDoJahresabschluss";
      dbDefinition.CommandCreate = "";
      // Evaluates whether the year of @Stichtag can be closed and returns CanDo with eight flags.
      // It also stores CanDo in AbschlussCheck, which spDoJahresAbschluss consults, so this check
      // has to run before spDoJahresAbschluss for that gate to reflect current data.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @Jahr int\r\n";
      dbDefinition.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bCanDo = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
      // Empty means Beleg, Abschluss and Position all have no rows; this condition is what sets
      // Check_1_NAD_g_NULL.
      dbDefinition.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
      // A closing of Typ 2 with Status 1 for the same year marks the year as closed already and
      // clears CanDo.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
      // Blocks when receipts exist up to Y-1 but no opening balance exists up to Y, i.e. an
      // earlier year was never closed. The first year of data, with no earlier receipts, passes;
      // receipts in Y-1 with no opening balance anywhere block closing Y.
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
      dbDefinition.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
      dbDefinition.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
      // Same arguments as in spCheckCanDoInventur: all items, no excluded receipt, bare
      // five-column result.
      dbDefinition.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
      dbDefinition.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
      dbDefinition.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
      // Unlike the inventory check, only receipts and closings up to @Jahr count here, so unsigned
      // entries in later years do not block closing this year.
      dbDefinition.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
      dbDefinition.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
      dbDefinition.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
      dbDefinition.CommandCreate += "    )\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCanDo = 0\r\n";
      dbDefinition.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @aktTime datetime\r\n";
      dbDefinition.CommandCreate += "  SET @aktTime = getdate()\r\n";
      dbDefinition.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
      dbDefinition.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
      dbDefinition.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
      dbDefinition.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
      // Compares @Stichtag with the server clock. A Stichtag in an earlier calendar year passes
      // with Check_4; one in the current year passes with Check_3 only when today is 31 December;
      // anything else, including a Stichtag in a future year, clears CanDo and sets Check_2.
      // Check_3 and Check_4 only report and never clear CanDo.
      dbDefinition.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET @bCanDo = 0  \r\n";
      dbDefinition.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // AbschlussCheck is emptied first so it always holds the latest verdict as a single row;
      // spDoJahresAbschluss refuses to run while that row is 0.
      dbDefinition.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // CanDo comes first, then the flags in a fixed order; readers that use column positions
      // depend on this order.
      dbDefinition.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
      dbDefinition.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
      dbDefinition.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
      dbDefinition.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
      dbDefinition.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
      dbDefinition.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
      dbDefinition.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
      dbDefinition.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
      dbDefinition.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDoJahresAbschluss";
      dbDefinition.CommandCreate = "";
      // Closes year @Jahr by writing an opening-balance receipt dated on the first day of the next
      // year and, with @InsertSums = 1, one balance position per item. It then checks that the
      // stock at the '05.01.' date of the next year is unchanged. Signer data and @AltbestandKey
      // are copied onto every new row.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bCheckPossible = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Reads the verdict stored by spCheckCanDoJahresabschluss. Only a stored 0 blocks; an empty
      // AbschlussCheck table lets the closing go ahead. RAISERROR with severity 16 does not end
      // the procedure, so @bCheckPossible is what keeps the inserts below from running.
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
      dbDefinition.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      dbDefinition.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
      dbDefinition.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
      dbDefinition.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
      dbDefinition.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
      dbDefinition.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
      dbDefinition.CommandCreate += " -- BEGIN\r\n";
      dbDefinition.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
      dbDefinition.CommandCreate += " -- END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // From here @Jahr means the year of the new opening balance, Y+1; it is set back to Y before
      // the stock sums are computed.
      dbDefinition.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
      // A second closing of the same year is refused when an opening balance for Y+1 exists
      // already.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // With @Jahr now Y+1 this reads: receipts up to Y-1 exist but there is no opening balance
      // for Y, so the previous year must be closed first. The checks run one after another, so a
      // single call can return more than one error message.
      dbDefinition.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
      dbDefinition.CommandCreate += "    BEGIN\r\n";
      dbDefinition.CommandCreate += "      SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DECLARE @BelegNummer int\r\n";
      dbDefinition.CommandCreate += "    SET @BelegNummer = 0\r\n";
      dbDefinition.CommandCreate += "    DECLARE @Datum datetime\r\n";
      // '01.01.' reads the same in day-month and month-day order, so @Datum is midnight on the
      // first day of Y+1 under either date format.
      dbDefinition.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
      dbDefinition.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
      // Unlike @Datum, the '05.01.' literal depends on the session's DATEFORMAT: day-month order
      // yields the fifth of January, month-day order the first of May. spDoReorganisation builds
      // its cut-off date the same way.
      dbDefinition.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
      dbDefinition.CommandCreate += "    DECLARE @BelegArt int\r\n";
      // BelegArt 102 is one of the values spCheckConsistencyBeleg accepts; the receipt number is
      // fixed at 0 for opening balances created here.
      dbDefinition.CommandCreate += "    SET @BelegArt = 102\r\n";
      dbDefinition.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
      dbDefinition.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
      dbDefinition.CommandCreate += "    DECLARE @BelegNr int\r\n";
      // SCOPE_IDENTITY returns the key of the receipt inserted just above in this scope; the
      // balance positions below are attached to it.
      dbDefinition.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Back to Y, so the sums include all receipts of the year being closed.
      dbDefinition.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
      dbDefinition.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    IF(@InsertSums = 1)\r\n";
      dbDefinition.CommandCreate += "    BEGIN   \r\n";
      // Snapshot of stock at the '05.01.' date of Y+1, taken before any balance position exists;
      // it is compared with a second snapshot after the insert.
      dbDefinition.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
      dbDefinition.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // One position per item goes into the new receipt with JournalNummer 0, which
      // spCheckConsistencyPosition leaves out of its uniqueness test, and PositionsNummer 1000.
      dbDefinition.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
      dbDefinition.CommandCreate += "      SELECT \r\n";
      dbDefinition.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
      dbDefinition.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
      // The quantity follows the rules of spGetLagerstand but without a day cut-off: the item's
      // newest opening balance up to Y plus all ordinary receipts from that balance year through
      // Y, or all ordinary receipts up to Y when there is no balance. Coalesce writes 0 for an
      // item with no matching posting, so it still gets a position.
      dbDefinition.CommandCreate += "         Coalesce(\r\n";
      dbDefinition.CommandCreate += "         (\r\n";
      dbDefinition.CommandCreate += "           SELECT Sum(Menge) \r\n";
      dbDefinition.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbDefinition.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "           AND\r\n";
      dbDefinition.CommandCreate += "           (\r\n";
      dbDefinition.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
      dbDefinition.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
      dbDefinition.CommandCreate += "          OR\r\n";
      dbDefinition.CommandCreate += "          -- wenn kein EBBeleg\r\n";
      dbDefinition.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
      dbDefinition.CommandCreate += "            AND \r\n";
      dbDefinition.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
      dbDefinition.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
      dbDefinition.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
      dbDefinition.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
      dbDefinition.CommandCreate += "            )\r\n";
      dbDefinition.CommandCreate += "          )\r\n";
      dbDefinition.CommandCreate += "           )\r\n";
      dbDefinition.CommandCreate += "        ), 0),\r\n";
      dbDefinition.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
      dbDefinition.CommandCreate += "      FROM \r\n";
      dbDefinition.CommandCreate += "      (\r\n";
      // AZ lists each item that has postings in receipts up to Y together with its balance year;
      // an item whose postings all lie after Y gets no balance position.
      dbDefinition.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
      dbDefinition.CommandCreate += "        FROM StaerkeStueck SS \r\n";
      dbDefinition.CommandCreate += "          LEFT JOIN Position \r\n";
      dbDefinition.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "          LEFT JOIN Beleg \r\n";
      dbDefinition.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
      dbDefinition.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
      dbDefinition.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
      dbDefinition.CommandCreate += "      ) AZ\r\n";
      dbDefinition.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
      dbDefinition.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // Worked check: an old balance of 100 in Y, movements of -30 in Y and -5 in Y+1 before the
      // cut-off give 65 before. The new balance is 70, after it the newer balance year applies,
      // and the result is 70 - 5 = 65. Only items found in both snapshots are compared, and any
      // difference raises the error.
      dbDefinition.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      dbDefinition.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      dbDefinition.CommandCreate += "      BEGIN\r\n";
      dbDefinition.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
      // RAISERROR does not undo the receipt and positions inserted above; whether they stay
      // depends on the transaction the caller runs this in.
      dbDefinition.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      dbDefinition.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
      dbDefinition.CommandCreate += "      END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // The new receipt's key is returned as a result set only when no sums were inserted.
      dbDefinition.CommandCreate += "    SELECT @BelegNr\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDeleteJahresAbschluss";
      dbDefinition.CommandCreate = "";
      // Undoes the closing of @Jahr by deleting the opening-balance receipt of @Jahr + 1 and its
      // positions; Abschluss rows stay as they are. Closings have to be undone from the newest
      // year backwards.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Clears leftover ReorgFlag marks on all positions and receipts first, so only the rows
      // flagged below carry the mark.
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bCheckPossible = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
      dbDefinition.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // An opening balance in a year above Y+1 means a later year is still closed, and that blocks
      // undoing this one.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bCheckPossible = 0\r\n";
      dbDefinition.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DECLARE @BelegNr int\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Rows are flagged before they are deleted, positions before their receipt; the other
      // reorganising procedures in this file use the same flag-then-change order.
      dbDefinition.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spReOrderQueue";
      dbDefinition.CommandCreate = "";
      // Renumbers SortOrderId in steps of 10 for the unclaimed scans of each queue from 0 to 6.
      // Ordinary values come first in their own order, then 0, then values at or below -50000,
      // with ties broken by TemporaryScanId. Example: 15, 30, 0 and -60000 become 10, 20, 30 and
      // 40, and a value such as -5 counts as ordinary and sorts first. After one run every value
      // is positive.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @iQueue INT\r\n";
      dbDefinition.CommandCreate += "  SET @iQueue = 0\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // The queue range 0 to 6 is fixed here; scans in any other QueueId are never renumbered.
      dbDefinition.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
      dbDefinition.CommandCreate += "    FROM\r\n";
      dbDefinition.CommandCreate += "    (\r\n";
      dbDefinition.CommandCreate += "      SELECT TemporaryScanId, \r\n";
      dbDefinition.CommandCreate += "             SortOrderID, \r\n";
      dbDefinition.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
      dbDefinition.CommandCreate += "      FROM TemporaryScan \r\n";
      dbDefinition.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
      // Scans held by a client, with ClientAliveSystemId set, keep their SortOrderId and take no
      // part in the numbering.
      dbDefinition.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
      dbDefinition.CommandCreate += "    )x\r\n";
      dbDefinition.CommandCreate += "    WHERE\r\n";
      dbDefinition.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spFillDatendienstId";
      dbDefinition.CommandCreate = "";
      // Gives every Suchtmittel, StaerkeStueck and SubstanzUmrechnung row that lacks a
      // DatendienstGuid a new random GUID. Rows that already have one keep it, so repeated calls
      // change nothing further.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  UPDATE Suchtmittel\r\n";
      dbDefinition.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
      dbDefinition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      dbDefinition.CommandCreate += "  UPDATE StaerkeStueck\r\n";
      dbDefinition.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
      dbDefinition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      dbDefinition.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
      dbDefinition.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
      dbDefinition.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spFillDatendienstIdLieferant";
      dbDefinition.CommandCreate = "";
      // Same as spFillDatendienstId for Lieferant: only rows without a DatendienstGuid get one,
      // existing GUIDs stay.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  UPDATE Lieferant\r\n";
      dbDefinition.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
      dbDefinition.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spMarkAllStammdatenAsExported";
      dbDefinition.CommandCreate = "";
      // Sets DD_Exportiert on suppliers and Suchtmittel that are not locally maintained
      // (DD_Eigenpflege = 0) and already have a DatendienstGuid. Rows without a GUID stay unmarked
      // until a GUID is assigned and this runs again.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spPositionsUmbuchung";
      dbDefinition.CommandCreate = "";
      // Moves every posting of @oldStaerkeStueckNr to @newStaerkeStueckNr and logs each moved
      // position under @TransId, for instance a key from spGetUmbuchungTransaction. Ordinary
      // receipts are re-pointed; opening-balance receipts are merged so each keeps at most one
      // line for the new item. @oldSMNr and @newSMNr are only written to the log tables, and
      // @TransId is returned at the end.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --TransaktionsId ermitteln\r\n";
      dbDefinition.CommandCreate += "  --DECLARE @TransId int\r\n";
      dbDefinition.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
      dbDefinition.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
      dbDefinition.CommandCreate += "  -- vorher Protokollieren\r\n";
      // Logging comes before the update, because afterwards the positions no longer carry the old
      // item number; IstEBBeleg 0 marks these log rows as ordinary postings.
      dbDefinition.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
      dbDefinition.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
      dbDefinition.CommandCreate += "    FROM Position\r\n";
      dbDefinition.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "  --dann Umbuchen\r\n";
      dbDefinition.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
      dbDefinition.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
      dbDefinition.CommandCreate += "  -- vorher Protokollieren\r\n";
      // Runs after the ordinary positions were moved, so only opening-balance lines remain on the
      // old item and get logged with IstEBBeleg 1.
      dbDefinition.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
      dbDefinition.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
      dbDefinition.CommandCreate += "    FROM Position\r\n";
      dbDefinition.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
      dbDefinition.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
      // One row per opening-balance receipt that holds the old or the new item. SumMenge is the
      // total of both items' lines in that receipt, and OldPosNr/OldMenge and NewPosNr/NewMenge
      // describe each line, NULL when the receipt has no line for that item.
      dbDefinition.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
      // Example: a balance receipt with old 10 and new 5 gives SumMenge 15 with both position
      // numbers set; one with only old 10 gives SumMenge 10 and NewPosNr NULL; one with only new 5
      // gives OldPosNr NULL.
      dbDefinition.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
      dbDefinition.CommandCreate += "  FROM\r\n";
      dbDefinition.CommandCreate += "  (\r\n";
      dbDefinition.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
      dbDefinition.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
      dbDefinition.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
      dbDefinition.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
      dbDefinition.CommandCreate += "  )BestandSum\r\n";
      dbDefinition.CommandCreate += "  LEFT JOIN\r\n";
      dbDefinition.CommandCreate += "  (\r\n";
      dbDefinition.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
      dbDefinition.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
      dbDefinition.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
      dbDefinition.CommandCreate += "  )ZeilenOld\r\n";
      dbDefinition.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
      dbDefinition.CommandCreate += "  LEFT JOIN   \r\n";
      dbDefinition.CommandCreate += "  (  \r\n";
      dbDefinition.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
      dbDefinition.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
      dbDefinition.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
      dbDefinition.CommandCreate += "  )ZeilenNew\r\n";
      dbDefinition.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // The whole merge plan, with old and new quantities, is logged before any balance line
      // changes, so the merge can be reconstructed from PosUmbuchungenEB.
      dbDefinition.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
      dbDefinition.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
      dbDefinition.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
      // Case both lines, or only the new one, exist: the new item's line is flagged and its Menge
      // set to the combined sum, 5 becoming 15 in the example. Where only a new line exists,
      // SumMenge equals NewMenge and the quantity stays the same.
      dbDefinition.CommandCreate += "  UPDATE Position \r\n";
      dbDefinition.CommandCreate += "  SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
      dbDefinition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE Position \r\n";
      dbDefinition.CommandCreate += "  SET Menge = SumMenge \r\n";
      dbDefinition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
      dbDefinition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
      // Flags are cleared between steps because the final DELETE removes every Position with
      // ReorgFlag = 1 anywhere in the table; a flag left on the merged new lines would delete
      // them.
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE Position \r\n";
      dbDefinition.CommandCreate += "  SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      dbDefinition.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
      dbDefinition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Case only an old line exists: it is re-pointed to the new item and its flag cleared in the
      // same statement, so the final DELETE spares it.
      dbDefinition.CommandCreate += "  UPDATE Position \r\n";
      dbDefinition.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
      dbDefinition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      dbDefinition.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
      dbDefinition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Case both lines existed: the old line, now folded into the new one, is flagged for
      // deletion. Receipt and position number from @Umbuchung are enough to find it.
      dbDefinition.CommandCreate += "  UPDATE Position \r\n";
      dbDefinition.CommandCreate += "  SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
      dbDefinition.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
      // Given the resets before, this deletes exactly the old lines flagged just above; in the
      // example the old line of 10 disappears and only the line of 15 remains.
      dbDefinition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SELECT @TransId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spPositionsUmbuchungLieferant";
      dbDefinition.CommandCreate = "";
      // Moves all receipts from supplier @oldLiefNr to @newLiefNr and logs each receipt under
      // @TransId before the change. The update sits between spTempDisableConsistencyCheck and
      // spTempReEnableConsistencyCheck; the re-enable step reruns the consistency checks and rolls
      // back the open transaction if they fail. Returns @TransId.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --DECLARE @TransId int\r\n";
      dbDefinition.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
      dbDefinition.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
      // Logged first, because after the update the old supplier number no longer appears in Beleg.
      dbDefinition.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Has to follow the update: it removes the disable marker, reruns both checks and refreshes
      // ChangesetInformation when they pass.
      dbDefinition.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SELECT @TransId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spInsTemporaryScan";
      dbDefinition.CommandCreate = "";
      // Stores a scanned document with its image variants and recognised codes in TemporaryScan
      // and returns the new TemporaryScanId. A non-NULL @ClientAliveSystemId inserts the scan
      // already claimed by that client, so it stays out of spReOrderQueue and the unclaimed-only
      // deletes.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // NOCOUNT suppresses row-count messages, so the caller receives only result sets.
      dbDefinition.CommandCreate += "  SET NOCOUNT ON\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
      dbDefinition.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
      dbDefinition.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // An insert for a client also counts as that client's heartbeat. spClientAliveSystem_Alive
      // returns its own row, so in this case the caller receives that result set before the
      // identity.
      dbDefinition.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // SCOPE_IDENTITY is limited to the current scope, so the nested procedure call above cannot
      // change it; it still returns the key of the scan inserted here.
      dbDefinition.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDeleteTemporaryDocumentQueue";
      dbDefinition.CommandCreate = "";
      // Empties one queue, but only of scans no client holds; claimed scans stay until their
      // client releases or deletes them.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET NOCOUNT ON\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClearDokumentsWithClientAliveSystemId";
      dbDefinition.CommandCreate = "";
      // Deletes every scan held by the given client, regardless of queue.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET NOCOUNT ON\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spActivateDokumentsWithClientAliveSystemId";
      dbDefinition.CommandCreate = "";
      // Releases every scan held by the given client back into its queue with its SortOrderId
      // unchanged, unlike the cleanup procedures, which push released scans to the end.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SET NOCOUNT ON\r\n";
      dbDefinition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckConsistencyBeleg";
      dbDefinition.CommandCreate = "";
      // Checks all receipts for an unknown BelegArt, a missing Sig_Erfasser or a missing
      // Sig_Erfasser_Datum. Each failure raises its own error and clears @AllOk, and all three
      // checks always run, so several errors can arrive together with the final 0. The single 0/1
      // value is what spTempReEnableConsistencyCheck and spUpdateChangesetInformation capture.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      dbDefinition.CommandCreate += "  SET @AllOk = 1\r\n";
      // The accepted BelegArt values are this fixed list; any receipt type written elsewhere, such
      // as the 102 used by spDoJahresAbschluss, must appear here or this check fails.
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  SELECT @AllOk\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckConsistencyPosition";
      dbDefinition.CommandCreate = "";
      // Same pattern for positions: duplicate journal numbers, missing Sig_Erfasser, missing
      // Sig_Erfasser_Datum, each with its own error, and a final 0/1.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @AllOk BIT\r\n";
      dbDefinition.CommandCreate += "  SET @AllOk = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
      dbDefinition.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
      // Position and Abschluss share one journal number space, and 0 means no number and is
      // skipped. The full count is compared with the distinct count: Position 1, 2, 2 and
      // Abschluss 3 give 4 against 3, and a number used once in each table also counts as a
      // duplicate.
      dbDefinition.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
      dbDefinition.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
      dbDefinition.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    SET @AllOk = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  SELECT @AllOk\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spTempDisableConsistencyCheck";
      dbDefinition.CommandCreate = "";
      // Writes a marker row into TemporaryCheckDisable. It stays until
      // spTempReEnableConsistencyCheck or spUpdateChangesetInformation deletes every row there;
      // markers are not counted, so one re-enable clears any number of disables.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spTempReEnableConsistencyCheck";
      dbDefinition.CommandCreate = "";
      // Removes the disable marker, then runs both consistency checks. If either returns 0 it
      // rolls back; otherwise it refreshes ChangesetInformation.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
      dbDefinition.CommandCreate += "  SET @bAllOk = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      // INSERT ... EXEC captures the check's single 0/1 value in the table variable; the check's
      // error messages still reach the caller.
      dbDefinition.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bAllOk = 0\r\n";
      // A ROLLBACK inside a procedure undoes the outermost open transaction, including everything
      // the caller did in it, such as the supplier move in spPositionsUmbuchungLieferant. The
      // Beleg check below still runs afterwards.
      dbDefinition.CommandCreate += "    ROLLBACK\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      dbDefinition.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SET @bAllOk = 0\r\n";
      dbDefinition.CommandCreate += "    ROLLBACK\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(@bAllOk = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // Only reached when both checks passed; spUpdateChangesetInformation runs the same checks
      // once more before updating the per-year stamps.
      dbDefinition.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdateChangesetInformation";
      dbDefinition.CommandCreate = "";
      // Brings ChangesetInformation in line with Beleg: one row per year that has receipts,
      // holding the highest Position and Beleg LastChanged of that year and its number of
      // positions. spGetJournalCS turns these values into its change string.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Also clears any disable marker, so after this call the consistency checks are active again
      // whoever set the marker.
      dbDefinition.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
      // The checks' result rows are captured, so none reaches the caller; their errors still do.
      dbDefinition.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      dbDefinition.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
      dbDefinition.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
      // Every distinct receipt year, including years whose receipts have no positions.
      dbDefinition.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
      // New years start with zeros. A year with receipts but no positions keeps those zeros,
      // because the update below only covers years with at least one position.
      dbDefinition.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Years with no receipts left, for example after spDoReorganisation, lose their row.
      dbDefinition.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
      dbDefinition.CommandCreate += "  UPDATE ChangesetInformation\r\n";
      dbDefinition.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
      dbDefinition.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
      dbDefinition.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
      dbDefinition.CommandCreate += "  FROM\r\n";
      dbDefinition.CommandCreate += "  (\r\n";
      dbDefinition.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
      // Both stamps are cast to bigint, so spGetJournalCS can add them and print the sum as a
      // number.
      dbDefinition.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
      dbDefinition.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
      // Each joined row is one position, so the count is the number of positions in the year; e.g.
      // three receipts with 4, 0 and 2 positions give 6.
      dbDefinition.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
      dbDefinition.CommandCreate += "    FROM Position \r\n";
      dbDefinition.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
      dbDefinition.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
      dbDefinition.CommandCreate += "  ) x\r\n";
      dbDefinition.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDoReorganisation";
      dbDefinition.CommandCreate = "";
      // Deletes the data of @Jahr and all earlier years: closings, receipts, positions, their
      // documents and links, confirmation records and log entries. It runs only when @Jahr has
      // been closed, i.e. an opening balance for @Jahr + 1 exists, and afterwards checks that
      // stock at the '05.01.' date of @Jahr + 1 is unchanged. Example: @Jahr = Y removes
      // everything from Y and before.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --Zu löschende Informationen\r\n";
      dbDefinition.CommandCreate += "  --Abschluss -> OK\r\n";
      dbDefinition.CommandCreate += "  --Beleg -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegConf -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      dbDefinition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
      dbDefinition.CommandCreate += "  --Dokument -> OK\r\n";
      dbDefinition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      dbDefinition.CommandCreate += "  --Position -> OK\r\n";
      dbDefinition.CommandCreate += "  --Protokoll -> OK\r\n";
      // The opening balance of Y+1 carries the stock forward, which is why the deleted history is
      // no longer needed for later stock values.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
      dbDefinition.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
      // Snapshot before anything is deleted. Stock at a date in Y+1 starts from that year's
      // opening balance, so removing Y and earlier should leave every value as it is.
      dbDefinition.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
      // Stray flags are cleared first, because each DELETE below removes every row with ReorgFlag
      // = 1 regardless of its year.
      dbDefinition.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
      dbDefinition.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
      // Positions are flagged through their receipt's year, so a position is removed exactly when
      // its receipt is.
      dbDefinition.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
      // BelegConf rows stay for now but lose their link to receipts that are about to be deleted;
      // this has to happen before the receipts go.
      dbDefinition.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
      // Documents are found through DokumentZuordnung and the receipt flag, so this runs after the
      // receipts are flagged and before the links are deleted; deleting the links first would
      // leave nothing to match.
      dbDefinition.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
      dbDefinition.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
      dbDefinition.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "                                                                )\r\n";
      dbDefinition.CommandCreate += "                   )\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Dokumenteinträge löschen\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "                   \r\n";
      dbDefinition.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
      dbDefinition.CommandCreate += "                                AND ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "                           )\r\n";
      dbDefinition.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
      // Links held by flagged rows (AnbruchZu, Korrigiert, KorrigiertVon) are cleared before the
      // delete, so no row being deleted still refers to another.
      dbDefinition.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      dbDefinition.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
      // Collects kept receipts, from years after Y, whose Korrigiert points at a receipt being
      // deleted; their link is cleared so they can stay. Example: an original from Y is deleted,
      // and its correction from Y+1 stays and loses Korrigiert.
      dbDefinition.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Each kept receipt is flagged only for the length of its update and unflagged right after,
      // the flag-then-change pattern used elsewhere in this file. The reset has to follow, or the
      // DELETE below would remove these receipts.
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Emptied so the reverse case below starts from an empty list.
      dbDefinition.CommandCreate += "    DELETE FROM @tmpTable\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
      dbDefinition.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
      dbDefinition.CommandCreate += "    INSERT INTO @tmpTable\r\n";
      // The reverse case: an original that stays is corrected by a receipt that is being deleted.
      // Its KorrigiertVon link is cleared with the same flag pattern.
      dbDefinition.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Same flag, update and unflag sequence as above, here for the KorrigiertVon link.
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    DELETE FROM @tmpTable\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Children before parents: positions, then receipts, then closings.
      dbDefinition.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
      // The years of BuchungsDatum and Protokoll.Zeitpunkt are compared with @Jahr.
      dbDefinition.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
      // BelegConf goes last, after the two position tables that refer to it by BelegConfNr.
      dbDefinition.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    --Protokolldaten löschen\r\n";
      // The year of Zeitpunkt is compared with @Jahr.
      dbDefinition.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
      dbDefinition.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
      dbDefinition.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
      // Pairs are matched per item, so an item present in only one snapshot is not compared. A
      // mismatch raises an error but does not by itself undo the deletions.
      dbDefinition.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
      dbDefinition.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
      dbDefinition.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
      dbDefinition.CommandCreate += "     BEGIN\r\n";
      dbDefinition.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
      dbDefinition.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
      dbDefinition.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
      dbDefinition.CommandCreate += "     END\r\n";
      dbDefinition.CommandCreate += "     ELSE\r\n";
      dbDefinition.CommandCreate += "     BEGIN\r\n";
      dbDefinition.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      // Success is logged in Protokoll with @Jahr appended directly after the text's final period.
      dbDefinition.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
      dbDefinition.CommandCreate += "      END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // Without a closing the attempt is logged and an error is raised. Inside an open transaction
      // the ROLLBACK below then undoes that transaction, and the log row written here with it.
      dbDefinition.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
      dbDefinition.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
      dbDefinition.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "    ROLLBACK\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spInsertPZNStrichcode";
      dbDefinition.CommandCreate = "";
      // Adds one PZN-EAN pair to PZNBarcode. spClearPZNStrichcode empties the whole table, so the
      // list can be rebuilt by clearing it and inserting every pair again.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClearPZNStrichcode";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetUmbuchungTransaction";
      dbDefinition.CommandCreate = "";
      // Creates an UmbuchungTransaction row stamped with the server time and returns its key as
      // int. This key fits the @TransId parameter of spPositionsUmbuchung,
      // spPositionsUmbuchungLieferant and spInsUmbuchungOrigData, so their log rows can be grouped
      // under one transaction.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
      dbDefinition.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spInsUmbuchungOrigData";
      dbDefinition.CommandCreate = "";
      // Stores XML text about record @OldId, with its data type and the version number of the XML
      // layout, under @TransId.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
      dbDefinition.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDeleteNewData";
      dbDefinition.CommandCreate = "";
      // Deletes all data without an AltbestandKey and keeps only rows that carry one: closings,
      // receipts and positions, their documents and links, all confirmation data, and customers
      // without a key that no receipt uses any more. @ALTDATEN appears only in a commented-out
      // statement.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --Zu löschende Informationen\r\n";
      dbDefinition.CommandCreate += "  --Abschluss -> OK\r\n";
      dbDefinition.CommandCreate += "  --Beleg -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegConf -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegConfPosition -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
      dbDefinition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
      dbDefinition.CommandCreate += "  --Dokument -> OK\r\n";
      dbDefinition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      dbDefinition.CommandCreate += "  --Position -> OK\r\n";
      dbDefinition.CommandCreate += "  --Protokoll -> OK\r\n";
      dbDefinition.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      dbDefinition.CommandCreate += "  --Suchtmittel -> OK\r\n";
      dbDefinition.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      // Stray flags in all five tables are cleared first, because every delete below acts on
      // ReorgFlag = 1 across the whole table.
      dbDefinition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
      // A receipt's documents are marked when it has at least one position without AltbestandKey
      // or no positions at all; a receipt whose positions all carry a key keeps its documents.
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      dbDefinition.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      dbDefinition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                            WHERE \r\n";
      dbDefinition.CommandCreate += "                                 (\r\n";
      dbDefinition.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
      dbDefinition.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      dbDefinition.CommandCreate += "                                  ) \r\n";
      dbDefinition.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      dbDefinition.CommandCreate += "                                 )\r\n";
      dbDefinition.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      dbDefinition.CommandCreate += "                          )\r\n";
      dbDefinition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "              )\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
      // Same receipt rule for the link rows. Documents are marked first because they are found
      // through these links.
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                WHERE \r\n";
      dbDefinition.CommandCreate += "                   (\r\n";
      dbDefinition.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
      dbDefinition.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      dbDefinition.CommandCreate += "                    ) \r\n";
      dbDefinition.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      dbDefinition.CommandCreate += "                   )\r\n";
      dbDefinition.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      dbDefinition.CommandCreate += "              )\r\n";
      dbDefinition.CommandCreate += "              \r\n";
      dbDefinition.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
      // Closings without AltbestandKey lose their documents and links as well.
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      dbDefinition.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
      dbDefinition.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
      dbDefinition.CommandCreate += "                      )\r\n";
      dbDefinition.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "              )\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
      dbDefinition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
      // Documents are deleted before the links that were used to find them.
      dbDefinition.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "              \r\n";
      // Positions, receipts and closings are selected by their own AltbestandKey, independent of
      // the document rule above.
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
      // Has to follow the receipt flagging, since it detaches confirmation records from exactly
      // the flagged receipts.
      dbDefinition.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
      dbDefinition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
      dbDefinition.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
      // Kept receipts whose KorrigiertVon points to a receipt being deleted lose that link, so
      // after the delete no kept receipt refers to a removed one.
      dbDefinition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
      // All confirmation data is removed, not only the records of deleted receipts.
      dbDefinition.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM BelegConf\r\n";
      dbDefinition.CommandCreate += "                 \r\n";
      dbDefinition.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
      dbDefinition.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
      dbDefinition.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
      dbDefinition.CommandCreate += "  --\tWHERE EXISTS(\r\n";
      dbDefinition.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
      dbDefinition.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
      dbDefinition.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      dbDefinition.CommandCreate += "  --\t\t\t\t)\r\n";
      dbDefinition.CommandCreate += "          \r\n";
      dbDefinition.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
      dbDefinition.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
      dbDefinition.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
      // Runs after the receipt delete, so customers without AltbestandKey that only the deleted
      // receipts used now qualify.
      dbDefinition.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      //DROP
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDeleteOldData";
      dbDefinition.CommandCreate = "";
      // The counterpart of spDeleteNewData: it removes everything that carries an AltbestandKey,
      // then the locally maintained master data (DD_Eigenpflege = 1) that no remaining posting or
      // receipt needs. The confirmation tables are not touched here.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --Zu löschende Informationen\r\n";
      dbDefinition.CommandCreate += "  --Abschluss -> OK\r\n";
      dbDefinition.CommandCreate += "  --Beleg -> OK\r\n";
      dbDefinition.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
      dbDefinition.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
      dbDefinition.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
      dbDefinition.CommandCreate += "  --Dokumentdatenbank -> Fehlt noch! TODO\r\n";
      dbDefinition.CommandCreate += "  --Dokument -> OK\r\n";
      dbDefinition.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
      dbDefinition.CommandCreate += "  --Lieferant -> OK\r\n";
      dbDefinition.CommandCreate += "  --Position -> OK\r\n";
      dbDefinition.CommandCreate += "  --Protokoll -> OK\r\n";
      dbDefinition.CommandCreate += "  --StaerkeStueck -> OK\r\n";
      dbDefinition.CommandCreate += "  --Suchtmittel -> OK\r\n";
      dbDefinition.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
      // Stray flags are cleared first, since each delete below acts on every flagged row.
      dbDefinition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
      // Mirror of the new-data rule: a receipt's documents are marked when one of its positions
      // has an AltbestandKey or when it has no positions.
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      dbDefinition.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      dbDefinition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                            WHERE \r\n";
      dbDefinition.CommandCreate += "                              (\r\n";
      dbDefinition.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
      dbDefinition.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      dbDefinition.CommandCreate += "                                      )\r\n";
      dbDefinition.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      dbDefinition.CommandCreate += "                                )\r\n";
      dbDefinition.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      dbDefinition.CommandCreate += "                          )\r\n";
      dbDefinition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "            )\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
      dbDefinition.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
      dbDefinition.CommandCreate += "                    WHERE (\r\n";
      dbDefinition.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
      dbDefinition.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
      dbDefinition.CommandCreate += "                            ) \r\n";
      dbDefinition.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
      dbDefinition.CommandCreate += "                        )\r\n";
      dbDefinition.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
      dbDefinition.CommandCreate += "              )\r\n";
      dbDefinition.CommandCreate += "              \r\n";
      dbDefinition.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
      // Closings that carry an AltbestandKey lose their documents and links too.
      dbDefinition.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
      dbDefinition.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
      dbDefinition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
      dbDefinition.CommandCreate += "                          )\r\n";
      dbDefinition.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
      dbDefinition.CommandCreate += "            )\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
      dbDefinition.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
      dbDefinition.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
      dbDefinition.CommandCreate += "                              \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "                              \r\n";
      // Positions, receipts and closings are flagged by their own AltbestandKey.
      dbDefinition.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
      // Links held by flagged rows are cleared before the deletes, the same step as in
      // spDeleteNewData.
      dbDefinition.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Master data goes after the postings: an item is deleted only when its Suchtmittel is
      // locally maintained and no posting refers to it any longer.
      dbDefinition.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
      dbDefinition.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
      dbDefinition.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Conversion rows go only when their Suchtmittel is locally maintained and has no
      // StaerkeStueck left, which is why the StaerkeStueck delete comes first.
      dbDefinition.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
      dbDefinition.CommandCreate += "    WHERE EXISTS(\r\n";
      dbDefinition.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
      dbDefinition.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
      dbDefinition.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      dbDefinition.CommandCreate += "          )\r\n";
      dbDefinition.CommandCreate += "          \r\n";
      // Last come the locally maintained Suchtmittel with no remaining StaerkeStueck, after the
      // two deletes that could still refer to them.
      dbDefinition.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
      dbDefinition.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
      dbDefinition.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
      // Locally maintained suppliers are deleted only if no remaining receipt uses them.
      dbDefinition.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
      // Old-data customers are deleted only if no remaining receipt uses them.
      dbDefinition.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --XYZ, 24.04.2013: nicht löschen\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCreateDokDB";
      dbDefinition.CommandCreate = "";
      // Creates the per-year document database named after the current database plus 'Dok_' and
      // the year, e.g. database Main and year Y give MainDok_Y. It gets a DokumentDaten table for
      // binary content and a DokumentDBInfo table with one row holding creation time, a new GUID
      // and the name; the same GUID and name are registered with the year in this database's
      // DokumentDBInfo.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      dbDefinition.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Runs only when neither a registry row for the year nor a database of that name exists;
      // otherwise the call does nothing and raises no error.
      dbDefinition.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
      dbDefinition.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    BEGIN TRY\r\n";
      dbDefinition.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      dbDefinition.CommandCreate += "      SET @DBId = newid()\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // CREATE DATABASE is not allowed inside a user transaction, so this procedure must be called
      // outside one. The name goes into the statement as written, so it has to be a valid
      // identifier.
      dbDefinition.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
      dbDefinition.CommandCreate += "      '( ' + \r\n";
      dbDefinition.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
      dbDefinition.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
      dbDefinition.CommandCreate += "      ') ')\r\n";
      dbDefinition.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
      dbDefinition.CommandCreate += "      '('  + \r\n";
      dbDefinition.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
      dbDefinition.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
      dbDefinition.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
      dbDefinition.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
      dbDefinition.CommandCreate += "      ') ')\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
      dbDefinition.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
      // Quotes are doubled inside the dynamic text, so the GUID and the name arrive as string
      // literals.
      dbDefinition.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "      exec(@InsertInto)\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      // Registered last, so a failure before this point leaves no registry row and the year can be
      // tried again.
      dbDefinition.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
      dbDefinition.CommandCreate += "    END TRY\r\n";
      dbDefinition.CommandCreate += "    BEGIN CATCH\r\n";
      dbDefinition.CommandCreate += "      BEGIN TRY\r\n";
      dbDefinition.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
      dbDefinition.CommandCreate += "      END TRY\r\n";
      dbDefinition.CommandCreate += "      BEGIN CATCH\r\n";
      dbDefinition.CommandCreate += "      END CATCH\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      // Any failure ends in one generic error that names the database; the text of the original
      // error is not passed on.
      dbDefinition.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      dbDefinition.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
      dbDefinition.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      dbDefinition.CommandCreate += "    END CATCH\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdateDokDB";
      dbDefinition.CommandCreate = "";
      // Applies one upgrade step, chosen by @SollVersion, to the registered document database of
      // @Jahr; values other than 101 and 102 do nothing. Steps must run once each and in order:
      // 102 updates the DBVersion table that 101 creates, and running 101 again fails on the
      // existing column and ends in the generic error.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
      dbDefinition.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Only years registered in DokumentDBInfo are upgraded; an unregistered year is skipped
      // without an error.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    BEGIN TRY\r\n";
      dbDefinition.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
      dbDefinition.CommandCreate += "      SET @DBId = newid()\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "      IF(@SollVersion = 101)\r\n";
      dbDefinition.CommandCreate += "      BEGIN\r\n";
      // Step 101 adds the UebungsModus column with default 0, so existing rows read 0, and creates
      // the version table holding one row with 101.
      dbDefinition.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
      dbDefinition.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
      dbDefinition.CommandCreate += "        '('  + \r\n";
      dbDefinition.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
      dbDefinition.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
      dbDefinition.CommandCreate += "        ') ')\r\n";
      dbDefinition.CommandCreate += "        \r\n";
      dbDefinition.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
      dbDefinition.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
      dbDefinition.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
      dbDefinition.CommandCreate += "        \r\n";
      dbDefinition.CommandCreate += "        exec(@InsertInto)\r\n";
      dbDefinition.CommandCreate += "        \r\n";
      // The registry row is matched by name, the same name derived from db_name() and the year.
      dbDefinition.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      dbDefinition.CommandCreate += "      END\r\n";
      dbDefinition.CommandCreate += "      IF(@SollVersion = 102)\r\n";
      dbDefinition.CommandCreate += "      BEGIN\r\n";
      // Each statement of step 102 starts with its own USE, because a USE inside dynamic SQL lasts
      // only for that exec. The step changes the owner, creates users for three logins where
      // missing and adds them to roles.
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
      dbDefinition.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
      dbDefinition.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
      dbDefinition.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
      dbDefinition.CommandCreate += "             \r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
      dbDefinition.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
      dbDefinition.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
      dbDefinition.CommandCreate += "        \r\n";
      dbDefinition.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
      // ALTER DATABASE cannot run inside a user transaction either. It comes after the registry
      // update, so if it fails the registry already shows 102.
      dbDefinition.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
      dbDefinition.CommandCreate += "      END\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "    END TRY\r\n";
      dbDefinition.CommandCreate += "    BEGIN CATCH\r\n";
      dbDefinition.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
      dbDefinition.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
      dbDefinition.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
      dbDefinition.CommandCreate += "    END CATCH\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
      dbDefinition.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUploadSystemTryGetId";
      dbDefinition.CommandCreate = "";
      // Lets one upload worker at a time own the single UploadSystem entry. Stale entries, or with
      // @KillOther all entries, are removed first and the BelegConf rows they held are released. A
      // new entry is created and returned only if the table is then empty; an empty result means
      // another live worker still holds it.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // HOLDLOCK with TABLOCKX takes an exclusive lock on the whole table, held to the end of the
      // transaction. It serialises these procedures only when the caller runs them in a
      // transaction; otherwise it lasts just this statement. The captured ids are not used.
      dbDefinition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  -- alte Threads entfernen\r\n";
      // @KillOther = 1 removes every entry, including live ones, and puts their confirmations into
      // status 6. Otherwise only entries whose heartbeat is more than five minutes behind or ahead
      // of the server clock are removed, with status 2.
      dbDefinition.CommandCreate += "  IF(@KillOther = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
      dbDefinition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      dbDefinition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
      dbDefinition.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      dbDefinition.CommandCreate += "         \r\n";
      dbDefinition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      dbDefinition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      dbDefinition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      dbDefinition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      dbDefinition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // Only marked rows go; a live entry of another worker stays and prevents the insert below.
      dbDefinition.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
      dbDefinition.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      // SCOPE_IDENTITY picks the row just inserted; the worker is identified by @ThreadId in every
      // later call.
      dbDefinition.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUploadSystemDie";
      dbDefinition.CommandCreate = "";
      // Removes the caller's entry by @ThreadId and returns any BelegConf it still held to status
      // 2, so another worker can take them up. @Node is not used.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  -- alte Threads entfernen\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
      dbDefinition.CommandCreate += "            ,UploadSystemId = NULL\r\n";
      dbDefinition.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUploadSystemAlive";
      dbDefinition.CommandCreate = "";
      // Refreshes the heartbeat of the entry for @ThreadId and returns it. No row comes back once
      // the entry was removed, for example by another worker's spUploadSystemTryGetId after the
      // five-minute limit.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUploadSystemTakeBeleg";
      dbDefinition.CommandCreate = "";
      // Claims the next BelegConf for upload by the registered worker @ThreadId and returns its
      // number. It returns nothing when the worker has no entry or no record qualifies.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --LOCKING\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  --LOCKING ENDE\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      dbDefinition.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    IF(@Specific = 0)\r\n";
      dbDefinition.CommandCreate += "    BEGIN\r\n";
      // Normal mode picks the lowest eligible number above @MinId: status 1, 2 or 6, not tried
      // within the last 60 minutes, fewer than 15 tries. Example: with eligible records 4, 9 and
      // 12, @MinId 0 returns 4 and @MinId 4 returns 9, so passing back the last number walks
      // through the list.
      dbDefinition.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      dbDefinition.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
      dbDefinition.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
      dbDefinition.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      dbDefinition.CommandCreate += "    ELSE\r\n";
      dbDefinition.CommandCreate += "    BEGIN\r\n";
      // @Specific = 1 takes exactly @MinId when its status is eligible, ignoring the time and try
      // limits.
      dbDefinition.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
      dbDefinition.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
      dbDefinition.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
      dbDefinition.CommandCreate += "    BEGIN\r\n";
      // Status 5 together with the owner id marks the record as taken; the cleanup in
      // spUploadSystemTryGetId and spUploadSystemDie releases it if the worker goes away.
      dbDefinition.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
      dbDefinition.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
      dbDefinition.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUploadSystemPutBeleg";
      dbDefinition.CommandCreate = "";
      // Records the outcome of an upload: sets @Status, releases the claim, keeps the first try
      // time, sets the last try to now and raises the try count, where NULL counts as 0, so the
      // first call stores 1.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  --LOCKING\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  --LOCKING ENDE\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
      dbDefinition.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
      dbDefinition.CommandCreate += "                 UploadSystemId = NULL, \r\n";
      dbDefinition.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
      dbDefinition.CommandCreate += "                 LastTry = getdate(),\r\n";
      dbDefinition.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
      dbDefinition.CommandCreate += "                 \r\n";
      // Applies only while the record is still claimed by this worker. If cleanup released it in
      // the meantime, the result is dropped and the record keeps the status the cleanup gave it.
      dbDefinition.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBelegConfGetChanged";
      dbDefinition.CommandCreate = "";
      // Returns BelegConf rows whose LastChanged, read as bigint, exceeds @currentLastChanged.
      // Passing back the highest value received returns only later changes next time, and 0
      // returns every row.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
      dbDefinition.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBelegConfGetStatusUpdates";
      dbDefinition.CommandCreate = "";
      // Same filter as spBelegConfGetChanged, with ConfStatus added to each row.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
      dbDefinition.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBelegConfGetUeberfaellige";
      dbDefinition.CommandCreate = "";
      // Returns confirmation records not in status 3, 4 or 7 whose first try fell on yesterday's
      // calendar date and whose last try falls on today's, by the server clock. A record first
      // tried two days ago is not returned.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
      dbDefinition.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
      dbDefinition.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
      dbDefinition.CommandCreate += "  SET @tempDate = getdate()\r\n";
      // DATEADD by one day handles month and year boundaries, e.g. on the first of a month
      // yesterday is the previous month's last day.
      dbDefinition.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
      dbDefinition.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
      dbDefinition.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
      dbDefinition.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
      dbDefinition.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
      dbDefinition.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
      dbDefinition.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
      dbDefinition.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
      dbDefinition.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
      dbDefinition.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_GetId";
      dbDefinition.CommandCreate = "";
      // Registers a client under the pair (@ClientName, @Node) and returns the new row. When the
      // pair is registered already it only refreshes that heartbeat and returns nothing. @Scan
      // decides which timeout spClientAliveSystem_CleanupThreads applies later; @KillOther is not
      // used.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      // Same table-lock idiom as the upload procedures, here on ClientAliveSystem, and with the
      // same dependence on the caller's transaction.
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
      dbDefinition.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
      dbDefinition.CommandCreate += "    \r\n";
      dbDefinition.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_Alive";
      dbDefinition.CommandCreate = "";
      // Heartbeat for one client: refreshes ClientLastAlive, cleans up stale clients and returns
      // the caller's row, which is missing if the client had already been removed.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // The heartbeat is written before the cleanup, so the calling client never counts as stale
      // in this call.
      dbDefinition.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_Die";
      dbDefinition.CommandCreate = "";
      // Unregisters a client; the cleanup then releases the scans it held, because they no longer
      // belong to a live client.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
      dbDefinition.CommandCreate = "";
      // Claims one unclaimed scan for a live client and returns Success 1, or 0 when the client is
      // unknown or the scan is missing or already claimed.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
      dbDefinition.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      // The UPDATE repeats the unclaimed test, so the scan is only taken if it is still free when
      // the row is written.
      dbDefinition.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
      dbDefinition.CommandCreate += "    SELECT 1 as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT 0 as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
      dbDefinition.CommandCreate = "";
      // Releases a scan the client holds and sets its SortOrderId, which decides where it
      // re-enters the queue.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
      dbDefinition.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      // Success is text here: the updated row count followed by '_1', normally '1_1'. The failure
      // branch returns the number 0 instead.
      dbDefinition.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT 0 as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
      dbDefinition.CommandCreate = "";
      // Deletes a scan only when this client holds it; returns Success 1 or 0.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable\r\n";
      dbDefinition.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "    SELECT 1 as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT 0 as Success\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_CleanupThreads";
      dbDefinition.CommandCreate = "";
      // Removes stale clients, or with @KillAll = 1 all non-scanning clients, releases the scans
      // they held to the end of their queue and deletes the marked rows.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  IF(@KillAll = 1)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
      dbDefinition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    -- alte Threads entfernen\r\n";
      dbDefinition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      // Non-scanning clients expire after one minute without heartbeat, scanning clients after
      // fifteen; heartbeats that far ahead of the server clock count as stale too.
      dbDefinition.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
      dbDefinition.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      dbDefinition.CommandCreate += "          AND Scan = 0\r\n";
      dbDefinition.CommandCreate += "         \r\n";
      dbDefinition.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
      dbDefinition.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
      dbDefinition.CommandCreate += "          AND Scan = 1\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // Scans whose holder is not a surviving client are released and moved back by 200000, e.g.
      // 30 becomes 200030, so spReOrderQueue numbers them after the other ordinary entries.
      // Unclaimed scans have NULL here, which NOT IN never matches, so they are untouched.
      dbDefinition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      dbDefinition.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spClientAliveSystem_DeleteDBUpdLock";
      dbDefinition.CommandCreate = "";
      // Removes clients registered from @Node with an update marker in their Node name and
      // releases their scans the same way as the cleanup.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // In LIKE, '_' matches any single character, so the pattern accepts any Node that starts
      // with @Node and later contains 'UPD' with at least one character on each side, e.g.
      // 'PC1_UPD_7' for @Node 'PC1'.
      dbDefinition.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
      dbDefinition.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
      dbDefinition.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
      dbDefinition.CommandCreate += "      \r\n";
      dbDefinition.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetBelegNummern";
      dbDefinition.CommandCreate = "";
      // Returns key identifiers of receipts changed after @LastChanged and dated within the last
      // three months by the server clock; older receipts are never returned, however recently they
      // changed.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
      dbDefinition.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
      // LastChanged is returned as bigint, so the highest value can be passed back as the next
      // @LastChanged.
      dbDefinition.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
      dbDefinition.CommandCreate += "    FROM Beleg \r\n";
      dbDefinition.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetEANPZNCS";
      dbDefinition.CommandCreate = "";
      // Builds a single value MX from the PZNBarcode row count and its highest LastChanged, with
      // Coalesce supplying 0 when the table is empty.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetEANPZN";
      dbDefinition.CommandCreate = "";
      // Returns the full EAN-PZN list without filtering.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetTemporaryScanBarcodeInfo";
      dbDefinition.CommandCreate = "";
      // Lists the recognised codes of all scans held by one client, without the image columns.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
      dbDefinition.CommandCreate += "  FROM TemporaryScan \r\n";
      dbDefinition.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spMoveTemporaryScansToOtherQueue";
      dbDefinition.CommandCreate = "";
      // Moves every scan held by the client into @QueueId; SortOrderId and the claim stay as they
      // are.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
      dbDefinition.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spMoveSingleTemporaryScanToOtherQueue";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
      // The scan is appended at the end of @QueueId: 5 above the highest SortOrderId there, or 10
      // when the queue is empty; e.g. a highest value of 40 gives 45. Claimed scans count towards
      // the maximum, and so does the scan itself if it is already in that queue.
      dbDefinition.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
      dbDefinition.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckLBBarcodeFound";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns 1 when any scan held by the client has a NAR or HERNAR value, else 0.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCheckKBBarcodeFound";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns 1 when any scan held by the client has an SVNr, RezeptNr or SGVignetteNr value,
      // else 0.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spDeleteAllSuchtmittelandLieferanten";
      dbDefinition.CommandCreate = "";
      // Deletes all Suchtmittel and supplier master data, but only while no Position exists;
      // otherwise it raises an error. @Yes must be 1 for anything to be deleted; with 0 the call
      // does nothing.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    IF (@Yes = 1)\r\n";
      dbDefinition.CommandCreate += "    BEGIN\r\n";
      // Conversion and StaerkeStueck rows, which refer to Suchtmittel by SuchtmittelNr, are
      // deleted before Suchtmittel itself.
      dbDefinition.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
      dbDefinition.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
      dbDefinition.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
      dbDefinition.CommandCreate += "      DELETE FROM Lieferant\r\n";
      dbDefinition.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
      dbDefinition.CommandCreate += "    END\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCanDeleteAllSuchtmittelandLieferanten";
      dbDefinition.CommandCreate = "";
      // Read-only form of the guard in spDeleteAllSuchtmittelandLieferanten: 1 when no Position
      // exists, else 0.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCanDeleteSuchtmittel";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // 1 when no position uses any StaerkeStueck of the Suchtmittel, so a Suchtmittel with items
      // but no postings still counts as deletable.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spCanDeleteLieferant";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // 1 when no receipt refers to the supplier, else 0.
      dbDefinition.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "  ELSE\r\n";
      dbDefinition.CommandCreate += "  BEGIN\r\n";
      dbDefinition.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
      dbDefinition.CommandCreate += "  END\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdate_GetLastUpdate";
      dbDefinition.CommandCreate = "";
      // Returns the newest UpdateInfo row of one type by highest UpdateInfoId, or no row when that
      // type has none.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdate_InsLastUpdate";
      dbDefinition.CommandCreate = "";
      // Appends an update record and replaces nothing; spUpdateInfo_GetOldFilesToDelete later
      // reports the superseded ones.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
      dbDefinition.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spGetLastEingespieltenDatendienst";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns up to ten successful imports of types 3 or 4, newest first by Datum.
      dbDefinition.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
      dbDefinition.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
      dbDefinition.CommandCreate += "      AND Success = 1\r\n";
      dbDefinition.CommandCreate += "  ORDER BY Datum DESC\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdateInfo_GetOldFilesToDelete";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns all rows except the newest per Typ; e.g. ids 1, 3 and 7 of one type return 1 and
      // 3. Each can then be removed with spUpdate_DeleteUpdateInfo.
      dbDefinition.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spUpdate_DeleteUpdateInfo";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBackup_GetBackupHistory";
      dbDefinition.CommandCreate = "";
      // Lists each database with the finish time of its latest full backup from msdb, plus user
      // databases never fully backed up with a NULL time, sorted by name.
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      dbDefinition.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime)\r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup)\r\n";
      dbDefinition.CommandCreate += "  SELECT  \r\n";
      dbDefinition.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
      dbDefinition.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
      dbDefinition.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date \r\n";
      dbDefinition.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
      dbDefinition.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
      // Type 'D' in msdb.backupset marks full database backups; differential and log backups are
      // left out.
      dbDefinition.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
      dbDefinition.CommandCreate += "  GROUP BY \r\n";
      dbDefinition.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
      dbDefinition.CommandCreate += "  ORDER BY  \r\n";
      dbDefinition.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
      dbDefinition.CommandCreate += "     \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
      // database_id above 4 skips the system databases master, tempdb, model and msdb.
      dbDefinition.CommandCreate += "  SELECT name, NULL FROM sys.databases WHERE database_id > 4 AND name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
      // '_' is a wildcard here as well, so every name ending in any character followed by 'Upd' is
      // removed, whether it came from the backup list or was added above.
      dbDefinition.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
      dbDefinition.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBackup_ListDrives";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Both calls of master.dbo.xp_fixeddrives fill drive and MBFree. Each type label is set
      // right after its call, because at that point only the newly added rows still have a NULL
      // Typ.
      dbDefinition.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      dbDefinition.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
      dbDefinition.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      dbDefinition.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
      dbDefinition.CommandCreate += "  \r\n";
      // A drive listed by both calls keeps the alphabetically smaller label, 'Festplatte', and the
      // smaller free-space figure.
      dbDefinition.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBackup_GetSettings";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns the backup settings, one row per Parameter row.
      dbDefinition.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spSettings_GetURL";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns StammURL, one row per Parameter row.
      dbDefinition.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
      lstProcs.Add(dbDefinition);


      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBackup_SetLastLogin";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Appends a login record with the server time; earlier records stay.
      dbDefinition.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
      lstProcs.Add(dbDefinition);

      dbDefinition = new DBDefinition();
      dbDefinition.Name = "spBackup_GetLastLogin";
      dbDefinition.CommandCreate = "";
      dbDefinition.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
      dbDefinition.CommandCreate += "AS\r\n";
      dbDefinition.CommandCreate += "BEGIN\r\n";
      // Returns the time of the most recent record by LoginInfoId, whichever user it belongs to.
      dbDefinition.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
      dbDefinition.CommandCreate += "END\r\n";
      dbDefinition.CommandDrop = "";
      dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
      dbDefinition.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
      lstProcs.Add(dbDefinition);
    }

    #endregion IDBVersionInit Members
  }
}
