/*
 * Collects, as DBDefinition entries in lstProcs, the create and drop scripts of the stored
 * procedures this database version installs. Each entry pairs a procedure name with a CREATE
 * PROCEDURE body and a drop script that runs only when sys.procedures lists that name. The
 * procedures compute stock per StaerkeStueck, gate and perform the year-end close and
 * reorganisation on top of that stock, keep change-set fingerprints and consistency checks,
 * coordinate scan queues and upload workers through heartbeat tables, and maintain per-year
 * document databases, backups and update records. Several bodies call other procedures of the list
 * by name, so their result shapes are coupled.
 */
using System.Collections;

namespace SuchtmittelnachweisService.DAL
{
    /// <summary>
    /// Zusammenfassungsbeschreibung für DBVersion
    /// </summary>
    public partial class DBVersion021 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// InitProcs only appends to lstProcs and never clears it, so each call adds another full
        /// set of entries. The entries are added in the order written; each one holds only text,
        /// and nothing here sends it to a server.
        /// </summary>
        public void InitProcs()
        {
            // One variable is reused for every entry; each block assigns a fresh DBDefinition
            // before filling it, so an entry already added is not changed by the blocks that
            // follow.
            DBDefinition item = null;

            // UpdateGesamtBezeichnung recomputes the combined display name of a single
            // StaerkeStueck row from the parts the caller passes in and writes it back; it reads
            // none of the parts from the table itself.
            item = new DBDefinition();
            item.Name = "UpdateGesamtBezeichnung";
            item.CommandCreate = "";
            // Worked example: Bezeichnung 'Tabl', StaerkeAngabe '  10 mg', HatStueckZahl 1,
            // StueckZahl 20 and Einheit 'St' give 'Tabl 10 mg - 20 St'. LTRIM removes only the
            // leading spaces of the strength text; trailing spaces are kept.
            item.CommandCreate += "CREATE PROCEDURE UpdateGesamtBezeichnung(@StaerkeStueckNr INT, @Bezeichnung VARCHAR(100), @StaerkeAngabe VARCHAR(100), @HatStueckZahl BIT, @StueckZahl INT, @Einheit VARCHAR(50))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "    -- Aktualisiert Gesamtbezeichnung bestehend aus Bezeichnung, Staerke, Stueckzahl, Einheit\r\n";
            item.CommandCreate += "    DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            item.CommandCreate += "    SET @GesamtBezeichnung = @Bezeichnung\r\n";
            // The piece-count suffix sits inside this block, so a NULL strength or the text '0'
            // yields the bare Bezeichnung even when HatStueckZahl is 1 and a count is given.
            // Example: StaerkeAngabe '0' with StueckZahl 20 gives just 'Tabl'.
            item.CommandCreate += "    IF @StaerkeAngabe IS NOT NULL AND @StaerkeAngabe <> '0'\r\n";
            item.CommandCreate += "    BEGIN \r\n";
            item.CommandCreate += "        SET @GesamtBezeichnung += ' ' + LTRIM(@StaerkeAngabe)\r\n";
            item.CommandCreate += "        IF @HatStueckZahl = 1 AND @StueckZahl IS NOT NULL\r\n";
            // The suffix needs HatStueckZahl = 1 and a non-NULL count. Einheit has to be non-NULL
            // here: under the default CONCAT_NULL_YIELDS_NULL setting a NULL part turns the whole
            // concatenation, and so the stored name, into NULL.
            item.CommandCreate += "            SET @GesamtBezeichnung += ' - ' + CAST(@StueckZahl AS VARCHAR(10)) + ' ' + @Einheit\r\n";
            item.CommandCreate += "    END\r\n";
            // The row is matched by StaerkeStueckNr only; if no row has that number the UPDATE
            // touches nothing and raises no error.
            item.CommandCreate += "    UPDATE StaerkeStueck SET GesamtBezeichnung = @GesamtBezeichnung WHERE StaerkeStueckNr = @StaerkeStueckNr\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            // Every drop script in this list follows this pattern: it checks sys.procedures by
            // name first, so running it against a database without the procedure does nothing
            // instead of failing.
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'UpdateGesamtBezeichnung')\r\n";
            item.CommandDrop += "  DROP PROCEDURE UpdateGesamtBezeichnung\r\n";
            lstProcs.Add(item);

            // spGetJournalCS returns one text column, Col1, that changes whenever the booking data
            // of a year changes, so a client can compare it with the value it stored last time
            // instead of reloading everything. It reads the counters kept by
            // spUpdateChangesetInformation.
            item = new DBDefinition();
            item.Name = "spGetJournalCS";
            item.CommandCreate = "";
            // @Jahr selects the ChangesetInformation row; the Abschluss parts are read over the
            // whole table, not only for that year.
            item.CommandCreate += "CREATE PROCEDURE spGetJournalCS(@Jahr INT)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // Wenn noch kein Datensatz ermittelt wurde       
            item.CommandCreate += "  IF NOT EXISTS(SELECT * FROM ChangesetInformation WHERE Jahr = @Jahr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Without a counter row for the year the result has only two parts, the Abschluss
            // count and the highest Abschluss LastChanged joined by '__'. Example: 12 rows with
            // highest LastChanged 3456 give '12__3456'; an empty Abschluss table gives '0__0'
            // through Coalesce.
            item.CommandCreate += "    SELECT cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            item.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) as Col1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Wichtig ist hier die Reihenfolge der Spalten: PositionsCount, DBCount, DBLastChanged, PosLastChanged
            // DBCount + DBLastChanged: Anzahl gelöschter (hier fehlender) Datensätze wird ermittelt
            // PosLastChanged: Maximalen LastChanged-Wert der Tabelle Position. Bei Änderungen wird hier die höchste Zahl angezeigt und die Zählerstände stimmen nicht mehr überein, was zur vollständigen Synchronisation führt
            // PositionsCount: Logische Anzahl Datensätze in der Position-Tabelle -> Sobald neue Datensätze hinzukommen, stimmt hier der Wert nicht mehr mit dem lokalen Anzahlwert überein.
            //                                                                     -> Somit stimmt letztlich auch der Gesamtzählerstand nicht mehr überein.
            item.CommandCreate += "    SELECT cast(PositionsCount as varchar(20)) + '__' \r\n";
            // Worked example of the four-part form: PositionsCount 40, 12 Abschluss rows, highest
            // Abschluss LastChanged 3456, PosLastChanged 8000 and BelegLastChanged 1000 give
            // '40__12__3456__9000'. The two change counters are added before casting, so a rise in
            // either one changes the last part.
            item.CommandCreate += "    + cast((SELECT Count(*) FROM Abschluss) as varchar(20)) + '__' \r\n";
            item.CommandCreate += "    + cast((SELECT Coalesce(Max(LastChanged),0) FROM Abschluss) as varchar(20)) + '__' \r\n";
            item.CommandCreate += "    + cast((PosLastChanged + BelegLastChanged) as varchar(20)) as Col1 \r\n";
            item.CommandCreate += "    \r\n";
            // One result row comes back per matching counter row; spUpdateChangesetInformation
            // inserts a year only when it is absent, which keeps this at one row per year.
            item.CommandCreate += "    FROM ChangesetInformation WHERE Jahr = @Jahr\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetJournalCS')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetJournalCS\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spGetProtokollCS fingerprints the Protokoll table as row count and highest
            // ProtokollNr, or returns the text 'empty' when there is no row.
            item.Name = "spGetProtokollCS";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetProtokollCS\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @ProtokollNr INT\r\n";
            // SELECT TOP 1 with descending order leaves @ProtokollNr at the highest number; on an
            // empty table the assignment never runs and the variable stays NULL, which selects the
            // 'empty' branch. Example of the other branch: 250 rows with highest number 250 give
            // '250__250'.
            item.CommandCreate += "  SELECT TOP 1 @ProtokollNr = ProtokollNr FROM Protokoll ORDER BY ProtokollNr DESC\r\n";
            item.CommandCreate += "  IF @ProtokollNr IS NULL\r\n";
            item.CommandCreate += "    SELECT 'empty' as Result\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Jeder Datensatz hat eine Nummer, es werden auch keine Datensätze gelöscht.
            // Somit kann hier im Prinzip die Anzahl zurückgegeben werden und die maximale ProtolkollNr
            item.CommandCreate += "    SELECT cast(COUNT(*) as nvarchar(20)) + '__' + cast(@ProtokollNr as nvarchar(20)) as Result FROM Protokoll\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetProtokollCS')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetProtokollCS\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spGetAbschlussCS returns a single unnamed column: the highest Abschluss LastChanged,
            // or 0 through Coalesce when the table is empty. With no column alias the caller reads
            // the value by position.
            item.Name = "spGetAbschlussCS";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetAbschlussCS\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // Jeder Abschluss hat eine LastChanged-Zahl, es gibt zudem keine Löschungen. !!!
            item.CommandCreate += "  SELECT Coalesce(Max(LastChanged),0) FROM Abschluss\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetAbschlussCS')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetAbschlussCS\r\n";
            lstProcs.Add(item);

