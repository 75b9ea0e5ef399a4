/*
 * Builds the SQL Server trigger definitions for this database version. Each trigger is recorded as
 * a named entry holding its CREATE TRIGGER text and a DROP guarded by IF EXISTS, and is appended
 * to lstTriggers. The triggers do four kinds of work. They keep a combined description on
 * StaerkeStueck in step through the UpdateGesamtBezeichnung procedure, and they fill a missing
 * DatendienstGuid after inserts. They reject forbidden changes to Position, Beleg, Dokument and
 * Benutzer with ROLLBACK. They renumber the queues in TemporaryScan and fill maximum values on new
 * Protokoll rows. A row in TemporaryCheckDisable switches off the consistency procedure and the
 * changeset update in the Position and Beleg triggers.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion018 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Only builds text and adds entries; nothing here runs against the database. It appends
        /// twelve entries in a fixed order and never clears lstTriggers, so calling it twice puts
        /// each trigger name into the list twice.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for all twelve entries. Each block must start with a new
            // DBDefinition before filling it, because the previous object is already in
            // lstTriggers and assigning to its properties would change that entry.
            DBDefinition dbDefinition;

            dbDefinition = new DBDefinition();
            // The Name, the name inside CREATE TRIGGER and the name in both DROP lines are the
            // same string. Renaming a trigger means changing all four places together, or the drop
            // will miss the existing trigger.
            dbDefinition.Name = "trInsStaerkeStueck";
            dbDefinition.CommandCreate = "";
            // CREATE TRIGGER must be the only statement in its batch, so CommandCreate holds just
            // this one statement. Every piece ends with \r\n because the T-SQL "--" comments run
            // to the end of the line; without the break, everything after such a comment would
            // become part of it.
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            // AFTER INSERT runs once per statement, after the rows are in StaerkeStueck. That is
            // why the DatendienstGuid update at the end of this trigger can find the new rows in
            // the table itself.
            dbDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // LOCAL limits the cursor to this trigger's batch, so two sessions firing the trigger
            // at once do not collide on the cursor name.
            dbDefinition.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            // The SELECT column order must match the FETCH INTO variable order exactly, because
            // FETCH assigns by position. StaerkeDisplay lands in @StaerkeAngabe, and HatStueckzahl
            // comes before Stueckzahl here just as @HatStueckZahl comes before @StueckZahl in the
            // FETCH.
            dbDefinition.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The inner join supplies Bezeichnung and Einheit from the parent Suchtmittel. An
            // inserted row whose SuchtmittelNr has no Suchtmittel row yields no cursor row, so
            // UpdateGesamtBezeichnung is not called for it.
            dbDefinition.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbDefinition.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            dbDefinition.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            dbDefinition.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            dbDefinition.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            dbDefinition.CommandCreate += "    \r\n";
            dbDefinition.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "    \r\n";
            // This first FETCH primes the loop. @@FETCH_STATUS stays 0 while a row was read, so an
            // insert whose rows all fail the join leaves the loop body unrun.
            dbDefinition.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "    \r\n";
            dbDefinition.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            dbDefinition.CommandCreate += "    BEGIN\r\n";
            // The procedure is called once per cursor row, so a single INSERT of three
            // StaerkeStueck rows, each with a matching Suchtmittel, produces three calls with that
            // row's values.
            dbDefinition.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "    END\r\n";
            dbDefinition.CommandCreate += "    \r\n";
            // CLOSE and then DEALLOCATE free the cursor before the trigger ends; the same order is
            // used in every cursor trigger here.
            dbDefinition.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "    \r\n";
            // newid() is written only where DatendienstGuid is still NULL, so a value supplied by
            // the inserting statement is kept. The IN list limits the update to rows of this
            // insert, so older rows with a NULL guid are left alone.
            dbDefinition.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            // The IF EXISTS guard on sys.triggers makes the drop do nothing when the trigger is
            // absent, so CommandDrop can run before CommandCreate on a fresh database.
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";
            // Entries go into lstTriggers in the order they are added here.
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trUpdStaerkeStueck";
            dbDefinition.CommandCreate = ""; 
            dbDefinition.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            // This trigger fires on every UPDATE of StaerkeStueck, but its body only acts when
            // StueckZahl was assigned.
            dbDefinition.CommandCreate += "AFTER UPDATE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the statement's SET list names StueckZahl, even
            // if the value stays the same. An update that touches only other columns skips the
            // whole recompute.
            dbDefinition.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            dbDefinition.CommandCreate += "    BEGIN\r\n";
            dbDefinition.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // inserted holds the new values of the updated rows, so UpdateGesamtBezeichnung
            // receives the changed StueckZahl joined with the current Suchtmittel values.
            dbDefinition.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            // The same priming FETCH and WHILE loop as in the insert trigger. The six variables
            // must keep the order of the SELECT columns above.
            dbDefinition.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbDefinition.CommandCreate += "        BEGIN\r\n";
            // The procedure is called once per updated row. An UPDATE touching five StaerkeStueck
            // rows with matching Suchtmittel makes five calls.
            dbDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "        END\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            dbDefinition.CommandCreate += "    END\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trUpdSuchtmittel";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            // Fires on updates of Suchtmittel. Here inserted holds Suchtmittel rows, not
            // StaerkeStueck rows.
            dbDefinition.CommandCreate += "AFTER UPDATE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Only a statement that sets Bezeichnung or Einheit triggers the recompute. Renaming
            // one Suchtmittel thus refreshes every combined description that is built from its
            // name or unit.
            dbDefinition.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            dbDefinition.CommandCreate += "    BEGIN\r\n";
            dbDefinition.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            dbDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Each updated Suchtmittel is joined to all of its StaerkeStueck rows, so one
            // Suchtmittel with four StaerkeStueck rows yields four cursor rows and four procedure
            // calls. StaerkeStueckNr and StaerkeDisplay come from StaerkeStueck, while Bezeichnung
            // and Einheit carry the new values from inserted.
            dbDefinition.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbDefinition.CommandCreate += "        BEGIN\r\n";
            // The loop body is identical to the other two cursor triggers, so a change to
            // UpdateGesamtBezeichnung's parameter list has to be made in all three places.
            dbDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDefinition.CommandCreate += "        END\r\n";
            dbDefinition.CommandCreate += "        \r\n";
            dbDefinition.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            dbDefinition.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            dbDefinition.CommandCreate += "    END\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsSuchtmittel";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            dbDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // Same pattern as for StaerkeStueck: only new rows whose DatendienstGuid is still NULL
            // get a fresh guid, matched by SuchtmittelNr.
            dbDefinition.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsLieferant";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            dbDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // Gives new Lieferant rows without a DatendienstGuid a fresh one, limited to the
            // LieferantNr values of this insert.
            dbDefinition.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsSubstanzUmrechnung";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            dbDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // Gives new SubstanzUmrechnung rows without a DatendienstGuid a fresh one, limited to
            // the keys of this insert.
            dbDefinition.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsUpdPosition";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // One trigger for all three actions. For an INSERT, deleted is empty; for a DELETE,
            // inserted is empty; for an UPDATE, both hold the rows, old values in deleted and new
            // in inserted. The checks below use this to tell the cases apart.
            dbDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // The table variable receives the result rows of spCheckConsistencyPosition through
            // INSERT ... EXEC, so that the result can be tested below.
            dbDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            // A single row of any content in TemporaryCheckDisable skips the consistency
            // procedure. The same test later also skips spUpdateChangesetInformation.
            dbDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            // When the procedure returned 0, the statement is undone at once. When checks are
            // disabled, the table variable is empty, the subquery yields NULL and NULL = 0 is not
            // true. Execution then takes the ELSE branch, so the per-row rules below still run.
            dbDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            // ROLLBACK inside a trigger undoes the whole transaction: the triggering statement and
            // any transaction the caller had open around it.
            dbDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "\tELSE\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            // @bAllOk gathers the results of all checks. RAISERROR with severity 16 reports an
            // error but does not stop the trigger, so several messages can be raised before the
            // single ROLLBACK at the end.
            dbDefinition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on PositionNr only finds rows that exist in both, which
            // means updates. Inserts and deletes never match. A Sig_Erfasser that goes from NULL
            // to a value is rejected.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // The reverse case: a Sig_Erfasser that had a value and is set back to NULL is
            // rejected.
            dbDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps the PositionNr values that were there before but not after the
            // statement. For example, deleting PositionNr 5 with ReorgFlag 0 leaves 5 in deleted
            // and nothing in inserted, so the check fires. An update has the same key on both
            // sides, so it cancels out. Rows with ReorgFlag other than 0 may be deleted.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The value comparison below runs only when the statement named one of these four
            // columns. For an INSERT these UPDATE() tests are true as well, but the join with the
            // empty deleted table finds no row.
            dbDefinition.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // The check is limited to rows whose old ReorgFlag is 0, so rows with any other flag
            // value may change these columns freely.
            dbDefinition.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\tAND\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // -9999999 stands in for NULL on both sides, so that a change between NULL and a value
            // counts as a difference, while NULL to NULL does not.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // This case lets AbgabeStueck be filled later. It is allowed when the old AbgabeStueck
            // was NULL and the absolute value of the new one equals the absolute old StueckVoll.
            // For example, old NULL, new 5 and StueckVoll -5 pass, while new 4 with the same
            // StueckVoll is rejected.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            // This case lets AbgabeStueck be cleared later. It is allowed when the new value is
            // NULL and the absolute old value equals the absolute old StueckVoll. For example, old
            // 5 and StueckVoll 5 cleared to NULL pass.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer is compared directly. LagerstandSG3 uses the same NULL sentinel as
            // AbgabeStueck, so setting it from NULL to a value is rejected.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t)\r\n";
            dbDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            // The message is kept in a variable of nvarchar(100), so longer text assigned here
            // would be cut off at 100 characters.
            dbDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            // Any failed check above undoes the whole transaction once, after all the messages
            // have been raised.
            dbDefinition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tELSE\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            // Only a fully accepted statement with checks enabled reaches
            // spUpdateChangesetInformation. Rejected statements and statements run while
            // TemporaryCheckDisable holds rows do not record a changeset.
            dbDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbDefinition.CommandCreate += "\t\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trDelDokument";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            // An AFTER DELETE trigger, so deleted holds the removed Dokument rows.
            dbDefinition.CommandCreate += "AFTER DELETE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // A single deleted row with ReorgFlag 0 is enough. A DELETE removing one row with
            // ReorgFlag 0 and one with flag 1 is undone entirely, including the flag-1 row.
            dbDefinition.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            // Unlike the Position and Beleg triggers, this one rolls back immediately after the
            // error, with no collected flag.
            dbDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsUpdBeleg";
            dbDefinition.CommandCreate = "";
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Same structure as the Position trigger: consistency procedure, collected checks,
            // then one ROLLBACK or the changeset update.
            dbDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            dbDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            // The Beleg trigger runs the same spCheckConsistencyPosition procedure as the Position
            // trigger, and reads its result the same way.
            dbDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            dbDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "\tELSE\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbDefinition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            dbDefinition.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            dbDefinition.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            dbDefinition.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            dbDefinition.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            // Fires when any inserted or updated Beleg with ReorgFlag 0 has a Jahr that differs
            // from the year of its Datum. For example, Jahr set one lower than the year of Datum
            // is rejected. Rows with another ReorgFlag are not checked.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbDefinition.CommandCreate += "\t\t  \r\n";
            dbDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted limits this check to inserts. Updating an existing Beleg of a
            // closed year does not raise this error.
            dbDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // An Abschluss row with Typ 2 and Status 1 blocks inserts into its own Jahr and into
            // every earlier Jahr, because of the >= comparison. An Abschluss for Jahr N thus also
            // rejects a new Beleg with Jahr N - 1.
            dbDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbDefinition.CommandCreate += "\t\t  \r\n";
            dbDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also insert-only. Rows with BelegArt 102 are exempt from this check.
            dbDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            dbDefinition.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // The check looks for an Abschluss row with Typ 1 and Status 1 whose DatumStichtag
            // lies after the Beleg's Datum. A Beleg dated on the same calendar day as
            // DatumStichtag passes: year, month and day all match, so even a later time of day on
            // that date is not rejected.
            dbDefinition.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            dbDefinition.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            dbDefinition.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            dbDefinition.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            dbDefinition.CommandCreate += "\t\t                                                        )\r\n";
            dbDefinition.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            dbDefinition.CommandCreate += "\t\t  \r\n";
            dbDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Same rule as for Position, joined on BelegNr: only updates match, and setting
            // Sig_Erfasser from NULL to a value is rejected.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // Clearing a Sig_Erfasser that had a value is rejected.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT finds BelegNr values that were removed by this statement. Only rows with
            // ReorgFlag 0 count, so Beleg rows with another flag may be deleted.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This check scans the whole Beleg table, not only the changed rows. It groups by the
            // Korrigiert target and by whether BelegArt is 2 or 5. Two rows correcting Beleg 17
            // with BelegArt 2 and 5 fall into one group and are rejected. One with BelegArt 2 and
            // one with BelegArt 3 form two groups and pass.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            // KorrigiertVon gets the same grouping: no two rows in the table may share a
            // KorrigiertVon value within the same BelegArt group.
            dbDefinition.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // A row's AnbruchZu points to another Beleg by BelegNr, and the two Jahr values must
            // match. A target with a NULL Jahr is skipped, and a row whose AnbruchZu matches no
            // Beleg produces no join row.
            dbDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns may not change for any existing row. Unlike the rules below, this
            // one ignores both ReorgFlag and signature state.
            dbDefinition.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // BelegNummer uses -1 as a NULL sentinel, so a change between NULL and a value is
            // caught. IstEBBeleg, Datum and Jahr are compared directly.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t  )\r\n";
            dbDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            // The block is entered when any of these columns was named in the statement. An update
            // of LieferantNr enters it only while TemporaryCheckDisable is empty.
            dbDefinition.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            dbDefinition.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            dbDefinition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // The rule applies only to rows that were signed both before and after. A statement
            // that sets Sig_Signator for the first time may still change the values.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // Inside the block, only Korrigiert and AnbruchZu are actually compared, both with a
            // -1 sentinel for NULL. Changing only RezeptNummer on a signed Beleg enters the block
            // but finds no difference.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            // As with Position, only rows whose old ReorgFlag is 0 are protected.
            dbDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t)\r\n";
            dbDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            // A single ROLLBACK after all the checks. When everything passed and checks are
            // enabled, the changeset procedure runs instead.
            dbDefinition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tELSE\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbDefinition.CommandCreate += "\t\t\tEND\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trgInsTemporaryScan";
            dbDefinition.CommandCreate = "";
            // Fires for insert, update and delete on TemporaryScan, and rewrites SortOrderId for
            // every row in queues 0 to 6.
            dbDefinition.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            dbDefinition.CommandCreate += "AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            dbDefinition.CommandCreate += "\tDECLARE @CallId INT\r\n";
            // @CallId tags both trgDebug snapshots of this firing: one above the current maximum,
            // or 1 when trgDebug is empty.
            dbDefinition.CommandCreate += "\tSELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole reorder is skipped when any inserted row has SortOrderId 300000 or more. A
            // DELETE has an empty inserted table, so the NOT EXISTS holds and the reorder runs.
            dbDefinition.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            dbDefinition.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            // Processes QueueId 0 to 6, one per pass. Rows with other QueueId values are not
            // reordered.
            dbDefinition.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            dbDefinition.CommandCreate += "\t\tBEGIN\r\n";
            // Before = 1 marks the snapshot taken before this queue is reordered; the matching
            // after-snapshot uses Before = 0.
            dbDefinition.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDefinition.CommandCreate += "\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Picks one inserted row of this queue whose SortOrderId lies strictly between -50000
            // and 0. Only one such row is moved per queue per firing. An assigning SELECT that
            // matches no row leaves the variable unchanged instead of setting it to NULL.
            dbDefinition.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            dbDefinition.CommandCreate += "\t\t\t       FROM inserted \r\n";
            dbDefinition.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            dbDefinition.CommandCreate += "\t\t\t         AND SortOrderId > -50000 AND SortOrderId < 0\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            dbDefinition.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // This places the row just before the element at position -@SortOrderId among the
            // queue's non-negative entries. For example, with SortOrderIds 10, 20 and 30 and a new
            // row at -2, Num 2 is 20, so the row gets 19. The renumbering below then turns 10, 19,
            // 20, 30 into 10, 20, 30, 40, and the new row ends up second.
            dbDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            dbDefinition.CommandCreate += "\t\t\t(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            dbDefinition.CommandCreate += "\t\t\t)\r\n";
            // If the query above found no row, @SortOrderId is NULL or still holds the previous
            // queue's value, whose rows were moved already. The WHERE clause then matches no row.
            dbDefinition.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            dbDefinition.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            dbDefinition.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbers the queue as 10, 20, 30 and so on, in the order given by ROW_NUMBER, so
            // the values stay apart and a later move has room to use value minus 1.
            dbDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbDefinition.CommandCreate += "\t\t\tFROM\r\n";
            dbDefinition.CommandCreate += "\t\t\t(\r\n";
            dbDefinition.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            dbDefinition.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            // The sort key puts values below or equal to -50000 last (key 2) and 0 in the middle
            // (key 1). Everything else gets key 0, including negatives above -50000, which
            // therefore sort ahead of positives. For example, 10, 20, 0, -60000 and -60001 are
            // ordered 10, 20, 0, -60001, -60000 and become 10 to 50.
            dbDefinition.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbDefinition.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            dbDefinition.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Rows with a ClientAliveSystemId keep their SortOrderId and are not counted in the
            // numbering.
            dbDefinition.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            dbDefinition.CommandCreate += "\t\t\t)x\r\n";
            dbDefinition.CommandCreate += "\t\t\tWHERE\r\n";
            dbDefinition.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbDefinition.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            // The after-snapshot, with Before = 0, allows this firing's results to be compared
            // with the before-snapshot under the same CallId.
            dbDefinition.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDefinition.CommandCreate += "\t\t\t\r\n";
            dbDefinition.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            dbDefinition.CommandCreate += "\t\tEND\r\n";
            // TemporaryScanChangeset is emptied and refilled with exactly one row: the largest
            // LastChanged cast to bigint (0 when TemporaryScan is empty) and the row count of the
            // whole table. This runs only when the reorder ran.
            dbDefinition.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            dbDefinition.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            dbDefinition.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsProtokoll";
            dbDefinition.CommandCreate = "";
            // Fires after inserts into Protokoll and fills four maximum values on the new rows
            // only.
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            dbDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            dbDefinition.CommandCreate += "\tUPDATE Protokoll \r\n";
            // The maximum PositionNr over Positions whose Beleg has the row's ErstesOffenesJahr.
            // The next line does the same for BuchungsJahr. If there is no matching Position, Max
            // yields NULL.
            dbDefinition.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDefinition.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            // The highest JournalNummer in vwJournal for each of the two years; NULL when the view
            // has no row for that year.
            dbDefinition.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDefinition.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            dbDefinition.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows with a NULL BuchungsJahr or a NULL ErstesOffenesJahr are left untouched, so
            // their four maximum columns keep whatever the insert wrote.
            dbDefinition.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";
            lstTriggers.Add(dbDefinition);

            dbDefinition = new DBDefinition();
            dbDefinition.Name = "trInsUpdBenutzer";
            dbDefinition.CommandCreate = ""; 
            dbDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            // Fires on insert and update of Benutzer, and checks the whole table after the change.
            dbDefinition.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            dbDefinition.CommandCreate += "BEGIN\r\n";
            // Grouping by LOWER(BenutzerName) treats names that differ only in case as equal.
            // Inserting "MUSTER" while "muster" exists produces a group of two and is rejected, as
            // is renaming a row to such a name.
            dbDefinition.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            dbDefinition.CommandCreate += "\tBEGIN\r\n";
            dbDefinition.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            // Rolls back the whole transaction, so the duplicate name never stays in Benutzer.
            dbDefinition.CommandCreate += "\t  ROLLBACK\r\n";
            dbDefinition.CommandCreate += "\tEND\r\n";
            dbDefinition.CommandCreate += "END\r\n";
            dbDefinition.CommandDrop = "";
            dbDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            dbDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";
            // The last of the twelve entries added by this method.
            lstTriggers.Add(dbDefinition);
        }
    }
}
