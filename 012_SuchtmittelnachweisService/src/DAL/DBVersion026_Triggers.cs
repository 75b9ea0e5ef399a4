/*
 * Builds SQL Server trigger definitions and appends each one to lstTriggers as a DBDefinition.
 * Each DBDefinition holds a trigger name, a CREATE TRIGGER script and a DROP script that runs only
 * if the trigger exists. InitTriggers only assembles strings and never runs them, so the order of
 * the appends is the only ordering it sets. Some triggers keep the derived labels on StaerkeStueck
 * current through UpdateGesamtBezeichnung, and some fill DatendienstGuid on new rows. Others guard
 * Position, Beleg, Dokument and Benutzer with checks that raise errors and roll back, while
 * TemporaryScan and Protokoll get triggers that renumber queue order and record maximum numbers.
 */
using DAL;
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion026
    {
        /// <summary>
        /// Every block below repeats one pattern: create a DBDefinition, set Name, build
        /// CommandCreate fragment by fragment, build CommandDrop, then Add it to lstTriggers. The
        /// method never clears lstTriggers, so calling it twice puts every definition into the list
        /// twice.
        /// </summary>
        public void InitTriggers()
        {
            // One variable serves all blocks. The new DBDefinition() at the start of each block
            // keeps the list entries separate; assigning fields to a single reused instance would
            // leave lstTriggers holding the same object many times, all showing the last trigger.
            DBDefinition LCTD = null;
            LCTD = new DBDefinition();
            // Name is interpolated into both the CREATE and the DROP script, so renaming the
            // trigger here keeps the sys.triggers lookup in CommandDrop matching.
            LCTD.Name = "trInsStaerkeStueck";
            LCTD.CommandCreate = "";
            // Every fragment ends in \r\n. The generated SQL contains -- comments that run to the
            // end of their line, so a missing break would comment out the statement that follows.
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON StaerkeStueck\r\n";
            // An AFTER INSERT trigger fires once per INSERT statement, not once per row. The
            // pseudo-table inserted then holds every new row, which is why a cursor walks them
            // below.
            LCTD.CommandCreate += $"AFTER INSERT AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor is LOCAL, so its name is scoped to this trigger run. It feeds one EXEC
            // per row because UpdateGesamtBezeichnung takes scalar parameters and cannot take a
            // set of rows.
            LCTD.CommandCreate += $"    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            LCTD.CommandCreate += $"            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The inner join with Suchtmittel drops inserted rows whose SuchtmittelNr has no
            // match, and those rows get no recomputed label. Example: an insert of 3 rows, of
            // which 2 reference an existing Suchtmittel, leads to 2 EXEC calls.
            LCTD.CommandCreate += $"            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            LCTD.CommandCreate += $"    DECLARE @StaerkeStueckNr INT\r\n";
            LCTD.CommandCreate += $"    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"    DECLARE @StueckZahl INT\r\n";
            LCTD.CommandCreate += $"    DECLARE @HatStueckZahl BIT\r\n";
            LCTD.CommandCreate += $"    DECLARE @Einheit VARCHAR(50)\r\n";
            LCTD.CommandCreate += $"    \r\n";
            LCTD.CommandCreate += $"    OPEN cursInsStaerkeStueck\r\n";
            LCTD.CommandCreate += $"    \r\n";
            // This first FETCH primes the loop, and @@FETCH_STATUS 0 means a row was read. The
            // INTO list must follow the cursor's SELECT order: StaerkeDisplay lands in
            // @StaerkeAngabe, HatStueckzahl in @HatStueckZahl, Stueckzahl in @StueckZahl.
            // Reordering one list without the other silently shifts values.
            LCTD.CommandCreate += $"    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"    \r\n";
            LCTD.CommandCreate += $"    WHILE @@FETCH_STATUS = 0\r\n";
            LCTD.CommandCreate += $"    BEGIN\r\n";
            // The arguments are positional, so they must stay in the parameter order
            // UpdateGesamtBezeichnung expects. The FETCH after it advances the cursor; once past
            // the last row the status turns nonzero and the loop ends.
            LCTD.CommandCreate += $"        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"    END\r\n";
            LCTD.CommandCreate += $"    \r\n";
            // CLOSE and DEALLOCATE free the cursor before the GUID update, so the trigger leaves
            // no open cursor behind.
            LCTD.CommandCreate += $"    CLOSE cursInsStaerkeStueck\r\n";
            LCTD.CommandCreate += $"    DEALLOCATE cursInsStaerkeStueck\r\n";
            LCTD.CommandCreate += $"    \r\n";
            // Only rows still lacking DatendienstGuid get newid(), so a GUID supplied by the
            // inserting statement is kept. This UPDATE sets only DatendienstGuid, so if it fires
            // trUpdStaerkeStueck, that trigger's IF UPDATE(StueckZahl) guard is false and no
            // second label recomputation runs.
            LCTD.CommandCreate += $"    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"END\r\n";
            // The drop script first looks the name up in sys.triggers, so running it when the
            // trigger does not exist does nothing instead of failing. Every block below builds
            // CommandDrop the same way.
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            // The definition is appended in the order the blocks appear in this method.
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trUpdStaerkeStueck";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON StaerkeStueck\r\n";
            LCTD.CommandCreate += $"AFTER UPDATE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true when StueckZahl appears in the statement's SET list, even
            // if the value stays the same. Updates that set only other columns skip the
            // recomputation entirely.
            LCTD.CommandCreate += $"    IF UPDATE(StueckZahl)\r\n";
            LCTD.CommandCreate += $"    BEGIN\r\n";
            // This is the same LOCAL cursor loop as in trInsStaerkeStueck, run only inside the
            // guard. It reads from inserted, so UpdateGesamtBezeichnung receives the values after
            // the update.
            LCTD.CommandCreate += $"        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            LCTD.CommandCreate += $"                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            LCTD.CommandCreate += $"                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            LCTD.CommandCreate += $"        DECLARE @StaerkeStueckNr INT\r\n";
            LCTD.CommandCreate += $"        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"        DECLARE @StueckZahl INT\r\n";
            LCTD.CommandCreate += $"        DECLARE @HatStueckZahl BIT\r\n";
            LCTD.CommandCreate += $"        DECLARE @Einheit VARCHAR(50)\r\n";
            LCTD.CommandCreate += $"        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        OPEN cursUpdStaerkeStueck\r\n";
            LCTD.CommandCreate += $"        \r\n";
            // This uses the same priming FETCH, loop and column-to-variable mapping as the insert
            // trigger above, so changes to the variable list have to be made in all three cursor
            // triggers.
            LCTD.CommandCreate += $"        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        WHILE @@FETCH_STATUS = 0\r\n";
            LCTD.CommandCreate += $"        BEGIN\r\n";
            LCTD.CommandCreate += $"            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"        END\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        CLOSE cursUpdStaerkeStueck\r\n";
            LCTD.CommandCreate += $"        DEALLOCATE cursUpdStaerkeStueck\r\n";
            LCTD.CommandCreate += $"    END\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trUpdSuchtmittel";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Suchtmittel\r\n";
            LCTD.CommandCreate += $"AFTER UPDATE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The block runs when either Bezeichnung or Einheit is in the SET list of the
            // Suchtmittel update. Statements touching neither, such as the DatendienstGuid fill in
            // trInsSuchtmittel, skip it.
            LCTD.CommandCreate += $"    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            LCTD.CommandCreate += $"    BEGIN\r\n";
            LCTD.CommandCreate += $"        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            LCTD.CommandCreate += $"                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Here the join fans out: each updated Suchtmittel row in inserted pairs with every
            // StaerkeStueck row of the same SuchtmittelNr. Example: renaming one Suchtmittel that
            // has 4 StaerkeStueck rows gives 4 EXEC calls, each with the values after the update.
            // A Suchtmittel without StaerkeStueck rows gives none.
            LCTD.CommandCreate += $"                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            LCTD.CommandCreate += $"        DECLARE @StaerkeStueckNr INT\r\n";
            LCTD.CommandCreate += $"        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            LCTD.CommandCreate += $"        DECLARE @StueckZahl INT\r\n";
            LCTD.CommandCreate += $"        DECLARE @HatStueckZahl BIT\r\n";
            LCTD.CommandCreate += $"        DECLARE @Einheit VARCHAR(50)\r\n";
            LCTD.CommandCreate += $"        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        OPEN cursUpdSuchtmittel\r\n";
            LCTD.CommandCreate += $"        \r\n";
            // This repeats the fetch loop of the two StaerkeStueck triggers, with its own cursor
            // name so the three definitions stay independent.
            LCTD.CommandCreate += $"        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        WHILE @@FETCH_STATUS = 0\r\n";
            LCTD.CommandCreate += $"        BEGIN\r\n";
            LCTD.CommandCreate += $"            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            LCTD.CommandCreate += $"        END\r\n";
            LCTD.CommandCreate += $"        \r\n";
            LCTD.CommandCreate += $"        CLOSE cursUpdSuchtmittel\r\n";
            LCTD.CommandCreate += $"        DEALLOCATE cursUpdSuchtmittel\r\n";
            LCTD.CommandCreate += $"    END\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsSuchtmittel";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Suchtmittel\r\n";
            LCTD.CommandCreate += $"AFTER INSERT AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // One set-based UPDATE covers multi-row inserts, limited to the new rows that have no
            // GUID yet. It sets only DatendienstGuid, so trUpdSuchtmittel's guard stays false for
            // it.
            LCTD.CommandCreate += $"    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsLieferant";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Lieferant\r\n";
            LCTD.CommandCreate += $"AFTER INSERT AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // Lieferant gets the same GUID fill, matched on LieferantNr from inserted.
            LCTD.CommandCreate += $"    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsSubstanzUmrechnung";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON SubstanzUmrechnung\r\n";
            LCTD.CommandCreate += $"AFTER INSERT AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // SubstanzUmrechnung gets the same GUID fill, keyed on SubstanzUmrechnungNr.
            LCTD.CommandCreate += $"    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsUpdPosition";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Position\r\n";
            // One trigger covers all three events. On INSERT only inserted has rows, on DELETE
            // only deleted, and on UPDATE both. The checks below pick the case they apply to by
            // which of these tables they read or join.
            LCTD.CommandCreate += $"AFTER INSERT, UPDATE, DELETE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // The table variable catches the single-column result of spCheckConsistencyPosition
            // through INSERT ... EXEC, since a procedure's result set cannot be read directly in
            // an IF.
            LCTD.CommandCreate += $"\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            // When TemporaryCheckDisable holds any row, the procedure is skipped and the table
            // variable stays empty. The scalar subquery in the next IF then yields NULL, NULL = 0
            // is not true, and control goes to the ELSE branch, so the row checks below still run.
            LCTD.CommandCreate += $"\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            LCTD.CommandCreate += $"\t\texec spCheckConsistencyPosition\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            // A result of 0 rolls the transaction back. This branch itself raises no message, and
            // the row checks in the ELSE branch are not run.
            LCTD.CommandCreate += $"\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tROLLBACK\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"\tELSE\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            // @bAllOk gathers the outcome of all checks. Each failing check raises its own
            // severity-16 error and clears the flag, but RAISERROR does not stop the trigger, so
            // one statement can report several errors before the single ROLLBACK near the end.
            LCTD.CommandCreate += $"\t\tDECLARE @bAllOk bit\r\n";
            LCTD.CommandCreate += $"\t\tSET @bAllOk = 1\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // The inner join on PositionNr pairs only rows present in both inserted and deleted,
            // that is, rows of an UPDATE. Plain inserts and deletes cannot trip these pair checks.
            // MERGE is a join hint that forces the physical join method; it does not change which
            // rows match.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            // Severity 16 reports a user-correctable error to the client. State 2 is used for
            // every raiserror in this method.
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // This is the mirror of the check above. A value before and NULL after is flagged, so
            // once a Position carries Sig_Erfasser it keeps one.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // A plain <> flags a change from 0 to 1 and from 1 to 0 alike, so IstDokuZeile is
            // fixed in both directions after the first insert.
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            LCTD.CommandCreate += $"\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            LCTD.CommandCreate += $"\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            LCTD.CommandCreate += $"\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // Rows in deleted with ReorgFlag 0 whose PositionNr is missing from inserted are real
            // deletions. Example: deleting position 5 gives deleted {5} and inserted {}, so it is
            // flagged. Updating position 5 puts 5 in both tables and EXCEPT removes it. A row with
            // ReorgFlag 1 may be deleted.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // This check and the next split one mismatch, IstDokuZeile <> IstDokuBeleg, by the
            // parent's flag. A Doku Beleg with a normal line hits this one, and a normal Beleg
            // with a Doku line hits the next. Both run on inserts and updates and read Beleg as it
            // stands inside the same transaction.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // Menge <> 0 is unknown for NULL, so a Doku line with a NULL Menge passes and only a
            // nonzero value is rejected. The AbgabeStueck check below behaves the same way.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            // Any non-null StaerkeStueckNr on a Doku line is rejected, so Doku lines carry no
            // Suchtmittel reference at all.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The UPDATE() test lets the costlier join run only when one of the four columns is in
            // the SET list. On INSERT it is true for every column, but the inserted-deleted join
            // below then finds no pairs.
            LCTD.CommandCreate += $"\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\tAND\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t(\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t(\r\n";
            // -9999999 replaces NULL on both sides, so NULL to NULL counts as unchanged and NULL
            // to a value counts as changed. A plain <> would be unknown whenever either side is
            // NULL and would let the change pass.
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\tAND NOT\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t(\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // The exemption compares magnitudes against the old row's StueckVoll. Example: with
            // StueckVoll 20, AbgabeStueck may go from NULL to 20 or to -20, or from 20 back to
            // NULL. Going from NULL to 15, or from 15 to 20, is still flagged.
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t\t--DECLARE @numRows int\r\n";
            LCTD.CommandCreate += $"\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            // A single ROLLBACK covers every failed check. It undoes the triggering statement and
            // the whole enclosing transaction, not just this statement.
            LCTD.CommandCreate += $"\t\tIF @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\tROLLBACK\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tELSE\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only after all checks pass, and only while
            // TemporaryCheckDisable is empty, the same switch that skips the consistency
            // procedure.
            LCTD.CommandCreate += $"\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            LCTD.CommandCreate += $"\t\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t\texec spUpdateChangesetInformation\r\n";
            LCTD.CommandCreate += $"\t\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trDelDokument";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Dokument\r\n";
            // Only deletes are checked on Dokument; inserts and updates pass through this trigger
            // untouched.
            LCTD.CommandCreate += $"AFTER DELETE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // One row with ReorgFlag 0 in the statement rolls back the whole DELETE, including
            // rows with ReorgFlag 1. Example: a DELETE removing 3 Dokumente, one of them with
            // ReorgFlag 0, leaves all 3 in place.
            LCTD.CommandCreate += $"\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\tROLLBACK\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsUpdBeleg";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Beleg\r\n";
            // This trigger has the same frame as trInsUpdPosition: consistency procedure first,
            // then row checks gathered in @bAllOk, one ROLLBACK, and the changeset update on
            // success. It also calls spCheckConsistencyPosition.
            LCTD.CommandCreate += $"AFTER INSERT, UPDATE, DELETE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            LCTD.CommandCreate += $"\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            LCTD.CommandCreate += $"\t\texec spCheckConsistencyPosition\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            // An empty table variable, when TemporaryCheckDisable has rows, yields NULL here and
            // falls through to the row checks, as in the Position trigger.
            LCTD.CommandCreate += $"\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tROLLBACK\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"\tELSE\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tDECLARE @bAllOk bit\r\n";
            LCTD.CommandCreate += $"\t\tSET @bAllOk = 1\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t--DECLARE @Cnt INT  \r\n";
            LCTD.CommandCreate += $"\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            LCTD.CommandCreate += $"\t\t--DECLARE @Cnt2 INT\r\n";
            LCTD.CommandCreate += $"\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            // @OUT carries the message for the three date checks that follow.
            LCTD.CommandCreate += $"\t\tDECLARE @OUT nvarchar(100)\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // Any inserted or updated row with ReorgFlag 0 whose Jahr differs from the year of its
            // Datum is rejected. Example: a Datum in year N with Jahr N+1 fails, whether the row
            // is new or updated.
            LCTD.CommandCreate += $"\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            LCTD.CommandCreate += $"\t\t  \r\n";
            LCTD.CommandCreate += $"\t\t  raiserror(@OUT, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            LCTD.CommandCreate += $"\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // The NOT EXISTS on deleted limits this to inserts. An Abschluss row with Typ 2 and
            // Status 1 for Jahr J blocks new Belege for J and for every earlier year, because the
            // test is Abschluss.Jahr >= inserted.Jahr.
            LCTD.CommandCreate += $"\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            LCTD.CommandCreate += $"\t\t  \r\n";
            LCTD.CommandCreate += $"\t\t  raiserror(@OUT, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            LCTD.CommandCreate += $"\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // This applies to inserts only, and rows with BelegArt 102 are exempt. It rejects a
            // new Beleg dated before the DatumStichtag of any Abschluss row with Typ 1 and Status
            // 1.
            LCTD.CommandCreate += $"\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            LCTD.CommandCreate += $"\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            LCTD.CommandCreate += $"\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            // Comparing year, month and day separately excludes the Stichtag's own calendar day.
            // If the columns carry a time of day, a booking earlier on that day than the Stichtag
            // time is still allowed, where DatumStichtag > Datum alone would reject it.
            LCTD.CommandCreate += $"\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            LCTD.CommandCreate += $"\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            LCTD.CommandCreate += $"\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            LCTD.CommandCreate += $"\t\t                                                        )\r\n";
            LCTD.CommandCreate += $"\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            LCTD.CommandCreate += $"\t\t  \r\n";
            LCTD.CommandCreate += $"\t\t  raiserror(@OUT, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // These are the same pair checks as on Position, joined on BelegNr, so they apply only
            // to updated Belege.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            // IstDokuBeleg is fixed in both directions once inserted. Together with the Position
            // checks, this keeps a Beleg and its lines on the same side.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            LCTD.CommandCreate += $"\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            LCTD.CommandCreate += $"\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Deletion is detected as on Position: a deleted row with ReorgFlag 0 whose BelegNr is
            // absent from inserted.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This scans the whole Beleg table after the change, not just inserted. Rows are
            // grouped by Korrigiert and by a 0/1 bucket, 1 for BelegArt 2 or 5. Example: a
            // BelegArt 2 row and a row of any other BelegArt may both carry Korrigiert 7, but a
            // BelegArt 2 and a BelegArt 5 row may not. The next line applies the same rule to
            // KorrigiertVon.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            LCTD.CommandCreate += $"\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // The join follows AnbruchZu to the referenced Beleg, and a differing Jahr is
            // rejected. Rows with a NULL AnbruchZu find no partner and pass.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // This applies on insert and on update. A Korrigiert value pointing at a Beleg with
            // IstDokuBeleg 1 is rejected.
            LCTD.CommandCreate += $"\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t--SELECT * FROM Beleg\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            LCTD.CommandCreate += $"\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\tIF EXISTS(\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t  AND (\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t  )\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t  )\r\n";
            LCTD.CommandCreate += $"\t\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            // Entry into this block depends on the listed columns being in the SET list. Inside,
            // only Korrigiert and AnbruchZu are actually compared, so changing just RezeptNummer,
            // SGVignetteNummer, KundeNr or LieferantNr enters the block without being flagged.
            // LieferantNr enters only while TemporaryCheckDisable is empty.
            LCTD.CommandCreate += $"\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            LCTD.CommandCreate += $"\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            LCTD.CommandCreate += $"\t\t\tIF EXISTS(\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // -1 stands in for NULL, so setting, clearing or changing Korrigiert or AnbruchZu on a
            // signed Beleg is flagged.
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSET @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            // This ends the same way as trInsUpdPosition: one ROLLBACK for any failure, and
            // otherwise the changeset update unless TemporaryCheckDisable has rows.
            LCTD.CommandCreate += $"\t\tIF @bAllOk = 0\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\tROLLBACK\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tELSE\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            LCTD.CommandCreate += $"\t\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t\texec spUpdateChangesetInformation\r\n";
            LCTD.CommandCreate += $"\t\t\tEND\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trgInsTemporaryScan";
            LCTD.CommandCreate = "";
            // The trigger fires for inserts, updates and deletes on TemporaryScan and renumbers
            // SortOrderId per queue after each statement.
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            LCTD.CommandCreate += $"AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            LCTD.CommandCreate += $"\t--DECLARE @CallId INT\r\n";
            LCTD.CommandCreate += $"\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole renumbering is skipped when any inserted row has SortOrderId 300000 or
            // more. On DELETE inserted is empty, so NOT EXISTS is true and the renumbering runs.
            LCTD.CommandCreate += $"\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\tDECLARE @iQueue INT\r\n";
            // @iQueue counts through queue ids 0 to 7. Each pass first handles one pending move in
            // that queue, then renumbers the queue.
            LCTD.CommandCreate += $"\t\tSET @iQueue = 0\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            LCTD.CommandCreate += $"\t\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            LCTD.CommandCreate += $"\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            LCTD.CommandCreate += $"\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\tDECLARE @SortOrderId int\r\n";
            // TOP 1 without ORDER BY takes any one qualifying row, so one statement moves at most
            // one row per queue. If no row qualifies, SELECT leaves @SortOrderId unchanged. While
            // it is still NULL, the move UPDATE below matches nothing, because = NULL is never
            // true.
            LCTD.CommandCreate += $"\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            LCTD.CommandCreate += $"\t\t\t       FROM inserted \r\n";
            LCTD.CommandCreate += $"\t\t\t       WHERE QueueId = @iQueue \r\n";
            // BETWEEN -49999 AND -1 picks a row with a negative sort index that asks to be moved
            // to a given position in its queue.
            LCTD.CommandCreate += $"\t\t\t         AND SortOrderId BETWEEN -49999 AND -1\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            LCTD.CommandCreate += $"\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            LCTD.CommandCreate += $"\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The marked row takes the SortOrderId of the row at the target rank, minus 1. Ranks
            // count the queue's rows with SortOrderId of 0 or more, ordered by SortOrderId and
            // then TemporaryScanId. Example: for -3, if rank 3 holds 30, the row gets 29. The
            // renumbering then places it at 30 and pushes the former holder to 40.
            LCTD.CommandCreate += $"\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            LCTD.CommandCreate += $"\t\t\t(\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            LCTD.CommandCreate += $"\t\t\t\t(\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\tSELECT SortOrderID, \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\tFROM TemporaryScan\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            LCTD.CommandCreate += $"\t\t\t)\r\n";
            LCTD.CommandCreate += $"\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            LCTD.CommandCreate += $"\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            LCTD.CommandCreate += $"\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            LCTD.CommandCreate += $"\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            LCTD.CommandCreate += $"\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            LCTD.CommandCreate += $"\t\t\t-- Dann andere Elemente\r\n";
            LCTD.CommandCreate += $"\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Rows of the current queue with no ClientAliveSystemId get SortOrderId = 10 * rank.
            // Example: values 20, 30, 0 and -50001 become 10, 20, 30 and 40. Rows that have a
            // ClientAliveSystemId are left out of the ranking and keep their values.
            LCTD.CommandCreate += $"\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            LCTD.CommandCreate += $"\t\t\tFROM\r\n";
            LCTD.CommandCreate += $"\t\t\t(\r\n";
            LCTD.CommandCreate += $"\t\t\t\tSELECT TemporaryScanId, \r\n";
            LCTD.CommandCreate += $"\t\t\t\t\t   SortOrderID, \r\n";
            // The CASE sorts values of -50000 or less into bucket 2, exactly 0 into bucket 1, and
            // everything else, positives and any negative above -50000, into bucket 0. Inside a
            // bucket, SortOrderId then TemporaryScanId settle ties.
            LCTD.CommandCreate += $"\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            LCTD.CommandCreate += $"\t\t\t\tFROM TemporaryScan \r\n";
            LCTD.CommandCreate += $"\t\t\t\tWHERE QueueId = @iQueue\r\n";
            LCTD.CommandCreate += $"\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            LCTD.CommandCreate += $"\t\t\t)x\r\n";
            LCTD.CommandCreate += $"\t\t\tWHERE\r\n";
            LCTD.CommandCreate += $"\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            LCTD.CommandCreate += $"\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            LCTD.CommandCreate += $"\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            LCTD.CommandCreate += $"\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            LCTD.CommandCreate += $"\t\t\t\r\n";
            // The loop ends after queue 7.
            LCTD.CommandCreate += $"\t\t\tSET @iQueue = @iQueue + 1\r\n";
            LCTD.CommandCreate += $"\t\tEND\r\n";
            // TemporaryScanChangeset is emptied and refilled with one row holding the highest
            // LastChanged cast to bigint, or 0 when TemporaryScan is empty, and the row count over
            // all queues. This happens only when the 300000 guard let the renumbering run.
            LCTD.CommandCreate += $"\t\tDELETE FROM TemporaryScanChangeset\r\n";
            LCTD.CommandCreate += $"\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            LCTD.CommandCreate += $"\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsProtokoll";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Protokoll\r\n";
            // An AFTER INSERT trigger on Protokoll stores four maxima on each new row.
            LCTD.CommandCreate += $"AFTER INSERT AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            LCTD.CommandCreate += $"  UPDATE Protokoll \r\n";
            // The correlated subqueries read the year columns of the Protokoll row being updated.
            // MaxPositionNr and MaxJournalNummer are taken over Positions of Belege in
            // ErstesOffenesJahr and in BuchungsJahr. A year with no Positions leaves the value
            // NULL.
            LCTD.CommandCreate += $"      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            LCTD.CommandCreate += $"\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            LCTD.CommandCreate += $"\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            LCTD.CommandCreate += $"\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            // Only the newly inserted Protokoll rows that have both years set are updated. Rows
            // with either year NULL are stored without these maxima.
            LCTD.CommandCreate += $"\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            LCTD.CommandCreate += $"\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
            LCTD = new DBDefinition();
            LCTD.Name = "trInsUpdBenutzer";
            LCTD.CommandCreate = "";
            LCTD.CommandCreate += $"CREATE TRIGGER {LCTD.Name} ON Benutzer\r\n";
            // Only INSERT and UPDATE are checked, since a delete cannot create a duplicate name.
            LCTD.CommandCreate += $"AFTER INSERT, UPDATE AS\r\n";
            LCTD.CommandCreate += $"BEGIN\r\n";
            // The check runs over the whole Benutzer table and compares names through LOWER, so it
            // is case-insensitive whatever the column collation. Example: adding 'admin' next to
            // an existing 'Admin' raises the error and rolls the statement back.
            LCTD.CommandCreate += $"\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            LCTD.CommandCreate += $"\tBEGIN\r\n";
            LCTD.CommandCreate += $"\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            LCTD.CommandCreate += $"\t  ROLLBACK\r\n";
            LCTD.CommandCreate += $"\tEND\r\n";
            LCTD.CommandCreate += $"END\r\n";
            LCTD.CommandDrop = "";
            LCTD.CommandDrop += $"IF EXISTS(SELECT * FROM sys.triggers where name = '{LCTD.Name}')\r\n";
            LCTD.CommandDrop += $"\tDROP TRIGGER {LCTD.Name}\r\n";
            lstTriggers.Add(LCTD);
        }
    }
}
