/*
 * Builds the SQL Server trigger definitions for this database version and appends them to
 * lstTriggers; InitTriggers only assembles text and executes nothing itself. Each DBDefinition
 * gets a Name, a CREATE TRIGGER script and a DROP script guarded by a sys.triggers lookup. The
 * triggers fall into groups. Some recompute per-row labels through UpdateGesamtBezeichnung, and
 * some assign DatendienstGuid to new rows. Others reject changes to booked Position, Beleg and
 * Dokument rows, renumber TemporaryScan queues, fill maxima on new Protokoll rows, or keep user
 * names unique. Definitions are added in the order written here.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using DAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion030 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstTriggers with one DBDefinition per trigger, in a fixed order. Each block
        /// follows the same three steps: create a fresh object, concatenate the CREATE text line by
        /// line with CRLF endings, then set CommandDrop and add the object. Calling the method
        /// twice appends a second set of entries, because nothing here clears or checks the list
        /// first.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for every trigger. Each block must assign a new DBDefinition
            // before it sets any property. The list holds references, so writing into the previous
            // object would overwrite a definition that was already added.
            DBDefinition dbTrigger = null;

            //========================================================================================================
            //                                          Triggers
            //=======================================================================================================

            dbTrigger = new DBDefinition();
            // The trigger runs AFTER INSERT on StaerkeStueck. It calls UpdateGesamtBezeichnung
            // once for each inserted row, then gives any new row that lacks one a DatendienstGuid.
            dbTrigger.Name = "trInsStaerkeStueck";
            dbTrigger.CommandCreate = "";
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A LOCAL cursor is visible only inside this trigger, so a cursor of the same name in
            // the calling batch cannot clash with it. The join to Suchtmittel on SuchtmittelNr
            // supplies the parent columns that the procedure call needs. An inserted row with no
            // matching Suchtmittel produces no cursor row, so the procedure is not called for it.
            dbTrigger.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbTrigger.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            dbTrigger.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbTrigger.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            dbTrigger.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            dbTrigger.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            dbTrigger.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            dbTrigger.CommandCreate += "    \r\n";
            dbTrigger.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "    \r\n";
            // FETCH assigns by position, not by name. The select order StaerkeDisplay,
            // HatStueckzahl, Stueckzahl must line up with @StaerkeAngabe, @HatStueckZahl,
            // @StueckZahl. Reordering either list alone would pass values to the wrong parameters
            // without any error.
            dbTrigger.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "    \r\n";
            // @@FETCH_STATUS stays 0 while the last fetch returned a row. A single INSERT of three
            // rows therefore makes three EXEC calls, one per row. The second FETCH at the end of
            // the loop body is what moves the cursor on; without it the loop would never end.
            dbTrigger.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            dbTrigger.CommandCreate += "    BEGIN\r\n";
            dbTrigger.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "    END\r\n";
            dbTrigger.CommandCreate += "    \r\n";
            // CLOSE followed by DEALLOCATE releases the cursor before the trigger goes on. The
            // order matters: a cursor must be closed before it is deallocated.
            dbTrigger.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "    \r\n";
            // Only rows from this INSERT that still have a NULL DatendienstGuid get newid(), so a
            // value supplied by the caller is kept. This update changes only DatendienstGuid. If
            // trUpdStaerkeStueck fires for it, UPDATE(StueckZahl) is false there, so that
            // trigger's cursor work is skipped.
            dbTrigger.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            // The existence check against sys.triggers lets the drop script run on a database
            // where the trigger is missing, without raising an error.
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trUpdStaerkeStueck";
            dbTrigger.CommandCreate = "";
            // The trigger runs AFTER UPDATE on StaerkeStueck. It repeats the per-row
            // UpdateGesamtBezeichnung call from the insert trigger, but only when StueckZahl is
            // part of the statement.
            dbTrigger.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            dbTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) checks whether the column appears in the SET list, not whether
            // its value changed. Setting StueckZahl to its current value still runs the cursor,
            // while an update of other columns only skips it entirely.
            dbTrigger.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            dbTrigger.CommandCreate += "    BEGIN\r\n";
            dbTrigger.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The cursor reads from inserted, so the procedure gets the values after the update,
            // joined to Suchtmittel exactly as in the insert trigger.
            dbTrigger.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            // The variable order in the FETCH matches the insert trigger. The cursor name differs
            // so each trigger declares its own cursor.
            dbTrigger.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbTrigger.CommandCreate += "        BEGIN\r\n";
            dbTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "        END\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            dbTrigger.CommandCreate += "    END\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trUpdSuchtmittel";
            dbTrigger.CommandCreate = "";
            // The trigger runs AFTER UPDATE on Suchtmittel. A change of the parent's Bezeichnung
            // or Einheit is pushed to every StaerkeStueck row that belongs to it.
            dbTrigger.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            dbTrigger.CommandCreate += "AFTER UPDATE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The body runs when either column appears in the SET list. An update that touches
            // only other Suchtmittel columns does no cursor work.
            dbTrigger.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            dbTrigger.CommandCreate += "    BEGIN\r\n";
            dbTrigger.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            dbTrigger.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The join goes the other way from the StaerkeStueck triggers: each updated
            // Suchtmittel row is joined to all of its StaerkeStueck children. One updated
            // Suchtmittel with four children gives four procedure calls, and one with no children
            // gives none.
            dbTrigger.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbTrigger.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbTrigger.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbTrigger.CommandCreate += "        BEGIN\r\n";
            dbTrigger.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbTrigger.CommandCreate += "        END\r\n";
            dbTrigger.CommandCreate += "        \r\n";
            dbTrigger.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            dbTrigger.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            dbTrigger.CommandCreate += "    END\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsSuchtmittel";
            dbTrigger.CommandCreate = "";
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            // Assigns newid() only to rows from this INSERT whose DatendienstGuid is still NULL,
            // matching the StaerkeStueck insert trigger.
            dbTrigger.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsLieferant";
            dbTrigger.CommandCreate = "";
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            // Same DatendienstGuid rule for Lieferant, keyed by LieferantNr, so an explicitly
            // inserted GUID is not replaced.
            dbTrigger.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsSubstanzUmrechnung";
            dbTrigger.CommandCreate = "";
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            // Same DatendienstGuid rule for SubstanzUmrechnung, keyed by SubstanzUmrechnungNr.
            dbTrigger.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsUpdPosition";
            dbTrigger.CommandCreate = "";

            // The trigger fires for INSERT, UPDATE and DELETE on Position. It runs an overall
            // consistency check first, then a series of row rules, and finally rolls back once if
            // any rule failed.
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            // The table variable captures the result set returned by spCheckConsistencyPosition.
            // INSERT ... EXEC is the way to read a procedure's SELECT output into a variable.
            dbTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            // If TemporaryCheckDisable holds any row, the consistency procedure is not called and
            // the table variable stays empty.
            dbTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            // On an empty table variable the scalar subquery yields NULL, and NULL = 0 is not
            // true, so the ELSE branch runs. With checks disabled the row rules below are
            // therefore still applied. Only a returned Col1 of 0 takes the rollback path, and that
            // path raises no message of its own here.
            dbTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "\tELSE\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects the outcome of every rule. raiserror at severity 16 does not stop
            // the trigger, so all rules are evaluated. A statement that breaks three rules reports
            // three messages and is then rolled back once at the end.
            dbTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // inserted joined to deleted on PositionNr matches only updated rows. An INSERT has an
            // empty deleted table and a DELETE has an empty inserted table, so this rule and the
            // others that use the same join never fire for them. The MERGE hint forces a merge
            // join.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // The opposite case: a signer that was recorded before the update may not be cleared.
            // Together with the rule above, Sig_Erfasser can change between values but can never
            // move between NULL and non-NULL.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Any change of IstDokuZeile is rejected, in either direction, even though the message
            // names only one of them.
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT returns the PositionNr values that left the table. A plain UPDATE has the
            // same keys in both tables, so the result is empty. A DELETE of positions with
            // ReorgFlag 0 and 1 still fails, because the row with ReorgFlag 0 remains in the
            // result. Rows with ReorgFlag 1 may be deleted.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // The rows are joined to their Beleg. A position with IstDokuZeile 0 under a Beleg
            // with IstDokuBeleg 1 is rejected. This rule reads only inserted, so it applies on
            // insert and on update.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            // This mirrors the rule above: under a Beleg with IstDokuBeleg 0, a position with
            // IstDokuZeile 1 is rejected. Rows whose BelegNr matches no Beleg are not checked by
            // either rule.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // Menge <> 0 is unknown when Menge is NULL, so a documentation row with NULL Menge
            // passes. Only a non-zero value is rejected.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            // AbgabeStueck follows the same NULL behaviour: NULL passes, while any non-zero value
            // on a row with IstDokuZeile 1 is rejected.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            // A documentation row must have a NULL StaerkeStueckNr. Any referenced StaerkeStueck
            // is rejected, whatever its value.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() reports true for every column during an INSERT. The inner join to deleted
            // is empty then, however, so this block can only fail real updates in which one of the
            // four columns was assigned.
            dbTrigger.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Only rows whose old ReorgFlag is 0 are protected. If the row was already flagged
            // before the update, these columns may change.
            dbTrigger.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\tAND\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // NULL is replaced by -9999999 so that NULL compares equal to NULL and differs from
            // any real value. NULL to NULL counts as no change, while NULL to 5 counts as a
            // change.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // A change from NULL is allowed when the absolute new value equals the absolute
            // StueckVoll of the old row. For example, StueckVoll 20 and a new AbgabeStueck of -20
            // give 20 = 20, so the change is allowed; a new value of 15 is rejected.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            // Clearing works the same way: going back to NULL is allowed when the absolute old
            // AbgabeStueck equals the absolute old StueckVoll. Any other change of AbgabeStueck is
            // a violation.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            // LagerstandSG3 uses the same sentinel as AbgabeStueck, so setting or clearing a NULL
            // value counts as a change.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            dbTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            // The single ROLLBACK undoes the whole triggering statement, including rows that
            // passed every rule.
            dbTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tELSE\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only when all rules passed and
            // TemporaryCheckDisable is empty. A disabled check therefore also skips this call.
            dbTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbTrigger.CommandCreate += "\t\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trDelDokument";
            dbTrigger.CommandCreate = "";

            // The trigger runs AFTER DELETE on Dokument. If any deleted row has ReorgFlag 0, the
            // whole statement is rolled back. Deleting two documents, one flagged and one not,
            // removes neither. A delete of rows that all have ReorgFlag 1 passes.
            dbTrigger.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            dbTrigger.CommandCreate += "AFTER DELETE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            
            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsUpdBeleg";
            dbTrigger.CommandCreate = "";

            // Beleg gets the same framework as Position: the same consistency procedure and the
            // TemporaryCheckDisable switch, rules that only set @bAllOk, one rollback at the end,
            // and a final changeset call.
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            dbTrigger.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbTrigger.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            // As for Position, an empty table variable (checks disabled) yields NULL here, so the
            // row rules still run in the ELSE branch.
            dbTrigger.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tROLLBACK\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "\tELSE\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbTrigger.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            dbTrigger.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            dbTrigger.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            dbTrigger.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            dbTrigger.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            // The rule applies to inserted and updated rows with ReorgFlag 0. It fails when Jahr
            // differs from the calendar year of Datum, for example a Jahr one lower than
            // YEAR(Datum). Flagged rows are skipped by both subqueries.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbTrigger.CommandCreate += "\t\t  \r\n";
            dbTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted limits this check to INSERT statements. An existing Beleg is
            // not rejected because its year was closed later.
            dbTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // A new unflagged row fails when any Abschluss row with Typ 2 and Status 1 has a Jahr
            // equal to or later than the row's Jahr. A closing for a later year therefore also
            // blocks earlier years.
            dbTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbTrigger.CommandCreate += "\t\t  \r\n";
            dbTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbTrigger.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also limited to inserts. Rows with BelegArt 102 are exempt. Against Abschluss rows
            // with Typ 1 and Status 1, a booking fails when its Datum lies before DatumStichtag on
            // an earlier calendar day.
            dbTrigger.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            dbTrigger.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            dbTrigger.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            // Year, month and day are compared separately, so the time of day is ignored. If
            // DatumStichtag is at noon and Datum is the same morning, Stichtag > Datum holds but
            // all three parts are equal, so the booking passes. A Datum one day earlier fails.
            dbTrigger.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            dbTrigger.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            dbTrigger.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            dbTrigger.CommandCreate += "\t\t                                                        )\r\n";
            dbTrigger.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            dbTrigger.CommandCreate += "\t\t  \r\n";
            dbTrigger.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\r\n";
            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // These are the same Sig_Erfasser rules as for Position, keyed by BelegNr. They can
            // only fire for UPDATE statements, because the join needs rows in both inserted and
            // deleted.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            // Any change of IstDokuBeleg on an existing Beleg is rejected, in either direction.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbTrigger.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbTrigger.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT finds Beleg keys that disappeared. Removing a row with ReorgFlag 0 fails,
            // while rows with ReorgFlag 1 may be deleted.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This check scans the whole Beleg table, not only inserted, so it also runs after a
            // DELETE. The rows are grouped by the referenced Beleg and by class, where BelegArt 2
            // or 5 counts as 1 and all others as 0. Two rows with the same Korrigiert and BelegArt
            // 3 and 4 fall into one group of 2 and fail. One row with BelegArt 2 and one with
            // BelegArt 3 fall into separate groups and pass.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            // KorrigiertVon is grouped the same way. A violation in either column sets the error
            // flag.
            dbTrigger.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // AnbruchZu is joined to the referenced Beleg. A difference in Jahr fails, but a
            // target with NULL Jahr is skipped. Rows with NULL AnbruchZu find no partner and pass.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // A row whose Korrigiert points at a Beleg with IstDokuBeleg 1 is rejected, on insert
            // as well as on update.
            dbTrigger.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            dbTrigger.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // On an update that assigns one of these columns, any real change of value is
            // rejected. BelegNummer uses -1 as its NULL sentinel. This rule has no ReorgFlag
            // exemption, unlike the rule below it.
            dbTrigger.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t  )\r\n";
            dbTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";

            // The gate opens for assignments to any listed column. LieferantNr only counts while
            // TemporaryCheckDisable is empty. Of these columns, the comparison below looks at
            // Korrigiert and AnbruchZu, with -1 standing in for NULL.
            dbTrigger.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            dbTrigger.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            dbTrigger.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Sig_Signator must be non-NULL both before and after. A row that is signed in this
            // same statement can still receive its Korrigiert or AnbruchZu values.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            // A row whose old ReorgFlag is 1 may change these values even though it was already
            // signed.
            dbTrigger.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t)\r\n";
            dbTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            // As in the Position trigger, one ROLLBACK undoes the whole statement once any rule
            // has failed. Otherwise the changeset procedure runs, unless checks are disabled.
            dbTrigger.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tELSE\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbTrigger.CommandCreate += "\t\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbTrigger.CommandCreate += "\t\t\tEND\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trgInsTemporaryScan";
            dbTrigger.CommandCreate = "";
            // The trigger fires on every change to TemporaryScan. It renumbers the SortOrderId
            // values of queues 0 to 7 and then rewrites the single summary row in
            // TemporaryScanChangeset.
            dbTrigger.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            dbTrigger.CommandCreate += "AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            dbTrigger.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            dbTrigger.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // If any inserted row has SortOrderId 300000 or more, the trigger does nothing. A
            // DELETE has an empty inserted table, so the condition holds and the renumbering runs.
            dbTrigger.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            dbTrigger.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            // @iQueue runs from 0 to 7, one pass per queue, eight passes in total. Queue values
            // outside this range are never renumbered.
            dbTrigger.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            dbTrigger.CommandCreate += "\t\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbTrigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbTrigger.CommandCreate += "\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // A value between -50000 and 0, both exclusive, in this queue marks a row that asks to
            // move. Its absolute value is the target rank. TOP 1 picks only one such request per
            // queue and pass.
            dbTrigger.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            dbTrigger.CommandCreate += "\t\t\t       FROM inserted \r\n";
            dbTrigger.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            dbTrigger.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            dbTrigger.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The moving row takes the SortOrderId of the row currently at the target rank, minus
            // 1. With queue values 10, 20, 30, 40 and a request of -3, rank 3 holds 30, so the row
            // gets 29 and lands just before it.
            dbTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            dbTrigger.CommandCreate += "\t\t\t(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            dbTrigger.CommandCreate += "\t\t\t)\r\n";
            dbTrigger.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            dbTrigger.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            dbTrigger.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbering closes the gaps. In the example the row with 29 becomes 30 and the old
            // 30 becomes 40. Rows with a non-NULL ClientAliveSystemId keep their value.
            dbTrigger.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbTrigger.CommandCreate += "\t\t\tFROM\r\n";
            dbTrigger.CommandCreate += "\t\t\t(\r\n";
            dbTrigger.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            dbTrigger.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            // The sort key puts ordinary values first, then 0, then values at or below -50000.
            // Ties are broken by SortOrderId and TemporaryScanId. The values 10, 30, 0 and -60000
            // become 10, 20, 30 and 40 in that order.
            dbTrigger.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            dbTrigger.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            dbTrigger.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            dbTrigger.CommandCreate += "\t\t\t)x\r\n";
            dbTrigger.CommandCreate += "\t\t\tWHERE\r\n";
            dbTrigger.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbTrigger.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbTrigger.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbTrigger.CommandCreate += "\t\t\t\r\n";
            dbTrigger.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            dbTrigger.CommandCreate += "\t\tEND\r\n";
            // The summary table is emptied and refilled with exactly one row. Coalesce turns the
            // maximum over an empty TemporaryScan into 0, and COUNT(*) gives 0 then.
            dbTrigger.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            dbTrigger.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            dbTrigger.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            
            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsProtokoll";
            dbTrigger.CommandCreate = "";
            // For newly inserted Protokoll rows, the trigger stores the highest PositionNr and
            // JournalNummer of positions under Belege of ErstesOffenesJahr and of BuchungsJahr.
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "  UPDATE Protokoll \r\n";
            // Each value is a separate subquery that joins Position to Beleg on BelegNr. A year
            // with no positions leaves NULL in the corresponding column.
            dbTrigger.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbTrigger.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            dbTrigger.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbTrigger.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            dbTrigger.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows with a NULL BuchungsJahr or ErstesOffenesJahr are left unchanged, so all four
            // columns stay as they were inserted.
            dbTrigger.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            this.lstTriggers.Add(dbTrigger);

            dbTrigger = new DBDefinition();
            dbTrigger.Name = "trInsUpdBenutzer";
            dbTrigger.CommandCreate = "";
            // The trigger runs after INSERT or UPDATE on Benutzer and checks the whole table.
            // Grouping by LOWER(BenutzerName) compares names without regard to case, so "Admin"
            // and "admin" collide and the statement is rolled back.
            dbTrigger.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            dbTrigger.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            dbTrigger.CommandCreate += "BEGIN\r\n";
            dbTrigger.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            dbTrigger.CommandCreate += "\tBEGIN\r\n";
            dbTrigger.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            dbTrigger.CommandCreate += "\t  ROLLBACK\r\n";
            dbTrigger.CommandCreate += "\tEND\r\n";
            dbTrigger.CommandCreate += "END\r\n";

            dbTrigger.CommandDrop = "";
            dbTrigger.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            dbTrigger.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            // The last definition is added. The list now holds one entry for each trigger block
            // above, in the order the blocks appear.
            this.lstTriggers.Add(dbTrigger);

        }
    }
}
