/*
 * Builds the SQL Server trigger scripts for database version 027 and appends each one to
 * lstTriggers as a DBDefinition. Each definition holds a name, a CREATE TRIGGER script and a DROP
 * script guarded by an existence check. Some triggers refresh compound names through
 * UpdateGesamtBezeichnung or fill DatendienstGuid on insert. Others check rows of Position, Beleg,
 * Dokument and Benutzer and roll back on failure, re-sort TemporaryScan queues, or store maxima on
 * Protokoll. Several triggers read TemporaryCheckDisable: while it holds any row, the consistency
 * procedure and the changeset procedure are skipped.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion027 : DBVersionBase, IDBVersionInit
    {

        /// <summary>
        /// Only fills lstTriggers; no SQL runs here, so an error inside a script shows up only when
        /// a caller executes CommandCreate against the database. Every block follows one pattern: a
        /// new DBDefinition, Name, CommandCreate built piece by piece, CommandDrop, then Add.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for all definitions. Each block assigns a new DBDefinition
            // before setting properties, so the objects already added to lstTriggers keep their
            // own values.
            DBDefinition trigger = null;

            trigger = new DBDefinition();
            // Name repeats the trigger name used in CREATE TRIGGER and in the sys.triggers lookup
            // of CommandDrop. All three must be changed together, or the drop script will look for
            // a trigger that no longer exists.
            trigger.Name = "trInsStaerkeStueck";
            trigger.CommandCreate = "";
            // Each piece ends with a line break because the scripts contain -- comments. SQL
            // treats everything after -- up to the line break as comment, so losing one line
            // ending would silently comment out the statement that follows. CREATE TRIGGER must
            // also be the first statement of its batch, so nothing may be put in front of it in
            // CommandCreate.
            trigger.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor joins inserted to Suchtmittel so that each new StaerkeStueck row is
            // paired with its substance's Bezeichnung and Einheit. A multi-row insert yields one
            // cursor row per inserted row. LOCAL limits the cursor name to this trigger's
            // execution.
            trigger.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            // Column order is positional. FETCH INTO and the EXEC call take the values in the same
            // sequence: number, name, strength text, count flag, count, unit. Reordering one list
            // without the others passes the wrong values to UpdateGesamtBezeichnung.
            trigger.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            trigger.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            trigger.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            trigger.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trigger.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trigger.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            trigger.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            trigger.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            trigger.CommandCreate += "    \r\n";
            trigger.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            trigger.CommandCreate += "    \r\n";
            // Priming fetch: the loop tests @@FETCH_STATUS, which is 0 only after a successful
            // fetch, so with no joined rows the loop body never runs.
            trigger.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "    \r\n";
            trigger.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            trigger.CommandCreate += "    BEGIN\r\n";
            // The procedure is called once per row. The second FETCH at the end of the body
            // advances the cursor, and its failure after the last row is what ends the loop.
            trigger.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "    END\r\n";
            trigger.CommandCreate += "    \r\n";
            // CLOSE and DEALLOCATE release the cursor before the trigger goes on; the following
            // UPDATE does not use it.
            trigger.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            trigger.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            trigger.CommandCreate += "    \r\n";
            // Only rows of this insert whose DatendienstGuid is still NULL get a new identifier,
            // so a value supplied by the inserting statement is kept. If nested triggers are
            // enabled, this UPDATE starts trUpdStaerkeStueck. Its UPDATE(StueckZahl) test is false
            // here, because only DatendienstGuid is in the SET list, so no names are recomputed
            // twice.
            trigger.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            // The EXISTS guard turns the drop into a no-op when the trigger is absent, so the
            // script can run on databases where it was never created or was already dropped.
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trUpdStaerkeStueck";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            trigger.CommandCreate += "AFTER UPDATE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the SET list, even if the
            // stored value stays the same, so such an update still recomputes the names. Updates
            // that leave the column out of the SET list skip the cursor entirely.
            trigger.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            trigger.CommandCreate += "    BEGIN\r\n";
            // Same cursor pattern as the insert trigger, reading the new values from inserted;
            // this trigger has no DatendienstGuid step.
            trigger.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            trigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            trigger.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            trigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            trigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            trigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            trigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            trigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            trigger.CommandCreate += "        BEGIN\r\n";
            trigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "        END\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            trigger.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            trigger.CommandCreate += "    END\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trUpdSuchtmittel";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            trigger.CommandCreate += "AFTER UPDATE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A SET list that names either column starts the refresh; changes to any other
            // Suchtmittel column leave the compound names alone.
            trigger.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            trigger.CommandCreate += "    BEGIN\r\n";
            // The join runs from each updated Suchtmittel to all of its StaerkeStueck rows.
            // Renaming one substance that has three strengths calls UpdateGesamtBezeichnung three
            // times, and a substance with none produces no call. Each unqualified column name must
            // resolve to exactly one of the two joined tables.
            trigger.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            trigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            trigger.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            trigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            trigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            trigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            trigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            trigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            trigger.CommandCreate += "        BEGIN\r\n";
            trigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trigger.CommandCreate += "        END\r\n";
            trigger.CommandCreate += "        \r\n";
            trigger.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            trigger.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            trigger.CommandCreate += "    END\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsSuchtmittel";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Fills DatendienstGuid only where the insert left it NULL, so rows inserted with an
            // explicit value keep it. The Lieferant and SubstanzUmrechnung triggers below repeat
            // this pattern, each matched on its own number column.
            trigger.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            
            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsLieferant";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsSubstanzUmrechnung";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsUpdPosition";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // The trigger also fires on DELETE, so deletions pass through the consistency
            // procedure and the deletion check. For a delete, inserted is empty, so every check
            // that joins inserted to deleted, or reads inserted alone, finds nothing.
            trigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // The table variable captures the result column of spCheckConsistencyPosition through
            // INSERT ... EXEC.
            trigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            trigger.CommandCreate += "\t\r\n";
            // When TemporaryCheckDisable holds any row, the procedure is not run and the table
            // stays empty. The scalar subquery below then yields NULL. NULL = 0 is not true, so
            // control goes on to the row checks instead of rolling back.
            trigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            trigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\t\r\n";
            // A result of 0 rolls back the whole transaction without a message from this trigger.
            // Any other value goes on to the row checks.
            trigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\tELSE\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects the outcome of all checks. raiserror with severity 16 reports its
            // message but does not stop the trigger, so every failing check raises its own error
            // and a single ROLLBACK follows at the end.
            trigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            trigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            trigger.CommandCreate += "\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on PositionNr matches only updated rows, since an insert
            // has no deleted rows and a delete has no inserted rows. MERGE is a join hint that
            // fixes the join algorithm; it does not change which rows match.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            // Any change of IstDokuZeile on an existing row fails, whichever way it changes.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            trigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            trigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            trigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps the numbers of deleted rows with ReorgFlag 0 that did not come back in
            // inserted. For an update, the same PositionNr is in both tables, so only real
            // deletions are caught. Rows with ReorgFlag 1 may be deleted.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // New or updated rows are checked against their Beleg. When IstDokuBeleg is 1, every
            // position must have IstDokuZeile 1. The next block checks the reverse case: a
            // position whose IstDokuZeile is not 0 on a Beleg whose IstDokuBeleg is 0.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // The three checks from here apply to rows with IstDokuZeile 1, on insert and update
            // alike. Menge must be 0, AbgabeStueck must be 0 and StaerkeStueckNr must be NULL. A
            // NULL Menge or AbgabeStueck makes the <> 0 test unknown rather than true, so it
            // raises no error.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() only tells which columns were in the SET list, and for an insert every
            // column counts. The value comparison inside therefore decides whether anything
            // actually changed. For an insert, the join with deleted is empty and nothing fails.
            trigger.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Rows with ReorgFlag 0 in their old version are protected; rows with ReorgFlag 1 may
            // be changed freely. The -9999999 given to ISNULL makes NULL compare equal to NULL and
            // unequal to any other stored value.
            trigger.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            trigger.CommandCreate += "\t\t\t\t\tAND\r\n";
            trigger.CommandCreate += "\t\t\t\t\t(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // A changed AbgabeStueck is allowed in two cases only. It may be filled from NULL with
            // a value whose absolute amount equals the old StueckVoll, or cleared to NULL when its
            // old absolute amount equals StueckVoll. Example: with StueckVoll 20 and AbgabeStueck
            // NULL, the new value may be 20 or -20 but not 15, and an AbgabeStueck of -20 may go
            // back to NULL.
            trigger.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer and LagerstandSG3 must keep their values. LagerstandSG3 may stay
            // NULL, but going from NULL to a value, or back, counts as a change.
            trigger.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            trigger.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            trigger.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            // A message stored in this nvarchar(100) variable is cut at 100 characters, so a
            // longer text needs a wider declaration; the same holds for @OUT in the Beleg trigger.
            trigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // One ROLLBACK undoes the statement and its surrounding transaction, however many
            // checks failed. spUpdateChangesetInformation runs only when every check passed and
            // TemporaryCheckDisable is empty.
            trigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\tELSE\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trDelDokument";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            trigger.CommandCreate += "AFTER DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Deleting any row with ReorgFlag 0 raises the error and rolls back the whole
            // statement, so rows with ReorgFlag 1 deleted in the same statement are restored too.
            // A delete of only ReorgFlag 1 rows passes.
            trigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            trigger.CommandCreate += "\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsUpdBeleg";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            trigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Opens like trInsUpdPosition: it runs spCheckConsistencyPosition under the same
            // TemporaryCheckDisable rule, rolls back on a result of 0, and then collects the Beleg
            // checks in @bAllOk.
            trigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            trigger.CommandCreate += "\t\r\n";
            trigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            trigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\t\r\n";
            trigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "\tELSE\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            trigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            trigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            trigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            trigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            trigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // For rows without ReorgFlag, the booking year must equal the year of Datum, on insert
            // and update alike. Example: a Datum in one calendar year with Jahr set to the next
            // fails, while the same row with ReorgFlag 1 passes.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            trigger.CommandCreate += "\t\t  \r\n";
            trigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // NOT EXISTS on deleted limits this check and the next one to inserts; updates and
            // deletes skip them. An insert fails when any Abschluss row with Typ 2 and Status 1
            // has a Jahr equal to or later than the new Beleg's Jahr.
            trigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            trigger.CommandCreate += "\t\t  \r\n";
            trigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // This check covers inserts with ReorgFlag 0 and a BelegArt other than 102. A Typ 1,
            // Status 1 Abschluss whose DatumStichtag lies after Datum blocks the insert, unless
            // both fall on the same calendar day. Year, month and day are compared separately, so
            // the time of day is ignored. Example: a Stichtag at noon with a Datum that morning
            // passes, but a Datum on the day before fails.
            trigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            trigger.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            trigger.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            trigger.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            trigger.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            trigger.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            trigger.CommandCreate += "\t\t                                                        )\r\n";
            trigger.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            trigger.CommandCreate += "\t\t  \r\n";
            trigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            // IstDokuBeleg may not change on an existing Beleg, whichever way it changes.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            trigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            trigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Same EXCEPT rule as for positions: only deleted rows with ReorgFlag 0 whose BelegNr
            // did not return in inserted are caught.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Scans the whole Beleg table, not just inserted. Rows are grouped by Korrigiert
            // together with a flag that is 1 for BelegArt 2 or 5 and 0 otherwise, and two rows in
            // one group fail. So a Korrigiert value may appear once with BelegArt 2 or 5 and once
            // with any other BelegArt, but not twice in either set. The second EXISTS applies the
            // same rule to KorrigiertVon.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            trigger.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // AnbruchZu points to another Beleg, and the row's Jahr must equal that Beleg's Jahr.
            // If AnbruchZu is NULL, the join drops the row; if the referenced Beleg has no Jahr,
            // the IS NOT NULL test does. Either way the check passes.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // A row whose Korrigiert points to a Beleg with IstDokuBeleg 1 fails, on insert and
            // update alike.
            trigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // BelegNummer, IstEBBeleg, Datum and Jahr are frozen once written, whatever the
            // ReorgFlag or signature state. ISNULL with -1 lets a NULL BelegNummer compare equal
            // to NULL.
            trigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            trigger.CommandCreate += "\t\t\t\t\t  )\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // This IF only decides whether the comparison below runs; the comparison itself looks
            // at Korrigiert and AnbruchZu alone. An update of LieferantNr opens the block only
            // while TemporaryCheckDisable is empty.
            trigger.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            trigger.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            trigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // The check applies to rows that were signed both before and after the update and had
            // ReorgFlag 0 before it. A row that is being signed in this very update, with
            // Sig_Signator NULL before, may still change Korrigiert or AnbruchZu. KorrigiertVon is
            // not compared and may change after signing.
            trigger.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            trigger.CommandCreate += "\t\t\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            trigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // Same closing step as the Position trigger: roll back on any failed check, otherwise
            // run the changeset procedure unless checks are disabled.
            trigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\t\tELSE\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trigger.CommandCreate += "\t\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            trigger.CommandCreate += "\t\t\tEND\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trgInsTemporaryScan";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            trigger.CommandCreate += "AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            trigger.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            trigger.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // Any inserted row with a SortOrderId of 300000 or more skips the whole re-sort and
            // the changeset snapshot. On DELETE, inserted is empty, so the NOT EXISTS test is true
            // and the re-sort runs.
            trigger.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            trigger.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            // The queues are processed one after another. Each pass first places the row picked
            // from inserted by its negative SortOrderId, then renumbers the whole queue.
            trigger.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            trigger.CommandCreate += "\t\tBEGIN\r\n";
            trigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            trigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            trigger.CommandCreate += "\t\t\r\n";
            trigger.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Only values between -50000 and 0, exclusive, mark a row to be moved. TOP 1 without
            // ORDER BY takes one such value in no defined order when several inserted rows of the
            // queue carry one.
            trigger.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            trigger.CommandCreate += "\t\t\t       FROM inserted \r\n";
            trigger.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            trigger.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            trigger.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            trigger.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Worked example: a queue holds SortOrderId 10, 20 and 30, and an inserted row carries
            // -2. Numbering the non-negative rows gives 10→1, 20→2, 30→3. Num 2 selects 20, so the
            // moved row gets 19. The renumbering below then turns 10, 19, 20, 30 into 10, 20, 30,
            // 40, placing the moved row second.
            trigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            trigger.CommandCreate += "\t\t\t(\r\n";
            trigger.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            trigger.CommandCreate += "\t\t\t\t(\r\n";
            trigger.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            trigger.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            trigger.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            trigger.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            trigger.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            trigger.CommandCreate += "\t\t\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            trigger.CommandCreate += "\t\t\t)\r\n";
            trigger.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            trigger.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            trigger.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            trigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            trigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            trigger.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            trigger.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbers each row of the queue with ClientAliveSystemId NULL to 10, 20, 30 and so
            // on. Rank 0 holds every value except 0 and those at or below -50000, ordered by
            // value, so remaining negatives sort before positives. Rank 1 holds 0, and rank 2
            // holds values at or below -50000. TemporaryScanId breaks ties. Example: 30, 0,
            // -60000, 10 become 10→10, 30→20, 0→30, -60000→40.
            trigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            trigger.CommandCreate += "\t\t\tFROM\r\n";
            trigger.CommandCreate += "\t\t\t(\r\n";
            trigger.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            trigger.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            trigger.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            trigger.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            trigger.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            trigger.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            trigger.CommandCreate += "\t\t\t)x\r\n";
            trigger.CommandCreate += "\t\t\tWHERE\r\n";
            trigger.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            trigger.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            trigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            trigger.CommandCreate += "\t\t\t\r\n";
            trigger.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            trigger.CommandCreate += "\t\tEND\r\n";
            // The changeset table is emptied and refilled with one row: the highest LastChanged
            // cast to bigint and the row count of TemporaryScan across all queues. An empty
            // TemporaryScan gives 0 and 0.
            trigger.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            trigger.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            trigger.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(trigger);

            // Protokoll rows receive their maxima only when they are inserted; later changes to
            // Position or Beleg do not update them.
            trigger = new DBDefinition();
            trigger.Name = "trInsProtokoll";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            trigger.CommandCreate += "AFTER INSERT AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            trigger.CommandCreate += "  UPDATE Protokoll \r\n";
            // Applies only to the inserted Protokoll rows that have both BuchungsJahr and
            // ErstesOffenesJahr. Each of the four columns is the largest PositionNr or
            // JournalNummer among positions whose Beleg has that Jahr, and it is NULL when the
            // year has no positions.
            trigger.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            trigger.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            trigger.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            trigger.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            trigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            trigger.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(trigger);

            trigger = new DBDefinition();
            trigger.Name = "trInsUpdBenutzer";
            trigger.CommandCreate = "";
            trigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            trigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            trigger.CommandCreate += "BEGIN\r\n";
            // Scans the whole Benutzer table after each insert or update and compares names in
            // lower case. A name 'Admin' next to 'admin' therefore raises the error and rolls back
            // the statement.
            trigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            trigger.CommandCreate += "\tBEGIN\r\n";
            trigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            trigger.CommandCreate += "\t  ROLLBACK\r\n";
            trigger.CommandCreate += "\tEND\r\n";
            trigger.CommandCreate += "END\r\n";
            trigger.CommandDrop = "";
            trigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            trigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(trigger);

        }
    }
}
