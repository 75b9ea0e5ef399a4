/*
 * Builds the SQL Server trigger set for this schema version as a list of definitions, each holding
 * the trigger's name, a complete CREATE TRIGGER script, and a drop script that is guarded by
 * sys.triggers. The StaerkeStueck and Suchtmittel triggers call UpdateGesamtBezeichnung once per
 * affected row through a cursor. The insert triggers give new rows a DatendienstGuid from newid()
 * when none was supplied. The Position, Beleg, Dokument and Benutzer triggers enforce rules by
 * raising errors and rolling back, and the TemporaryScan trigger renumbers queue order; the
 * Protokoll trigger records per-year maximum numbers.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion019 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends trigger definitions to lstTriggers in a fixed order and executes nothing itself.
        /// Each block resets objTrigger to a new DBDefinition, sets Name, builds CommandCreate and
        /// CommandDrop from scratch, then adds it, so no script text carries over between blocks.
        /// Every SQL line ends in \r\n. That matters because several scripts contain inline "--"
        /// comments, which run to the end of the line; without the line breaks, everything after
        /// the first such comment would be commented out.
        /// </summary>
        public void InitTriggers()
        {
            // Reused for every trigger; only the Add call at the end of each block hands the
            // definition to the list.
            DBDefinition objTrigger;

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsStaerkeStueck";
            objTrigger.CommandCreate = "";
            // An AFTER INSERT trigger fires once per statement, not once per row. A multi-row
            // insert therefore puts every new row into inserted, which is why the body walks them
            // with a cursor instead of reading single values.
            objTrigger.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            objTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // LOCAL limits the cursor name to this trigger's execution, so it cannot clash with a
            // global cursor of the same name. The inner join with Suchtmittel supplies the parent
            // columns. A new StaerkeStueck row whose SuchtmittelNr has no match yields no cursor
            // row and gets no recomputation.
            objTrigger.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            objTrigger.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            objTrigger.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            objTrigger.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            objTrigger.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            objTrigger.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            objTrigger.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            objTrigger.CommandCreate += "    \r\n";
            objTrigger.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            objTrigger.CommandCreate += "    \r\n";
            // FETCH INTO binds by position, not by name: StaerkeDisplay lands in @StaerkeAngabe,
            // HatStueckzahl in @HatStueckZahl and Stueckzahl in @StueckZahl. Reordering the
            // cursor's SELECT list without reordering this list would put values into the wrong
            // variables.
            objTrigger.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "    \r\n";
            // This is the usual prime-then-loop pattern. @@FETCH_STATUS is 0 only while the last
            // fetch returned a row, so an empty cursor skips the body entirely.
            objTrigger.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            objTrigger.CommandCreate += "    BEGIN\r\n";
            // EXEC passes arguments by position, so this order has to match the parameter order of
            // UpdateGesamtBezeichnung. The call runs once per fetched row; inserting 3 rows runs
            // it 3 times.
            objTrigger.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            // The fetch at the end of the body advances the cursor. Without it @@FETCH_STATUS
            // would stay 0 and the loop would never end.
            objTrigger.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "    END\r\n";
            objTrigger.CommandCreate += "    \r\n";
            // CLOSE releases the result set and DEALLOCATE removes the cursor, so nothing is left
            // open after the trigger finishes.
            objTrigger.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            objTrigger.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            objTrigger.CommandCreate += "    \r\n";
            // Runs after the loop and touches only rows from this insert that still have a NULL
            // DatendienstGuid, so a GUID supplied by the caller is kept. If nested triggers fire,
            // trUpdStaerkeStueck sees that StueckZahl is not in this SET list and does nothing.
            objTrigger.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            // The sys.triggers lookup makes the drop script harmless when the trigger does not
            // exist yet. The name in the check has to match the name in DROP TRIGGER and in Name.
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trUpdStaerkeStueck";
            objTrigger.CommandCreate = "";
            // AFTER UPDATE only. In this trigger inserted holds the new values of each updated
            // row, so the recomputation sees the changed StueckZahl.
            objTrigger.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            objTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true when the column appears in the statement's SET list,
            // whether or not the value changes. Setting StueckZahl to its current value still
            // recomputes; updating only other StaerkeStueck columns skips the cursor.
            objTrigger.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            objTrigger.CommandCreate += "    BEGIN\r\n";
            // This is the same cursor shape as the insert trigger, read from inserted so that the
            // post-update values are passed on. Like the other cursors in this method, it binds
            // FETCH variables by position.
            objTrigger.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            objTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            objTrigger.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            objTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            objTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            objTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            objTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            objTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            objTrigger.CommandCreate += "        BEGIN\r\n";
            // Called once per updated StaerkeStueck row that has a matching Suchtmittel, with the
            // same positional argument order as in trInsStaerkeStueck.
            objTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "        END\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            objTrigger.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            objTrigger.CommandCreate += "    END\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trUpdSuchtmittel";
            objTrigger.CommandCreate = "";
            // Fires on updates of the parent table. A change here affects the combined names of
            // every StaerkeStueck row that refers to the updated Suchtmittel.
            objTrigger.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            objTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor runs only when Bezeichnung or Einheit is in the SET list. Other
            // Suchtmittel updates, including the DatendienstGuid fill from trInsSuchtmittel, leave
            // the StaerkeStueck rows alone.
            objTrigger.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            objTrigger.CommandCreate += "    BEGIN\r\n";
            objTrigger.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            objTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The join runs the opposite way to the StaerkeStueck triggers: each updated
            // Suchtmittel row fans out to all its StaerkeStueck rows. One Suchtmittel with 3
            // StaerkeStueck rows runs the procedure 3 times, and one with none runs it zero times.
            objTrigger.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            objTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            objTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            objTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            objTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            objTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            objTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            objTrigger.CommandCreate += "        BEGIN\r\n";
            // This passes the same six values in the same order as the other two cursor triggers,
            // so the procedure gets identical input no matter which table changed.
            objTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            objTrigger.CommandCreate += "        END\r\n";
            objTrigger.CommandCreate += "        \r\n";
            objTrigger.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            objTrigger.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            objTrigger.CommandCreate += "    END\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";
            lstTriggers.Add(objTrigger);


            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsSuchtmittel";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            objTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // Fills a missing DatendienstGuid only for rows from this insert; rows that arrive
            // with a GUID keep it. Because the SET list names only DatendienstGuid, the
            // Bezeichnung/Einheit test in trUpdSuchtmittel is false for this update.
            objTrigger.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsLieferant";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            objTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // Same GUID pattern as for Suchtmittel, keyed on LieferantNr from inserted.
            objTrigger.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";
            lstTriggers.Add(objTrigger);


            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsSubstanzUmrechnung";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            objTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // Same GUID pattern, keyed on SubstanzUmrechnungNr. An empty insert statement matches
            // no rows and changes nothing.
            objTrigger.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsUpdPosition";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // Fires for inserts, updates and deletes alike. For an INSERT, deleted is empty; for a
            // DELETE, inserted is empty. The checks below that join inserted to deleted on
            // PositionNr therefore only see rows changed by an UPDATE.
            objTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // INSERT ... EXEC needs a table to hold the procedure's result set. This one-column
            // table variable captures the value that decides the rollback below.
            objTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable skips the consistency procedure. The table variable
            // then stays empty, the subquery below yields NULL, NULL = 0 is not true, and control
            // goes on to the row checks.
            objTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            objTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            // A 0 from the consistency procedure rolls back at once, before any row check runs,
            // and no error text is raised at this point. Any other value, or an empty table,
            // continues to the ELSE branch.
            objTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            // A ROLLBACK inside a trigger undoes the caller's whole transaction, not just the
            // statement that fired it, and the calling batch is then aborted.
            objTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "\tELSE\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            // Failures are collected in this flag instead of rolling back at each check. A
            // statement that breaks several rules therefore raises every matching message before
            // the single rollback at the end.
            objTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            objTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Matching inserted to deleted limits this check to updated rows. A row whose
            // Sig_Erfasser was NULL before and is not NULL after fails; one that stays NULL, or
            // stays set, passes.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            // Severity 16 reports the error but does not stop the trigger body. That is why the
            // flag is set here and the rollback waits until all checks have run.
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // This is the mirror case: an updated row whose Sig_Erfasser was set before and is
            // NULL after fails.
            objTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            objTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            objTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            objTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps the deleted PositionNr values with ReorgFlag 0 that do not reappear in
            // inserted. For an UPDATE that keeps its keys, every deleted key reappears and nothing
            // is left. A DELETE of two rows, one with ReorgFlag 0 and one with ReorgFlag 1, leaves
            // the first and fails, so only rows with ReorgFlag 1 can be deleted.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // This column test is a cheap gate: it is true only when one of these four columns is
            // in the SET list. The row-by-row comparison below then decides whether a value
            // actually changed.
            objTrigger.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // The key join plus the NOT NULL tests restrict this to rows present both before and
            // after. Rows whose old ReorgFlag is 1 are exempt from all the comparisons that
            // follow.
            objTrigger.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\tAND\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t(\r\n";
            // Any difference in Menge between the old and new row counts as a forbidden change.
            objTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL with the same placeholder on both sides makes NULL comparable. NULL to NULL
            // counts as unchanged, while NULL to 5 or 5 to NULL counts as changed.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            // Exception for filling AbgabeStueck: an old NULL may become a value whose absolute
            // amount equals the old StueckVoll. With StueckVoll 20, a new AbgabeStueck of 20 or
            // -20 passes and 15 fails. The placeholder also feeds Abs, so a NULL StueckVoll
            // compares as 9999999.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            // Exception for clearing AbgabeStueck: the new value may be NULL if the old
            // AbgabeStueck had the same absolute amount as the old StueckVoll. An old AbgabeStueck
            // of -20 with StueckVoll 20 can be cleared; an old value of 15 cannot.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer is compared directly. LagerstandSG3 on the next line goes through
            // the same NULL placeholder as AbgabeStueck.
            objTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t)\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            objTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            objTrigger.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            // This message is shared by every kind of field change above, so it does not say which
            // column or row was affected.
            objTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // This is the single rollback point for every row check in this trigger. One failed
            // check undoes the whole statement, including rows that passed.
            objTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tELSE\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only when all checks passed and
            // TemporaryCheckDisable is empty. A disabled check therefore also suppresses the
            // changeset update.
            objTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            objTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            objTrigger.CommandCreate += "\t\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trDelDokument";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            // Fires after a delete on Dokument; inserted is always empty here.
            objTrigger.CommandCreate += "AFTER DELETE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // The test looks at the whole statement. If even one deleted Dokument row has
            // ReorgFlag 0, the entire delete is rolled back, including rows with ReorgFlag 1
            // removed by the same statement. Deleting only ReorgFlag 1 rows passes.
            objTrigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsUpdBeleg";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Fires for inserts, updates and deletes of Beleg. Like trInsUpdPosition, it first
            // asks spCheckConsistencyPosition and then runs row rules that all report through
            // @bAllOk.
            objTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            objTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            objTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            // This follows the same decision as in trInsUpdPosition. A result of 0 rolls back
            // without a message from this trigger; an empty table (checks disabled) or any other
            // value continues.
            objTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "\tELSE\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            // Collects failures so that every broken rule raises its own message before the one
            // rollback at the end.
            objTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            objTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            objTrigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            objTrigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            objTrigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            // One message variable is reused by the three booking-date checks that follow.
            objTrigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // Applies to both inserts and updates, but only to rows whose new ReorgFlag is 0. It
            // fails when the Jahr column of such a row differs from the calendar year of its
            // Datum; a Datum in one year with the next year in Jahr is rejected.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            objTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            objTrigger.CommandCreate += "\t\t  \r\n";
            objTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // This check applies to insert statements only. NOT EXISTS on deleted is decided for
            // the whole statement, and any UPDATE has rows in deleted.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            objTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Fails when a new ReorgFlag 0 row has a Jahr for which Abschluss holds a row with Typ
            // 2 and Status 1 in that same year or any later year. A matching Abschluss row in a
            // later year also rejects the insert.
            objTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            objTrigger.CommandCreate += "\t\t  \r\n";
            objTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            objTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also insert-only. Rows with BelegArt 102 are left out of this test, and only
            // Abschluss rows with Typ 1 and Status 1 take part in it.
            objTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            objTrigger.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // DatumStichtag > Datum compares the full values, so a Stichtag later on the same day
            // would pass this first test. The year/month/day comparison that follows excludes that
            // case. A Beleg at 09:00 on the Stichtag itself passes; a Beleg the day before fails.
            objTrigger.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            objTrigger.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            objTrigger.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            objTrigger.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            objTrigger.CommandCreate += "\t\t                                                        )\r\n";
            objTrigger.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            objTrigger.CommandCreate += "\t\t  \r\n";
            objTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // The signature checks are identical to those on Position, keyed on BelegNr. Only
            // updated rows are seen, because inserted and deleted are joined.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            objTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            objTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            objTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // The delete rule also matches Position: a deleted BelegNr with ReorgFlag 0 that does
            // not reappear in inserted fails, so only ReorgFlag 1 Belege can be removed.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This scans the whole Beleg table, not just this statement's rows, grouping by
            // Korrigiert and a 0/1 class where BelegArt 2 or 5 gives 1. Two rows with Korrigiert 7
            // fail when both are BelegArt 3, but pass when one is BelegArt 2 and the other
            // BelegArt 3. Because the whole table is scanned, one duplicate pair makes every later
            // write to Beleg fail.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            // The second condition applies the same grouping and limit of one row per group to
            // KorrigiertVon.
            objTrigger.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // Joins each new or updated row to the Beleg it names in AnbruchZu. The AFTER trigger
            // already sees this statement's own rows in Beleg. The check fails when the years
            // differ, and is skipped when the referenced Beleg has a NULL Jahr or AnbruchZu
            // matches nothing.
            objTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns may never change on an existing row. The column test is only the
            // gate; the comparison below must also find a real difference.
            objTrigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // ISNULL(..., -1) lets a NULL BelegNummer compare as unchanged against NULL and as
            // changed against any number.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            // Unlike the signed-field check further down, this comparison has no ReorgFlag
            // exemption. A ReorgFlag 1 row still cannot change BelegNummer, IstEBBeleg, Datum or
            // Jahr.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t  )\r\n";
            objTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // LieferantNr opens this gate only while TemporaryCheckDisable is empty. The row test
            // inside compares only Korrigiert and AnbruchZu, so the other gate columns let the
            // check run but cannot fail it on their own.
            objTrigger.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            objTrigger.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            objTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Both the old and new rows must carry Sig_Signator. The update that first sets the
            // signature therefore passes, and only changes to a row that was already signed are
            // rejected.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // Korrigiert and AnbruchZu are compared with -1 as the NULL placeholder, so clearing
            // or setting either one on a signed row counts as a change.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            // Old rows with ReorgFlag 1 may still change these fields after signing.
            objTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            objTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // This is the single rollback point for every Beleg rule. Only when all rules pass,
            // and checks are not disabled, is spUpdateChangesetInformation called.
            objTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tELSE\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            objTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            objTrigger.CommandCreate += "\t\t\tEND\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trgInsTemporaryScan";
            objTrigger.CommandCreate = "";
            // Fires for inserts, updates and deletes on TemporaryScan. It records a before/after
            // snapshot of queues 0 through 6 in trgDebug and, in between, renumbers SortOrderId
            // inside each queue.
            objTrigger.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            objTrigger.CommandCreate += "AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            objTrigger.CommandCreate += "\tDECLARE @CallId INT\r\n";
            // Every firing gets its own CallId, one above the largest recorded in trgDebug, or 1
            // when trgDebug is empty; a largest value of 41 gives 42. All snapshot rows of this
            // firing share that id.
            objTrigger.CommandCreate += "\tSELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole reorder and changeset rebuild is skipped when any row of this statement
            // has SortOrderId 300000 or above. A DELETE has an empty inserted, so the test passes
            // and the reorder runs.
            objTrigger.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            objTrigger.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            // The loop visits queue ids 0 to 6 in turn; rows in other queues are neither
            // snapshotted nor renumbered.
            objTrigger.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            objTrigger.CommandCreate += "\t\tBEGIN\r\n";
            // Before = 1 marks the snapshot taken before this queue is changed; the matching
            // Before = 0 snapshot is written at the end of the iteration.
            objTrigger.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            objTrigger.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            objTrigger.CommandCreate += "\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // A SortOrderId between -49999 and -1 on a row of this statement is a move request: -n
            // asks for position n in the queue. A T-SQL DECLARE inside a loop does not reset the
            // variable, and a SELECT that matches no row leaves it unchanged.
            objTrigger.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            objTrigger.CommandCreate += "\t\t\t       FROM inserted \r\n";
            objTrigger.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            objTrigger.CommandCreate += "\t\t\t         AND SortOrderId BETWEEN -49999 AND -1\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            objTrigger.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            objTrigger.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            objTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            objTrigger.CommandCreate += "\t\t\t(\r\n";
            // Ranks the queue's rows with SortOrderId 0 or above by SortOrderId, then
            // TemporaryScanId, and takes the value ranked n, minus 1. For -3 with existing ids 10,
            // 20, 30, 40, the third is 30, so the moved row gets 29 and sorts just before it in
            // the renumbering below.
            objTrigger.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            objTrigger.CommandCreate += "\t\t\t\t(\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            objTrigger.CommandCreate += "\t\t\t)\r\n";
            objTrigger.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            objTrigger.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            objTrigger.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            objTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            objTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            objTrigger.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            objTrigger.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbers the rows of this queue to 10, 20, 30 and so on, in three groups: first the
            // rows that are neither 0 nor -50000 or lower, then the rows with 0, then the rows at
            // -50000 or lower. Ids 20, 29, 0 and -60000 become 10, 20, 30 and 40.
            objTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            objTrigger.CommandCreate += "\t\t\tFROM\r\n";
            objTrigger.CommandCreate += "\t\t\t(\r\n";
            objTrigger.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            objTrigger.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            objTrigger.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            objTrigger.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Rows with a non-NULL ClientAliveSystemId keep their SortOrderId and take no rank, so
            // the numbering counts only the other rows.
            objTrigger.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            objTrigger.CommandCreate += "\t\t\t)x\r\n";
            objTrigger.CommandCreate += "\t\t\tWHERE\r\n";
            objTrigger.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            objTrigger.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            objTrigger.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            // This is the after snapshot for the queue, taken with the same CallId, so before and
            // after rows of one firing can be paired.
            objTrigger.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            objTrigger.CommandCreate += "\t\t\t\r\n";
            // Moves to the next queue. The loop ends once all seven queues have been processed.
            objTrigger.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            objTrigger.CommandCreate += "\t\tEND\r\n";
            // Replaces the table's contents with one summary row: the largest LastChanged cast to
            // bigint, or 0 for an empty TemporaryScan, plus the total row count across all queues.
            objTrigger.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            objTrigger.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            objTrigger.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsProtokoll";
            objTrigger.CommandCreate = "";
            // Fires after inserts into Protokoll and fills four snapshot columns in the rows just
            // inserted.
            objTrigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            objTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            objTrigger.CommandCreate += "\tUPDATE Protokoll \r\n";
            // For each new row, this takes the highest PositionNr among positions whose Beleg has
            // the row's ErstesOffenesJahr and, on the next line, the same for BuchungsJahr. A year
            // with no positions leaves the column NULL.
            objTrigger.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            objTrigger.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            // These two columns take the same per-year maxima from vwJournal's JournalNummer;
            // again NULL when the year has no journal rows.
            objTrigger.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            objTrigger.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            objTrigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows missing either year are left untouched, so all four columns keep whatever value
            // the insert gave them.
            objTrigger.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";
            lstTriggers.Add(objTrigger);

            objTrigger = new DBDefinition();
            objTrigger.Name = "trInsUpdBenutzer";
            objTrigger.CommandCreate = "";
            objTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            // Fires after inserts and updates of Benutzer; deletes cannot create a duplicate, so
            // they are not covered.
            objTrigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            objTrigger.CommandCreate += "BEGIN\r\n";
            // Groups the whole table by the lower-cased name, so names that differ only in case
            // count as equal. An existing "Admin" plus a new "admin" forms a group of 2, which
            // raises the error and rolls back. Because the whole table is checked, an existing
            // duplicate makes every later insert or update fail.
            objTrigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            objTrigger.CommandCreate += "\tBEGIN\r\n";
            objTrigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            objTrigger.CommandCreate += "\t  ROLLBACK\r\n";
            objTrigger.CommandCreate += "\tEND\r\n";
            objTrigger.CommandCreate += "END\r\n";
            objTrigger.CommandDrop = "";
            objTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            objTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";
            lstTriggers.Add(objTrigger);
        }
    }
}
