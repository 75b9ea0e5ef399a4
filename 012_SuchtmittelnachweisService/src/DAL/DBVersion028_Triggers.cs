/*
 * Builds the list of SQL Server trigger definitions for this schema version. Each DBDefinition
 * gets a trigger name, the T-SQL that creates the trigger and a guarded T-SQL that drops it, and
 * is appended to lstTriggers in the order written. The triggers fall into groups. Some recompute
 * combined names of StaerkeStueck rows through UpdateGesamtBezeichnung, and some stamp a
 * DatendienstGuid on new master-data rows. Others reject forbidden changes to Position, Beleg and
 * Dokument with a rollback, renumber the TemporaryScan queues, record maximum position and journal
 * numbers in new Protokoll rows, or enforce case-insensitive user names. Nothing is sent to the
 * database here; the text is only assembled into the list.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion028 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends twelve definitions to lstTriggers and never clears the list, so calling it twice
        /// on the same instance yields every trigger twice.
        /// </summary>
        public void InitTriggers()
        {
            // ddDef is reused as a scratch variable. Each region assigns a fresh DBDefinition
            // before filling it, so every list entry is a separate object even though the variable
            // repeats.
            DBDefinition ddDef = null;

            #region trInsStaerkeStueck
            ddDef = new DBDefinition();
            // Name must match the trigger name inside CommandCreate and the literal tested in
            // CommandDrop. The drop looks the trigger up in sys.triggers by that exact string, so
            // all three must change together on a rename.
            ddDef.Name = "trInsStaerkeStueck";

            // The text starts empty and grows line by line with CRLF endings. SQL Server requires
            // CREATE TRIGGER to be the first statement of its batch, so this text has to run as a
            // batch of its own, with nothing placed in front of it.
            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            // AFTER triggers fire once per statement, not once per row, after the change is
            // applied. The inserted and deleted pseudo-tables hold every affected row, which is
            // why each trigger here works on sets or walks them with a cursor.
            ddDef.CommandCreate += "AFTER INSERT AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Joins each inserted StaerkeStueck row to its Suchtmittel so the substance name and
            // unit travel with the strength data. An inserted row whose SuchtmittelNr matches no
            // Suchtmittel is dropped by the inner join and gets no recomputed name. LOCAL keeps
            // the cursor name private to this trigger execution, so nested firings cannot collide
            // on it.
            ddDef.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            // The select-list order must match the variable order in both FETCH statements.
            // StaerkeDisplay feeds @StaerkeAngabe, and HatStueckzahl comes before Stueckzahl.
            // Reordering the columns without changing the FETCH lines would hand values to the
            // wrong parameters.
            ddDef.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            ddDef.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            ddDef.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            ddDef.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            ddDef.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            ddDef.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            ddDef.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            ddDef.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            ddDef.CommandCreate += "    \r\n";
            ddDef.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            ddDef.CommandCreate += "    \r\n";
            // The priming FETCH before the loop and the FETCH at the end of its body form the
            // usual cursor pattern. @@FETCH_STATUS is 0 only after a successful fetch, so an empty
            // inserted set never enters the loop.
            ddDef.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "    \r\n";
            ddDef.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            ddDef.CommandCreate += "    BEGIN\r\n";
            // UpdateGesamtBezeichnung is called once per fetched row with the values in this fixed
            // positional order, so a statement inserting five rows makes five calls.
            ddDef.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "    END\r\n";
            ddDef.CommandCreate += "    \r\n";
            // The cursor is closed and deallocated before the GUID stamping, so no cursor is left
            // open when the trigger ends.
            ddDef.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            ddDef.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            ddDef.CommandCreate += "    \r\n";
            // Stamps a new GUID only on this statement's rows whose DatendienstGuid is still NULL,
            // so an insert that supplies its own GUID keeps it. This UPDATE on StaerkeStueck also
            // fires trUpdStaerkeStueck. That trigger stays idle because StueckZahl is not in this
            // SET list.
            ddDef.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            // The existence check against sys.triggers lets the drop run harmlessly when the
            // trigger is absent. Every region below builds its CommandDrop the same way.
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            // Each Add appends, so list order follows the regions of this method.
            lstTriggers.Add(ddDef);

            #endregion

            #region trUpdStaerkeStueck
            ddDef = new DBDefinition();
            // The same per-row recomputation as the insert trigger, run after updates of
            // StaerkeStueck.
            ddDef.Name = "trUpdStaerkeStueck";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            ddDef.CommandCreate += "AFTER UPDATE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true when the column appears in the statement's SET list, even
            // if its value does not change. It is false when only other columns are set, as in the
            // GUID stamping above. Edits to other StaerkeStueck columns therefore do not refresh
            // the combined name here.
            ddDef.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            ddDef.CommandCreate += "    BEGIN\r\n";
            // Reads the new values from inserted joined to Suchtmittel, as the insert trigger
            // does. The column list and both FETCH lines must stay aligned.
            ddDef.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            ddDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            ddDef.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            ddDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            ddDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            ddDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            ddDef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            ddDef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            ddDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            ddDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            ddDef.CommandCreate += "        BEGIN\r\n";
            // Each updated row is passed on individually, so an UPDATE touching fifty strength
            // rows runs the procedure fifty times.
            ddDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "        END\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            ddDef.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            ddDef.CommandCreate += "    END\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(ddDef);

            #endregion

            #region trUpdSuchtmittel
            ddDef = new DBDefinition();
            // Pushes a change of a Suchtmittel name or unit down to every strength row of that
            // substance.
            ddDef.Name = "trUpdSuchtmittel";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            ddDef.CommandCreate += "AFTER UPDATE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Either column in the SET list is enough to run the cursor. An update that sets only
            // other Suchtmittel columns skips it entirely.
            ddDef.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            ddDef.CommandCreate += "    BEGIN\r\n";
            ddDef.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            ddDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The direction is reversed here: inserted holds updated Suchtmittel rows, and the
            // join fans out to all StaerkeStueck rows with the same SuchtmittelNr. For example,
            // one Suchtmittel with three strength rows yields three cursor rows and three
            // procedure calls, while a Suchtmittel with no strength rows yields none.
            ddDef.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            ddDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            ddDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            ddDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            ddDef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            ddDef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            ddDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            ddDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            ddDef.CommandCreate += "        BEGIN\r\n";
            // The name and unit come from the updated Suchtmittel row, and the strength and count
            // come from the existing StaerkeStueck row. The recomputed name therefore reflects the
            // new Bezeichnung or Einheit.
            ddDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            ddDef.CommandCreate += "        END\r\n";
            ddDef.CommandCreate += "        \r\n";
            ddDef.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            ddDef.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            ddDef.CommandCreate += "    END\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(ddDef);

            #endregion

            #region trInsSuchtmittel
            ddDef = new DBDefinition();
            // This and the next two triggers share one pattern: after an insert, the new rows that
            // have no DatendienstGuid receive a fresh newid() value.
            ddDef.Name = "trInsSuchtmittel";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            ddDef.CommandCreate += "AFTER INSERT AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            // Matching SuchtmittelNr against inserted limits the update to this statement's rows,
            // and newid() is evaluated per row, so a multi-row insert gets distinct GUIDs. The
            // UPDATE also fires trUpdSuchtmittel, which does nothing because neither Bezeichnung
            // nor Einheit is in the SET list.
            ddDef.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(ddDef);

            #endregion

            #region trInsLieferant
            ddDef = new DBDefinition();
            ddDef.Name = "trInsLieferant";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            ddDef.CommandCreate += "AFTER INSERT AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            // The same stamping for Lieferant, keyed on LieferantNr.
            ddDef.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trInsSubstanzUmrechnung
            ddDef = new DBDefinition();
            ddDef.Name = "trInsSubstanzUmrechnung";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            ddDef.CommandCreate += "AFTER INSERT AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            // The same stamping for SubstanzUmrechnung, keyed on SubstanzUmrechnungNr.
            ddDef.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trInsUpdPosition
            ddDef = new DBDefinition();
            // Guards Position against after-the-fact changes with one trigger for insert, update
            // and delete. Deleted is empty for inserts and inserted is empty for deletes, so the
            // checks that join the two see only updated rows. Each failing check raises its own
            // error, and a single ROLLBACK at the end undoes the whole statement.
            ddDef.Name = "trInsUpdPosition";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            ddDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            // The table variable receives the single-column result of spCheckConsistencyPosition
            // through INSERT ... EXEC.
            ddDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            ddDef.CommandCreate += "\t\r\n";
            // TemporaryCheckDisable acts as a switch. While it holds any row, the consistency
            // procedure is skipped here, and spUpdateChangesetInformation is skipped at the end.
            ddDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            ddDef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "\t\r\n";
            // Only an explicit 0 from the procedure rolls back here. When the procedure was
            // skipped, the table variable is empty and the scalar subquery yields NULL. NULL = 0
            // is not true, so control goes to the ELSE branch and the row checks still run.
            ddDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tROLLBACK\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "\tELSE\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects the outcome of all checks. A failing check raises its error but
            // execution continues, so one statement can report several messages before the single
            // rollback.
            ddDef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            ddDef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            ddDef.CommandCreate += "\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on PositionNr restricts the check to updated rows. MERGE
            // is a join hint that fixes the join algorithm only and does not change which rows
            // match. A Sig_Erfasser that goes from NULL to a value fails.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // The reverse case: a Sig_Erfasser that goes from a value to NULL fails. Together with
            // the previous check, Sig_Erfasser may never change between NULL and non-NULL on
            // update. A change from one non-NULL value to another passes both checks.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            // Any change of IstDokuZeile on an existing row fails, whichever way it goes.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            ddDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            ddDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            ddDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT leaves the PositionNr values found in deleted with ReorgFlag 0 but absent
            // from inserted. For a DELETE, inserted is empty, so every deleted row with ReorgFlag
            // 0 fails. For an UPDATE, both sides carry the same keys unless PositionNr itself
            // changes, so the set is normally empty. Rows whose ReorgFlag is not 0 may be deleted.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // The owning Beleg decides the allowed IstDokuZeile for inserted and updated
            // positions. Under a Beleg with IstDokuBeleg 1, every position must have IstDokuZeile
            // 1. The next check covers IstDokuBeleg 0. A position whose BelegNr matches no Beleg
            // is checked by neither.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            // The mirror check: a position with IstDokuZeile 1 under a Beleg with IstDokuBeleg 0
            // fails.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // This and the next two checks test every row in inserted, so they apply to plain
            // inserts as well as updates. A row with IstDokuZeile 1 must have Menge 0,
            // AbgabeStueck 0 and no StaerkeStueckNr.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            // A StaerkeStueckNr on a documentation row fails; the message describes this as
            // booking without a Suchtmittel.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The UPDATE() guard skips the comparison unless one of these four columns is in the
            // SET list. On an INSERT, UPDATE() returns true for every column, but the join with
            // the empty deleted table finds no row, so inserts pass.
            ddDef.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Only rows whose previous ReorgFlag is 0 are protected; rows already flagged may be
            // edited freely.
            ddDef.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            ddDef.CommandCreate += "\t\t\t\t\tAND\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t(\r\n";
            // Menge and PositionsNummer are compared directly. AbgabeStueck and LagerstandSG3 go
            // through ISNULL with -9999999, so a change between NULL and a value counts as a
            // difference instead of an unknown result.
            ddDef.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // A change of AbgabeStueck is allowed only when it fills a NULL or clears a value, and
            // its absolute value must equal the old StueckVoll. For example, old AbgabeStueck
            // NULL, StueckVoll 20 and new AbgabeStueck -20 passes because Abs(-20) = 20. A new
            // value of 15 fails, and changing one non-NULL value to another always fails.
            ddDef.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            ddDef.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            ddDef.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            // T-SQL variables are scoped to the whole batch, not to the BEGIN block, so this name
            // cannot be declared a second time anywhere else in the trigger.
            ddDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // This is the single decision point. Any failed check rolls back the whole transaction
            // that fired the trigger, including the user's statement and any earlier work in that
            // transaction.
            ddDef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\tROLLBACK\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tELSE\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only after a change that passed every check, and
            // only while TemporaryCheckDisable is empty. Work done while the switch is set leaves
            // the changeset information untouched.
            ddDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            ddDef.CommandCreate += "\t\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            ddDef.CommandCreate += "\t\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(ddDef);
            #endregion



            #region trDelDokument
            ddDef = new DBDefinition();
            // A Dokument may be deleted only when its ReorgFlag is not 0. A multi-row DELETE
            // containing even one row with ReorgFlag 0 is rolled back entirely, including the rows
            // that would have been allowed.
            ddDef.Name = "trDelDokument";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            ddDef.CommandCreate += "AFTER DELETE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\tROLLBACK\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trInsUpdBeleg
            ddDef = new DBDefinition();
            // Has the same frame as the Position trigger: the same consistency procedure, errors
            // collected in @bAllOk, one ROLLBACK at the end and the changeset call on success.
            // Only the checks in between are specific to Beleg.
            ddDef.Name = "trInsUpdBeleg";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            ddDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            ddDef.CommandCreate += "\t\r\n";
            ddDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            ddDef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "\t\r\n";
            ddDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tROLLBACK\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "\tELSE\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            ddDef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            ddDef.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            ddDef.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            ddDef.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            // @OUT carries the message for the year and inventory checks, and raiserror uses it as
            // its message text.
            ddDef.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // Applies to inserts and updates. A row with ReorgFlag 0 fails when Jahr differs from
            // the calendar year of Datum, for example a Beleg dated in the last days of one year
            // whose Jahr names the following year.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            ddDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            ddDef.CommandCreate += "\t\t  \r\n";
            ddDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted limits this check to inserts, because an UPDATE always fills
            // deleted. The insert fails when any Abschluss with Typ 2 and Status 1 has a Jahr
            // equal to or later than the new Beleg's Jahr.
            ddDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            ddDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            ddDef.CommandCreate += "\t\t  \r\n";
            ddDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            ddDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also insert-only, and BelegArt 102 is exempt. The insert fails when an Abschluss
            // with Typ 1 and Status 1 has a DatumStichtag later than the Beleg's Datum on a
            // different calendar day. Comparing YEAR, MONTH and DAY separately ignores the time of
            // day. A Stichtag at noon and a Beleg in the morning of the same day pass, though the
            // Stichtag value is larger. A Beleg one day earlier fails.
            ddDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            ddDef.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            ddDef.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            ddDef.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            ddDef.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            ddDef.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            ddDef.CommandCreate += "\t\t                                                        )\r\n";
            ddDef.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            ddDef.CommandCreate += "\t\t  \r\n";
            ddDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Mirrors the Position signature checks, keyed on BelegNr: on update, Sig_Erfasser may
            // go neither from NULL to a value nor from a value to NULL.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            // IstDokuBeleg may not change on an existing Beleg in either direction. The Position
            // trigger checks each position's IstDokuZeile against this flag, so a changed flag
            // would leave the existing positions out of line with it.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            ddDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            ddDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Deleting a Beleg with ReorgFlag 0 leaves its BelegNr in the EXCEPT result and is
            // rejected. For updates, the result stays empty unless BelegNr changes.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This check scans the whole Beleg table, not only the changed rows. It groups rows by
            // Korrigiert (and, in the second query, KorrigiertVon) together with a flag that is 1
            // for BelegArt 2 or 5 and 0 otherwise, and any group with more than one row fails. Two
            // Belege with Korrigiert 7 and BelegArt 2 fail. One with BelegArt 2 and one with
            // BelegArt 1 fall into different groups and pass. A duplicate already present makes
            // every later change to Beleg fail.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            ddDef.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // An Anbruch Beleg must share its Jahr with the Beleg named in AnbruchZu. A NULL
            // AnbruchZu joins to nothing and passes, and a referenced Beleg with NULL Jahr is
            // skipped explicitly.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // A Beleg whose Korrigiert points at a Beleg with IstDokuBeleg 1 fails, so
            // documentation Belege can never be the target of a correction.
            ddDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            ddDef.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // BelegNummer, IstEBBeleg, Datum and Jahr are frozen once a row exists, whatever its
            // ReorgFlag or signature. Only BelegNummer is wrapped in ISNULL with -1, so a change
            // between NULL and a value is caught for it; the other three are compared directly.
            ddDef.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t  )\r\n";
            ddDef.CommandCreate += "\t\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // These columns may change until the Beleg is signed, and LieferantNr enters the guard
            // only while TemporaryCheckDisable is empty. Inside the block only Korrigiert and
            // AnbruchZu are compared. After signing, changes to RezeptNummer, SGVignetteNummer,
            // KundeNr or LieferantNr therefore still pass, and so does KorrigiertVon, which is not
            // in the guard at all.
            ddDef.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            ddDef.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            ddDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Requiring Sig_Signator on both the old and the new row exempts the update that
            // applies the signature itself. Rows whose previous ReorgFlag is not 0 are exempt as
            // well.
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            ddDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // As for Position: one rollback covers every failure, and otherwise the changeset is
            // updated unless checks are switched off.
            ddDef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\tROLLBACK\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tELSE\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            ddDef.CommandCreate += "\t\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            ddDef.CommandCreate += "\t\t\tEND\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trgInsTemporaryScan
            ddDef = new DBDefinition();
            // Keeps the per-queue order of TemporaryScan after every insert, update or delete. It
            // first moves a row given a negative target position into place, then renumbers each
            // queue in steps of 10, and finally rewrites the one-row TemporaryScanChangeset
            // summary.
            ddDef.Name = "trgInsTemporaryScan";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            ddDef.CommandCreate += "AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            ddDef.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            ddDef.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // A statement that writes any row with SortOrderId of 300000 or more skips the whole
            // re-sort and the changeset refresh. For a DELETE, inserted is empty, so NOT EXISTS is
            // true and the re-sort runs.
            ddDef.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            ddDef.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // All eight queues are processed on every firing, including queues the statement did
            // not touch.
            ddDef.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            ddDef.CommandCreate += "\t\tBEGIN\r\n";
            ddDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            ddDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            ddDef.CommandCreate += "\t\t\r\n";
            // T-SQL variables live for the whole batch, so this DECLARE does not reset
            // @SortOrderId between queues, and a SELECT that finds no qualifying row leaves the
            // value unchanged. On the first pass the variable is NULL, which the equality test in
            // the UPDATE never matches. TOP 1 without ORDER BY takes an arbitrary row when several
            // qualify.
            ddDef.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            ddDef.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            ddDef.CommandCreate += "\t\t\t       FROM inserted \r\n";
            ddDef.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            ddDef.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            ddDef.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            ddDef.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The new value is the SortOrderId of the n-th non-negative row in the queue minus 1,
            // where n is the negated SortOrderId. With queue rows 10, 20, 30 and a new row at -2,
            // Num 2 is the row with 20, so the new row gets 19. The renumbering below turns 10,
            // 19, 20, 30 into 10, 20, 30, 40. If n exceeds the number of rows, the subquery
            // returns nothing and the value becomes NULL.
            ddDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            ddDef.CommandCreate += "\t\t\t(\r\n";
            ddDef.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            ddDef.CommandCreate += "\t\t\t\t(\r\n";
            ddDef.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            ddDef.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            ddDef.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            ddDef.CommandCreate += "\t\t\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            ddDef.CommandCreate += "\t\t\t)\r\n";
            ddDef.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            ddDef.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            ddDef.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            ddDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            ddDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            ddDef.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            ddDef.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Rewriting as 10 times the row number leaves gaps of nine, so the minus-one placement
            // above always lands just before its target. For example, values 10, 0, -60000, 25
            // order as 10, 25, 0, -60000 and become 10, 20, 30, 40. Rows with a
            // ClientAliveSystemId are excluded and keep their values.
            ddDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            ddDef.CommandCreate += "\t\t\tFROM\r\n";
            ddDef.CommandCreate += "\t\t\t(\r\n";
            ddDef.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            ddDef.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            ddDef.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            ddDef.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            ddDef.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            ddDef.CommandCreate += "\t\t\t)x\r\n";
            ddDef.CommandCreate += "\t\t\tWHERE\r\n";
            ddDef.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            ddDef.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            ddDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            ddDef.CommandCreate += "\t\t\t\r\n";
            ddDef.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            ddDef.CommandCreate += "\t\tEND\r\n";
            // The summary table is emptied and refilled with one row. It holds the highest
            // LastChanged cast to bigint, or 0 when TemporaryScan is empty, and the total row
            // count across all queues.
            ddDef.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            ddDef.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            ddDef.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trInsProtokoll
            ddDef = new DBDefinition();
            // On insert, each new Protokoll row with both BuchungsJahr and ErstesOffenesJahr set
            // receives the highest PositionNr and JournalNummer among positions whose Beleg
            // belongs to each of those years. Rows with either year NULL keep the four columns as
            // inserted. When no position exists for a year, MAX yields NULL for that column. When
            // both years are equal, the two column pairs hold the same maxima.
            ddDef.Name = "trInsProtokoll";

            ddDef.CommandCreate = "";
            ddDef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            ddDef.CommandCreate += "AFTER INSERT AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "  UPDATE Protokoll \r\n";
            ddDef.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            ddDef.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            ddDef.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            ddDef.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            ddDef.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            ddDef.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(ddDef);
            #endregion

            #region trInsUpdBenutzer
            ddDef = new DBDefinition();
            ddDef.Name = "trInsUpdBenutzer";

            ddDef.CommandCreate = "";
            // After any insert or update, the whole Benutzer table is grouped by
            // LOWER(BenutzerName), and any group with more than one row rolls the statement back.
            // Adding Admin when admin exists therefore fails. NULL names form one group, so two
            // NULLs also count as duplicates. Because the whole table is checked, an existing
            // duplicate makes every later insert or update of Benutzer fail until it is removed.
            ddDef.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            ddDef.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            ddDef.CommandCreate += "BEGIN\r\n";
            ddDef.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            ddDef.CommandCreate += "\tBEGIN\r\n";
            ddDef.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            ddDef.CommandCreate += "\t  ROLLBACK\r\n";
            ddDef.CommandCreate += "\tEND\r\n";
            ddDef.CommandCreate += "END\r\n";

            ddDef.CommandDrop = "";
            // As for every trigger here, dropping by name first checks sys.triggers, so recreating
            // from this list can run the drop before the create whether or not the trigger already
            // exists.
            ddDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            ddDef.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(ddDef);
            #endregion
        }
    }
}