            // spGetLagerstand is the stock calculation the inventory check, the year-end close and
            // the reorganisation all rely on. Per StaerkeStueck it finds the latest year up to the
            // target year that has an opening voucher (IstEBBeleg = 1), takes that voucher's
            // quantities, and adds all other movements from that year up to the cut-off date.
            // Items without any opening voucher sum their whole history up to the cut-off.
            item = new DBDefinition();
            item.Name = "spGetLagerstand";
            item.CommandCreate = "";
            // @StaerkeStueckNr -1 means every item, any other value one item. @BelegNummerExclude
            // -1 or -2 turns the voucher exclusion off, 0 keeps the same-day cut-off open, and a
            // voucher number removes that voucher and same-moment vouchers with a higher number.
            // @AddDetails 0 returns the plain stock table, 1 adds master data columns.
            item.CommandCreate += "CREATE PROCEDURE spGetLagerstand(@Stichtag datetime, @StaerkeStueckNr int, @BelegNummerExclude int, @AddDetails bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @Jahr int\r\n";
            // Only the year of @Stichtag drives the year filters below; the full date and time are
            // used only in the Datum comparisons of the cut-off.
            item.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            item.CommandCreate += "    \r\n";
            // #ttBestandInfo holds one row per item with the opening year found and the latest
            // order date; the second step joins to it so every movement can be tested against its
            // own item's opening year.
            item.CommandCreate += "  CREATE TABLE #ttBestandInfo(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  INSERT INTO #ttBestandInfo\t\r\n";
            item.CommandCreate += "  SELECT SS.StaerkeStueckNr, \r\n";
            item.CommandCreate += "       Max(SS.GesamtBezeichnung) as GesamtBezeichnung, \r\n";
            // BestandsJahr is the highest year among the item's opening vouchers that pass the
            // year filter, or NULL if there is none. Example: opening vouchers in years Y-2 and
            // Y+1 with @Jahr = Y leave Y+1 out, so BestandsJahr is Y-2.
            item.CommandCreate += "       Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr,\r\n";
            // LastOrder is the latest Datum among the item's vouchers of BelegArt 0 up to the end
            // of @Jahr; it is not limited by the day of @Stichtag.
            item.CommandCreate += "       Max(CASE BelegArt WHEN 0 THEN Datum ELSE Null END) AS LastOrder\r\n";
            item.CommandCreate += "  FROM StaerkeStueck SS \r\n";
            item.CommandCreate += "    LEFT JOIN Position \r\n";
            item.CommandCreate += "       ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            item.CommandCreate += "    LEFT JOIN Beleg \r\n";
            item.CommandCreate += "       ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The filter reads Jahr from the left-joined Beleg, so items without any position,
            // whose Jahr is NULL, drop out here and get no stock row at all rather than a row with
            // 0.
            item.CommandCreate += "  WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            item.CommandCreate += "    AND (@StaerkeStueckNr = -1 OR SS.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            item.CommandCreate += "  GROUP BY SS.StaerkeStueckNr\r\n";
            item.CommandCreate += "  \r\n";
            // #ttLagerstand has the exact five columns that callers capture with INSERT ... EXEC;
            // the callers declare tables with the same column list, so adding or reordering a
            // column here breaks them unless they change too.
            item.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO #ttLagerstand\r\n";
            item.CommandCreate += "  SELECT \r\n";
            item.CommandCreate += "     TT.StaerkeStueckNr AS StaerkeStueckNr, \r\n";
            item.CommandCreate += "     GesamtBezeichnung,\r\n";
            item.CommandCreate += "     BestandsJahr, \r\n";
            item.CommandCreate += "     LastOrder,\r\n";
            // Anzahl is the plain sum of Menge over the selected positions, kept at three decimals
            // by the decimal(10,3) column.
            item.CommandCreate += "     Coalesce(Sum(Position.Menge),0) AS Anzahl\r\n";
            item.CommandCreate += "    FROM Position \r\n";
            item.CommandCreate += "      INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr \r\n";
            // The RIGHT JOIN makes #ttBestandInfo the driving side, but the WHERE tests on Beleg
            // columns reject the NULL-extended rows, so an item whose positions all fall outside
            // the window yields no row instead of Anzahl 0.
            item.CommandCreate += "      RIGHT JOIN #ttBestandInfo TT ON Position.StaerkeStueckNr = TT.StaerkeStueckNr\r\n";
            item.CommandCreate += "    WHERE \r\n";
            item.CommandCreate += "    (@StaerkeStueckNr = -1 OR TT.StaerkeStueckNr = @StaerkeStueckNr)\r\n";
            item.CommandCreate += "    AND Jahr <= @Jahr\r\n";
            // With -1 or -2 every voucher passes; with any other value the positions of the
            // voucher whose BelegNr equals it are dropped, whatever their date.
            item.CommandCreate += "    AND (@BelegNummerExclude = -1 OR @BelegNummerExclude = -2 OR @BelegNummerExclude <> Beleg.BelegNr)\r\n";
            item.CommandCreate += "     AND\r\n";
            item.CommandCreate += "     (\r\n";
            item.CommandCreate += "      -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            // For an item with an opening year, only the opening voucher of exactly that year
            // counts; opening vouchers of earlier years are skipped, so each opening balance
            // replaces the history before it. The opening voucher counts regardless of its Datum
            // relative to @Stichtag.
            item.CommandCreate += "      (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            item.CommandCreate += "      OR\r\n";
            item.CommandCreate += "      -- wenn kein EBBeleg\r\n";
            item.CommandCreate += "      (Beleg.IstEBBeleg = 0 \r\n";
            item.CommandCreate += "      AND \r\n";
            item.CommandCreate += "      (\t\r\n";
            item.CommandCreate += "        (\r\n";
            item.CommandCreate += "          --wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // No opening year: every ordinary movement up to @Jahr qualifies, subject to the date
            // cut-off on the next line.
            item.CommandCreate += "          BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr \r\n";
            item.CommandCreate += "          --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            // AND binds tighter than OR, so this reads: Datum before @Stichtag, or Datum equal to
            // @Stichtag and either no exclusion given or a smaller BelegNr. Example with exclusion
            // 500: a same-moment voucher 499 counts, 500 and 501 do not. The equality compares
            // full datetime values, so a voucher on the same day at another time is decided by the
            // before-test alone.
            item.CommandCreate += "          AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            item.CommandCreate += "        )\r\n";
            item.CommandCreate += "        OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            item.CommandCreate += "        (\r\n";
            // With an opening year, ordinary movements from that year through @Jahr count,
            // including those of the opening year itself, under the same date cut-off.
            item.CommandCreate += "         BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr \r\n";
            item.CommandCreate += "         --alle Buchungen kleiner Stichtag, oder am Stichtag kleiner der aktuellen Belegnummer (natürlich nur, wenn eine übergeben wurde)\r\n";
            item.CommandCreate += "         AND (Beleg.Datum < @Stichtag OR (Beleg.Datum = @Stichtag) AND (@BelegNummerExclude IN(0, -1, -2) OR Beleg.BelegNr < @BelegNummerExclude))\r\n";
            item.CommandCreate += "        )\r\n";
            item.CommandCreate += "      )\r\n";
            item.CommandCreate += "     )\r\n";
            item.CommandCreate += "     )\r\n";
            // Grouping also by the descriptive columns keeps them in the output; they are fixed
            // per item in #ttBestandInfo, so this still yields one row per item.
            item.CommandCreate += "  GROUP BY TT.StaerkeStueckNr, \r\n";
            item.CommandCreate += "       GesamtBezeichnung,\r\n";
            item.CommandCreate += "       BestandsJahr, \r\n";
            item.CommandCreate += "       LastOrder\r\n";
            item.CommandCreate += "       \r\n";
            // Every caller in this list passes 0 here, since the plain five-column shape is the
            // one their INSERT ... EXEC tables expect.
            item.CommandCreate += "  IF @AddDetails = 0\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "  SELECT * FROM #ttLagerstand\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // L.* already contains GesamtBezeichnung, so the detailed result carries two columns
            // of that name, one from the stock table and one from StaerkeStueck.
            item.CommandCreate += "  SELECT  L.*,\r\n";
            item.CommandCreate += "          Suchtmittel.Bezeichnung,\r\n";
            item.CommandCreate += "          Suchtmittel.SuchtmittelNr,\r\n";
            item.CommandCreate += "          Suchtmittel.Typ,\r\n";
            item.CommandCreate += "          StaerkeStueck.GesamtBezeichnung,\r\n";
            item.CommandCreate += "          StaerkeStueck.Staerke,\r\n";
            item.CommandCreate += "          StaerkeStueck.StaerkeDisplay,\r\n";
            item.CommandCreate += "          StaerkeStueck.StueckZahl\r\n";
            item.CommandCreate += "  FROM #ttLagerstand L\r\n";
            // LEFT JOINs keep every stock row even if its StaerkeStueck or Suchtmittel row cannot
            // be found; the master data columns are then NULL.
            item.CommandCreate += "    LEFT JOIN StaerkeStueck \r\n";
            item.CommandCreate += "         ON StaerkeStueck.StaerkeStueckNr = L.StaerkeStueckNr\r\n";
            item.CommandCreate += "    LEFT JOIN Suchtmittel\r\n";
            item.CommandCreate += "       ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n";
            item.CommandCreate += "  END\r\n";
            // Only #ttLagerstand is dropped explicitly; #ttBestandInfo, as a local temporary table
            // created inside the procedure, is removed by SQL Server when the procedure ends.
            item.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetLagerstand')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetLagerstand\r\n";
            lstProcs.Add(item);

            // spCheckCanDoInventur reports whether an inventory may be taken for @Stichtag. Every
            // check runs and sets its own flag, so one result row can show several reasons at
            // once; CanDo is 1 only when no check failed.
            item = new DBDefinition();
            item.Name = "spCheckCanDoInventur";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckCanDoInventur(@Stichtag datetime)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @Jahr int\r\n";
            item.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            item.CommandCreate += "  SET @bCanDo = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @bDBLeer BIT, @bJahrAbgeschlossen BIT, @bNegativerBestand BIT, @bUnsignierteBelege BIT\r\n";
            item.CommandCreate += "  SET @bDBLeer = 0\r\n";
            item.CommandCreate += "  SET @bJahrAbgeschlossen = 0\r\n";
            item.CommandCreate += "  SET @bNegativerBestand = 0\r\n";
            item.CommandCreate += "  SET @bUnsignierteBelege = 0\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft, ob unsignierte Belege vorhanden sind\r\n";
            item.CommandCreate += "  IF(\r\n";
            // Unsigned means no Sig_Signator. Ordinary vouchers count only when they have at least
            // one position, so an empty voucher never blocks; Abschluss rows count only with
            // Status 1. Neither test is limited to a year.
            item.CommandCreate += "        EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 0 AND Sig_Signator IS NULL AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            item.CommandCreate += "     OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL)\r\n";
            item.CommandCreate += "  ) \r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bUnsignierteBelege = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "    --Prüft, ob aktuelles Jahr bereits abgeschlossen ist\r\n";
            // The year counts as closed when vouchers exist up to @Jahr and an opening voucher
            // exists for a later year. Example: @Jahr = Y with an opening voucher for Y+1 sets
            // JahrAbgeschlossen.
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr) -- Beleg im aktuellen Jahr vorhanden,\r\n";
            item.CommandCreate += "     AND EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr >= @Jahr + 1)) -- aber Eröffnungsbeleg im nächsten Jahr\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bJahrAbgeschlossen = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // An empty database means no Beleg, no Abschluss and no Position row at all; then
            // there is nothing to count.
            item.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bDBLeer = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // Anzahl keeps the scale of spGetLagerstand, so the value is not rounded to a whole
            // number. Example: -0.4 stays -0.4 and is reported as negative stock.
            item.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // -1 selects all items, -2 turns off the voucher exclusion, and 0 asks for the plain
            // five-column shape that matches the table created above.
            item.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += " IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            item.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            item.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            // Negative stock blocks only for items whose Suchtmittel has Flunitrazepam = 0;
            // flagged substances may be negative here. The inner joins also skip stock rows whose
            // StaerkeStueck or Suchtmittel row is absent.
            item.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bNegativerBestand = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            // The caller receives one row with CanDo and the four reason flags, each 0 or 1.
            item.CommandCreate += "  SELECT @bCanDo AS CanDo, @bDBLeer AS DBLeer, @bJahrAbgeschlossen AS JahrAbgeschlossen, @bNegativerBestand as NegativerBestand, @bUnsignierteBelege AS UnsignierteBelege\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoInventur')\r\n";
            item.CommandDrop += "DROP PROCEDURE spCheckCanDoInventur\r\n";
            lstProcs.Add(item);

            // spCheckCanDoJahresabschluss evaluates whether the year of @Stichtag may be closed
            // and stores the overall CanDo in AbschlussCheck, the table spDoJahresAbschluss tests
            // before it does anything. The check therefore has to run before each close, and its
            // stored answer covers whichever date was checked last.
            item = new DBDefinition();
            item.Name = "spCheckCanDoJahresabschluss";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckCanDoJahresabschluss(@Stichtag datetime)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @Jahr int\r\n";
            item.CommandCreate += "  SET @Jahr = YEAR(@Stichtag)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @bCanDo BIT\r\n";
            item.CommandCreate += "  SET @bCanDo = 1\r\n";
            item.CommandCreate += "  \r\n";
            // The flag names are returned unchanged as column names in the final SELECT, so the
            // caller reads them by these names.
            item.CommandCreate += "  DECLARE @bCheck_1_NAD_g_NULL BIT, @bCheck_2_Heute_k_NAD BIT, @bCheck_3_Heute_gl_NAD BIT, @bCheck_4_Heute_g_NAD BIT\r\n";
            item.CommandCreate += "  DECLARE @bCheck_5_neg_Bestand BIT, @bCheck_6_unsig_Belege BIT\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @bCheck_intern_LetztesJahrNichtAbgeschlossen BIT, @bCheck_intern_AktuellesJahrAbgeschlossen BIT\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  SET @bCheck_1_NAD_g_NULL = 0\r\n";
            item.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 0\r\n";
            item.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 0\r\n";
            item.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 0\r\n";
            item.CommandCreate += "  SET @bCheck_5_neg_Bestand = 0\r\n";
            item.CommandCreate += "  SET @bCheck_6_unsig_Belege = 0\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 0\r\n";
            item.CommandCreate += "  SET @bCheck_intern_AktuellesJahrAbgeschlossen = 0\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft ob NAD = NULL\r\n";
            item.CommandCreate += "  --Prüft, ob Buchungen vorhanden sind (!leere DB)\r\n";
            // Check_1 is set when the database holds no Beleg, Abschluss or Position row, the same
            // emptiness test the inventory check uses.
            item.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM Beleg) AND NOT EXISTS(SELECT * FROM Abschluss) AND NOT EXISTS(SELECT * FROM Position))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bCheck_1_NAD_g_NULL = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  --Prüft, ob Abschluss im selben Jahr schon vorhanden ist\r\n";
            // An Abschluss row of Typ 2 with Status 1 in the year of @Stichtag marks the year as
            // already closed and blocks the close.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Abschluss WHERE Typ = 2 AND Status = 1 AND Jahr = YEAR(@Stichtag))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bCheck_intern_AktuellesJahrAbgeschlossen = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  --Prüft, ob letztes Jahr schon abgeschlossen ist\r\n";
            // Blocks when vouchers exist in earlier years but no opening voucher exists in any
            // year up to @Jahr. Example: @Jahr = Y with vouchers in Y-1 and no opening voucher
            // dated Y or earlier blocks; any opening voucher up to Y, even an older one, lets the
            // test pass.
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 1) -- Beleg im Vorjahr vorhanden,\r\n";
            item.CommandCreate += "     AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr <= @Jahr)) -- aber kein Eröffnungsbeleg im aktuellen Jahr\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "  SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bCheck_intern_LetztesJahrNichtAbgeschlossen = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft, ob es negativen Bestand gibt\r\n";
            // Anzahl keeps the scale of spGetLagerstand, so fractional negative stock is reported
            // by this check.
            item.CommandCreate += "  CREATE TABLE #ttLagerstand(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO #ttLagerstand\t\r\n";
            // Same call as in the inventory check: all items, no exclusion, plain shape, stock as
            // of @Stichtag.
            item.CommandCreate += "  EXEC spGetLagerstand @Stichtag, -1, -2, 0\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM #ttLagerstand \r\n";
            item.CommandCreate += "                     INNER JOIN StaerkeStueck SS ON SS.StaerkeStueckNr = #ttLagerstand.StaerkeStueckNr\r\n";
            item.CommandCreate += "                     INNER JOIN Suchtmittel SM ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n";
            item.CommandCreate += "            WHERE Anzahl < 0 AND SM.Flunitrazepam = 0)) --//CODEREF: Flunitrazepam ausschließen\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bCheck_5_neg_Bestand = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DROP TABLE #ttLagerstand\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft, ob es unsignierte Belege gibt\r\n";
            // Unlike the inventory check, unsigned vouchers and Abschluss rows count only up to
            // @Jahr, so unsigned bookings in a later year do not block this close.
            item.CommandCreate += "  IF(\t EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr AND Sig_Signator IS NULL AND IstEBBeleg = 0 \r\n";
            item.CommandCreate += "                    AND EXISTS(SELECT * FROM Position WHERE Position.BelegNr = Beleg.BelegNr))\r\n";
            item.CommandCreate += "      OR EXISTS(SELECT * FROM Abschluss WHERE Status = 1 AND Sig_Signator IS NULL AND Jahr <= @Jahr)\r\n";
            item.CommandCreate += "    )\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCanDo = 0\r\n";
            item.CommandCreate += "    SET @bCheck_6_unsig_Belege = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @aktTime datetime\r\n";
            item.CommandCreate += "  SET @aktTime = getdate()\r\n";
            item.CommandCreate += "  DECLARE @aktJahr INT, @aktMonat INT, @aktTag INT\r\n";
            item.CommandCreate += "  SET @aktJahr = YEAR(@aktTime)\r\n";
            item.CommandCreate += "  SET @aktMonat = MONTH(@aktTime)\r\n";
            item.CommandCreate += "  SET @aktTag = DAY(@aktTime)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Prüft, ob Abschluss schon durchgeführt werden kann\r\n";
            // Timing rule: a Stichtag year before the current year sets Check_4 and leaves CanDo
            // alone; the Stichtag year equal to the current one on 31 December sets Check_3; every
            // other case, including a Stichtag in a future year, sets Check_2 and CanDo 0.
            // Example: a Stichtag in year Y checked during Y+1 passes this step.
            item.CommandCreate += "  IF (YEAR(@Stichtag) < YEAR(getdate())) --Stichtag im Vorjahr\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "  SET @bCheck_4_Heute_g_NAD = 1 -- NAD im Vorjahr\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE IF(YEAR(@Stichtag) = @aktJahr AND @aktMonat = 12 AND @aktTag = 31) -- oder Heute der 31.12\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "  SET @bCheck_3_Heute_gl_NAD = 1 -- heute 31.12\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "  SET @bCanDo = 0  \r\n";
            item.CommandCreate += "  SET @bCheck_2_Heute_k_NAD = 1 -- else Heute < nächstes Abschlussdatum\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // AbschlussCheck is emptied and refilled with exactly one row holding CanDo, so
            // spDoJahresAbschluss sees only the latest result and not a history.
            item.CommandCreate += "  DELETE FROM AbschlussCheck\r\n";
            item.CommandCreate += "  INSERT INTO AbschlussCheck VALUES(@bCanDo)\r\n";
            item.CommandCreate += "    \r\n";
            // All flags are returned as one row in a fixed order; CanDo is 0 if any of the
            // blocking checks failed.
            item.CommandCreate += "  SELECT @bCanDo as CanDo,\r\n";
            item.CommandCreate += "     @bCheck_1_NAD_g_NULL AS Check_1_NAD_g_NULL, \r\n";
            item.CommandCreate += "         @bCheck_2_Heute_k_NAD AS Check_2_Heute_k_NAD, \r\n";
            item.CommandCreate += "         @bCheck_3_Heute_gl_NAD AS Check_3_Heute_gl_NAD, \r\n";
            item.CommandCreate += "         @bCheck_4_Heute_g_NAD AS Check_4_Heute_g_NAD,\r\n";
            item.CommandCreate += "         @bCheck_5_neg_Bestand AS Check_5_neg_Bestand, \r\n";
            item.CommandCreate += "         @bCheck_6_unsig_Belege AS Check_6_unsig_Belege,\r\n";
            item.CommandCreate += "     @bCheck_intern_LetztesJahrNichtAbgeschlossen AS Check_intern_LetztesJahrNichtAbgeschlossen, \r\n";
            item.CommandCreate += "     @bCheck_intern_AktuellesJahrAbgeschlossen AS Check_intern_AktuellesJahrAbgeschlossen\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckCanDoJahresabschluss')\r\n";
            item.CommandDrop += "DROP PROCEDURE spCheckCanDoJahresabschluss\r\n";
            lstProcs.Add(item);

            // spDoJahresAbschluss closes @Jahr by writing an opening voucher (IstEBBeleg = 1,
            // BelegArt 102, BelegNummer 0) dated 1 January of the next year. With @InsertSums = 1
            // it also writes one position per item with the year-end stock and compares stock
            // before and after as a self-check; with 0 it only creates the voucher and returns its
            // BelegNr.
            item = new DBDefinition();
            item.Name = "spDoJahresAbschluss";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDoJahresAbschluss(@Jahr int, @Erfasser int, @Erfasser_Datum datetime, @Signator int, @Signator_Datum datetime, @InsertSums bit, @AltbestandKey int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            item.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Reads the stored result of spCheckCanDoJahresabschluss; a row with CanDo = 0 stops
            // the close. When AbschlussCheck has no row at all the EXISTS test is false and the
            // close goes on.
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM AbschlussCheck WHERE CanDo = 0))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            // RAISERROR with severity 16 reports the error but does not end the procedure, which
            // is why @bCheckPossible is cleared as well and tested before any insert.
            item.CommandCreate += "    raiserror('Ein Jahresabschluss ist leider nicht möglich!', 16, 2)\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += " -- DECLARE @3112Jahr DATETIME\r\n";
            item.CommandCreate += " -- SET @3112Jahr = cast(('01.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            item.CommandCreate += " -- SET @3112Jahr = dateadd(ms, -1, @3112Jahr)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += " -- DECLARE @TempTableCheck TABLE(CanDo bit, Check_1_NAD_g_NULL bit, Check_2_Heute_k_NAD bit,\r\n";
            item.CommandCreate += " --                               Check_3_Heute_gl_NAD bit, Check_4_Heute_g_NAD bit, Check_5_neg_Bestand bit,\r\n";
            item.CommandCreate += " --                               Check_6_unsig_Belege bit, Check_intern_LetztesJahrNichtAbgeschlossen bit,\r\n";
            item.CommandCreate += " --                               Check_intern_AktuellesJahrAbgeschlossen bit)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += " -- INSERT INTO @TempTableCheck \r\n";
            item.CommandCreate += " -- exec spCheckCanDoJahresabschluss @3112Jahr\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += " -- IF(NOT EXISTS(SELECT * FROM @TempTableCheck WHERE CanDo = 1))\r\n";
            item.CommandCreate += " -- BEGIN\r\n";
            item.CommandCreate += "  --SET @bCheckPossible = 0\r\n";
            item.CommandCreate += " --   raiserror('Abschluss nicht möglich!', 16, 2)\r\n";
            item.CommandCreate += " -- END\r\n";
            item.CommandCreate += "  \r\n";
            // From here @Jahr means the year that receives the opening voucher. Example: closing
            // year Y turns @Jahr into Y+1.
            item.CommandCreate += "  SET @Jahr = @Jahr + 1 --EB per 1.1.nJ\r\n";
            // An opening voucher for Y+1 already present means year Y is closed.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            item.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr bereits!', 16, 2)\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Checked only while the year is still open: vouchers exist up to Y-1 but the opening
            // voucher of Y is absent, so year Y-1 has to be closed first.
            item.CommandCreate += "    IF(EXISTS(SELECT * FROM Beleg WHERE Jahr <= @Jahr - 2) AND NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr - 1))\r\n";
            item.CommandCreate += "    BEGIN\r\n";
            item.CommandCreate += "      SET @bCheckPossible = 0\r\n";
            item.CommandCreate += "      raiserror('Schließen Sie bitte zuerst das Vorjahr ab!', 16, 2)\r\n";
            item.CommandCreate += "    END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DECLARE @BelegNummer int\r\n";
            item.CommandCreate += "    SET @BelegNummer = 0\r\n";
            item.CommandCreate += "    DECLARE @Datum datetime\r\n";
            // The dates are parsed from 'dd.mm.yyyy hh:mm' strings, so their meaning follows the
            // session's DATEFORMAT; with day-first order @Datum is 1 January and @Datum0501 is 5
            // January of the new year.
            item.CommandCreate += "    SET @Datum = cast(('01.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            item.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            item.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr) as varchar(4)) + ' 00:00') as datetime)\r\n";
            item.CommandCreate += "    DECLARE @BelegArt int\r\n";
            item.CommandCreate += "    SET @BelegArt = 102\r\n";
            item.CommandCreate += "    INSERT INTO Beleg([Jahr], [BelegArt], [BelegNummer], [Datum], [ErfassungsDatum], [IstEBBeleg], Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            // Signature fields come straight from the parameters, so the opening voucher is signed
            // at creation. AltbestandKey is what spDeleteNewData and spDeleteOldData later use to
            // tell the two kinds of data apart, NULL versus set.
            item.CommandCreate += "           SELECT @Jahr, @BelegArt, @BelegNummer, @Datum, getdate(), 1, @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            item.CommandCreate += "    DECLARE @BelegNr int\r\n";
            // SCOPE_IDENTITY returns the identity produced by this INSERT in this scope, so
            // identities generated in other scopes do not leak in.
            item.CommandCreate += "    SELECT @BelegNr = SCOPE_IDENTITY()\r\n";
            item.CommandCreate += "    \r\n";
            // The stock sums below belong to the year being closed, so @Jahr goes back from Y+1 to
            // Y.
            item.CommandCreate += "    SET @Jahr = @Jahr - 1 -- zur Lagerstandsberechnung wieder ins Ausgangsjahr zurück\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --INSERT INTO Abschluss(Jahr, Datum, AbschlussNummer, Status, Typ, Bemerkung)\r\n";
            item.CommandCreate += "    --\tSELECT @Jahr, getdate(), 1000, 1, 0, ''\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    IF(@InsertSums = 1)\r\n";
            item.CommandCreate += "    BEGIN   \r\n";
            // Stock as of 5 January of Y+1 is captured before the opening positions exist. The new
            // voucher has no positions yet, so it cannot affect BestandsJahr in that calculation.
            item.CommandCreate += "      DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "      INSERT INTO @tmpLagerstandVorher\r\n";
            item.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            // JournalNummer 0, PositionsNummer 1000 and Storniert 0 are fixed for every opening
            // position; spCheckConsistencyPosition ignores JournalNummer 0, so these rows never
            // fail its uniqueness test.
            item.CommandCreate += "      INSERT INTO Position(JournalNummer, BelegNr, PositionsNummer, Storniert, StaerkeStueckNr, Menge, Bemerkung, Sig_Erfasser_Datum, Sig_Erfasser, Sig_Signator_Datum, Sig_Signator, AltbestandKey)\r\n";
            item.CommandCreate += "      SELECT \r\n";
            item.CommandCreate += "         0, @BelegNr, 1000, 0,\r\n";
            item.CommandCreate += "         AZ.StaerkeStueckNr, \r\n";
            // The quantity uses the same year rules as spGetLagerstand but with no date cut-off,
            // so all movements of year Y count. Coalesce writes 0 when no position matches, so
            // such an item still receives an opening position with quantity 0.
            item.CommandCreate += "         Coalesce(\r\n";
            item.CommandCreate += "         (\r\n";
            item.CommandCreate += "           SELECT Sum(Menge) \r\n";
            item.CommandCreate += "           FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            item.CommandCreate += "           WHERE Position.StaerkeStueckNr = AZ.StaerkeStueckNr \r\n";
            item.CommandCreate += "           AND\r\n";
            item.CommandCreate += "           (\r\n";
            item.CommandCreate += "          -- EBBeleg dazuzählen, wenn EB-Bestand vorhanden UND  Belegjahr = aktuelles \r\n";
            item.CommandCreate += "          (Beleg.IstEBBeleg = 1 AND BestandsJahr IS NOT NULL AND Beleg.Jahr = BestandsJahr)\r\n";
            item.CommandCreate += "          OR\r\n";
            item.CommandCreate += "          -- wenn kein EBBeleg\r\n";
            item.CommandCreate += "          (Beleg.IstEBBeleg = 0 \r\n";
            item.CommandCreate += "            AND \r\n";
            item.CommandCreate += "            (\t--wenn kein Bestand, dann einfach kleiner aktuellem Jahr und Stichtag\r\n";
            // BestandsJahr here is the outer AZ row's value, computed for years up to Y; the new
            // voucher of Y+1 lies outside that filter.
            item.CommandCreate += "            (BestandsJahr IS NULL AND Beleg.Jahr <= @Jahr )--AND Beleg.Datum <= @Stichtag)\r\n";
            item.CommandCreate += "            OR -- sonst >= bestandsjahr und <= aktuellem Jahr\r\n";
            item.CommandCreate += "            (BestandsJahr IS NOT NULL AND Beleg.Jahr >= BestandsJahr AND Beleg.Jahr <= @Jahr)-- AND Beleg.Datum <= @Stichtag)\r\n";
            item.CommandCreate += "            )\r\n";
            item.CommandCreate += "          )\r\n";
            item.CommandCreate += "           )\r\n";
            item.CommandCreate += "        ), 0),\r\n";
            item.CommandCreate += "        'Eröffnungsbestand', @Erfasser_Datum, @Erfasser, @Signator_Datum, @Signator, @AltbestandKey\r\n";
            item.CommandCreate += "      FROM \r\n";
            item.CommandCreate += "      (\r\n";
            // AZ lists every item with at least one booking up to year Y together with its latest
            // opening year; items with no booking up to Y get no opening position.
            item.CommandCreate += "        SELECT SS.StaerkeStueckNr, Max(SS.GesamtBezeichnung) as GesamtBezeichnung, Max(case when IstEBBeleg = 1 then Jahr else null end) AS BestandsJahr\r\n";
            item.CommandCreate += "        FROM StaerkeStueck SS \r\n";
            item.CommandCreate += "          LEFT JOIN Position \r\n";
            item.CommandCreate += "             ON SS.StaerkeStueckNr = Position.StaerkeStueckNr \r\n";
            item.CommandCreate += "          LEFT JOIN Beleg \r\n";
            item.CommandCreate += "             ON Position.BelegNr = Beleg.BelegNr \r\n";
            item.CommandCreate += "        WHERE Jahr <= @Jahr -- Letzter Bestand, der <= dem aktuellen Jahr ist\r\n";
            item.CommandCreate += "        GROUP BY SS.StaerkeStueckNr\r\n";
            item.CommandCreate += "      ) AZ\r\n";

            // Stock is computed again for the same date now that the opening positions exist.
            // Worked example: year-end stock 30 and a movement of -2 on 3 January of Y+1 give 28
            // before (older history plus -2) and 30 + (-2) = 28 after, because BestandsJahr is now
            // Y+1.
            item.CommandCreate += "      DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "      INSERT INTO @tmpLagerstandNachher\r\n";
            item.CommandCreate += "      exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";

            // Items are compared only when both snapshots contain them; a difference in any item
            // raises the error. The error is raised after the inserts, and this procedure does not
            // itself undo them.
            item.CommandCreate += "      IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            item.CommandCreate += "      WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            item.CommandCreate += "        AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            item.CommandCreate += "      BEGIN\r\n";
            item.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            item.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen des Jahresabschlusses. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            item.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            item.CommandCreate += "      END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // This ELSE belongs to IF(@InsertSums = 1): the new voucher id is returned only when
            // no sums are inserted (AltDatenUebernahme reads it).
            item.CommandCreate += "    SELECT @BelegNr\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoJahresAbschluss')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDoJahresAbschluss\r\n";
            lstProcs.Add(item);

            // spDeleteJahresAbschluss undoes the close of @Jahr by deleting the opening voucher of
            // @Jahr + 1 together with its positions.
            item = new DBDefinition();
            item.Name = "spDeleteJahresAbschluss";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDeleteJahresAbschluss(@Jahr int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // Any ReorgFlag left at 1 from an earlier run is cleared first. The rows are then set
            // to 1 just before their delete, the same pattern spPositionsUmbuchung uses so that
            // changes to those rows go through.
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DECLARE @bCheckPossible BIT\r\n";
            item.CommandCreate += "  SET @bCheckPossible = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Example: undoing the close of Y looks for the opening voucher of Y+1.
            item.CommandCreate += "  SET @Jahr = @Jahr + 1\r\n";
            item.CommandCreate += "  IF NOT EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            item.CommandCreate += "    raiserror('Ein Jahresabschluss existiert für dieses Jahr nicht!', 16, 2)\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // Refuses while any later year has an opening voucher, so closes are undone from the
            // newest year back.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE IstEBBeleg = 1 AND Jahr > @Jahr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bCheckPossible = 0\r\n";
            item.CommandCreate += "    raiserror('Heben Sie bitte zuerst den Abschluss des Folgejahres auf!', 16, 2)\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF(@bCheckPossible = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DECLARE @BelegNr int\r\n";
            item.CommandCreate += "    \r\n";
            // If several opening vouchers exist for the year, the variable keeps the value from
            // the last row read, and only that voucher is removed.
            item.CommandCreate += "    SELECT @BelegNr = BelegNr FROM Beleg WHERE IstEBBeleg = 1 AND Jahr = @Jahr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr = @BelegNr\r\n";
            item.CommandCreate += "    \r\n";
            // Positions go before their voucher, since they point at it through BelegNr.
            item.CommandCreate += "    DELETE FROM Position WHERE BelegNr = @BelegNr\r\n";
            item.CommandCreate += "    DELETE FROM Beleg WHERE BelegNr = @BelegNr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Hier wird nur der EB-Beleg gelöscht, der Abschluss bleibt vorhanden und wird auf Offen gesetzt\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteJahresAbschluss')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDeleteJahresAbschluss\r\n";
            lstProcs.Add(item);

            // spReOrderQueue renumbers SortOrderId in steps of ten within each queue, which leaves
            // room between neighbours for later inserts and moves.
            item = new DBDefinition();
            item.Name = "spReOrderQueue";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spReOrderQueue\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @iQueue INT\r\n";
            item.CommandCreate += "  SET @iQueue = 0\r\n";
            item.CommandCreate += "    \r\n";
            // Only QueueId 0 through 6 are processed; scans in any other queue keep their values.
            item.CommandCreate += "  WHILE(@iQueue < 7)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            item.CommandCreate += "    FROM\r\n";
            item.CommandCreate += "    (\r\n";
            item.CommandCreate += "      SELECT TemporaryScanId, \r\n";
            item.CommandCreate += "             SortOrderID, \r\n";
            // Ordering groups: ordinary values first in ascending order, then 0, then values of
            // -50000 or less; ties go by TemporaryScanId. Worked example: SortOrderIds 30, 0,
            // -60000 and 10 become 20, 30, 40 and 10 respectively.
            item.CommandCreate += "             ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            item.CommandCreate += "      FROM TemporaryScan \r\n";
            item.CommandCreate += "      WHERE QueueId = @iQueue \r\n";
            // Scans held by a client (ClientAliveSystemId set) keep their value and are left out
            // of the numbering.
            item.CommandCreate += "        AND ClientAliveSystemId IS NULL\r\n";
            item.CommandCreate += "    )x\r\n";
            item.CommandCreate += "    WHERE\r\n";
            item.CommandCreate += "    x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    SET @iQueue = @iQueue + 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spReOrderQueue')\r\n";
            item.CommandDrop += "DROP PROCEDURE spReOrderQueue\r\n";
            lstProcs.Add(item);

            // spFillDatendienstId gives each master data row that has no DatendienstGuid a fresh
            // newid(); rows that already have one keep it, so repeated calls change nothing
            // further.
            item = new DBDefinition();
            item.Name = "spFillDatendienstId";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spFillDatendienstId\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  UPDATE Suchtmittel\r\n";
            item.CommandCreate += "    SET Suchtmittel.DatendienstGuid = newid()\r\n";
            item.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            item.CommandCreate += "  UPDATE StaerkeStueck\r\n";
            item.CommandCreate += "    SET StaerkeStueck.DatendienstGuid = newid()\r\n";
            item.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            item.CommandCreate += "  UPDATE SubstanzUmrechnung\r\n";
            item.CommandCreate += "    SET SubstanzUmrechnung.DatendienstGuid = newid()\r\n";
            item.CommandCreate += "    WHERE DatendienstGuid IS NULL\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstId')\r\n";
            item.CommandDrop += "DROP PROCEDURE spFillDatendienstId\r\n";
            lstProcs.Add(item);

            // The same fill for Lieferant rows, kept as a separate call.
            item = new DBDefinition();
            item.Name = "spFillDatendienstIdLieferant";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spFillDatendienstIdLieferant\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  UPDATE Lieferant\r\n";
            item.CommandCreate += "  SET Lieferant.DatendienstGuid = newid()\r\n";
            item.CommandCreate += "  WHERE DatendienstGuid IS NULL\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spFillDatendienstIdLieferant')\r\n";
            item.CommandDrop += "DROP PROCEDURE spFillDatendienstIdLieferant\r\n";
            lstProcs.Add(item);

            // spMarkAllStammdatenAsExported sets DD_Exportiert only on rows that are not
            // self-maintained (DD_Eigenpflege = 0) and already have a DatendienstGuid; rows still
            // without a GUID stay unmarked until the fill procedures have run.
            item = new DBDefinition();
            item.Name = "spMarkAllStammdatenAsExported";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spMarkAllStammdatenAsExported\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  UPDATE Lieferant SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            item.CommandCreate += "  UPDATE Suchtmittel SET DD_Exportiert = 1 WHERE DD_Eigenpflege = 0 AND DatendienstGuid IS NOT NULL\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spMarkAllStammdatenAsExported')\r\n";
            item.CommandDrop += "DROP PROCEDURE spMarkAllStammdatenAsExported\r\n";
            lstProcs.Add(item);

            // spPositionsUmbuchung moves all positions from one StaerkeStueck to another and logs
            // every change under @TransId. Ordinary positions are simply repointed; in opening
            // vouchers the two items' positions are merged, so the opening quantity ends up on the
            // new item's position.
            item = new DBDefinition();
            item.Name = "spPositionsUmbuchung";
            item.CommandCreate = "";
            // @TransId comes from the caller, for instance from spGetUmbuchungTransaction; the
            // Suchtmittel numbers are only written to the log tables.
            item.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchung(@TransId int, @oldSMNr int, @newSMNr int, @oldStaerkeStueckNr int, @newStaerkeStueckNr int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --TransaktionsId ermitteln\r\n";
            item.CommandCreate += "  --DECLARE @TransId int\r\n";
            item.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungen\r\n";
            item.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Alle Belege mit Ausnahme der EB-Belege umbuchen\r\n";
            item.CommandCreate += "  -- vorher Protokollieren\r\n";
            // The log is written before the update so it holds each position's number and quantity
            // while still on the old item; IstEBBeleg is logged as 0 for this group.
            item.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            item.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 0, Menge, @TransId\r\n";
            item.CommandCreate += "    FROM Position\r\n";
            item.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            item.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\t  \r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "  --dann Umbuchen\r\n";
            // Ordinary positions change only their StaerkeStueckNr; quantities and all other
            // columns stay as they were.
            item.CommandCreate += "  UPDATE Position SET StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            item.CommandCreate += "  WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            item.CommandCreate += "    AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 0)\r\n";
            item.CommandCreate += "  --Alle EB-Belege umbuchen\r\n";
            item.CommandCreate += "  -- vorher Protokollieren\r\n";
            // Opening positions are logged with IstEBBeleg 1 while they still belong to the old
            // item.
            item.CommandCreate += "  INSERT INTO PosUmbuchungen(OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, PositionNr, IstEBBeleg, Menge, TransId)\r\n";
            item.CommandCreate += "  SELECT @oldSMNr, @newSMNr, @oldStaerkeStueckNr, @newStaerkeStueckNr, PositionNr, 1, Menge, @TransId\r\n";
            item.CommandCreate += "    FROM Position\r\n";
            item.CommandCreate += "    WHERE StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            item.CommandCreate += "      AND EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND IstEBBeleg = 1)\t  \t  \r\n";
            item.CommandCreate += "  --Eröffnungsbestandsbuchungen verschieben\r\n";
            // @Umbuchung gets one row per opening voucher that has a position for either item,
            // with the combined quantity and each side's position. The LEFT JOINs leave OldPosNr
            // or NewPosNr NULL when that side has none. Example: old 5 and new 3 give SumMenge 8
            // with both numbers; old 5 alone gives SumMenge 5 and NewPosNr NULL; new 3 alone gives
            // SumMenge 3 and OldPosNr NULL.
            item.CommandCreate += "  DECLARE @Umbuchung TABLE(BelegNr int, Jahr int, SumMenge decimal(10,3), OldPosNr int, OldMenge decimal(10,3), NewPosNr int, NewMenge decimal(10,3))\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @Umbuchung\r\n";
            item.CommandCreate += "  SELECT BestandSum.BelegNr, BestandSum.Jahr, BestandSum.SumMenge, ZeilenOld.PositionNr as OldPosNr, ZeilenOld.Menge as OldMenge, ZeilenNew.PositionNr AS NewPosNr, ZeilenNew.Menge as NewMenge\r\n";
            item.CommandCreate += "  FROM\r\n";
            item.CommandCreate += "  (\r\n";
            item.CommandCreate += "    SELECT Beleg.Jahr, Beleg.BelegNr, Sum(Menge) as SumMenge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr\r\n";
            item.CommandCreate += "      WHERE IstEBBeleg = 1\r\n";
            item.CommandCreate += "        AND (StaerkeStueckNr = @oldStaerkeStueckNr OR StaerkeStueckNr = @newStaerkeStueckNr)\r\n";
            item.CommandCreate += "      GROUP BY Beleg.Jahr, Beleg.BelegNr\r\n";
            item.CommandCreate += "  )BestandSum\r\n";
            item.CommandCreate += "  LEFT JOIN\r\n";
            item.CommandCreate += "  (\r\n";
            item.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            item.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            item.CommandCreate += "      AND (StaerkeStueckNr = @oldStaerkeStueckNr) \r\n";
            item.CommandCreate += "  )ZeilenOld\r\n";
            item.CommandCreate += "  ON ZeilenOld.BelegNr = BestandSum.BelegNr\r\n";
            item.CommandCreate += "  LEFT JOIN   \r\n";
            item.CommandCreate += "  (  \r\n";
            item.CommandCreate += "    SELECT Beleg.BelegNr, PositionNr, Menge FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr \r\n";
            item.CommandCreate += "    WHERE IstEBBeleg = 1\r\n";
            item.CommandCreate += "      AND (StaerkeStueckNr = @newStaerkeStueckNr) \r\n";
            item.CommandCreate += "  )ZeilenNew\r\n";
            item.CommandCreate += "  ON ZeilenNew.BelegNr = BestandSum.BelegNr\r\n";
            item.CommandCreate += "  \r\n";
            // The merge plan is logged in full before any opening position changes.
            item.CommandCreate += "  INSERT INTO PosUmbuchungenEB(BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, OldSuchtmittelId, NewSuchtmittelId, OldStaerkeStueckNr, NewStaerkeStueckNr, TransId)\r\n";
            item.CommandCreate += "  SELECT BelegNr, Jahr, SumMenge, OldPosNr, OldMenge, NewPosNr, NewMenge, @oldSMNr, @newSMNr, @OldStaerkeStueckNr, @NewStaerkeStueckNr, @TransId FROM @Umbuchung\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  -- Eröffnungsbestandpositionen mit Partner des neuen StaerkeStuecks summieren\r\n";
            item.CommandCreate += "  -- ... ReorgFlag vorher setzen, damit Menge geändert werden kann\r\n";
            // Case with both sides present: the new item's position is flagged first, as the SQL
            // comment says, so its quantity may be changed, and then receives SumMenge. Example: 3
            // becomes 8. Where only the new side exists, SumMenge equals its own quantity and the
            // value stays the same.
            item.CommandCreate += "  UPDATE Position \r\n";
            item.CommandCreate += "  SET ReorgFlag = 1\r\n";
            item.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            item.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            item.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            item.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE Position \r\n";
            item.CommandCreate += "  SET Menge = SumMenge \r\n";
            item.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            item.CommandCreate += "                                         AND Position.StaerkeStueckNr = @newStaerkeStueckNr \r\n";
            item.CommandCreate += "                                         AND Position.PositionNr = Umb.NewPosNr\r\n";
            item.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            item.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  -- Eröffnungsbestandpositionen ohne entsprechenden Partner des neuen StaerkeStuecks verschieben\r\n";
            // Flags are reset between steps so each step acts only on the rows it marks itself.
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Case with only the old side: its position is flagged and then moved to the new item,
            // with the flag cleared in the same UPDATE; the quantity stays, as it already is the
            // voucher's whole amount for both items.
            item.CommandCreate += "  UPDATE Position \r\n";
            item.CommandCreate += "  SET ReorgFlag = 1\r\n";
            item.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            item.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            item.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            item.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            item.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE Position \r\n";
            item.CommandCreate += "  SET StaerkeStueckNr = @newStaerkeStueckNr, ReorgFlag = 0\r\n";
            item.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            item.CommandCreate += "                                         AND Position.StaerkeStueckNr = @oldStaerkeStueckNr \r\n";
            item.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            item.CommandCreate += "  WHERE Umb.NewPosNr IS NULL\r\n";
            item.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  --Summenzeilen des alten StaerkeStueck zum Löschen markieren\r\n";
            // Case with both sides: the old item's position is now counted in the new one's
            // SumMenge, so it is flagged for deletion. The match uses BelegNr and OldPosNr; rows
            // with a NULL OldPosNr match nothing.
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1 --Reset des ReorgFlags\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE Position \r\n";
            item.CommandCreate += "  SET ReorgFlag = 1\r\n";
            item.CommandCreate += "  FROM Position INNER JOIN @Umbuchung Umb ON Position.BelegNr = Umb.BelegNr \r\n";
            item.CommandCreate += "                                         AND Position.PositionNr = Umb.OldPosNr\r\n";
            item.CommandCreate += "  WHERE Umb.NewPosNr IS NOT NULL\r\n";
            item.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  --Summenzeilen des alten StaerkeStueck löschen\r\n";
            // The DELETE goes by flag over the whole Position table, which is why every earlier
            // flag was reset first.
            item.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  --SELECT @@ROWCOUNT\r\n";
            item.CommandCreate += "  \r\n";
            // Returns @TransId as a one-row result so the caller gets back the key the log rows
            // were written under.
            item.CommandCreate += "  SELECT @TransId\r\n";
            item.CommandCreate += "END\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchung')\r\n";
            item.CommandDrop += "DROP PROCEDURE spPositionsUmbuchung\r\n";

            lstProcs.Add(item);

            // spPositionsUmbuchungLieferant moves all vouchers from one supplier to another and
            // logs each moved BelegNr under @TransId.
            item = new DBDefinition();
            item.Name = "spPositionsUmbuchungLieferant";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spPositionsUmbuchungLieferant(@TransId int, @oldLiefNr int, @newLiefNr int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --DECLARE @TransId int\r\n";
            item.CommandCreate += "  --SELECT @TransId = Coalesce(Max(TransId),0) FROM PosUmbuchungenLieferant\r\n";
            item.CommandCreate += "  --SET @TransId = @TransId + 1\r\n";
            // Logged before the update, while the vouchers still carry the old supplier number.
            item.CommandCreate += "  INSERT INTO PosUmbuchungenLieferant(OldLieferantId, NewLieferantId, BelegNr, TransId)\r\n";
            item.CommandCreate += "    SELECT @oldLiefNr, @newLiefNr, BelegNr, @TransId FROM Beleg WHERE LieferantNr = @oldLiefNr\r\n";
            item.CommandCreate += "  \r\n";
            // The update runs between disabling and re-enabling the consistency checks, in that
            // order: the re-enable call empties TemporaryCheckDisable, runs both checks and
            // refreshes the change-set counters when they pass.
            item.CommandCreate += "  exec spTempDisableConsistencyCheck\r\n";
            item.CommandCreate += "  UPDATE Beleg SET LieferantNr = @newLiefNr WHERE LieferantNr = @oldLiefNr\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  exec spTempReEnableConsistencyCheck\r\n";
            item.CommandCreate += "  \r\n";
            // The supplied @TransId is returned as a one-row result; errors raised during the
            // re-enable step reach the caller before it.
            item.CommandCreate += "  SELECT @TransId\r\n";
            item.CommandCreate += "END\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spPositionsUmbuchungLieferant')\r\n";
            item.CommandDrop += "DROP PROCEDURE spPositionsUmbuchungLieferant\r\n";

            lstProcs.Add(item);

            // spInsTemporaryScan stores one scanned document with its image variants and
            // recognised barcode fields and returns the new TemporaryScanId.
            item = new DBDefinition();
            item.Name = "spInsTemporaryScan";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // SET NOCOUNT ON suppresses the row-count messages, so the caller's reader gets result
            // sets without extra count notices.
            item.CommandCreate += "  SET NOCOUNT ON\r\n";
            item.CommandCreate += "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation) \r\n";
            item.CommandCreate += "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)\r\n";
            item.CommandCreate += "  --SELECT IDENT_CURRENT('TemporaryScan')\r\n";
            item.CommandCreate += "  \r\n";
            // A scan inserted with a client id is already held by that client, and the client's
            // heartbeat is refreshed. spClientAliveSystem_Alive returns the client row as a result
            // set, so in that case the caller receives that set before the id.
            item.CommandCreate += "  IF (@ClientAliveSystemId IS NOT NULL)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // SCOPE_IDENTITY still refers to the TemporaryScan insert, since the nested procedure
            // runs in its own scope.
            item.CommandCreate += "  SELECT SCOPE_IDENTITY() \r\n";
            item.CommandCreate += "END\r\n";

            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsTemporaryScan')\r\n";
            item.CommandDrop += "DROP PROCEDURE spInsTemporaryScan\r\n";
            lstProcs.Add(item);

            // spDeleteTemporaryDocumentQueue empties one queue, but only of scans no client
            // currently holds.
            item = new DBDefinition();
            item.Name = "spDeleteTemporaryDocumentQueue";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDeleteTemporaryDocumentQueue(@QueueId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SET NOCOUNT ON\r\n";
            item.CommandCreate += "  DELETE FROM TemporaryScan WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteTemporaryDocumentQueue')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDeleteTemporaryDocumentQueue\r\n";
            lstProcs.Add(item);

            // spClearDokumentsWithClientAliveSystemId deletes every scan held by the given client,
            // in all queues.
            item = new DBDefinition();
            item.Name = "spClearDokumentsWithClientAliveSystemId";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClearDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SET NOCOUNT ON\r\n";
            item.CommandCreate += "  DELETE FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearDokumentsWithClientAliveSystemId')\r\n";
            item.CommandDrop += "DROP PROCEDURE spClearDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(item);

            // spActivateDokumentsWithClientAliveSystemId hands all of a client's scans back to
            // their queues by clearing the holder; unlike the cleanup procedures it leaves
            // SortOrderId unchanged, so they keep their place.
            item = new DBDefinition();
            item.Name = "spActivateDokumentsWithClientAliveSystemId";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spActivateDokumentsWithClientAliveSystemId(@ClientAliveSystemId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SET NOCOUNT ON\r\n";
            item.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spActivateDokumentsWithClientAliveSystemId')\r\n";
            item.CommandDrop += "DROP PROCEDURE spActivateDokumentsWithClientAliveSystemId\r\n";
            lstProcs.Add(item);

            // Raises an error for each failed check: an unknown BelegArt, or a missing Erfasser or
            // Erfasser date. It returns @AllOk as a single row.
            item = new DBDefinition();
            item.Name = "spCheckConsistencyBeleg";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckConsistencyBeleg\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            item.CommandCreate += "  SET @AllOk = 1\r\n";
            // The allowed BelegArt list includes 102, the type spDoJahresAbschluss writes; a new
            // voucher type has to be added here as well, or every re-enable of the checks reports
            // an error and rolls back.
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE BelegArt NOT IN(0,1,2,3,4,5,9,10,11,12,13,101,102)))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren unbekannte Belegarten!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            // These tests cover every Beleg row, not only recently changed ones, so one old
            // voucher without Erfasser data fails the check each time it runs.
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser IS NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfasser!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Beleg WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Belege mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  SELECT @AllOk\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyBeleg')\r\n";
            item.CommandDrop += "DROP PROCEDURE spCheckConsistencyBeleg\r\n";
            lstProcs.Add(item);

            // spCheckConsistencyPosition checks that non-zero journal numbers are unique across
            // Position and Abschluss together and that every position has an Erfasser and an
            // Erfasser date; each failure raises its own error and clears @AllOk.
            item = new DBDefinition();
            item.Name = "spCheckConsistencyPosition";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckConsistencyPosition\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @AllOk BIT\r\n";
            item.CommandCreate += "  SET @AllOk = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @PositionCountAll INT\r\n";
            item.CommandCreate += "  DECLARE @PositionCountDIST INT\r\n";
            // UNION ALL counts every non-zero journal number, UNION counts distinct ones, so the
            // counts differ exactly when a number repeats within or across the two tables.
            // Example: positions with 7 and 8 and an Abschluss with 8 give 3 against 2 and fail.
            // JournalNummer 0 is left out, so the opening positions written with 0 never collide.
            item.CommandCreate += "  SELECT @PositionCountAll = COUNT(*) FROM (SELECT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION ALL SELECT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xAll \r\n";
            item.CommandCreate += "  SELECT @PositionCountDIST = COUNT(*) FROM (SELECT DISTINCT JournalNummer FROM Position WHERE JournalNummer <> 0 UNION SELECT DISTINCT JournalNummer FROM Abschluss WHERE JournalNummer <> 0) xDist\r\n";
            // On empty tables both counts are 0 and the test passes.
            item.CommandCreate += "  IF (@PositionCountAll != @PositionCountDIST AND @PositionCountAll IS NOT NULL AND @PositionCountDIST IS NOT NULL)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Journalnummern sind nicht eindeutig!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser IS NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfasser!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM Position WHERE Sig_Erfasser_Datum IS NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    RAISERROR('Fehler bei der Konsistenzprüfung: Es existieren Positionen mit unbekanntem Erfassungsdatum!', 16, 2)\r\n";
            item.CommandCreate += "    SET @AllOk = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  SELECT @AllOk\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCheckConsistencyPosition')\r\n";
            item.CommandDrop += "DROP PROCEDURE spCheckConsistencyPosition\r\n";
            lstProcs.Add(item);

            // spTempDisableConsistencyCheck only appends a row to TemporaryCheckDisable; each call
            // adds one more, and a single call of either procedure that empties the table removes
            // them all.
            item = new DBDefinition();
            item.Name = "spTempDisableConsistencyCheck";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spTempDisableConsistencyCheck\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO TemporaryCheckDisable VALUES(1)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempDisableConsistencyCheck')\r\n";
            item.CommandDrop += "DROP PROCEDURE spTempDisableConsistencyCheck\r\n";
            lstProcs.Add(item);

            // spTempReEnableConsistencyCheck removes the disable marks, runs both checks and, when
            // both pass, refreshes the change-set counters. It is the second half of the pair used
            // around bulk updates such as the supplier move.
            item = new DBDefinition();
            item.Name = "spTempReEnableConsistencyCheck";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spTempReEnableConsistencyCheck\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @bAllOk BIT\r\n";
            item.CommandCreate += "  SET @bAllOk = 1\r\n";
            // The marks are removed before the checks run.
            item.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            item.CommandCreate += "  \r\n";
            // INSERT ... EXEC captures the single @AllOk row of the check so it can be tested
            // here; errors the check raises still go to the caller.
            item.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            item.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            item.CommandCreate += "  \r\n";
            // The check procedures select @AllOk, so a failed check compares 0 here and rolls
            // back. The checks also report each failure through RAISERROR.
            item.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bAllOk = 0\r\n";
            item.CommandCreate += "    ROLLBACK\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // The capture table is emptied between the checks so the scalar subquery below sees
            // one row; with two rows that comparison would end in a subquery error instead of a
            // test.
            item.CommandCreate += "  DELETE FROM @ConsistencyCheckTable\r\n";
            item.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            item.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SET @bAllOk = 0\r\n";
            item.CommandCreate += "    ROLLBACK\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // The counters are refreshed only when both checks returned 1.
            item.CommandCreate += "  IF(@bAllOk = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    exec spUpdateChangesetInformation\t\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spTempReEnableConsistencyCheck')\r\n";
            item.CommandDrop += "DROP PROCEDURE spTempReEnableConsistencyCheck\r\n";
            lstProcs.Add(item);

            // spUpdateChangesetInformation runs both consistency checks and rebuilds the per-year
            // counters that spGetJournalCS turns into its fingerprint.
            item = new DBDefinition();
            item.Name = "spUpdateChangesetInformation";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUpdateChangesetInformation\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // Emptying TemporaryCheckDisable here means this call also ends any disabled period.
            item.CommandCreate += "  DELETE FROM TemporaryCheckDisable\r\n";
            // The checks' result rows are captured, so none reaches the caller; their errors still do.
            item.CommandCreate += "  DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            item.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            item.CommandCreate += "  exec spCheckConsistencyPosition\r\n";
            item.CommandCreate += "  INSERT INTO @ConsistencyCheckTable\r\n";
            item.CommandCreate += "  exec spCheckConsistencyBeleg\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DECLARE @tmpJahre TABLE(Jahr int)\r\n";
            item.CommandCreate += "  \r\n";
            // The set of years is every year that has at least one voucher.
            item.CommandCreate += "  INSERT INTO @tmpJahre\r\n";
            item.CommandCreate += "  SELECT Jahr FROM (SELECT DISTINCT Beleg.Jahr as Jahr FROM Beleg) Dist\r\n";
            item.CommandCreate += "  \r\n";
            // Missing years are added with zero counters and years without any voucher are
            // removed, so the table follows the years present in Beleg.
            item.CommandCreate += "  INSERT INTO ChangesetInformation(Jahr, PosLastChanged, BelegLastChanged, PositionsCount)\r\n";
            item.CommandCreate += "  SELECT Jahr, 0, 0, 0 FROM @tmpJahre WHERE Jahr NOT IN(SELECT Jahr FROM ChangesetInformation)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DELETE FROM ChangesetInformation WHERE Jahr NOT IN(SELECT Jahr FROM @tmpJahre)\r\n";
            // Per year: highest position LastChanged, highest voucher LastChanged and the number
            // of positions, all taken from vouchers that have positions. A year whose vouchers
            // have no positions keeps the zero row from above. Example: a year with 40 positions
            // gets PositionsCount 40, the first part of its fingerprint.
            item.CommandCreate += "  UPDATE ChangesetInformation\r\n";
            item.CommandCreate += "  SET ChangesetInformation.PosLastChanged = LastChangedPosition,\r\n";
            item.CommandCreate += "    ChangesetInformation.BelegLastChanged = LastChangedBeleg,\r\n";
            item.CommandCreate += "    ChangesetInformation.PositionsCount = PosCount\r\n";
            item.CommandCreate += "  FROM\r\n";
            item.CommandCreate += "  (\r\n";
            item.CommandCreate += "    SELECT Beleg.Jahr, \r\n";
            item.CommandCreate += "             cast(Coalesce(Max(Position.LastChanged),0) as bigint) as LastChangedPosition,\r\n";
            item.CommandCreate += "             cast(Coalesce(Max(Beleg.LastChanged),0) as bigint) as LastChangedBeleg,\r\n";
            // Count over Beleg.LastChanged counts the joined position rows, so it is the number of
            // positions per year.
            item.CommandCreate += "             Coalesce(Count(Beleg.LastChanged),0) as PosCount  \r\n";
            item.CommandCreate += "    FROM Position \r\n";
            item.CommandCreate += "    INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr\r\n";
            item.CommandCreate += "    GROUP BY Beleg.Jahr\r\n";
            item.CommandCreate += "  ) x\r\n";
            item.CommandCreate += "  WHERE x.Jahr = ChangesetInformation.Jahr\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateChangesetInformation')\r\n";
            item.CommandDrop += "DROP PROCEDURE spUpdateChangesetInformation\r\n";
            lstProcs.Add(item);

            // spDoReorganisation deletes the bookings, documents, confirmation data and log
            // entries of all years up to @Jahr. It runs only when year @Jahr + 1 has an opening
            // voucher, and it compares stock on 5 January of that year before and after the
            // deletion.
            item = new DBDefinition();
            item.Name = "spDoReorganisation";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDoReorganisation(@Jahr int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --Zu löschende Informationen\r\n";
            item.CommandCreate += "  --Abschluss -> OK\r\n";
            item.CommandCreate += "  --Beleg -> OK\r\n";
            item.CommandCreate += "  --BelegConf -> OK\r\n";
            item.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            item.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            item.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            item.CommandCreate += "  --Dokument -> OK\r\n";
            item.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            item.CommandCreate += "  --Position -> OK\r\n";
            item.CommandCreate += "  --Protokoll -> OK\r\n";
            // Example: reorganising up to year Y needs the opening voucher of Y+1. That voucher
            // replaces the older history in spGetLagerstand, which is why stock on 5 January of
            // Y+1 is expected to stay the same once the years up to Y are gone.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE Jahr = @Jahr + 1 AND IstEBBeleg = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DECLARE @Datum0501 datetime\r\n";
            // Same day-first date string as in the year-end close; the snapshot date lies in the
            // first year that is kept.
            item.CommandCreate += "    SET @Datum0501 = cast(('05.01.'+cast((@Jahr + 1) as varchar(4)) + ' 00:00') as datetime)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    DECLARE @tmpLagerstandVorher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    INSERT INTO @tmpLagerstandVorher\r\n";
            item.CommandCreate += "    exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "    --Alle zur Sicherheit zurücksetzen\r\n";
            // Marks left over from an earlier run are cleared first, because every later step
            // selects rows by ReorgFlag = 1.
            item.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    --Reorganisation bis zum Jahr @Jahr durchführen ... z.B.: 31.12.2008 -> alles <= 31.12.2008 löschen\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "    --Abschlüsse zum Löschen markieren\r\n";
            // Everything up to @Jahr is marked: Abschluss rows by their own year, positions
            // through their voucher's year, vouchers by year.
            item.CommandCreate += "    UPDATE Abschluss SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Positionen und Belege zum Löschen markieren\r\n";
            item.CommandCreate += "    UPDATE Position SET ReorgFlag = 1 WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = Position.BelegNr AND Jahr <= @Jahr)\r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE Jahr <= @Jahr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Referenz in Beleg-Rückbestätigungsinformationen löschen\r\n";
            // Confirmation rows that point at a voucher being deleted lose that reference here and
            // remain; those with a BuchungsDatum up to @Jahr are deleted further down.
            item.CommandCreate += "    UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Dokumenteinträge zum Löschen markieren\r\n";
            // Documents are found through their DokumentZuordnung, so they are deleted before the
            // assignments that lead to them.
            item.CommandCreate += "    UPDATE Dokument SET ReorgFlag = 1 \r\n";
            item.CommandCreate += "    WHERE EXISTS(SELECT * FROM DokumentZuordnung WHERE Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr \r\n";
            item.CommandCreate += "                                                     AND EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                                                                        WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            item.CommandCreate += "                                                                          AND ReorgFlag = 1\r\n";
            item.CommandCreate += "                                                                )\r\n";
            item.CommandCreate += "                   )\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Dokumenteinträge löschen\r\n";
            item.CommandCreate += "    DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "                   \r\n";
            item.CommandCreate += "    --Dokumentzuordnungen löschen\r\n";
            item.CommandCreate += "    DELETE FROM DokumentZuordnung WHERE EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                                WHERE Beleg.BelegNr = DokumentZuordnung.BelegNr \r\n";
            item.CommandCreate += "                                AND ReorgFlag = 1\r\n";
            item.CommandCreate += "                           )\r\n";
            item.CommandCreate += "    --Positionen, Belege, Abschlüsse löschen\r\n";
            // The cross-references AnbruchZu, Korrigiert and KorrigiertVon of marked rows are
            // cleared so the marked rows can go in one DELETE each, whatever they point at.
            item.CommandCreate += "    UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Setze KorrigiertVon auf NULL für alle Belege, für die noch ein Korrekturbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            item.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 OrignalBeleg: Ein = 2012 Beleg: KorrEin = 2013 ('Normal'-Fall)\r\n";
            item.CommandCreate += "    DECLARE @tmpTable TABLE(BelegNr int)\r\n";
            item.CommandCreate += "    \r\n";
            // First case: a kept voucher whose Korrigiert points at an original being deleted,
            // such as an original in year Y corrected by a voucher in Y+1. The flag is set on
            // briefly so Korrigiert can be cleared, then set back to 0 so the voucher is kept.
            item.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE Korrigiert IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS OriginalBeleg WHERE Beleg.Korrigiert = OriginalBeleg.BelegNr AND OriginalBeleg.ReorgFlag = 1)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    UPDATE Beleg SET Korrigiert = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    \r\n";
            // @tmpTable is reused for the second case, so it is emptied first.
            item.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Setze Korrigiert auf NULL für alle Belege, für die noch ein Originalbeleg existiert (welcher aufgrund des obigen UPDATEs noch eine Referenz besitzt)\r\n";
            item.CommandCreate += "    -- Fall Altdaten: Reorg = 2012 KorrekturBeleg: KorrEin = 2012 Beleg: Ein = 2013 ('Spezial'-Fall)\r\n";
            item.CommandCreate += "    INSERT INTO @tmpTable\r\n";
            // The opposite case: an original that is kept but points at a correction being
            // deleted. The flag is switched on briefly so KorrigiertVon can be cleared, then
            // switched back off so the voucher survives.
            item.CommandCreate += "    SELECT BelegNr FROM Beleg WHERE KorrigiertVon IS NOT NULL AND ReorgFlag = 0 AND EXISTS(SELECT * FROM Beleg AS KorrekturBeleg WHERE Beleg.KorrigiertVon = KorrekturBeleg.BelegNr AND KorrekturBeleg.ReorgFlag = 1)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --SELECT * FROM @tmpTable\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 1 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    UPDATE Beleg SET KorrigiertVon = NULL WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    UPDATE Beleg SET ReorgFlag = 0 WHERE BelegNr IN (SELECT * FROM @tmpTable)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    DELETE FROM @tmpTable\r\n";
            item.CommandCreate += "    \r\n";
            // Positions go before vouchers, and vouchers before Abschluss rows, in the order of
            // their references.
            item.CommandCreate += "    DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Rückbestätigungsinformationen an SAP löschen\r\n";
            // The years of BuchungsDatum and Zeitpunkt are compared with the year number.
            item.CommandCreate += "    DELETE FROM BelegConfPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegConfPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            // Child rows of confirmations go before the BelegConf rows they belong to.
            item.CommandCreate += "    DELETE FROM BelegOrigPosition WHERE EXISTS (SELECT * FROM BelegConf WHERE BelegOrigPosition.BelegConfNr = BelegConf.BelegConfNr AND YEAR(BuchungsDatum) <= @Jahr)\r\n";
            item.CommandCreate += "    DELETE FROM BelegConf WHERE YEAR(BuchungsDatum) <= @Jahr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    --Protokolldaten löschen\r\n";
            // Log entries up to the end of @Jahr are removed as well.
            item.CommandCreate += "    DELETE FROM Protokoll WHERE YEAR(Zeitpunkt) <= @Jahr\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "     DECLARE @tmpLagerstandNachher TABLE(StaerkeStueckNr int, GesamtBezeichnung nvarchar(250), BestandsJahr int, LastOrder datetime, Anzahl decimal(10,3))\r\n";
            item.CommandCreate += "     INSERT INTO @tmpLagerstandNachher\r\n";
            // The second snapshot uses the same date; items present in both snapshots must agree.
            // Example: an item with opening quantity 30 and -2 on 3 January gives 28 before and
            // after, since the deleted rows are all older than its opening year.
            item.CommandCreate += "     exec spGetLagerstand @Datum0501, -1, -2, 0 \r\n";
            item.CommandCreate += "     IF(EXISTS(SELECT * FROM @tmpLagerstandVorher Vorher, @tmpLagerstandNachher Nachher\r\n";
            item.CommandCreate += "     WHERE Vorher.StaerkeStueckNr = Nachher.StaerkeStueckNr \r\n";
            item.CommandCreate += "       AND Vorher.Anzahl <> Nachher.Anzahl))\r\n";
            item.CommandCreate += "     BEGIN\r\n";
            item.CommandCreate += "        DECLARE @Line nvarchar(255)\r\n";
            item.CommandCreate += "        SET @Line = 'Fehler bei der Konsistenzprüfung im Rahmen der Reorganisation. Bitte wenden Sie sich an den Kundendienst!'+ CHAR(13) + CHAR(10)\r\n";
            item.CommandCreate += "        raiserror(@Line, 16, 2)\r\n";
            item.CommandCreate += "     END\r\n";
            item.CommandCreate += "     ELSE\r\n";
            item.CommandCreate += "     BEGIN\r\n";
            // On success a Protokoll row of Typ 10001 is written; the year is appended right after
            // the period, so the text reads 'Reorganisation abgeschlossen.' followed directly by
            // the year number.
            item.CommandCreate += "        INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            item.CommandCreate += "        SELECT getdate(),'Reorganisation abgeschlossen.' + cast(@Jahr as nvarchar(4)) , 'SQL', 10001\r\n";
            item.CommandCreate += "      END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Without an opening voucher nothing is marked or deleted; the failure is logged and
            // raised.
            item.CommandCreate += "    INSERT INTO Protokoll(Zeitpunkt, Detailtext, BenutzerName, Typ) --SQL_REORG\r\n";
            item.CommandCreate += "      SELECT getdate(),'Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierenden Jahr. Schließen Sie die Jahre zuvor bitte ab!' , 'SQL', 10001\r\n";
            item.CommandCreate += "    raiserror('Fehler bei der Reorganisation. Es existiert kein Jahresabschluss im zu reorganisierendem Jahr. Schließen Sie die Jahre zuvor bitte ab!', 16, 2)\r\n";
            item.CommandCreate += "    ROLLBACK\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDoReorganisation')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDoReorganisation\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spInsertPZNStrichcode adds one PZN/EAN pair as given; no duplicate test is done.
            item.Name = "spInsertPZNStrichcode";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spInsertPZNStrichcode(@PZN nvarchar(7), @EAN nvarchar(13))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO PZNBarcode(PZN, EAN) VALUES(@PZN, @EAN)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsertPZNStrichcode')\r\n";
            item.CommandDrop += "DROP PROCEDURE spInsertPZNStrichcode\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClearPZNStrichcode empties the PZNBarcode table completely.
            item.Name = "spClearPZNStrichcode";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClearPZNStrichcode\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DELETE FROM PZNBarcode\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClearPZNStrichcode')\r\n";
            item.CommandDrop += "DROP PROCEDURE spClearPZNStrichcode\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spGetUmbuchungTransaction opens a new move transaction record and returns its id,
            // the @TransId the move procedures log under.
            item.Name = "spGetUmbuchungTransaction";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetUmbuchungTransaction(@Beschreibung nvarchar(255))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO UmbuchungTransaction(Datum, Beschreibung) SELECT getdate(), @Beschreibung\r\n";
            // SCOPE_IDENTITY returns numeric; the cast gives the int type that the move
            // procedures' @TransId parameter has.
            item.CommandCreate += "  SELECT CAST(SCOPE_IDENTITY() AS INT)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUmbuchungTransaction')\r\n";
            item.CommandDrop += "DROP PROCEDURE spGetUmbuchungTransaction\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spInsUmbuchungOrigData stores one original record as XML text together with the
            // transaction id and the data-service version it belongs to.
            item.Name = "spInsUmbuchungOrigData";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spInsUmbuchungOrigData(@DataType int, @OldId int, @TransId int, @XMLInformationDDVersion int, @XMLInformation nvarchar(max))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO UmbuchungOrigData(DataType, OldId, TransId, XMLInformationDDVersion, XMLInformation)\r\n";
            item.CommandCreate += "  VALUES(@DataType, @OldId, @TransId, @XMLInformationDDVersion, @XMLInformation)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spInsUmbuchungOrigData')\r\n";
            item.CommandDrop += "DROP PROCEDURE spInsUmbuchungOrigData\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spDeleteNewData removes every booking without AltbestandKey, which keeps only legacy
            // data; it mirrors spDeleteOldData, which removes the rows that do have a key.
            item.Name = "spDeleteNewData";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDeleteNewData(@ALTDATEN int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --Zu löschende Informationen\r\n";
            item.CommandCreate += "  --Abschluss -> OK\r\n";
            item.CommandCreate += "  --Beleg -> OK\r\n";
            item.CommandCreate += "  --BelegConf -> OK\r\n";
            item.CommandCreate += "  --BelegConfPosition -> OK\r\n";
            item.CommandCreate += "  --BelegOrigPosition -> OK\r\n";
            item.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            item.CommandCreate += "  --Dokument -> OK\r\n";
            item.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            item.CommandCreate += "  --Position -> OK\r\n";
            item.CommandCreate += "  --Protokoll -> OK\r\n";
            item.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            item.CommandCreate += "  --Suchtmittel -> OK\r\n";
            item.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Marks from earlier runs are cleared because each following step selects by
            // ReorgFlag.
            item.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // A voucher's documents are marked when it has at least one position without
            // AltbestandKey, or no position at all. Vouchers without positions meet the condition
            // both here and in spDeleteOldData.
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            item.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            item.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                            WHERE \r\n";
            item.CommandCreate += "                                 (\r\n";
            item.CommandCreate += "                                  EXISTS(SELECT * FROM Position \r\n";
            item.CommandCreate += "                                    WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            item.CommandCreate += "                                  ) \r\n";
            item.CommandCreate += "                                OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            item.CommandCreate += "                                 )\r\n";
            item.CommandCreate += "                              AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            item.CommandCreate += "                          )\r\n";
            item.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            item.CommandCreate += "              )\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen ohne AltbestandKey und Belegen ohne Position\r\n";
            // The assignments are marked with the same voucher rule so they can be deleted right
            // after the documents.
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            item.CommandCreate += "  WHERE EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                WHERE \r\n";
            item.CommandCreate += "                   (\r\n";
            item.CommandCreate += "                    EXISTS(SELECT * FROM Position \r\n";
            item.CommandCreate += "                      WHERE AltbestandKey IS NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            item.CommandCreate += "                    ) \r\n";
            item.CommandCreate += "                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            item.CommandCreate += "                   )\r\n";
            item.CommandCreate += "                AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            item.CommandCreate += "              )\r\n";
            item.CommandCreate += "              \r\n";
            item.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            // Documents and assignments of Abschluss rows without AltbestandKey are marked the
            // same way.
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1\r\n";
            item.CommandCreate += "  WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            item.CommandCreate += "                WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            item.CommandCreate += "                          AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            item.CommandCreate += "                      )\r\n";
            item.CommandCreate += "                  AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            item.CommandCreate += "              )\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1\r\n";
            item.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NULL\r\n";
            item.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            // Documents are deleted before the assignments, since they were found through them.
            item.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "              \r\n";
            // Positions and vouchers are marked by their own AltbestandKey. A legacy voucher with
            // new positions keeps the voucher and loses those positions.
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NULL \r\n";
            item.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            // Confirmation rows pointing at a voucher being deleted keep existing without the
            // reference; all confirmation data is emptied further down anyway.
            item.CommandCreate += "  UPDATE BelegConf SET BelegNr = NULL WHERE EXISTS(SELECT * FROM Beleg WHERE Beleg.BelegNr = BelegConf.BelegNr AND ReorgFlag = 1)\r\n";
            item.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NULL\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            item.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Referenz von Altdaten (mittels KorrigiertVon auf neue Buchung) löschen\r\n";
            // Legacy vouchers whose KorrigiertVon points at a voucher being deleted lose that
            // link, so the legacy row can stay.
            item.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE EXISTS(SELECT * FROM Beleg BelegNeu WHERE ReorgFlag = 1 AND BelegNeu.BelegNr = Beleg.KorrigiertVon)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Positions go before vouchers and vouchers before Abschluss rows.
            item.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Alle Rückbestätigungs-Daten an SAP löschen\r\n";
            // All confirmation data is removed here, regardless of AltbestandKey.
            item.CommandCreate += "  DELETE FROM BelegConfPosition\r\n";
            item.CommandCreate += "  DELETE FROM BelegOrigPosition\r\n";
            item.CommandCreate += "  DELETE FROM BelegConf\r\n";
            item.CommandCreate += "                 \r\n";
            item.CommandCreate += "  --DELETE FROM StaerkeStueck  \r\n";
            item.CommandCreate += "  --\tWHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 0 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            item.CommandCreate += "  --\t  AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --DELETE FROM SubstanzUmrechnung \r\n";
            item.CommandCreate += "  --\tWHERE EXISTS(\r\n";
            item.CommandCreate += "  --\t\t\t\t\tSELECT * FROM Suchtmittel \r\n";
            item.CommandCreate += "  --\t\t\t\t\t\t\tWHERE DD_Eigenpflege = 0 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            item.CommandCreate += "  --\t\t\t\t\t\t\t  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            item.CommandCreate += "  --\t\t\t\t)\r\n";
            item.CommandCreate += "          \r\n";
            item.CommandCreate += "  --DELETE FROM Suchtmittel\r\n";
            item.CommandCreate += "  --WHERE DD_Eigenpflege = 0\r\n";
            item.CommandCreate += "  --  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ <> @ALTDATEN --ABC, 24.04.2013: nicht löschen\r\n";
            // Customers without AltbestandKey are deleted only when no remaining voucher refers to
            // them.
            item.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteNewData')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDeleteNewData\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spDeleteOldData removes every row that has an AltbestandKey, the reverse of
            // spDeleteNewData, and then deletes self-maintained master data (DD_Eigenpflege = 1)
            // that nothing refers to any more.
            item.Name = "spDeleteOldData";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDeleteOldData(@ALTDATEN int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --Zu löschende Informationen\r\n";
            item.CommandCreate += "  --Abschluss -> OK\r\n";
            item.CommandCreate += "  --Beleg -> OK\r\n";
            item.CommandCreate += "  --BelegConf -> gibts bei Altdaten nicht\r\n";
            item.CommandCreate += "  --BelegConfPosition -> gibts bei Altdaten nicht\r\n";
            item.CommandCreate += "  --BelegOrigPosition -> gibts bei Altdaten nicht\r\n";
            item.CommandCreate += "  --Dokumentdatenbank -> wird nicht gemacht\r\n";
            item.CommandCreate += "  --Dokument -> OK\r\n";
            item.CommandCreate += "  --DokumentZuordnung -> OK\r\n";
            item.CommandCreate += "  --Lieferant -> OK\r\n";
            item.CommandCreate += "  --Position -> OK\r\n";
            item.CommandCreate += "  --Protokoll -> OK\r\n";
            item.CommandCreate += "  --StaerkeStueck -> OK\r\n";
            item.CommandCreate += "  --Suchtmittel -> OK\r\n";
            item.CommandCreate += "  --Substanzumrechnung -> OK\r\n";
            // Leftover marks are cleared first, for the same reason as in spDeleteNewData.
            item.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 0  WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 0 WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Markieren der zu löschenden Dokumente: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            // Here the voucher rule looks for positions with AltbestandKey; vouchers without any
            // position again qualify.
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            item.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            item.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                            WHERE \r\n";
            item.CommandCreate += "                              (\r\n";
            item.CommandCreate += "                                EXISTS(SELECT * FROM Position \r\n";
            item.CommandCreate += "                                    WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            item.CommandCreate += "                                      )\r\n";
            item.CommandCreate += "                                  OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            item.CommandCreate += "                                )\r\n";
            item.CommandCreate += "                            AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            item.CommandCreate += "                          )\r\n";
            item.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            item.CommandCreate += "            )\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Markieren der zu löschenden Dokumentzuordnungen: Von Belegen MIT AltbestandKey und Belegen ohne Position\r\n";
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            item.CommandCreate += "        WHERE EXISTS(SELECT * FROM Beleg \r\n";
            item.CommandCreate += "                    WHERE (\r\n";
            item.CommandCreate += "                         EXISTS(SELECT * FROM Position \r\n";
            item.CommandCreate += "                              WHERE AltbestandKey IS NOT NULL AND Beleg.BelegNr = Position.BelegNr\r\n";
            item.CommandCreate += "                            ) \r\n";
            item.CommandCreate += "                          OR NOT EXISTS(SELECT * FROM Position WHERE Beleg.BelegNr = Position.BelegNr)\r\n";
            item.CommandCreate += "                        )\r\n";
            item.CommandCreate += "                    AND Beleg.BelegNr = DokumentZuordnung.BelegNr\r\n";
            item.CommandCreate += "              )\r\n";
            item.CommandCreate += "              \r\n";
            item.CommandCreate += "  --Dokumente von Abschlüssen löschen\r\n";
            item.CommandCreate += "  UPDATE Dokument SET ReorgFlag = 1  \r\n";
            item.CommandCreate += "      WHERE EXISTS(SELECT * FROM DokumentZuordnung \r\n";
            item.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            item.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr\r\n";
            item.CommandCreate += "                          )\r\n";
            item.CommandCreate += "                      AND Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n";
            item.CommandCreate += "            )\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Dokumentzuordnungen von Abschlüssen löschen\r\n";
            item.CommandCreate += "  UPDATE DokumentZuordnung SET ReorgFlag = 1  \r\n";
            item.CommandCreate += "                    WHERE EXISTS(SELECT * FROM Abschluss WHERE AltbestandKey IS NOT NULL\r\n";
            item.CommandCreate += "                              AND Abschluss.AbschlussNr = DokumentZuordnung.AbschlussNr)\r\n";
            item.CommandCreate += "                              \r\n";
            item.CommandCreate += "  DELETE FROM Dokument WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM DokumentZuordnung WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "                              \r\n";
            // Marking goes by each row's own AltbestandKey; no confirmation data is touched in
            // this procedure.
            item.CommandCreate += "  UPDATE Position SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            item.CommandCreate += "  UPDATE Beleg SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            item.CommandCreate += "  UPDATE Abschluss SET ReorgFlag = 1 WHERE AltbestandKey IS NOT NULL\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  --Referenzen entfernen, damit es beim Löschen nicht zu Problemen kommt\r\n";
            // Cross-references of marked rows are cleared before the deletes.
            item.CommandCreate += "  UPDATE Position SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET Korrigiert = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET KorrigiertVon = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  UPDATE Beleg SET AnbruchZu = NULL WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Positions, then vouchers, then Abschluss rows.
            item.CommandCreate += "  DELETE FROM Position WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM Beleg WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  DELETE FROM Abschluss WHERE ReorgFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // Master data is removed from the bottom up: StaerkeStueck rows without positions
            // first, so their Suchtmittel can be found unreferenced by the next steps. Example: a
            // self-maintained substance whose only StaerkeStueck had legacy positions loses that
            // StaerkeStueck here and the substance itself two steps later.
            item.CommandCreate += "  DELETE FROM StaerkeStueck  \r\n";
            item.CommandCreate += "    WHERE EXISTS(SELECT * FROM Suchtmittel WHERE DD_Eigenpflege = 1 AND Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr) \r\n";
            item.CommandCreate += "      AND NOT EXISTS(SELECT * FROM Position WHERE Position.StaerkeStueckNr = StaerkeStueck.StaerkeStueckNr)\r\n";
            item.CommandCreate += "  \r\n";
            // Conversions of a self-maintained Suchtmittel go once it has no StaerkeStueck left,
            // before the Suchtmittel row itself.
            item.CommandCreate += "  DELETE FROM SubstanzUmrechnung \r\n";
            item.CommandCreate += "    WHERE EXISTS(\r\n";
            item.CommandCreate += "            SELECT * FROM Suchtmittel \r\n";
            item.CommandCreate += "                WHERE DD_Eigenpflege = 1 AND SubstanzUmrechnung.SuchtmittelNr = Suchtmittel.SuchtmittelNr \r\n";
            item.CommandCreate += "                  AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            item.CommandCreate += "          )\r\n";
            item.CommandCreate += "          \r\n";
            // Only self-maintained Suchtmittel without any StaerkeStueck are deleted; entries from
            // the data service (DD_Eigenpflege = 0) stay.
            item.CommandCreate += "  DELETE FROM Suchtmittel\r\n";
            item.CommandCreate += "  WHERE DD_Eigenpflege = 1 \r\n";
            item.CommandCreate += "    AND NOT EXISTS(SELECT * FROM StaerkeStueck WHERE Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr)\r\n";
            // Self-maintained suppliers are deleted only when no remaining voucher names them.
            item.CommandCreate += "  DELETE FROM Lieferant WHERE DD_Eigenpflege = 1 AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.LieferantNr = Lieferant.LieferantNr)\r\n";
            // Only legacy customers no longer used by any voucher are deleted.
            item.CommandCreate += "  DELETE FROM Kunde WHERE AltbestandKey IS NOT NULL AND NOT EXISTS(SELECT * FROM Beleg WHERE Beleg.KundeNr = Kunde.KundeNr)\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  --DELETE FROM Protokoll WHERE Typ = @ALTDATEN --ABC, 24.04.2013: nicht löschen\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spDeleteOldData')\r\n";
            item.CommandDrop += "DROP PROCEDURE spDeleteOldData\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spCreateDokDB creates the document database of a year, with its tables and a
            // self-description row, and registers it in the local DokumentDBInfo table.
            item.Name = "spCreateDokDB";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCreateDokDB(@Jahr int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            // The name is the current database name followed by 'Dok_' and the year. Example:
            // database 'X' and year Y give 'XDok_' followed by Y.
            item.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            item.CommandCreate += "  \r\n";
            // Nothing happens when the year is already registered or a database of that name
            // exists, so a second call changes nothing.
            item.CommandCreate += "  IF NOT EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            item.CommandCreate += "     AND NOT EXISTS(SELECT * FROM sys.databases WHERE name = @DBName)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    BEGIN TRY\r\n";
            item.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            item.CommandCreate += "      SET @DBId = newid()\r\n";
            item.CommandCreate += "    \r\n";
            // CREATE DATABASE and table names cannot take variables, so the statements are built
            // as text and run with exec; the tables are addressed by three-part names.
            item.CommandCreate += "      exec('CREATE DATABASE ' + @DBName)\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDaten ' + \r\n";
            item.CommandCreate += "      '( ' + \r\n";
            item.CommandCreate += "      '  DokumentDatenNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY, '  + \r\n";
            item.CommandCreate += "      '  Daten varbinary(max) ' + \r\n";
            item.CommandCreate += "      ') ')\r\n";
            item.CommandCreate += "      exec('CREATE TABLE '+ @DBName +'.dbo.DokumentDBInfo'  + \r\n";
            item.CommandCreate += "      '('  + \r\n";
            item.CommandCreate += "      '  DokumentDBInfoNr INT NOT NULL IDENTITY(1,1) PRIMARY KEY,'  + \r\n";
            item.CommandCreate += "      '  CreatedAt datetime NOT NULL,'  + \r\n";
            item.CommandCreate += "      '  DBGuid uniqueidentifier NOT NULL,'  + \r\n";
            item.CommandCreate += "      '  Name nvarchar(100) NOT NULL'  + \r\n";
            item.CommandCreate += "      ') ')\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "      DECLARE @InsertInto nvarchar(200)\r\n";
            item.CommandCreate += "      SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DokumentDBInfo(CreatedAt, DBGuid, Name) '\r\n";
            // Doubled quotes inside the literal produce single quotes in the statement, so the
            // GUID and the name end up as quoted string values of the INSERT.
            item.CommandCreate += "      SET @InsertInto = @InsertInto + 'SELECT getdate(), ''' + convert(nvarchar(max),@DBId) + ''', ''' + @DBName + ''''\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "      exec(@InsertInto)\r\n";
            item.CommandCreate += "      \r\n";
            // The local registration comes last, so a failure in any earlier step leaves no
            // DokumentDBInfo row behind.
            item.CommandCreate += "      INSERT INTO DokumentDBInfo(Created, Jahr, DBGuid, Name) SELECT getdate(), @Jahr, @DBId, @DBName\r\n";
            item.CommandCreate += "    END TRY\r\n";
            item.CommandCreate += "    BEGIN CATCH\r\n";
            // The drop sits in its own TRY with an empty CATCH, so a failing drop does not hide
            // the error raised below.
            item.CommandCreate += "      BEGIN TRY\r\n";
            item.CommandCreate += "        exec('DROP DATABASE ' + @DBName) -- irrtümliches DROP durch NOT EXISTS weiter oben ausgeschlossen\r\n";
            item.CommandCreate += "      END TRY\r\n";
            item.CommandCreate += "      BEGIN CATCH\r\n";
            item.CommandCreate += "      END CATCH\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            item.CommandCreate += "      SET @ErrorVar = 'Fehler beim Anlegen der Dokumentendatenbank ' + @DBName\r\n";
            // The caller gets this generic message with the database name rather than the original
            // error.
            item.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            item.CommandCreate += "    END CATCH\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spCreateDokDB')\r\n";
            item.CommandDrop += "DROP PROCEDURE spCreateDokDB\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUpdateDokDB raises an existing year's document database to @SollVersion. Each
            // block runs only for its exact version number, so moving from the first layout to 102
            // takes a call with 101 and then one with 102.
            item.Name = "spUpdateDokDB";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUpdateDokDB(@Jahr int, @SollVersion int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @DBName nvarchar(100)\r\n";
            item.CommandCreate += "  SELECT @DBName = db_name() + 'Dok_' + cast(@Jahr as nvarchar(4))\r\n";
            item.CommandCreate += "  \r\n";
            // Only registered years are updated; for other years the call does nothing.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM DokumentDBInfo WHERE Jahr = @Jahr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    BEGIN TRY\r\n";
            item.CommandCreate += "      DECLARE @DBId uniqueidentifier\r\n";
            item.CommandCreate += "      SET @DBId = newid()\r\n";
            item.CommandCreate += "      \r\n";
            // Version 101 adds the UebungsModus column with default 0, creates a DBVersion table
            // holding 101, and records the version in the local DokumentDBInfo.
            item.CommandCreate += "      IF(@SollVersion = 101)\r\n";
            item.CommandCreate += "      BEGIN\r\n";
            item.CommandCreate += "        exec('ALTER TABLE '+ @DBName +'.dbo.DokumentDaten ADD UebungsModus BIT NOT NULL DEFAULT 0')\r\n";
            item.CommandCreate += "        exec('CREATE TABLE '+ @DBName +'.dbo.DBVersion'  + \r\n";
            item.CommandCreate += "        '('  + \r\n";
            item.CommandCreate += "        '  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY, ' + \r\n";
            item.CommandCreate += "        '  Versionsnummer INT NOT NULL'  + \r\n";
            item.CommandCreate += "        ') ')\r\n";
            item.CommandCreate += "        \r\n";
            item.CommandCreate += "        DECLARE @InsertInto nvarchar(200)\r\n";
            item.CommandCreate += "        SET @InsertInto = 'INSERT INTO '+ @DBName + '.dbo.DBVersion(Versionsnummer) '\r\n";
            item.CommandCreate += "        SET @InsertInto = @InsertInto + ' VALUES(101)'\r\n";
            item.CommandCreate += "        \r\n";
            item.CommandCreate += "        exec(@InsertInto)\r\n";
            item.CommandCreate += "        \r\n";
            item.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            item.CommandCreate += "      END\r\n";
            item.CommandCreate += "      IF(@SollVersion = 102)\r\n";
            item.CommandCreate += "      BEGIN\r\n";
            // Version 102 changes the owner, creates users for fixed server logins when they are
            // absent and grants them reader, writer or owner roles. Each exec string begins with a
            // USE so its statements run inside the document database; the USE lasts only for that
            // exec.
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'exec sp_changedbowner ''sa''')\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Prog'') ' + \r\n";
            item.CommandCreate += "             'CREATE USER [Prog] FOR LOGIN [Prog]')\r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''ProgAdmin'') ' + \r\n";
            item.CommandCreate += "             'CREATE USER [ProgAdmin] FOR LOGIN [ProgAdmin]')\r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'IF NOT EXISTS(SELECT * FROM sys.database_principals where name = ''Bridalin'') ' + \r\n";
            item.CommandCreate += "             'CREATE USER [Bridalin] FOR LOGIN [Bridalin]')\r\n";
            item.CommandCreate += "             \r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datareader'', @membername=N''Prog''')\r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_datawriter'', @membername=N''Prog''')\r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''ProgAdmin''')\r\n";
            item.CommandCreate += "        exec('use ' + @DBName + '; ' + 'EXEC ' + @DBName + '..sp_addrolemember @rolename=N''db_owner'', @membername=N''Bridalin''')\r\n";
            // The version is written both in the document database and in the local registry.
            item.CommandCreate += "        exec('UPDATE ' + @DBName + '.dbo.DBVersion SET Versionsnummer = 102')\r\n";
            item.CommandCreate += "        \r\n";
            item.CommandCreate += "        UPDATE DokumentDBInfo SET DBVersion = @SollVersion WHERE Name = @DBName\r\n";
            // Recovery model SIMPLE is set last, after the version is recorded.
            item.CommandCreate += "        exec('ALTER DATABASE [' + @DBName + '] SET RECOVERY SIMPLE WITH NO_WAIT')\r\n";
            item.CommandCreate += "      END\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "    END TRY\r\n";
            item.CommandCreate += "    BEGIN CATCH\r\n";
            item.CommandCreate += "      DECLARE @ErrorVar nvarchar(250)\r\n";
            // Any error in either block is replaced by this message with the database name.
            item.CommandCreate += "      SET @ErrorVar = 'Fehler beim Aktualisieren der Dokumentendatenbank ' + @DBName + '.'\r\n";
            item.CommandCreate += "      raiserror(@ErrorVar, 16, 2)\r\n";
            item.CommandCreate += "    END CATCH\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUpdateDokDB')\r\n";
            item.CommandDrop += "DROP PROCEDURE spUpdateDokDB\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUploadSystemTryGetId grants the upload role to one worker at a time: it removes
            // stale or forcibly ended workers, requeues their confirmations, and registers the
            // caller only when no worker row is left.
            item.Name = "spUploadSystemTryGetId";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUploadSystemTryGetId(@ThreadId nvarchar(50), @Node nvarchar(25), @KillOther bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            // The SELECT with HOLDLOCK and TABLOCKX takes an exclusive lock on the whole
            // UploadSystem table that lasts until the surrounding transaction ends; the captured
            // ids are not used. The same lock opens every upload procedure below, so they run one
            // after another on this table.
            item.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  -- alte Threads entfernen\r\n";
            // With @KillOther = 1 every registered worker is removed, and the confirmations it was
            // uploading get ConfStatus 6 (UPLOAD_CANCELED) and lose their worker link.
            item.CommandCreate += "  IF(@KillOther = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 6 --UPLOAD_CANCELED\r\n";
            item.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            item.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // Otherwise only workers whose last heartbeat is more than 5 minutes old, or more than
            // 5 minutes in the future, are removed; their confirmations get ConfStatus 2. Example:
            // a heartbeat 6 minutes ago is removed, one 4 minutes ago is kept.
            item.CommandCreate += "    UPDATE UploadSystem SET DeleteFlag = 1\r\n";
            item.CommandCreate += "      WHERE ThreadLastAlive < dateadd(mi, -5, getdate()) -- 15 Minuten Gültigkeit pro Thread\r\n";
            item.CommandCreate += "         OR ThreadLastAlive > dateadd(mi, 5, getdate())  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            item.CommandCreate += "         \r\n";
            item.CommandCreate += "    UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            item.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            item.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            item.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            item.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // The caller is registered and gets its row back only when no worker is left; an empty
            // result means another live worker still holds the role.
            item.CommandCreate += "  IF(NOT EXISTS(SELECT * FROM UploadSystem))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    INSERT INTO UploadSystem(ThreadStart, ThreadLastAlive, ThreadId, Node)\r\n";
            item.CommandCreate += "    SELECT getdate(), getdate(), @ThreadId, @Node\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    SELECT * FROM UploadSystem WHERE UploadSystemId = SCOPE_IDENTITY()\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTryGetId')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUploadSystemTryGetId\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUploadSystemDie ends the caller's registration: its confirmations in progress go
            // back to ConfStatus 2 and its row is deleted.
            item.Name = "spUploadSystemDie";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUploadSystemDie(@ThreadId nvarchar(50), @Node nvarchar(25))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  -- alte Threads entfernen\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE UploadSystem SET DeleteFlag = 1 WHERE ThreadId = @ThreadId\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "  UPDATE BelegConf SET ConfStatus = 2 --ERROR_UPLOAD\r\n";
            item.CommandCreate += "            ,UploadSystemId = NULL\r\n";
            item.CommandCreate += "    WHERE UploadSystemId IS NOT NULL AND UploadSystemId IN (SELECT UploadSystemId FROM UploadSystem WHERE DeleteFlag = 1) \r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "  DELETE FROM UploadSystem WHERE DeleteFlag = 1\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemDie')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUploadSystemDie\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUploadSystemAlive refreshes the caller's heartbeat and returns its row; an empty
            // result means the row was removed meanwhile, for example by another worker's
            // TryGetId.
            item.Name = "spUploadSystemAlive";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUploadSystemAlive(@ThreadId nvarchar(50))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE UploadSystem SET ThreadLastAlive = getdate() WHERE ThreadId = @ThreadId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemAlive')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUploadSystemAlive\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUploadSystemTakeBeleg lets a registered worker claim one confirmation to upload. A
            // caller without a row gets no result at all.
            item.Name = "spUploadSystemTakeBeleg";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUploadSystemTakeBeleg(@ThreadId nvarchar(50), @MinId int, @Specific bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --LOCKING\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  --LOCKING ENDE\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            item.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "    DECLARE @BelegConfNr int\r\n";
            item.CommandCreate += "    \r\n";
            // Normal mode takes the lowest BelegConfNr above @MinId in status 1, 2 or 6 whose last
            // try is more than 60 minutes old or absent and that has fewer than 15 tries. Example:
            // @MinId 100 with candidates 101, tried 30 minutes ago, and 105, never tried, returns
            // 105.
            item.CommandCreate += "    IF(@Specific = 0)\r\n";
            item.CommandCreate += "    BEGIN\r\n";
            item.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            item.CommandCreate += "        AND BelegConfNr > @MinId AND (LastTry IS NULL OR LastTry < dateadd(mi, -60, getdate()))\r\n";
            item.CommandCreate += "        AND (UploadTries < 15 OR UploadTries IS NULL)\r\n";
            item.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            item.CommandCreate += "    END\r\n";
            item.CommandCreate += "    ELSE\r\n";
            item.CommandCreate += "    BEGIN\r\n";
            // Specific mode takes exactly @MinId if its status fits, without the waiting time and
            // retry limit.
            item.CommandCreate += "      SELECT TOP 1 @BelegConfNr = BelegConfNr FROM BelegConf WHERE ConfStatus IN(1,2,6) --ONLYADDED, ERROR_UPLOAD, UPLOAD_CANCELED\r\n";
            item.CommandCreate += "        AND BelegConfNr = @MinId\r\n";
            item.CommandCreate += "        ORDER BY BelegConfNr ASC\r\n";
            item.CommandCreate += "    END\r\n";
            item.CommandCreate += "      \r\n";
            // When no row matches, the SELECT assigns nothing and @BelegConfNr stays NULL, so
            // nothing is claimed and no row is returned.
            item.CommandCreate += "    IF(@BelegConfNr IS NOT NULL)  \r\n";
            item.CommandCreate += "    BEGIN\r\n";
            // Claiming sets ConfStatus 5 (UPLOADING) and the worker id; spUploadSystemPutBeleg
            // later accepts a result only from that worker.
            item.CommandCreate += "      UPDATE BelegConf SET ConfStatus = 5 --UPLOADING\r\n";
            item.CommandCreate += "                ,UploadSystemId = @UploadSystemId\r\n";
            item.CommandCreate += "       WHERE BelegConfNr = @BelegConfNr \r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "      SELECT @BelegConfNr as BelegConfNr\r\n";
            item.CommandCreate += "    END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemTakeBeleg')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUploadSystemTakeBeleg\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUploadSystemPutBeleg stores the outcome of one upload attempt and releases the
            // claim.
            item.Name = "spUploadSystemPutBeleg";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUploadSystemPutBeleg(@ThreadId nvarchar(50), @BelegConfNr int, @Status int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  --LOCKING\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT UploadSystemId FROM UploadSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  --LOCKING ENDE\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF(EXISTS(SELECT * FROM UploadSystem WHERE ThreadId = @ThreadId))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DECLARE @UploadSystemId bigint\r\n";
            item.CommandCreate += "    SELECT TOP 1 @UploadSystemId = UploadSystemId FROM UploadSystem WHERE ThreadId = @ThreadId\r\n";
            item.CommandCreate += "  \r\n";
            // FirstTry is set only on the first attempt, LastTry on every one, and UploadTries
            // grows by one, starting from 0 when NULL. Example: the fifteenth stored attempt makes
            // UploadTries 15, and TakeBeleg's normal mode then skips the row.
            item.CommandCreate += "    UPDATE BelegConf SET ConfStatus = @Status, \r\n";
            item.CommandCreate += "                 UploadSystemId = NULL, \r\n";
            item.CommandCreate += "                 FirstTry = Coalesce(FirstTry,getdate()),\r\n";
            item.CommandCreate += "                 LastTry = getdate(),\r\n";
            item.CommandCreate += "                 UploadTries = Coalesce(UploadTries,0) + 1\r\n";
            item.CommandCreate += "                 \r\n";
            // The UPDATE matches only while the row is still claimed by this worker; after a
            // TryGetId or Die has released it, the call changes nothing.
            item.CommandCreate += "     WHERE BelegConfNr = @BelegConfNr AND UploadSystemId = @UploadSystemId\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spUploadSystemPutBeleg')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUploadSystemPutBeleg\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBelegConfGetChanged returns the confirmations whose LastChanged, read as bigint,
            // exceeds the value the caller passes, so a caller can keep the highest value seen and
            // poll for newer rows.
            item.Name = "spBelegConfGetChanged";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBelegConfGetChanged(@currentLastChanged bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT BelegConfNr, CAST(LastChanged as bigint) as LastChanged \r\n";
            item.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetChanged')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBelegConfGetChanged\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // The same watermark query, with the status added for callers that track status
            // changes.
            item.Name = "spBelegConfGetStatusUpdates";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBelegConfGetStatusUpdates(@currentLastChanged bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT BelegConfNr, ConfStatus, CAST(LastChanged as bigint) as LastChanged \r\n";
            item.CommandCreate += "  FROM BelegConf WHERE CAST(LastChanged as bigint) > @currentLastChanged\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetStatusUpdates')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBelegConfGetStatusUpdates\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBelegConfGetUeberfaellige lists confirmations not in status 3, 4 or 7 whose first
            // try fell on yesterday's calendar date and whose last try falls on today's, by the
            // server clock.
            item.Name = "spBelegConfGetUeberfaellige";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBelegConfGetUeberfaellige\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tempDate datetime, @tempDateMinus1 datetime\r\n";
            item.CommandCreate += "  DECLARE @Day int, @Month int, @Year int\r\n";
            item.CommandCreate += "  DECLARE @DayMinus1 int, @MonthMinus1 int, @YearMinus1 int\r\n";
            item.CommandCreate += "  SET @tempDate = getdate()\r\n";
            // Yesterday is derived with dateadd, so month and year changes come out right; day,
            // month and year are compared separately, which ignores the time of day.
            item.CommandCreate += "  SET @tempDateMinus1 = dateadd(d, -1, @tempDate)\r\n";
            item.CommandCreate += "  SET @Day = DAY(@tempdate)\r\n";
            item.CommandCreate += "  SET @Month = MONTH(@tempdate)\r\n";
            item.CommandCreate += "  SET @Year = YEAR(@tempdate)\r\n";
            item.CommandCreate += "  SET @DayMinus1 = DAY(@tempdateMinus1)\r\n";
            item.CommandCreate += "  SET @MonthMinus1 = MONTH(@tempdateMinus1)\r\n";
            item.CommandCreate += "  SET @YearMinus1 = YEAR(@tempdateMinus1)\r\n";
            item.CommandCreate += "  SELECT * FROM BelegConf WHERE ConfStatus NOT IN (3,4,7) -- UPLOAD_OK, UPLOAD_DIFFERENT, MANUAL\r\n";
            item.CommandCreate += "                AND DAY(FirstTry) = @DayMinus1 AND MONTH(FirstTry) = @MonthMinus1 AND YEAR(FirstTry) = @YearMinus1\r\n";
            item.CommandCreate += "                AND DAY(LastTry) = @Day AND MONTH(LastTry) = @Month AND YEAR(LastTry) = @Year\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spBelegConfGetUeberfaellige')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBelegConfGetUeberfaellige\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_GetId registers a client by name and node under the table lock.
            // An existing registration only gets its heartbeat refreshed and nothing is returned;
            // a new one is inserted and its row is returned.
            item.Name = "spClientAliveSystem_GetId";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GetId(@ClientName nvarchar(50), @Node nvarchar(25), @KillOther bit, @Scan bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 0\r\n";
            item.CommandCreate += "  \r\n";
            // The pair of ClientName and Node identifies a client; its ClientLastAlive is set to
            // now.
            item.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientName = @ClientName AND Node = @Node\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            item.CommandCreate += "  \r\n";
            // The row is returned only for a fresh insert, so an empty result tells the caller it
            // was already registered.
            item.CommandCreate += "  IF (NOT EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientName = @ClientName AND Node = @Node))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    INSERT INTO ClientAliveSystem(ClientStart, ClientLastAlive, ClientName, Node, Scan)\r\n";
            item.CommandCreate += "    SELECT getdate(), getdate(), @ClientName, @Node, @Scan\r\n";
            item.CommandCreate += "    \r\n";
            item.CommandCreate += "    SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = SCOPE_IDENTITY()\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GetId')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GetId\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_Alive is the client heartbeat; it refreshes the client's row,
            // runs the normal cleanup and returns the row.
            item.Name = "spClientAliveSystem_Alive";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "  \r\n";
            // Every heartbeat also removes other stale clients and sends their held scans back to
            // the queues; the caller's own row was just refreshed, so it survives this step.
            item.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            item.CommandCreate += "  \r\n";
            // An empty result means the client row was already gone before the refresh.
            item.CommandCreate += "  SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Alive')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Alive\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_Die removes a client; the cleanup that follows finds its scans
            // held by an id that no longer exists and sends them back to the queues.
            item.Name = "spClientAliveSystem_Die";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  exec spClientAliveSystem_CleanupThreads 0\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_Die')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_Die\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_MarkTemporaryScanWithThread lets a live client claim one free
            // scan and returns Success 1, or 0 when the client is not registered or the scan is
            // already held or absent.
            item.Name = "spClientAliveSystem_MarkTemporaryScanWithThread";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF (EXISTS(SELECT * FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AND\r\n";
            item.CommandCreate += "    EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            // The UPDATE repeats the ClientAliveSystemId IS NULL test, so it can only change a
            // scan that is still free at that moment.
            item.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL\r\n";
            item.CommandCreate += "    SELECT 1 as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT 0 as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_MarkTemporaryScanWithThread')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_GiveBackTemporaryScanWithThread returns a scan held by the
            // caller to its queue at the position @SortOrderId.
            item.Name = "spClientAliveSystem_GiveBackTemporaryScanWithThread";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int, @SortOrderId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId\r\n";
            item.CommandCreate += "      WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "      \r\n";
            // On success the result is text built from the row count and '_1', for example '1_1';
            // otherwise it is the number 0, so the caller has to accept both kinds.
            item.CommandCreate += "    SELECT cast(@@ROWCOUNT as nvarchar) + '_1' as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT 0 as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_GiveBackTemporaryScanWithThread')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_DeleteTemporaryScanWithThread deletes a scan only if the calling
            // client holds it, returning Success 1 or 0.
            item.Name = "spClientAliveSystem_DeleteTemporaryScanWithThread";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId bigint, @TemporaryScanId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(Col1 bigint)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable\r\n";
            item.CommandCreate += "  SELECT ClientAliveSystemId FROM ClientAliveSystem WITH(HOLDLOCK, TABLOCKX)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET ClientLastAlive = getdate() WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  IF (EXISTS(SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "    SELECT 1 as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT 0 as Success\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_DeleteTemporaryScanWithThread')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_CleanupThreads marks clients for removal, sends the scans they
            // held back to the queues, and deletes the marked clients.
            item.Name = "spClientAliveSystem_CleanupThreads";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@KillAll bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // @KillAll = 1 removes every client with Scan = 0 whatever its heartbeat; clients with
            // Scan = 1 stay.
            item.CommandCreate += "  IF(@KillAll = 1)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    -- alle neuen Threads entfernen\r\n";
            item.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Scan = 0\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    -- alte Threads entfernen\r\n";
            // Clients with Scan = 0 expire after 1 minute without heartbeat, or when their
            // heartbeat lies more than 1 minute in the future.
            item.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            item.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -1, getdate()) -- 1 Minuten Gültigkeit pro Thread\r\n";
            item.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 1, getdate()))  -- und alle die > 1 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            item.CommandCreate += "          AND Scan = 0\r\n";
            item.CommandCreate += "         \r\n";
            // Clients with Scan = 1 get 15 minutes in both directions. Example: a scanning client
            // last seen 10 minutes ago stays, while a non-scanning one is removed.
            item.CommandCreate += "    UPDATE ClientAliveSystem SET DeleteFlag = 1\r\n";
            item.CommandCreate += "      WHERE (ClientLastAlive < dateadd(mi, -15, getdate()) -- 15 Minuten Gültigkeit pro Thread für Scans\r\n";
            item.CommandCreate += "          OR ClientLastAlive > dateadd(mi, 15, getdate()))  -- und alle die > 15 Minuten in der Zukunft liegen ebenfalls zum Entfernen markieren\t\t\r\n";
            item.CommandCreate += "          AND Scan = 1\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  \r\n";
            // Released scans get 200000 added to SortOrderId so they sort after ordinary entries.
            // Example: 30 becomes 200030, and spReOrderQueue later renumbers it after the smaller
            // ordinary values. Scans with a NULL holder are untouched, since NULL NOT IN yields
            // unknown; if no client remains unmarked, every held scan is released.
            item.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            item.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spClientAliveSystem_CleanupThreads')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_CleanupThreads\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spClientAliveSystem_DeleteDBUpdLock removes clients whose Node starts with @Node and
            // then has 'UPD' with at least one character between @Node and 'UPD' and one after it,
            // as the underscores are single-character wildcards; their scans are released as in
            // the cleanup. Example: @Node 'PC1' matches the node 'PC1_UPD_1'.
            item.Name = "spClientAliveSystem_DeleteDBUpdLock";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node nvarchar(25))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  UPDATE ClientAliveSystem SET DeleteFlag = 1 WHERE Node LIKE @Node + '%_UPD_%'\r\n";
            item.CommandCreate += "  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = SortOrderId + 200000 -- Dokumente, die wiederhergestellt werden wandern ans Ende der Queue\r\n";
            item.CommandCreate += "    WHERE ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE DeleteFlag = 0)\r\n";
            item.CommandCreate += "      \r\n";
            item.CommandCreate += "  DELETE FROM ClientAliveSystem WHERE DeleteFlag = 1\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spClientAliveSystem_DeleteDBUpdLock')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spClientAliveSystem_DeleteDBUpdLock\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spGetBelegNummern returns identifying numbers of vouchers changed after @LastChanged
            // and dated within the last three months, so older vouchers never come back however
            // recently they changed.
            item.Name = "spGetBelegNummern";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetBelegNummern(@LastChanged bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @TODAY_MINUS_3M datetime\r\n";
            item.CommandCreate += "  SET @TODAY_MINUS_3M = dateadd(m, -3, getdate())\r\n";
            item.CommandCreate += "  SELECT BelegNr, Datum, Jahr, Rezeptnummer, SGVignetteNummer, AuftragsNummer, cast(LastChanged as bigint) AS LastChanged\r\n";
            item.CommandCreate += "    FROM Beleg \r\n";
            item.CommandCreate += "    WHERE LastChanged > @LastChanged AND Datum > @TODAY_MINUS_3M\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetBelegNummern')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetBelegNummern\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spGetEANPZNCS";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetEANPZNCS\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT cast(COUNT(*) + ' ' + Coalesce(MAX(LastChanged), 0) as nvarchar(20)) as MX FROM PZNBarcode \r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZNCS')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetEANPZNCS\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spGetEANPZN";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetEANPZN\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT EAN, PZN FROM PZNBarcode \r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetEANPZN')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetEANPZN\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spGetTemporaryScanBarcodeInfo returns only the barcode fields of a client's held
            // scans, leaving out the image columns.
            item.Name = "spGetTemporaryScanBarcodeInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetTemporaryScanBarcodeInfo(@ClientAliveSystemId bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT TemporaryScanId, QueueId, ClientAliveSystemId, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR \r\n";
            item.CommandCreate += "  FROM TemporaryScan \r\n";
            item.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetTemporaryScanBarcodeInfo')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetTemporaryScanBarcodeInfo\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spMoveTemporaryScansToOtherQueue changes the queue of all scans a client holds; they
            // stay held and keep their SortOrderId.
            item.Name = "spMoveTemporaryScansToOtherQueue";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spMoveTemporaryScansToOtherQueue(@ClientAliveSystemId bigint, @QueueId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId\r\n";
            item.CommandCreate += "  WHERE ClientAliveSystemId = @ClientAliveSystemId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveTemporaryScansToOtherQueue')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spMoveTemporaryScansToOtherQueue\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spMoveSingleTemporaryScanToOtherQueue";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spMoveSingleTemporaryScanToOtherQueue(@TemporaryScanId int, @QueueId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @SortOrderId INT\r\n";
            // The moved scan goes to the end of the target queue: the highest SortOrderId there
            // plus 5, or 10 for an empty queue. Example: a queue whose highest value is 40 gives
            // 45. Held scans, and the scan itself if already in that queue, count toward the
            // maximum.
            item.CommandCreate += "  SELECT @SortOrderId = Coalesce(Max(SortOrderId) + 5, 10) FROM TemporaryScan WHERE QueueId = @QueueId\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE TemporaryScan SET QueueId = @QueueId, SortOrderId = @SortOrderId\r\n";
            item.CommandCreate += "  WHERE TemporaryScanId = @TemporaryScanId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spMoveSingleTemporaryScanToOtherQueue')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spMoveSingleTemporaryScanToOtherQueue\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spCheckLBBarcodeFound answers with a bit whether any scan held by the client carries
            // a NAR or HERNAR value.
            item.Name = "spCheckLBBarcodeFound";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckLBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (NAR IS NOT NULL OR HERNAR IS NOT NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckLBBarcodeFound')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spCheckLBBarcodeFound\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // The same answer for the SVNr, RezeptNr and SGVignetteNr fields.
            item.Name = "spCheckKBBarcodeFound";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCheckKBBarcodeFound(@ClientAliveSystemId bigint)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  IF EXISTS(SELECT TemporaryScanId FROM TemporaryScan WHERE ClientAliveSystemId = @ClientAliveSystemId AND (SVNr IS NOT NULL OR RezeptNr IS NOT NULL OR SGVignetteNr IS NOT NULL))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(1 as bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(0 as bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCheckKBBarcodeFound')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spCheckKBBarcodeFound\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spDeleteAllSuchtmittelandLieferanten empties the master data only when no position
            // exists at all and @Yes is 1; with positions it raises an error, with @Yes 0 it does
            // nothing.
            item.Name = "spDeleteAllSuchtmittelandLieferanten";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spDeleteAllSuchtmittelandLieferanten(@Yes bit)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    raiserror('Der Suchtmittel- / Lieferantenstamm konnte nicht gelöscht werden, da bereits Buchungen vorhanden sind!', 16, 2)\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    IF (@Yes = 1)\r\n";
            item.CommandCreate += "    BEGIN\r\n";
            // Conversions and StaerkeStueck rows, which refer to Suchtmittel, are deleted before
            // the Suchtmittel rows.
            item.CommandCreate += "      DELETE FROM SubstanzUmrechnung\r\n";
            item.CommandCreate += "      DELETE FROM StaerkeStueck\r\n";
            item.CommandCreate += "      DELETE FROM Suchtmittel\r\n";
            item.CommandCreate += "      DELETE FROM Lieferant\r\n";
            item.CommandCreate += "      DELETE FROM Datendienstinfo\r\n";
            item.CommandCreate += "    END\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spDeleteAllSuchtmittelandLieferanten')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spCanDeleteAllSuchtmittelandLieferanten applies the same position test without
            // deleting, so the caller can ask before calling the delete.
            item.Name = "spCanDeleteAllSuchtmittelandLieferanten";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Position)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteAllSuchtmittelandLieferanten')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spCanDeleteAllSuchtmittelandLieferanten\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spCanDeleteSuchtmittel";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCanDeleteSuchtmittel(@SuchtmittelNr INT)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // A Suchtmittel counts as in use when any position books one of its StaerkeStueck
            // rows.
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Position WHERE StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM StaerkeStueck WHERE SuchtmittelNr = @SuchtmittelNr))\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteSuchtmittel')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spCanDeleteSuchtmittel\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // A supplier counts as in use when any voucher names it.
            item.Name = "spCanDeleteLieferant";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spCanDeleteLieferant(@LieferantNr INT)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  IF EXISTS(SELECT * FROM Beleg WHERE LieferantNr = @LieferantNr)\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(0 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "  ELSE\r\n";
            item.CommandCreate += "  BEGIN\r\n";
            item.CommandCreate += "    SELECT cast(1 as Bit) as Result\r\n";
            item.CommandCreate += "  END\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spCanDeleteLieferant')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spCanDeleteLieferant\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spUpdate_GetLastUpdate returns the newest UpdateInfo row of a type, chosen by the
            // highest id.
            item.Name = "spUpdate_GetLastUpdate";
            item.CommandCreate = "";
            // A char parameter without a length is char(1), so only the first character of the
            // argument is compared; the same holds for the other char parameters below.
            item.CommandCreate += "CREATE PROCEDURE spUpdate_GetLastUpdate(@Typ char)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT TOP 1 * FROM UpdateInfo WHERE Typ = @Typ ORDER BY UpdateInfoId DESC\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_GetLastUpdate')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUpdate_GetLastUpdate\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spUpdate_InsLastUpdate";
            item.CommandCreate = "";
            // spUpdate_InsLastUpdate appends a record; earlier records of the type stay until
            // spUpdate_DeleteUpdateInfo removes them.
            item.CommandCreate += "CREATE PROCEDURE spUpdate_InsLastUpdate(@FileSize bigint, @LastModifiedDate datetime, @Typ char, @FileId nvarchar(50), @FileInfoVersion nvarchar(50))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO UpdateInfo(FileSize, LastModifiedDate, Typ, FileId, FileInfoVersion)\r\n";
            item.CommandCreate += "                  VALUES(@FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_InsLastUpdate')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUpdate_InsLastUpdate\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // Returns the ten newest successful data-service imports of Typ 3 or 4, newest first.
            item.Name = "spGetLastEingespieltenDatendienst";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT TOP 10 * FROM DatendienstInfo \r\n";
            item.CommandCreate += "    WHERE (Typ = 3 OR Typ = 4) -- TYP_XML_LIEF, TYP_XML_SM\r\n";
            item.CommandCreate += "      AND Success = 1\r\n";
            item.CommandCreate += "  ORDER BY Datum DESC\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastEingespieltenDatendienst')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetLastEingespieltenDatendienst\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spUpdateInfo_GetOldFilesToDelete";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            // Every row except the newest of each type is returned. Example: a type with ids 1, 4
            // and 6 returns 1 and 4.
            item.CommandCreate += "  SELECT * FROM UpdateInfo WHERE UpdateInfoId NOT IN(SELECT Max(UpdateInfoId) FROM UpdateInfo GROUP BY Typ)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdateInfo_GetOldFilesToDelete')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUpdateInfo_GetOldFilesToDelete\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spUpdate_DeleteUpdateInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spUpdate_DeleteUpdateInfo(@UpdateInfoId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DELETE FROM UpdateInfo WHERE UpdateInfoId = @UpdateInfoId\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spUpdate_DeleteUpdateInfo')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spUpdate_DeleteUpdateInfo\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_GetBackupHistory lists each database with its last full backup and creation
            // date, as a base for choosing what to back up.
            item.Name = "spBackup_GetBackupHistory";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupHistory\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n";
            item.CommandCreate += "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n";
            item.CommandCreate += "  SELECT  \r\n";
            item.CommandCreate += "     --CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS Server, \r\n";
            // Only full backups (type 'D') count, and the latest finish date per database is
            // taken.
            item.CommandCreate += "     msdb.dbo.backupset.database_name,  \r\n";
            item.CommandCreate += "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n";
            item.CommandCreate += "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n";
            item.CommandCreate += "  FROM   msdb.dbo.backupmediafamily  \r\n";
            item.CommandCreate += "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n";
            item.CommandCreate += "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n";
            item.CommandCreate += "  WHERE  msdb..backupset.type = 'D' \r\n";
            item.CommandCreate += "  GROUP BY \r\n";
            item.CommandCreate += "     msdb.dbo.backupset.database_name  \r\n";
            item.CommandCreate += "  ORDER BY  \r\n";
            item.CommandCreate += "     msdb.dbo.backupset.database_name \r\n";
            item.CommandCreate += "     \r\n";
            item.CommandCreate += "  INSERT INTO @tmpBackup\r\n";
            // Databases without any full backup are added with NULL as last backup.
            item.CommandCreate += "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n";
            item.CommandCreate += "  \r\n";
            // Names ending in 'Upd' after at least one character, and the system databases, are
            // removed before the list is returned.
            item.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n";
            item.CommandCreate += "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  SELECT * FROM @tmpBackup ORDER BY DBName\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupHistory')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupHistory\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_GetBackupFiles lists files directly inside @Path whose names match
            // '%_at_%.bak', where the underscores are single-character wildcards.
            item.Name = "spBackup_GetBackupFiles";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_GetBackupFiles(@Path nvarchar(255))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  CREATE TABLE #FileInfo(ID INT IDENTITY(1,1), Name VARCHAR(200), Depth INT, IsFile BIT)\r\n";
            item.CommandCreate += "  INSERT INTO #FileInfo(Name, depth, IsFile)\r\n";
            // Depth 1 limits the listing to the folder itself; the third argument includes files,
            // which are reported in the IsFile column.
            item.CommandCreate += "  exec master.dbo.xp_dirtree @Path, 1, 1\r\n";
            item.CommandCreate += "  SELECT * FROM #FileInfo WHERE IsFile = 1 AND Name LIKE '%_at_%.bak'\r\n";
            item.CommandCreate += "  DROP TABLE #FileInfo\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetBackupFiles')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_GetBackupFiles\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_DeleteBackupFile passes the given path to xp_delete_file.
            item.Name = "spBackup_DeleteBackupFile";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_DeleteBackupFile(@Path nvarchar(255))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  exec master.dbo.xp_delete_file 0, @Path\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_DeleteBackupFile')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_DeleteBackupFile\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_ListDrives collects drives with their free space, labelled by kind.
            item.Name = "spBackup_ListDrives";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_ListDrives\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            item.CommandCreate += "  exec master.dbo.xp_fixeddrives \r\n";
            item.CommandCreate += "  \r\n";
            // Rows from the first listing are labelled 'Festplatte' before the second listing is
            // added, so the later NULL test labels only the new rows.
            item.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  INSERT INTO @tmpTable(drive, MBFree)\r\n";
            item.CommandCreate += "  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger\r\n";
            item.CommandCreate += "  \r\n";
            item.CommandCreate += "  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL\r\n";
            item.CommandCreate += "  \r\n";
            // A drive in both listings appears once; Min picks 'Festplatte' over
            // 'Wechseldatenträger' by sort order, together with the smaller free-space figure.
            item.CommandCreate += "  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_ListDrives\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_GetSettings returns the backup columns of every Parameter row.
            item.Name = "spBackup_GetSettings";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_GetSettings\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT BackupPath, BackupTime, BackupGenerations FROM Parameter\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetSettings')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_GetSettings\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spSettings_GetURL";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spSettings_GetURL\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT StammURL FROM Parameter\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSettings_GetURL')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spSettings_GetURL\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spBackup_SetLastLogin appends one login record per call; spBackup_GetLastLogin reads
            // the newest by id.
            item.Name = "spBackup_SetLastLogin";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_SetLastLogin(@UserId int)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO LoginInfo(UserId, LastLoginTime) VALUES(@UserId, getdate())\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_SetLastLogin')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_SetLastLogin\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spBackup_GetLastLogin";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spBackup_GetLastLogin\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  SELECT TOP 1 LastLoginTime FROM LoginInfo ORDER BY LoginInfoId DESC\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_GetLastLogin')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spBackup_GetLastLogin\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            // spSetLastDownloadInfo appends one download check result.
            item.Name = "spSetLastDownloadInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spSetLastDownloadInfo(@Typ char, @FileSize bigint, @LastModifiedDate datetime, @CheckedTime datetime, @ResultText nvarchar(255))\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  INSERT INTO DownloadInfo(Typ, FileSize, LastModifiedDate, CheckedTime, ResultText)\r\n";
            item.CommandCreate += "  VALUES(@Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText)\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spSetLastDownloadInfo')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spSetLastDownloadInfo\r\n";
            lstProcs.Add(item);

            item = new DBDefinition();
            item.Name = "spGetLastDownloadInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE PROCEDURE spGetLastDownloadInfo(@Typ char)\r\n";
            item.CommandCreate += "AS\r\n";
            item.CommandCreate += "BEGIN\r\n";
            item.CommandCreate += "  -- nach 10 Tagen Download erneut versuchen\r\n";
            // Before reading, 'Downloaded' records of any type older than 10 days are deleted.
            // Example: a successful download 11 days ago disappears, so the newest remaining row,
            // or none, is returned and the caller sees no recent download.
            item.CommandCreate += "  DELETE FROM DownloadInfo WHERE CheckedTime < (dateadd(d, -10, getdate())) AND ResultText = 'Downloaded'\r\n";
            item.CommandCreate += "  SELECT TOP 1 * FROM DownloadInfo WHERE Typ = @Typ ORDER BY DownloadInfoId DESC\r\n";
            item.CommandCreate += "END\r\n";
            item.CommandDrop = "";
            item.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spGetLastDownloadInfo')\r\n";
            item.CommandDrop += "  DROP PROCEDURE spGetLastDownloadInfo\r\n";
            lstProcs.Add(item);

        }
    }
}
