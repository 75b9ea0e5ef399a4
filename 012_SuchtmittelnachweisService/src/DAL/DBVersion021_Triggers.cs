/*
 * Builds the SQL Server trigger scripts for this database version and appends them, one
 * DBDefinition per trigger, to lstTriggers in a fixed order. InitTriggers gives each definition a
 * Name, a CREATE TRIGGER script in CommandCreate and a CommandDrop script that removes the trigger
 * only if it exists, so a drop can be repeated without error. The triggers fill DatendienstGuid on
 * new rows, recompute descriptions through UpdateGesamtBezeichnung, keep TemporaryScan ordering
 * and Protokoll maxima current, and enforce write rules on Position, Beleg, Dokument and Benutzer
 * by raising errors and rolling back. Several of them read TemporaryCheckDisable and call stored
 * procedures that these scripts only invoke by name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using WebDAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion021 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Only assembles strings and adds them to lstTriggers; no SQL runs here. Nothing in this
        /// method clears the list or checks for an existing name, so a second call appends every
        /// definition again.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for every trigger. Each block assigns a fresh DBDefinition
            // before filling it, so the reference already added to lstTriggers is not overwritten
            // by the next block.
            DBDefinition DefTrigger = null;
            
            //Trigger trInsStaerkeStueck
            DefTrigger = new DBDefinition();
            // This Name must match both the name in the CREATE statement and the name tested in
            // CommandDrop, or the drop guard looks for a trigger that was never created.
            DefTrigger.Name = "trInsStaerkeStueck";
            //CREATE
            DefTrigger.CommandCreate = "";
            // T-SQL requires CREATE TRIGGER to be the first statement in its batch, so each
            // CommandCreate starts with it and holds exactly one trigger. Every piece ends in \r\n
            // because the script contains -- comments; without the line break a comment would
            // swallow all text appended after it.
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // This -- line is part of the trigger text and is stored with the trigger definition
            // in the database.
            DefTrigger.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // LOCAL limits the cursor name to this trigger's execution, so a global cursor with
            // the same name in the session, or another firing of this trigger, does not collide
            // with it. The inner join with Suchtmittel supplies the parent's Bezeichnung and
            // Einheit; a new StaerkeStueck row without a matching Suchtmittel yields no cursor row
            // and gets no recompute.
            DefTrigger.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            DefTrigger.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            DefTrigger.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            // FETCH assigns by position, so the variable list in each FETCH must follow the SELECT
            // column order: number, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl,
            // Einheit.
            DefTrigger.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            DefTrigger.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            DefTrigger.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            DefTrigger.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            DefTrigger.CommandCreate += "    \r\n";
            DefTrigger.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "    \r\n";
            // Priming fetch before the loop; the second FETCH at the end of the loop body advances
            // to the next row.
            DefTrigger.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "    \r\n";
            // @@FETCH_STATUS is 0 only after a successful fetch, so an insert of zero rows never
            // enters the loop, and an insert of three rows makes three EXEC calls.
            DefTrigger.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            DefTrigger.CommandCreate += "    BEGIN\r\n";
            // Arguments are passed by position, so their order here has to stay identical to the
            // parameter order of UpdateGesamtBezeichnung.
            DefTrigger.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "    END\r\n";
            DefTrigger.CommandCreate += "    \r\n";
            // Closing and deallocating before the final UPDATE releases the cursor before any
            // trigger that this UPDATE may fire runs.
            DefTrigger.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "    \r\n";
            // Assigns a new GUID only to the inserted rows that arrived without one; a caller that
            // supplies DatendienstGuid keeps its value. If nested triggers are enabled, this
            // UPDATE fires trUpdStaerkeStueck, which does nothing because StueckZahl is not in
            // this SET list.
            DefTrigger.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            // Lookup in sys.triggers is by name alone, so the DROP runs only when a trigger with
            // this name exists and a repeated drop is a no-op.
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            // Definitions are appended in the order of the blocks in this method.
            lstTriggers.Add(DefTrigger);

            //Trigger trUpdStaerkeStueck
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trUpdStaerkeStueck";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            // Fires once per UPDATE statement, not once per row; the cursor below walks every
            // updated row.
            DefTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            DefTrigger.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the statement's SET list,
            // even if the value stays the same, so setting StueckZahl to its current value still
            // recomputes. Changing only other columns, such as StaerkeDisplay, skips the recompute
            // entirely.
            DefTrigger.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            DefTrigger.CommandCreate += "    BEGIN\r\n";
            DefTrigger.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            DefTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Reads from inserted, so UpdateGesamtBezeichnung receives the new StueckZahl values,
            // joined with the parent Suchtmittel for Bezeichnung and Einheit.
            DefTrigger.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            // Same positional FETCH rule as in trInsStaerkeStueck: the variable list must mirror
            // the SELECT column order.
            DefTrigger.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            DefTrigger.CommandCreate += "        BEGIN\r\n";
            // One call per updated StaerkeStueck row, with the values taken after the update.
            DefTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "        END\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            DefTrigger.CommandCreate += "    END\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trUpdSuchtmittel
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trUpdSuchtmittel";
            //CREATE
            DefTrigger.CommandCreate = "";
            // The same recompute as the StaerkeStueck triggers, driven from the parent side when a
            // Suchtmittel's text fields change.
            DefTrigger.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            DefTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            DefTrigger.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Either column in the SET list enables the block; an UPDATE that sets only
            // DatendienstGuid, as trInsSuchtmittel does, leaves both false and does nothing.
            DefTrigger.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            DefTrigger.CommandCreate += "    BEGIN\r\n";
            DefTrigger.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            DefTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Joins each updated Suchtmittel row to all of its StaerkeStueck rows: one Suchtmittel
            // with three StaerkeStueck rows leads to three EXEC calls, and one with none leads to
            // no call. Bezeichnung and Einheit come from inserted, so the new texts are used.
            DefTrigger.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            DefTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            DefTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            DefTrigger.CommandCreate += "        BEGIN\r\n";
            // Recomputes each StaerkeStueck row of the changed Suchtmittel with the new
            // Bezeichnung and Einheit.
            DefTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            DefTrigger.CommandCreate += "        END\r\n";
            DefTrigger.CommandCreate += "        \r\n";
            DefTrigger.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            DefTrigger.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            DefTrigger.CommandCreate += "    END\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsSuchtmittel
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsSuchtmittel";
            //CREATE
            DefTrigger.CommandCreate = "";
            // AFTER INSERT only; later updates of Suchtmittel rows do not assign GUIDs.
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // Fills DatendienstGuid for inserted rows that arrived without one and leaves supplied
            // values alone. Under nested triggers this UPDATE fires trUpdSuchtmittel, which skips
            // its body because neither Bezeichnung nor Einheit is set.
            DefTrigger.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsLieferant
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsLieferant";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // Same pattern as Suchtmittel: only rows of this insert whose DatendienstGuid is NULL
            // get a new GUID.
            DefTrigger.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsSubstanzUmrechnung
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsSubstanzUmrechnung";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // Same GUID fill for SubstanzUmrechnung, limited to the keys in inserted.
            DefTrigger.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsUpdPosition
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsUpdPosition";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // One trigger covers inserts, updates and deletes; in an insert deleted is empty, in a
            // delete inserted is empty, and in an update both hold the affected rows.
            DefTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // A table variable is the target for INSERT ... EXEC, which is how the result set of
            // spCheckConsistencyPosition is captured here.
            DefTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable skips the consistency procedure, leaving
            // @ConsistencyCheckTable empty.
            DefTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            DefTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            // With an empty table the subquery yields NULL and NULL = 0 is not true, so control
            // goes to ELSE and the row rules below still run while checks are disabled. A returned
            // 0 rolls back without raising a message in this trigger.
            DefTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "\tELSE\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            // raiserror with severity 16 does not stop the trigger, so each check only records
            // failure in @bAllOk and raises its own message; one ROLLBACK at the end then undoes
            // the whole transaction, and several messages can reach the caller.
            DefTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            DefTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted and deleted on PositionNr keeps only updated rows, because a plain
            // insert has no deleted row to match. Catches a signature that was empty before the
            // update and is filled after it.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // The reverse transition: a row that had Sig_Erfasser before the update and has none
            // after it.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            DefTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            DefTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            DefTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT leaves the PositionNr values present before the statement but not after it,
            // which are real deletions; in an update both sides hold the same keys and the result
            // is empty. Deleting rows 5 and 6 where only 6 has ReorgFlag 1 still reports 5, and
            // the rollback undoes both.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // Cheap column guard first; the row comparison below runs only when one of these four
            // columns is in the SET list.
            DefTrigger.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // ReorgFlag is read from deleted, the state before the update, so a row that was
            // flagged 1 may be changed even if the same statement sets its flag back to 0.
            DefTrigger.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\tAND\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t(\r\n";
            // Menge is compared with <> directly, without a NULL substitute.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL with -9999999 makes NULL comparable: NULL against NULL counts as equal, NULL
            // against 5 counts as different. A differing AbgabeStueck fails only if neither
            // exception below applies.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // First exception, filling a blank AbgabeStueck: old value NULL and the absolute new
            // value equal to the absolute StueckVoll of the old row. With StueckVoll -20, setting
            // AbgabeStueck to 20 passes, while 15 fails.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            // Second exception, clearing AbgabeStueck: new value NULL and the absolute old value
            // equal to the absolute old StueckVoll, so a value of 20 with StueckVoll 20 may be
            // removed.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer is compared directly, while LagerstandSG3 uses the NULL sentinel so
            // a change to or from NULL counts.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            DefTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            // Severity 16 with state 2 reaches the client as an error but lets the trigger
            // continue to the rollback decision.
            DefTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            // One decision for the whole statement: a single failing row rolls back every row it
            // touched.
            DefTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tELSE\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            // The changeset procedure runs only after all checks passed and only while
            // TemporaryCheckDisable is empty.
            DefTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            DefTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            DefTrigger.CommandCreate += "\t\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trDelDokument
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trDelDokument";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            // Delete-only rule; inserts and updates of Dokument are not checked here.
            DefTrigger.CommandCreate += "AFTER DELETE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // One deleted row with ReorgFlag 0 is enough: the rollback also undoes deleting rows
            // with ReorgFlag 1 in the same statement, so those have to be deleted in a separate
            // statement.
            DefTrigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsUpdBeleg
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsUpdBeleg";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Follows the same frame as trInsUpdPosition: consistency procedure, NULL-safe
            // decision on its result, row checks collecting @bAllOk, then one ROLLBACK or the
            // changeset update. The procedure called here is also spCheckConsistencyPosition.
            DefTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            DefTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            DefTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            DefTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            // As in trInsUpdPosition, an empty @ConsistencyCheckTable (checks disabled) gives
            // NULL, so the row checks below still run.
            DefTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "\tELSE\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            DefTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            DefTrigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            DefTrigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            DefTrigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            DefTrigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            // Applies to inserts and updates of rows with ReorgFlag 0: a Datum whose year is one
            // less than Jahr is rejected.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            DefTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            DefTrigger.CommandCreate += "\t\t  \r\n";
            DefTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            // NOT EXISTS(deleted) limits this to pure inserts; updates of existing rows skip the
            // closed-year test.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            DefTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Compares against every Abschluss row with Typ 2 and Status 1; because the test is
            // Jahr >= inserted.Jahr, such a row for a later year also blocks inserts into an
            // earlier year.
            DefTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            DefTrigger.CommandCreate += "\t\t  \r\n";
            DefTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            DefTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also insert-only and ReorgFlag 0; rows with BelegArt 102 are exempt from the
            // Stichtag test.
            DefTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            DefTrigger.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // Rejects a Datum that lies before the DatumStichtag of an Abschluss row with Typ 1
            // and Status 1, unless both fall on the same calendar day. With the Stichtag at noon
            // and the booking earlier that day, DatumStichtag > Datum holds but year, month and
            // day all match, so the insert passes.
            DefTrigger.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            DefTrigger.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            DefTrigger.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            DefTrigger.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            DefTrigger.CommandCreate += "\t\t                                                        )\r\n";
            DefTrigger.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            DefTrigger.CommandCreate += "\t\t  \r\n";
            DefTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Same signature rules as for Position, matched on BelegNr and therefore only for
            // updated rows.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            DefTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            DefTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            DefTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Deletion detection by EXCEPT, as for Position: only keys missing after the statement
            // and flagged ReorgFlag 0 before it count.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Scans the whole Beleg table, not only the rows of this statement. Rows are grouped
            // by Korrigiert (or KorrigiertVon) and by a 0/1 flag for BelegArt 2 or 5, so two rows
            // with Korrigiert 7 and BelegArt 2 fail, while one with BelegArt 2 and one with
            // BelegArt 1 fall into different groups and pass.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            DefTrigger.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // Joins the new AnbruchZu to the referenced Beleg; a NULL AnbruchZu or a referenced
            // row with NULL Jahr produces no failing match.
            DefTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns may not change on an existing row at all, regardless of signature
            // or ReorgFlag.
            DefTrigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // ISNULL maps NULL to -1, so a BelegNummer going from NULL to a value counts as a
            // change and fails.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t  )\r\n";
            DefTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            // The column guard lists more columns than the comparison below tests, so updating
            // only RezeptNummer or KundeNr enters the block but cannot fail it. LieferantNr
            // enables the block only while TemporaryCheckDisable is empty.
            DefTrigger.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            DefTrigger.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            DefTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Only rows signed both before and after the update count; a row that receives its
            // signature in this same update passes.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // Korrigiert and AnbruchZu use -1 as NULL substitute: on a signed row, Korrigiert
            // going from NULL to 12 compares -1 with 12 and fails.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            // As for Position, the old ReorgFlag decides; rows flagged 1 before the update may
            // change these fields.
            DefTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            DefTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            // Any failed check rolls back the whole transaction, including rows that passed every
            // check.
            DefTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tELSE\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            DefTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            DefTrigger.CommandCreate += "\t\t\tEND\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trgInsTemporaryScan
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trgInsTemporaryScan";
            //CREATE
            DefTrigger.CommandCreate = "";
            // Fires on insert, update and delete of TemporaryScan and renumbers SortOrderId per
            // queue.
            DefTrigger.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            DefTrigger.CommandCreate += "AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            DefTrigger.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            DefTrigger.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            DefTrigger.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // If any inserted row has SortOrderId of 300000 or more, the whole body is skipped,
            // including the changeset refresh. A delete leaves inserted empty, so deletes always
            // renumber.
            DefTrigger.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            // Walks queues 0 through 6; both UPDATEs below are repeated once per queue.
            DefTrigger.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            DefTrigger.CommandCreate += "\t\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            DefTrigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            DefTrigger.CommandCreate += "\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Picks one repositioning request per queue: a SortOrderId between -50000 and 0, both
            // exclusive. TOP 1 without ORDER BY means that when one statement inserts several
            // requests into one queue, only one is handled in this firing and which one is not
            // defined. On the first pass, with no matching row, @SortOrderId stays NULL and the
            // next UPDATE matches nothing.
            DefTrigger.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            DefTrigger.CommandCreate += "\t\t\t       FROM inserted \r\n";
            DefTrigger.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            DefTrigger.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            DefTrigger.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Gives the requesting row the SortOrderId of the n-th non-negative row minus one,
            // where n is the request negated. With a request of -10 and the tenth row at 100, the
            // request becomes 99, just before that row. If the queue has fewer than ten such rows,
            // the scalar subquery yields no row and NULL is assigned.
            DefTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            DefTrigger.CommandCreate += "\t\t\t(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t\r\n";
            // ROW_NUMBER starts at 1 and is ordered by SortOrderId then TemporaryScanId, so ties
            // in SortOrderId resolve by id and the position is stable.
            DefTrigger.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            DefTrigger.CommandCreate += "\t\t\t)\r\n";
            DefTrigger.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            DefTrigger.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            DefTrigger.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbers the whole queue in steps of ten starting at 10; continuing the example,
            // the former 99 becomes 100 and the row that held 100 becomes 110.
            DefTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            DefTrigger.CommandCreate += "\t\t\tFROM\r\n";
            DefTrigger.CommandCreate += "\t\t\t(\r\n";
            DefTrigger.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            DefTrigger.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            // Sort groups: group 0 holds every SortOrderId other than 0 and values at or below
            // -50000, group 1 holds 0, group 2 holds values at or below -50000. Within each group
            // the order is by SortOrderId, then TemporaryScanId.
            DefTrigger.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            DefTrigger.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Only rows with ClientAliveSystemId NULL are numbered and rewritten; other rows of
            // the queue keep their current SortOrderId.
            DefTrigger.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            DefTrigger.CommandCreate += "\t\t\t)x\r\n";
            DefTrigger.CommandCreate += "\t\t\tWHERE\r\n";
            // Updates through the derived table by joining on TemporaryScanId, so each row
            // receives its own row number times ten.
            DefTrigger.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            DefTrigger.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            DefTrigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            DefTrigger.CommandCreate += "\t\t\t\r\n";
            DefTrigger.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            DefTrigger.CommandCreate += "\t\tEND\r\n";
            // Replaces the single TemporaryScanChangeset row: all rows are deleted, then one row
            // with the largest LastChanged cast to bigint (0 for an empty table) and the row count
            // across all queues is inserted.
            DefTrigger.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            DefTrigger.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            DefTrigger.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsProtokoll
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsProtokoll";
            //CREATE
            DefTrigger.CommandCreate = "";
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            DefTrigger.CommandCreate += "\tUPDATE Protokoll \r\n";
            // For each new Protokoll row, stores the highest PositionNr of Belege in
            // ErstesOffenesJahr and in BuchungsJahr; MAX over no rows yields NULL.
            DefTrigger.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            DefTrigger.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            // Same maxima for JournalNummer, read from vwJournal for the two years.
            DefTrigger.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            DefTrigger.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            // Limited to the rows of this insert, and skipped entirely for rows where either year
            // is NULL, leaving those four columns untouched.
            DefTrigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            DefTrigger.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(DefTrigger);

            //Trigger trInsUpdBenutzer
            DefTrigger = new DBDefinition();
            DefTrigger.Name = "trInsUpdBenutzer";
            //CREATE
            DefTrigger.CommandCreate = "";
            // Checked after every insert and update of Benutzer.
            DefTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            DefTrigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            DefTrigger.CommandCreate += "BEGIN\r\n";
            // Scans the whole table and groups by LOWER(BenutzerName), so names differing only in
            // case collide: inserting a second user that matches an existing name except for case
            // rolls back. Because the whole table is checked, any duplicate present makes every
            // later insert or update of Benutzer fail.
            DefTrigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            DefTrigger.CommandCreate += "\tBEGIN\r\n";
            DefTrigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            // The rollback follows the error, undoing the whole transaction that contained the
            // insert or update.
            DefTrigger.CommandCreate += "\t  ROLLBACK\r\n";
            DefTrigger.CommandCreate += "\tEND\r\n";
            DefTrigger.CommandCreate += "END\r\n";
            //DROP
            DefTrigger.CommandDrop = "";
            DefTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            DefTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            // The last definition; lstTriggers now holds the blocks of this method in the order
            // written above.
            lstTriggers.Add(DefTrigger);
        }

    }
}
