/*
 * Builds the SQL Server trigger definitions for this schema version and adds them, one per
 * trigger, to lstTriggers as DBDefinition objects holding a name, a CREATE TRIGGER script and a
 * guarded DROP script. InitTriggers only assembles strings; nothing here runs SQL, so whatever
 * consumes lstTriggers decides when each create or drop script is executed. The StaerkeStueck and
 * Suchtmittel triggers pass row values to the stored procedure UpdateGesamtBezeichnung. Several
 * insert triggers fill DatendienstGuid. The Position and Beleg triggers validate changes and roll
 * back on any violation. Further triggers block Dokument deletes, renumber TemporaryScan queues,
 * fill Protokoll maxima and keep Benutzer names unique.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion033 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstTriggers with one entry per trigger, in the order the blocks below appear. Each
        /// block follows the same pattern: create a fresh DBDefinition, set Name, concatenate the
        /// create script line by line with CRLF endings, concatenate the drop script, then Add.
        /// Calling this twice on the same instance would add every trigger a second time, because
        /// the list is appended to and never cleared here.
        /// </summary>
        public void InitTriggers()
        {
            // Reused for every trigger, but each block assigns a new DBDefinition before filling
            // it. Every list entry is therefore a separate object, and a later block cannot
            // overwrite an earlier one.
            DBDefinition defTemp;

            // TRIGGER trInsStaerkeStueck
            defTemp = new DBDefinition();
            // The name appears three times per block: in Name, in the CREATE TRIGGER line and in
            // the sys.triggers lookup of the drop script. Renaming a trigger means changing all
            // three, or the drop script will look for a trigger that the create script never made.
            defTemp.Name = "trInsStaerkeStueck";
            defTemp.CommandCreate = "";
            // SQL Server requires CREATE TRIGGER to be the first statement of its batch. The
            // create text therefore starts directly with it, and the IF EXISTS/DROP logic is kept
            // in a separate CommandDrop string rather than being prepended here.
            defTemp.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            defTemp.CommandCreate += "AFTER INSERT AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor walks every inserted StaerkeStueck row joined to its Suchtmittel, so a
            // multi-row insert is handled row by row instead of only the first row. LOCAL limits
            // the cursor name to this trigger execution. Because the join is inner, an inserted
            // row whose SuchtmittelNr has no Suchtmittel match produces no cursor row and gets no
            // UpdateGesamtBezeichnung call.
            defTemp.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            defTemp.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            defTemp.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            defTemp.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            defTemp.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            defTemp.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            defTemp.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            defTemp.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            defTemp.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            defTemp.CommandCreate += "    \r\n";
            defTemp.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            defTemp.CommandCreate += "    \r\n";
            // FETCH INTO assigns by position. The six selected columns map in order onto the
            // variables, so StaerkeDisplay lands in @StaerkeAngabe. Reordering the SELECT list
            // without reordering every FETCH INTO list would silently swap values passed to
            // UpdateGesamtBezeichnung.
            defTemp.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "    \r\n";
            // A priming FETCH runs before the loop and a second FETCH runs at the end of each
            // pass. @@FETCH_STATUS becomes nonzero once the cursor is exhausted. For example, an
            // insert of three rows gives three EXEC calls, then the loop ends. An insert whose
            // rows all drop out of the join never enters the loop.
            defTemp.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            defTemp.CommandCreate += "    BEGIN\r\n";
            defTemp.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "    END\r\n";
            defTemp.CommandCreate += "    \r\n";
            defTemp.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            defTemp.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            defTemp.CommandCreate += "    \r\n";
            // Runs after the cursor work. It gives a new GUID only to inserted rows that arrived
            // with DatendienstGuid NULL, so a GUID supplied by the inserting statement is kept. If
            // this UPDATE fires trUpdStaerkeStueck, UPDATE(StueckZahl) is false in that execution,
            // so the name-refresh cursor there is skipped.
            defTemp.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            // The lookup in sys.triggers makes the drop script a no-op when the trigger does not
            // exist. It can therefore be run before a create script on a database that may or may
            // not already have the trigger.
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";
            // The entry joins the list only after both scripts are complete. Its position in
            // lstTriggers follows the order of the blocks in this method.
            this.lstTriggers.Add(defTemp);

            // TRIGGER trUpdStaerkeStueck
            defTemp = new DBDefinition();
            defTemp.Name = "trUpdStaerkeStueck";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            defTemp.CommandCreate += "AFTER UPDATE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the statement's SET list,
            // even if the value written equals the old one. Updates that touch other StaerkeStueck
            // columns only, such as the DatendienstGuid update from the insert trigger, skip the
            // whole cursor block.
            defTemp.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            defTemp.CommandCreate += "    BEGIN\r\n";
            defTemp.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            defTemp.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            defTemp.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            defTemp.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            defTemp.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            defTemp.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            defTemp.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            defTemp.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            defTemp.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            defTemp.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            defTemp.CommandCreate += "        BEGIN\r\n";
            defTemp.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "        END\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            defTemp.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            defTemp.CommandCreate += "    END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trUpdSuchtmittel
            defTemp = new DBDefinition();
            defTemp.Name = "trUpdSuchtmittel";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            defTemp.CommandCreate += "AFTER UPDATE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor block runs when either column is in the SET list. An update of other
            // Suchtmittel columns alone, such as DatendienstGuid from trInsSuchtmittel, leaves the
            // StaerkeStueck rows untouched.
            defTemp.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            defTemp.CommandCreate += "    BEGIN\r\n";
            defTemp.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            defTemp.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Here inserted holds Suchtmittel rows, and the join fans out to every StaerkeStueck
            // row of each changed Suchtmittel. For example, one updated Suchtmittel with three
            // StaerkeStueck rows yields three cursor rows and three UpdateGesamtBezeichnung calls.
            // A Suchtmittel without StaerkeStueck rows yields none.
            defTemp.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            defTemp.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            defTemp.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            defTemp.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            defTemp.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            defTemp.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            defTemp.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            defTemp.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            defTemp.CommandCreate += "        BEGIN\r\n";
            defTemp.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            defTemp.CommandCreate += "        END\r\n";
            defTemp.CommandCreate += "        \r\n";
            defTemp.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            defTemp.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            defTemp.CommandCreate += "    END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trInsSuchtmittel
            defTemp = new DBDefinition();
            defTemp.Name = "trInsSuchtmittel";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            defTemp.CommandCreate += "AFTER INSERT AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            // This uses the same pattern as the StaerkeStueck insert trigger: only new rows still
            // lacking DatendienstGuid get newid(), matched through the key column in inserted, so
            // a multi-row insert is covered in one statement.
            defTemp.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            this.lstTriggers.Add(defTemp);
            
            // TRIGGER trInsLieferant
            defTemp = new DBDefinition();
            defTemp.Name = "trInsLieferant";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            defTemp.CommandCreate += "AFTER INSERT AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            // The same GUID fill is applied to new Lieferant rows, keyed by LieferantNr.
            defTemp.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";
            this.lstTriggers.Add(defTemp);
            
            // TRIGGER trInsSubstanzUmrechnung
            defTemp = new DBDefinition();
            defTemp.Name = "trInsSubstanzUmrechnung";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            defTemp.CommandCreate += "AFTER INSERT AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            // The same GUID fill is applied to new SubstanzUmrechnung rows, keyed by
            // SubstanzUmrechnungNr.
            defTemp.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";
            this.lstTriggers.Add(defTemp);
            
            // TRIGGER trInsUpdPosition
            defTemp = new DBDefinition();
            defTemp.Name = "trInsUpdPosition";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // The trigger fires for insert, update and delete alike. On insert only inserted has
            // rows, on delete only deleted has rows, and on update both hold the old and new
            // versions. Each check below relies on this: joins of inserted to deleted match only
            // updated rows, and deleted-minus-inserted matches only removed rows.
            defTemp.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "	DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            defTemp.CommandCreate += "	\r\n";
            // Any row in TemporaryCheckDisable switches off the consistency procedure here and the
            // changeset call further down. The table variable then stays empty, which the
            // following IF depends on.
            defTemp.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		INSERT INTO @ConsistencyCheckTable\r\n";
            defTemp.CommandCreate += "		exec spCheckConsistencyPosition\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "	\r\n";
            // spCheckConsistencyPosition writes its result into the table variable, and a 0 there
            // rolls back the statement without this trigger raising an error itself. When checks
            // are disabled the table is empty, the subquery gives NULL, NULL = 0 is not true, and
            // the ELSE branch with the row checks runs.
            defTemp.CommandCreate += "	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		ROLLBACK\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "	ELSE\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            // raiserror with severity 16 does not stop the trigger. Each failed check therefore
            // only records a failure in this flag and execution continues. Every violated rule
            // reports its message, and the single ROLLBACK at the end undoes the statement once.
            defTemp.CommandCreate += "		DECLARE @bAllOk bit\r\n";
            defTemp.CommandCreate += "		SET @bAllOk = 1\r\n";
            defTemp.CommandCreate += "	\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // MERGE is a join hint that selects the physical join algorithm, not the result.
            // Joining inserted to deleted on PositionNr leaves only updated rows, so this check
            // and the next compare old and new Sig_Erfasser and never apply to inserts or deletes.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "				\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            // The update join is reused here. A position whose IstDokuZeile differs between its
            // old and new version is rejected in either direction of the change.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht NULL bleiben\r\n";
            defTemp.CommandCreate += "		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            defTemp.CommandCreate += "		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            defTemp.CommandCreate += "		--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Position darf nicht nachträglich gelöscht werden\r\n";
            // The check lists old keys of rows with ReorgFlag 0 that are absent from the new keys.
            // For a delete of positions 5 and 6, both with ReorgFlag 0, the EXCEPT returns 5 and 6
            // and the statement is rejected. For a plain update the keys match and nothing
            // remains. Rows with ReorgFlag 1 may be deleted.
            defTemp.CommandCreate += "		IF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // In an AFTER trigger the Beleg row is read as it currently stands. This check and the
            // next together require every new or changed position to have IstDokuZeile equal to
            // its Beleg's IstDokuBeleg. A position with IstDokuZeile 0 on a Beleg with
            // IstDokuBeleg 1 fails here, and the reverse case fails below.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // This check and the two after it apply to every new or changed row with IstDokuZeile
            // = 1. Menge must be 0 and StaerkeStueckNr must be NULL. AbgabeStueck is tested with
            // <> 0, so a NULL AbgabeStueck passes just like 0.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // For an INSERT, SQL Server reports UPDATE() as true for every column, so this block
            // is entered. The inner join to deleted is still empty in that case. Only real updates
            // of these four columns on rows whose old ReorgFlag is 0 can trigger the error.
            defTemp.CommandCreate += "		IF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			 IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            defTemp.CommandCreate += "				    WHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            defTemp.CommandCreate += "						AND\r\n";
            defTemp.CommandCreate += "						(\r\n";
            defTemp.CommandCreate += "							(deleted.Menge <> inserted.Menge) OR\r\n";
            defTemp.CommandCreate += "							(\r\n";
            // AbgabeStueck may change only in two ways. It may be filled from NULL when the new
            // absolute value equals the old StueckVoll's absolute value, or cleared to NULL when
            // the old value matched StueckVoll that way. Example: StueckVoll -20 with AbgabeStueck
            // NULL set to 20 gives 20 = 20 and is allowed; set to 15 it is rejected. Changing 20
            // to 19 is rejected because neither old nor new is NULL.
            defTemp.CommandCreate += "								(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            defTemp.CommandCreate += "								AND NOT\r\n";
            defTemp.CommandCreate += "								(\r\n";
            defTemp.CommandCreate += "									--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            defTemp.CommandCreate += "									    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            defTemp.CommandCreate += "									--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            defTemp.CommandCreate += "									OR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            defTemp.CommandCreate += "								)\r\n";
            defTemp.CommandCreate += "							) OR\r\n";
            defTemp.CommandCreate += "							--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            defTemp.CommandCreate += "							(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            // Menge and PositionsNummer are compared directly. LagerstandSG3, like AbgabeStueck,
            // goes through ISNULL with -9999999, so a change between NULL and a value also counts.
            // Example: LagerstandSG3 NULL to 4 compares -9999999 with 4 and is rejected.
            defTemp.CommandCreate += "							(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            defTemp.CommandCreate += "						)\r\n";
            defTemp.CommandCreate += "					)\r\n";
            defTemp.CommandCreate += "			BEGIN\r\n";
            defTemp.CommandCreate += "				--DECLARE @numRows int\r\n";
            defTemp.CommandCreate += "				--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            defTemp.CommandCreate += "				--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "				DECLARE @ErrorText nvarchar(100)\r\n";
            defTemp.CommandCreate += "				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "				raiserror(@ErrorText, 16, 2)\r\n";
            defTemp.CommandCreate += "				\r\n";
            defTemp.CommandCreate += "				SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "			END\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            // Any failed check rolls back the whole statement, including the rows that passed.
            // Only a fully valid statement reaches spUpdateChangesetInformation, and that call is
            // also skipped while TemporaryCheckDisable holds rows.
            defTemp.CommandCreate += "		IF @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			ROLLBACK\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		ELSE\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            defTemp.CommandCreate += "			BEGIN\r\n";
            defTemp.CommandCreate += "				exec spUpdateChangesetInformation\r\n";
            defTemp.CommandCreate += "			END\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trDelDokument
            defTemp = new DBDefinition();
            defTemp.Name = "trDelDokument";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            defTemp.CommandCreate += "AFTER DELETE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            // One deleted Dokument with ReorgFlag 0 is enough to reject the statement. ROLLBACK
            // restores all rows it removed. For example, deleting three rows of which one has
            // ReorgFlag 0 brings all three back, including the two with ReorgFlag 1.
            defTemp.CommandCreate += "	IF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		raiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            defTemp.CommandCreate += "		ROLLBACK\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trInsUpdBeleg
            defTemp = new DBDefinition();
            defTemp.Name = "trInsUpdBeleg";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Beleg gets the same structure as the Position trigger. It runs the consistency gate
            // first, then collects failures in @bAllOk, rolls back once, and updates the changeset
            // when everything passes and checks are enabled.
            defTemp.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "	DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            defTemp.CommandCreate += "	\r\n";
            defTemp.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		INSERT INTO @ConsistencyCheckTable\r\n";
            defTemp.CommandCreate += "		exec spCheckConsistencyPosition\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "	\r\n";
            defTemp.CommandCreate += "	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		ROLLBACK\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "	ELSE\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		DECLARE @bAllOk bit\r\n";
            defTemp.CommandCreate += "		SET @bAllOk = 1\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		--DECLARE @Cnt INT  \r\n";
            defTemp.CommandCreate += "		--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            defTemp.CommandCreate += "		--DECLARE @Cnt2 INT\r\n";
            defTemp.CommandCreate += "		--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            defTemp.CommandCreate += "		DECLARE @OUT nvarchar(100)\r\n";
            defTemp.CommandCreate += "		\r\n";
            // This applies to inserts and updates of rows with ReorgFlag 0. Jahr must equal the
            // year part of Datum. For example, a row with Jahr set one below the year of its Datum
            // fails here, while rows with ReorgFlag 1 are not checked.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            defTemp.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            defTemp.CommandCreate += "		  \r\n";
            defTemp.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // deleted is empty only for an INSERT, so this check and the next skip updates and
            // deletes. A new Beleg with ReorgFlag 0 fails if any Abschluss row with Typ 2 and
            // Status 1 has Jahr greater than or equal to the new Jahr.
            defTemp.CommandCreate += "		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            defTemp.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            defTemp.CommandCreate += "		  \r\n";
            defTemp.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            defTemp.CommandCreate += "		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // New Belege with BelegArt 102 are exempt. For the others, an Abschluss row with Typ 1
            // and Status 1 whose DatumStichtag is later than Datum causes failure unless both fall
            // on the same calendar day. Example: DatumStichtag at 18:00 and Datum at 09:00 on the
            // same day is allowed, because year, month and day all match; Datum on the previous
            // day is rejected.
            defTemp.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            defTemp.CommandCreate += "		                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            defTemp.CommandCreate += "		                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            defTemp.CommandCreate += "		                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            defTemp.CommandCreate += "		                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            defTemp.CommandCreate += "		                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            defTemp.CommandCreate += "		                                                        )\r\n";
            defTemp.CommandCreate += "		                                                    AND Typ = 1 AND Status = 1))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            defTemp.CommandCreate += "		  \r\n";
            defTemp.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "	\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // As in the Position trigger, the join to deleted limits both Sig_Erfasser checks to
            // updated rows. An insert may carry any Sig_Erfasser.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "				\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "				WHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Erfasser darf nicht NULL bleiben\r\n";
            defTemp.CommandCreate += "		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            defTemp.CommandCreate += "		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "		--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // This uses the same EXCEPT pattern as for positions. Removing a Beleg with ReorgFlag
            // 0 fails, and a Beleg with ReorgFlag 1 may be deleted.
            defTemp.CommandCreate += "		IF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // The check groups the whole Beleg table, not just the changed rows, by the referenced
            // Beleg and a flag that is 1 for BelegArt 2 or 5 and 0 otherwise. Example: two Belege
            // with BelegArt 2 both pointing to Korrigiert 7 fail. One with BelegArt 2 and one with
            // BelegArt 3 pointing to 7 fall into different groups and pass. KorrigiertVon gets the
            // same check.
            defTemp.CommandCreate += "		IF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            defTemp.CommandCreate += "		OR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // AnbruchZu is looked up in the current Beleg table, which may include rows written by
            // this same statement. If the referenced Beleg has a non-NULL Jahr, it must equal the
            // new row's Jahr. If AnbruchZu is NULL, the join finds nothing and the check passes.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // A new or updated Beleg whose Korrigiert points to a Beleg with IstDokuBeleg = 1 is
            // rejected, whatever kind of Beleg is doing the correcting.
            defTemp.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            defTemp.CommandCreate += "			SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "				\r\n";
            defTemp.CommandCreate += "		--SELECT * FROM Beleg\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // On INSERT the UPDATE() tests are true but the join to deleted is empty, so only
            // updates are checked, and ReorgFlag does not exempt them here. BelegNummer is wrapped
            // in ISNULL with -1, so a change between NULL and a number is caught. Datum, Jahr and
            // IstEBBeleg are compared directly.
            defTemp.CommandCreate += "		IF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			IF EXISTS(\r\n";
            defTemp.CommandCreate += "						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            defTemp.CommandCreate += "							  AND (\r\n";
            defTemp.CommandCreate += "								(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            defTemp.CommandCreate += "								(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            defTemp.CommandCreate += "								(deleted.Datum <> inserted.Datum) OR\r\n";
            defTemp.CommandCreate += "								(deleted.Jahr <> inserted.Jahr)\r\n";
            defTemp.CommandCreate += "							  )\r\n";
            defTemp.CommandCreate += "					  )\r\n";
            defTemp.CommandCreate += "			BEGIN\r\n";
            defTemp.CommandCreate += "				DECLARE @ErrorText nvarchar(100)\r\n";
            defTemp.CommandCreate += "				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "				raiserror(@ErrorText, 16, 2)\r\n";
            defTemp.CommandCreate += "				SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "			END\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            // The UPDATE() list only decides whether the inner query runs, and LieferantNr counts
            // only while TemporaryCheckDisable is empty. The query itself compares just Korrigiert
            // and AnbruchZu on rows signed both before and after, with old ReorgFlag 0. Example:
            // on a signed Beleg, AnbruchZu NULL to 7 gives -1 versus 7 and is rejected; a Beleg
            // signed in this same statement may still change.
            defTemp.CommandCreate += "		IF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            defTemp.CommandCreate += "		 OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            defTemp.CommandCreate += "			IF EXISTS(\r\n";
            defTemp.CommandCreate += "						SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            defTemp.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            defTemp.CommandCreate += "								AND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            defTemp.CommandCreate += "								AND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            defTemp.CommandCreate += "										--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            defTemp.CommandCreate += "										--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            defTemp.CommandCreate += "										--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            defTemp.CommandCreate += "										--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            defTemp.CommandCreate += "										(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            defTemp.CommandCreate += "										--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            defTemp.CommandCreate += "										(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            defTemp.CommandCreate += "									)\r\n";
            defTemp.CommandCreate += "							  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            defTemp.CommandCreate += "					)\r\n";
            defTemp.CommandCreate += "			BEGIN\r\n";
            defTemp.CommandCreate += "				DECLARE @ErrorText2 nvarchar(100)\r\n";
            defTemp.CommandCreate += "				SET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "				raiserror(@ErrorText2, 16, 2)\r\n";
            defTemp.CommandCreate += "				SET @bAllOk = 0\r\n";
            defTemp.CommandCreate += "			END\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		\r\n";
            // The same closing step as in the Position trigger applies: one ROLLBACK for any
            // failure, otherwise spUpdateChangesetInformation unless checks are disabled.
            defTemp.CommandCreate += "		IF @bAllOk = 0\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			ROLLBACK\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "		ELSE\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            defTemp.CommandCreate += "			BEGIN\r\n";
            defTemp.CommandCreate += "				exec spUpdateChangesetInformation\r\n";
            defTemp.CommandCreate += "			END\r\n";
            defTemp.CommandCreate += "		END\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trgInsTemporaryScan
            defTemp = new DBDefinition();
            defTemp.Name = "trgInsTemporaryScan";
            defTemp.CommandCreate = "";
            // This trigger keeps TemporaryScan ordered per queue. After each insert, update or
            // delete it moves rows carrying a negative position request into place, renumbers each
            // queue in steps of 10, and rewrites the single summary row in TemporaryScanChangeset.
            defTemp.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            defTemp.CommandCreate += "AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "	--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            defTemp.CommandCreate += "	--DECLARE @CallId INT\r\n";
            defTemp.CommandCreate += "	--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // If any inserted row has SortOrderId of 300000 or more, the whole block is skipped,
            // including renumbering and the changeset refresh for every queue. A delete has an
            // empty inserted table, so it always runs the block.
            defTemp.CommandCreate += "	IF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "		DECLARE @iQueue INT\r\n";
            defTemp.CommandCreate += "		SET @iQueue = 0\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "		WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            defTemp.CommandCreate += "		BEGIN\r\n";
            defTemp.CommandCreate += "			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            defTemp.CommandCreate += "			--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            defTemp.CommandCreate += "		\r\n";
            defTemp.CommandCreate += "			DECLARE @SortOrderId int\r\n";
            // This takes one inserted row of the current queue with SortOrderId strictly between
            // -50000 and 0, meaning a row requesting a target position. Rows at -50000 or below
            // are not moved here; the renumbering puts them at the end of the queue.
            defTemp.CommandCreate += "			SELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            defTemp.CommandCreate += "			       FROM inserted \r\n";
            defTemp.CommandCreate += "			       WHERE QueueId = @iQueue \r\n";
            defTemp.CommandCreate += "			         AND SortOrderId > -50000 AND SortOrderId < 0\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "			--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            defTemp.CommandCreate += "			-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            defTemp.CommandCreate += "			-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Worked example: the queue holds rows with SortOrderId 10, 20 and 30, and a new row
            // arrives with -2. Among non-negative rows, number 2 is the one with 20, so the new
            // row gets 20 - 1 = 19. The renumbering below then turns 10, 19, 20, 30 into 10, 20,
            // 30, 40, placing the new row second.
            defTemp.CommandCreate += "			UPDATE TemporaryScan SET SortOrderId =\r\n";
            defTemp.CommandCreate += "			(\r\n";
            defTemp.CommandCreate += "				SELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            defTemp.CommandCreate += "				(\r\n";
            defTemp.CommandCreate += "					SELECT SortOrderID, \r\n";
            defTemp.CommandCreate += "						   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            defTemp.CommandCreate += "					FROM TemporaryScan\r\n";
            defTemp.CommandCreate += "					WHERE QueueId = @iQueue \r\n";
            defTemp.CommandCreate += "					  AND SortOrderId >= 0\r\n";
            defTemp.CommandCreate += "					\r\n";
            defTemp.CommandCreate += "				) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            defTemp.CommandCreate += "			)\r\n";
            defTemp.CommandCreate += "			WHERE SortOrderId = @SortOrderId\r\n";
            defTemp.CommandCreate += "			--Normale Richtigsortierung der Elemente\r\n";
            defTemp.CommandCreate += "			-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            defTemp.CommandCreate += "			-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            defTemp.CommandCreate += "			-- Dann Elemente mit SortOrderId < -50000\r\n";
            defTemp.CommandCreate += "			-- Dann andere Elemente\r\n";
            defTemp.CommandCreate += "			-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Rows are ordered by group first: ordinary SortOrderId values, then 0, then -50000 or
            // below. Within a group they are ordered by SortOrderId, then TemporaryScanId.
            // Example: rows with 20, 0, -60000 and 10 become 10, 20, 30, 40 in the order 10, 20,
            // 0, -60000. Gaps of 10 leave room for the minus-one placement above.
            defTemp.CommandCreate += "			UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            defTemp.CommandCreate += "			FROM\r\n";
            defTemp.CommandCreate += "			(\r\n";
            defTemp.CommandCreate += "				SELECT TemporaryScanId, \r\n";
            defTemp.CommandCreate += "					   SortOrderID, \r\n";
            defTemp.CommandCreate += "					   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            defTemp.CommandCreate += "				FROM TemporaryScan \r\n";
            defTemp.CommandCreate += "				WHERE QueueId = @iQueue\r\n";
            // Only rows with ClientAliveSystemId NULL take part in the renumbering. Other rows of
            // the queue keep their SortOrderId, although they still count in the row numbering
            // used for the negative placement.
            defTemp.CommandCreate += "				  AND ClientAliveSystemId IS NULL\r\n";
            defTemp.CommandCreate += "			)x\r\n";
            defTemp.CommandCreate += "			WHERE\r\n";
            defTemp.CommandCreate += "			x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            defTemp.CommandCreate += "			--AND TemporaryScan.SortOrderId = -1\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            defTemp.CommandCreate += "			--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            defTemp.CommandCreate += "			\r\n";
            defTemp.CommandCreate += "			SET @iQueue = @iQueue + 1\r\n";
            defTemp.CommandCreate += "		END\r\n";
            // The table is emptied and then refilled, so it holds exactly one row after every
            // qualifying change. That row has the highest LastChanged converted to bigint and the
            // total TemporaryScan row count across all queues. With an empty TemporaryScan,
            // Coalesce yields 0 and COUNT yields 0.
            defTemp.CommandCreate += "		DELETE FROM TemporaryScanChangeset\r\n";
            defTemp.CommandCreate += "		INSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            defTemp.CommandCreate += "			SELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trInsProtokoll
            defTemp = new DBDefinition();
            defTemp.Name = "trInsProtokoll";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            defTemp.CommandCreate += "AFTER INSERT AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            defTemp.CommandCreate += "  UPDATE Protokoll \r\n";
            // Each new Protokoll row gets the largest PositionNr and JournalNummer among positions
            // whose Beleg.Jahr equals ErstesOffenesJahr, and separately among those whose
            // Beleg.Jahr equals BuchungsJahr. Each value is a correlated subquery on that row's
            // own years. A year without positions yields NULL for its two maxima.
            defTemp.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            defTemp.CommandCreate += "			    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            defTemp.CommandCreate += "			    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            defTemp.CommandCreate += "			    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            defTemp.CommandCreate += "	WHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows where either year is NULL are skipped entirely, so all four Max columns keep
            // whatever the insert wrote.
            defTemp.CommandCreate += "	  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";
            this.lstTriggers.Add(defTemp);

            // TRIGGER trInsUpdBenutzer
            defTemp = new DBDefinition();
            defTemp.Name = "trInsUpdBenutzer";
            defTemp.CommandCreate = "";
            defTemp.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            defTemp.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            defTemp.CommandCreate += "BEGIN\r\n";
            // The check groups the whole Benutzer table by lower-cased BenutzerName, so names
            // differing only in letter case count as duplicates. Example: adding ABC when abc
            // exists gives a group of 2, raises the error and rolls back. The check also covers
            // any duplicates already present, not only the changed rows.
            defTemp.CommandCreate += "	IF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            defTemp.CommandCreate += "	BEGIN\r\n";
            defTemp.CommandCreate += "	  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            defTemp.CommandCreate += "	  ROLLBACK\r\n";
            defTemp.CommandCreate += "	END\r\n";
            defTemp.CommandCreate += "END\r\n";
            defTemp.CommandDrop = "";
            defTemp.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            defTemp.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";
            this.lstTriggers.Add(defTemp);
        }
    }
}
