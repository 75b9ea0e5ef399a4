/*
 * Registers the SQL Server trigger scripts for this schema version: one method builds twelve
 * definitions, each holding a trigger name, a CREATE TRIGGER script and a guarded DROP script, and
 * appends them to the shared lstTriggers list in a fixed order. The triggers do four kinds of
 * work. They fill DatendienstGuid on new master-data rows. They rebuild derived names on
 * StaerkeStueck through the UpdateGesamtBezeichnung procedure. They block edits to booked
 * Position, Beleg, Dokument and Benutzer rows and roll those edits back. They re-sort the
 * TemporaryScan queues and refresh summary values in TemporaryScanChangeset and Protokoll.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion023 : DBVersionBase, IDBVersionInit
    {

        /// <summary>
        /// Only builds strings and adds them to lstTriggers; nothing here runs SQL or clears the
        /// list, so every call appends another twelve definitions after whatever the list already
        /// holds.
        /// </summary>
        public void InitTriggers()
        {
            // One local variable is reused for every definition, but each block assigns it a fresh
            // DBDefinition first, so every list entry is a separate object.
            DBDefinition Def = null;

            // A new instance is required before filling each trigger; reusing the previous object
            // would overwrite the definition already added to the list.
            Def = new DBDefinition();
            // The Name value, the name after CREATE TRIGGER and the name checked and dropped in
            // CommandDrop are the same string in every block, so a rename must change all three
            // together.
            Def.Name = "trInsStaerkeStueck";
            // The script starts with CREATE TRIGGER and nothing before it, because SQL Server
            // requires CREATE TRIGGER to be the first statement in its batch; lines end in CR LF,
            // so the stored text keeps its line layout.
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            Def.CommandCreate += "AFTER INSERT AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A LOCAL cursor belongs to this trigger run only. The select list order must match
            // the INTO list of both FETCH statements: StaerkeStueckNr, Bezeichnung, StaerkeDisplay
            // (read into @StaerkeAngabe), HatStueckzahl, Stueckzahl, Einheit.
            Def.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            Def.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Inner join: an inserted StaerkeStueck row whose SuchtmittelNr matches no Suchtmittel
            // row is left out and gets no UpdateGesamtBezeichnung call, though it still receives a
            // GUID below.
            Def.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            Def.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            Def.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            Def.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            Def.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            Def.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            Def.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            Def.CommandCreate += "    \r\n";
            Def.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            Def.CommandCreate += "    \r\n";
            // Standard cursor loop: one FETCH before the loop and one as the loop's last
            // statement; @@FETCH_STATUS stays 0 while a row was read, so an empty inserted set
            // skips the loop at once.
            Def.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "    \r\n";
            Def.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            Def.CommandCreate += "    BEGIN\r\n";
            // Called once per inserted row with positional arguments, so the order here must match
            // the procedure's parameter order; a multi-row INSERT makes one call per row.
            Def.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "    END\r\n";
            Def.CommandCreate += "    \r\n";
            Def.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            Def.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            Def.CommandCreate += "    \r\n";
            // Runs after the loop. Only rows of this statement whose DatendienstGuid is still NULL
            // get a new GUID, so a value supplied in the INSERT is kept.
            Def.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            Def.CommandCreate += "END\r\n";
            // The existence check against sys.triggers keeps the drop script from failing when the
            // trigger is not present.
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trUpdStaerkeStueck";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            Def.CommandCreate += "AFTER UPDATE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the UPDATE's SET list,
            // even when the value is unchanged; updates that do not touch that column skip the
            // whole block.
            Def.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            Def.CommandCreate += "    BEGIN\r\n";
            Def.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            Def.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Reads the new values from inserted, so UpdateGesamtBezeichnung receives the
            // StueckZahl after the update together with the joined Suchtmittel's Bezeichnung and
            // Einheit.
            Def.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            Def.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            Def.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            Def.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            Def.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            Def.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            Def.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            Def.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            Def.CommandCreate += "        BEGIN\r\n";
            Def.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "        END\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            Def.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            Def.CommandCreate += "    END\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trUpdSuchtmittel";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            Def.CommandCreate += "AFTER UPDATE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A change to Bezeichnung or Einheit of one Suchtmittel affects every StaerkeStueck
            // row that references it, so the cursor below fans out from the changed Suchtmittel
            // rows to all their StaerkeStueck rows.
            Def.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            Def.CommandCreate += "    BEGIN\r\n";
            Def.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            Def.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Joined from inserted Suchtmittel to StaerkeStueck; a Suchtmittel with no
            // StaerkeStueck rows yields no cursor rows and no procedure calls.
            Def.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            Def.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            Def.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            Def.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            Def.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            Def.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            Def.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            Def.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            Def.CommandCreate += "        BEGIN\r\n";
            Def.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            Def.CommandCreate += "        END\r\n";
            Def.CommandCreate += "        \r\n";
            Def.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            Def.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            Def.CommandCreate += "    END\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";
            lstTriggers.Add(Def);

            // This trigger and the two that follow share one pattern: after INSERT, only rows of
            // that statement whose DatendienstGuid is still NULL get newid(), matched through the
            // table's own key column.
            Def = new DBDefinition();
            Def.Name = "trInsSuchtmittel";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            Def.CommandCreate += "AFTER INSERT AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsLieferant";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            Def.CommandCreate += "AFTER INSERT AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsSubstanzUmrechnung";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            Def.CommandCreate += "AFTER INSERT AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsUpdPosition";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // Fires on INSERT, UPDATE and DELETE; inserted and deleted together show the statement
            // type: only inserted for an insert, both for an update, only deleted for a delete.
            Def.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            // The table variable captures the single-column result set of
            // spCheckConsistencyPosition through INSERT ... EXEC, since a procedure's result set
            // cannot be read directly in an IF.
            Def.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            Def.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable switches off this consistency call and, further
            // down, the spUpdateChangesetInformation call; the per-row checks in between still
            // run.
            Def.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            Def.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "\t\r\n";
            // When the check was skipped the table variable is empty, the scalar subquery yields
            // NULL, NULL = 0 is not true, and control falls to the ELSE branch; only an explicit 0
            // from the procedure rolls back here.
            Def.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tROLLBACK\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "\tELSE\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            // Each check below raises its own error and clears @bAllOk instead of rolling back at
            // once, so one statement can report several violations before the single ROLLBACK at
            // the end.
            Def.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            Def.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            Def.CommandCreate += "\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // The join on PositionNr matches only rows present both before and after, so the two
            // signer checks apply to updates only; inserts and deletes never match.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            Def.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\t\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            Def.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            Def.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            Def.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            Def.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps deleted keys that do not reappear in inserted, which happens only for
            // real deletions; an update keeps the key on both sides. Rows with ReorgFlag other
            // than 0 may be deleted.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The UPDATE() gate skips the row-by-row comparison when none of the four protected
            // columns is in the statement's column list; inside, deleted.ReorgFlag = 0 limits the
            // rule to rows not flagged before the change.
            Def.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            Def.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            Def.CommandCreate += "\t\t\t\t\tAND\r\n";
            Def.CommandCreate += "\t\t\t\t\t(\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // -9999999 stands in for NULL on both sides, so a change from NULL to a value, or
            // back, counts as a difference rather than being lost to NULL comparison.
            Def.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // Example: old AbgabeStueck NULL and old StueckVoll 20; setting AbgabeStueck to -20
            // passes because Abs(-20) = Abs(20), while setting it to 15 is reported as a change.
            // Clearing works the same way: old AbgabeStueck 20 with StueckVoll 20 may become NULL.
            Def.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            Def.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            Def.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            Def.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\t\tEND\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            // Any failed check rolls back the whole transaction, including the caller's outer
            // transaction, after all errors have been raised.
            Def.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\tROLLBACK\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\tELSE\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            // Runs only after every check passed, so spUpdateChangesetInformation is never called
            // for a rolled-back change, and never while TemporaryCheckDisable holds a row.
            Def.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            Def.CommandCreate += "\t\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            Def.CommandCreate += "\t\t\tEND\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trDelDokument";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            Def.CommandCreate += "AFTER DELETE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            // If any deleted row has ReorgFlag = 0 the whole DELETE is undone, including rows with
            // another flag in the same statement; a delete succeeds only when every affected row
            // has a non-zero ReorgFlag.
            Def.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            Def.CommandCreate += "\t\tROLLBACK\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsUpdBeleg";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            Def.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            // Same opening as the Position trigger: the consistency result comes from
            // spCheckConsistencyPosition, an empty result while TemporaryCheckDisable has rows
            // falls through to the checks, and only an explicit 0 rolls back.
            Def.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            Def.CommandCreate += "\t\r\n";
            Def.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            Def.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "\t\r\n";
            Def.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tROLLBACK\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "\tELSE\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            Def.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            Def.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            Def.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            Def.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            Def.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            Def.CommandCreate += "\t\t\r\n";
            // Applies to inserts and updates alike: any row of the statement with ReorgFlag = 0
            // whose Jahr differs from YEAR(Datum) fails the check; flagged rows are exempt.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            Def.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            Def.CommandCreate += "\t\t  \r\n";
            Def.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            Def.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Inserts only, because deleted is empty only for an insert. A new row fails when a
            // closing record with Typ 2 and Status 1 exists whose Jahr equals or exceeds the row's
            // Jahr.
            Def.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            Def.CommandCreate += "\t\t  \r\n";
            Def.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            Def.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also inserts only. BelegArt 102 is exempt. A row fails when a Typ 1, Status 1
            // Abschluss has DatumStichtag later than the row's Datum on a different calendar day;
            // the year, month and day comparison lets bookings dated on the stocktake day itself
            // through, even when the time part is earlier.
            Def.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            Def.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            Def.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            Def.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            Def.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            Def.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            Def.CommandCreate += "\t\t                                                        )\r\n";
            Def.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            Def.CommandCreate += "\t\t  \r\n";
            Def.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joined on BelegNr, so these two signer checks, like the Position versions, only see
            // updated rows.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            Def.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\t\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            Def.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            Def.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            Def.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            Def.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps deleted BelegNr values missing from inserted, which happens only for
            // actual deletions of rows with ReorgFlag = 0.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Checks the whole Beleg table, not just this statement's rows. Rows are grouped by
            // the referenced BelegNr and a flag that is 1 for BelegArt 2 or 5 and 0 otherwise;
            // more than one row in a group fails. A BelegNr may thus appear in Korrigiert once
            // from a BelegArt 2 or 5 row and once from any other row, and KorrigiertVon follows
            // the same rule.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            Def.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // The referenced original is looked up through AnbruchZu; a different Jahr fails,
            // while an original with NULL Jahr, or no matching original at all, passes.
            Def.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            Def.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\t\t\r\n";
            Def.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns are compared for every updated row regardless of ReorgFlag or
            // signature; BelegNummer treats NULL as -1, so setting it from or to NULL also counts
            // as a change.
            Def.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            Def.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            Def.CommandCreate += "\t\t\t\t\t  )\r\n";
            Def.CommandCreate += "\t\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            Def.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\t\tEND\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            // The UPDATE() list decides whether the comparison runs at all; an update of
            // LieferantNr opens the block only while TemporaryCheckDisable is empty. Inside, only
            // Korrigiert and AnbruchZu are actually compared, so changing the other listed columns
            // alone raises no error here.
            Def.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            Def.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            Def.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            Def.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Both the old and the new Sig_Signator must be set, so the row that first receives a
            // signature may still change these fields in the same statement; a row that was signed
            // before may not.
            Def.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            Def.CommandCreate += "\t\t\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            Def.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            Def.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\t\tEND\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\t\r\n";
            // Same closing as the Position trigger: roll back on any failed check, otherwise
            // update changeset information unless checks are disabled.
            Def.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\tROLLBACK\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\t\tELSE\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            Def.CommandCreate += "\t\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            Def.CommandCreate += "\t\t\tEND\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trgInsTemporaryScan";
            Def.CommandCreate = "";
            // Fires for INSERT, UPDATE and DELETE on TemporaryScan. For a DELETE, inserted is
            // empty, so the guard below passes and the queues are re-sorted as well.
            Def.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            Def.CommandCreate += "AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            Def.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            Def.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // Any inserted row with SortOrderId of 300000 or more skips the whole block, including
            // the TemporaryScanChangeset refresh, for that statement.
            Def.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            Def.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            Def.CommandCreate += "\t\t\r\n";
            // Eight passes, queue 0 to 7; each pass first moves at most one requested row, then
            // renumbers the whole queue.
            Def.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            Def.CommandCreate += "\t\tBEGIN\r\n";
            Def.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            Def.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            Def.CommandCreate += "\t\t\r\n";
            Def.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // TOP 1 without ORDER BY: when several inserted rows in one queue carry a requested
            // position, one of them is taken and the others are only renumbered.
            Def.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            Def.CommandCreate += "\t\t\t       FROM inserted \r\n";
            Def.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            // Only negative values above -50000 are picked up here. When no row matches,
            // @SortOrderId keeps its value from the previous queue's pass (the DECLARE is not
            // re-executed per loop), or stays NULL on the first pass.
            Def.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            Def.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            Def.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Moves the requested row next to its target. Example: SortOrderId -10 asks for
            // position 10; the tenth non-negative row in the queue, ordered by SortOrderId then
            // TemporaryScanId, has SortOrderId 100, so the moved row gets 99 and lands just before
            // it when the queue is renumbered below.
            Def.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            Def.CommandCreate += "\t\t\t(\r\n";
            Def.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            Def.CommandCreate += "\t\t\t\t(\r\n";
            Def.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            Def.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            Def.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            Def.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            Def.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            Def.CommandCreate += "\t\t\t\t\t\r\n";
            // When the queue has fewer non-negative rows than the requested position, no row has
            // that Num, and the scalar subquery yields NULL instead of a position.
            Def.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            Def.CommandCreate += "\t\t\t)\r\n";
            Def.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            Def.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            Def.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            Def.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            Def.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            Def.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            Def.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Rows sort into three groups: group 0 holds every non-zero value above -50000, group
            // 1 holds 0 and group 2 holds -50000 or lower; within a group they sort by
            // SortOrderId, then TemporaryScanId. Example: 99, 100, 0 and -60000 become 10, 20, 30
            // and 40.
            Def.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            Def.CommandCreate += "\t\t\tFROM\r\n";
            Def.CommandCreate += "\t\t\t(\r\n";
            Def.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            Def.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            Def.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            Def.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            Def.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Rows with a ClientAliveSystemId keep their SortOrderId and are left out of the
            // numbering, so renumbered rows can take values that such rows already hold.
            Def.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            Def.CommandCreate += "\t\t\t)x\r\n";
            Def.CommandCreate += "\t\t\tWHERE\r\n";
            Def.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            Def.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            Def.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            Def.CommandCreate += "\t\t\t\r\n";
            Def.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            Def.CommandCreate += "\t\tEND\r\n";
            // TemporaryScanChangeset is cleared and refilled with exactly one row: the largest
            // LastChanged cast to bigint, or 0 when TemporaryScan is empty, and the current row
            // count.
            Def.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            Def.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            Def.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsProtokoll";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            Def.CommandCreate += "AFTER INSERT AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            Def.CommandCreate += "\tUPDATE Protokoll \r\n";
            // Each Max reads across the whole table for the row's year, not only this statement's
            // data; when no Position or journal entry exists for that year, the stored value is
            // NULL.
            Def.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            Def.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            Def.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            Def.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            Def.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows missing either year are left untouched, so their four maximum columns keep
            // whatever the INSERT supplied.
            Def.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";
            lstTriggers.Add(Def);

            Def = new DBDefinition();
            Def.Name = "trInsUpdBenutzer";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            Def.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            Def.CommandCreate += "BEGIN\r\n";
            // Checks the entire Benutzer table, case-insensitively through LOWER: names that
            // differ only in letter case count as duplicates. Any duplicate, even one that existed
            // before this statement, makes every later insert or update on Benutzer roll back.
            Def.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            Def.CommandCreate += "\tBEGIN\r\n";
            Def.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            Def.CommandCreate += "\t  ROLLBACK\r\n";
            Def.CommandCreate += "\tEND\r\n";
            Def.CommandCreate += "END\r\n";
            Def.CommandDrop = "";
            Def.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            Def.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";
            lstTriggers.Add(Def);

        }
   }
}
