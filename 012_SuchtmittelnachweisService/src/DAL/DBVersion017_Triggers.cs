/*
 * Builds the SQL Server trigger scripts for schema version 017 and appends them to lstTriggers.
 * Each of the twelve triggers gets one DBDefinition that holds its name, a CREATE TRIGGER script
 * and a DROP script guarded by IF EXISTS. InitTriggers writes each script by string concatenation
 * with CRLF breaks and adds the objects in the order the blocks appear. The triggers keep a
 * derived name current through UpdateGesamtBezeichnung, stamp DatendienstGuid on new rows, reject
 * later changes or deletions of Beleg, Position and Dokument rows with an error and a rollback,
 * renumber the queue order in TemporaryScan, fill year maxima in Protokoll and keep user names
 * unique regardless of case. Nothing here runs the scripts; they are only stored in lstTriggers.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BLL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion017 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Every block follows the same order: new DBDefinition, Name, CommandCreate, CommandDrop,
        /// then lstTriggers.Add. The Name string, the name in CREATE TRIGGER and the name tested in
        /// the drop guard are three separate literals. Renaming a trigger therefore means editing
        /// all three, or the drop script will look for a name that no longer exists.
        /// </summary>
        public void InitTriggers()
        {
            // DBDefinition is a reference type, since it is initialised with null. Each block must
            // therefore create a fresh instance, because changing one object after Add would
            // rewrite an entry already in lstTriggers.
            DBDefinition tDBDefinition = null;

            //------------------------------------------------------------------------
            // StaerkeStueck
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsStaerkeStueck";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            // Every fragment ends with \r\n because the SQL uses -- line comments; without the
            // break, a trailing comment would swallow the next fragment. T-SQL requires CREATE
            // TRIGGER to start its own batch, so this string has to be sent alone and not joined
            // with the drop script.
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor walks the inserted pseudo-table joined to Suchtmittel on SuchtmittelNr,
            // so a multi-row INSERT is handled row by row. A StaerkeStueck row with no matching
            // Suchtmittel drops out of the inner join and gets no call. LOCAL limits the cursor
            // name to this trigger execution.
            tDBDefinition.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            tDBDefinition.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            tDBDefinition.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            tDBDefinition.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            tDBDefinition.CommandCreate += "    \r\n";
            tDBDefinition.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "    \r\n";
            // The six selected columns go into the variables by position, not by name:
            // StaerkeDisplay lands in @StaerkeAngabe, and HatStueckzahl comes before Stueckzahl in
            // both lists. Reordering the SELECT without reordering the FETCH lists would mix up
            // the values.
            tDBDefinition.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "    \r\n";
            // @@FETCH_STATUS is 0 while a row was read. The first FETCH above and the FETCH at the
            // end of the loop form the usual cursor pattern, so an empty inserted set skips the
            // loop without any procedure call.
            tDBDefinition.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            tDBDefinition.CommandCreate += "    BEGIN\r\n";
            // Arguments reach UpdateGesamtBezeichnung by position, one call per row, so a five-row
            // insert runs the procedure five times.
            tDBDefinition.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "    END\r\n";
            tDBDefinition.CommandCreate += "    \r\n";
            // The cursor is released before the GUID update below, which runs once for the whole
            // statement and not once per row.
            tDBDefinition.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "    \r\n";
            // Only rows of this statement whose DatendienstGuid is still NULL get newid(), so a
            // row inserted with an explicit GUID keeps it. If this UPDATE fires
            // trUpdStaerkeStueck, that trigger's UPDATE(StueckZahl) test is false because only
            // DatendienstGuid is set, so no second round of UpdateGesamtBezeichnung calls follows.
            tDBDefinition.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            // Looking up the name in sys.triggers makes the drop script do nothing when the
            // trigger is absent, so it can run whether or not the trigger was created before.
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            // The position in lstTriggers follows the order of these blocks in the method.
            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // StaerkeStueck
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trUpdStaerkeStueck";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "AFTER UPDATE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true when the column is in the statement's SET list, even if
            // the value stays the same. Updates that touch only other columns skip the whole body,
            // including the cursor.
            tDBDefinition.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            tDBDefinition.CommandCreate += "    BEGIN\r\n";
            // Same row-by-row walk as in trInsStaerkeStueck, but over the new values in inserted
            // after the update; there is no DatendienstGuid step here.
            tDBDefinition.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            tDBDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            tDBDefinition.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            tDBDefinition.CommandCreate += "        BEGIN\r\n";
            tDBDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "        END\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            tDBDefinition.CommandCreate += "    END\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Suchtmittel
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trUpdSuchtmittel";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            tDBDefinition.CommandCreate += "AFTER UPDATE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Runs the refresh when Bezeichnung or Einheit is in the SET list. Because these
            // columns live on Suchtmittel, every StaerkeStueck row that belongs to an updated
            // Suchtmittel has to be recalculated.
            tDBDefinition.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            tDBDefinition.CommandCreate += "    BEGIN\r\n";
            tDBDefinition.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            tDBDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Here the join fans out from the updated Suchtmittel rows to their StaerkeStueck
            // rows. Updating one Suchtmittel with three StaerkeStueck rows gives three cursor rows
            // and three procedure calls, while a Suchtmittel with no StaerkeStueck gives none.
            tDBDefinition.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            tDBDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            tDBDefinition.CommandCreate += "        BEGIN\r\n";
            tDBDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            tDBDefinition.CommandCreate += "        END\r\n";
            tDBDefinition.CommandCreate += "        \r\n";
            tDBDefinition.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            tDBDefinition.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            tDBDefinition.CommandCreate += "    END\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Suchtmittel
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            // Suchtmittel carries two triggers: trUpdSuchtmittel above for the name refresh, and
            // this one, which only stamps the GUID on insert.
            tDBDefinition.Name = "trInsSuchtmittel";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            tDBDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // The IN list limits the update to rows of the triggering statement, and the IS NULL
            // test leaves supplied GUIDs untouched.
            tDBDefinition.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Lieferant
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsLieferant";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            tDBDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // Same GUID stamping as for Suchtmittel, keyed on LieferantNr.
            tDBDefinition.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // SubstanzUmrechnung
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsSubstanzUmrechnung";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            tDBDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // Same GUID stamping, keyed on SubstanzUmrechnungNr.
            tDBDefinition.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Position
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsUpdPosition";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // One trigger covers INSERT, UPDATE and DELETE, so the checks below tell the cases
            // apart through the inserted and deleted tables. Only deleted filled means a delete,
            // both filled means an update, and only inserted filled means an insert.
            tDBDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // INSERT ... EXEC captures the result set of spCheckConsistencyPosition in this table
            // variable, which takes a single integer column.
            tDBDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable switches off the consistency procedure here and
            // spUpdateChangesetInformation further down. The table is only tested for rows; its
            // contents are not read.
            tDBDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            tDBDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            // A result of 0 rolls back at once. When the check was skipped, the table is empty and
            // the subquery yields NULL, so the comparison is not true and control goes to ELSE.
            // The rules below therefore still run while checks are disabled.
            tDBDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "\tELSE\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects failures so that each broken rule raises its own message before one
            // shared ROLLBACK at the end. A raiserror with severity 16 does not stop the trigger
            // by itself.
            tDBDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            tDBDefinition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted to deleted on PositionNr matches only updated rows, so plain
            // inserts and deletes never hit this test. For example, a row whose Sig_Erfasser goes
            // from NULL to a value is rejected.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // The mirror case: a row that had a Sig_Erfasser and now has NULL.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            tDBDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            tDBDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            tDBDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps keys that are in deleted but not in inserted, which only a real delete
            // produces; on an update both tables hold the same PositionNr and the result is empty.
            // For example, deleting rows 5 and 6 where row 6 has ReorgFlag 1 still fails because
            // row 5 has ReorgFlag 0, while deleting only row 6 passes.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The column-list test is only a gate. The comparison below checks actual value
            // changes, so setting Menge to its current value passes.
            tDBDefinition.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Rows whose old ReorgFlag is not 0 are exempt from the whole comparison.
            tDBDefinition.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\tAND\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t(\r\n";
            // Menge and PositionsNummer are compared directly. The other columns go through ISNULL
            // with -9999999, so NULL to NULL counts as equal and NULL to a value counts as a
            // change.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // A change of AbgabeStueck is an error unless one of the two exceptions below holds.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // The first exception applies when the old AbgabeStueck was NULL and the absolute
            // value of the new one equals the absolute value of the old StueckVoll. For example,
            // with StueckVoll 20, changing AbgabeStueck from NULL to -20 passes, while NULL to 15
            // fails.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            // The second exception applies when AbgabeStueck is cleared to NULL and its old
            // absolute value matched StueckVoll. For example, with StueckVoll 20, changing 20 to
            // NULL passes, while 12 to NULL fails.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            // LagerstandSG3 uses the same NULL sentinel as AbgabeStueck.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            // This is the single rollback point for all the rules above. A ROLLBACK inside a
            // trigger undoes the triggering statement together with the surrounding transaction.
            tDBDefinition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\tROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tELSE\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only when every rule passed and checks are not
            // disabled, so it is never called for a rejected change.
            tDBDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            tDBDefinition.CommandCreate += "\t\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Dokument
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trDelDokument";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            tDBDefinition.CommandCreate += "AFTER DELETE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // Any deleted row with ReorgFlag 0 rejects the whole DELETE statement; rows with
            // another ReorgFlag value, or NULL, pass. For example, deleting three documents where
            // one has ReorgFlag 0 removes none of them.
            tDBDefinition.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            // The error is raised first so the client receives a reason, and then ROLLBACK undoes
            // the delete.
            tDBDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Beleg
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsUpdBeleg";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Same layout as trInsUpdPosition: the consistency procedure, rule checks that collect
            // @bAllOk, a single rollback, then the changeset procedure.
            tDBDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            // Calls the same spCheckConsistencyPosition as the Position trigger. The empty-table
            // fallthrough also applies here while TemporaryCheckDisable has rows.
            tDBDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            tDBDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            tDBDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "\tELSE\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            tDBDefinition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            tDBDefinition.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            tDBDefinition.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            tDBDefinition.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            // @OUT holds the message text for the three date rules that follow.
            tDBDefinition.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            // Applies to inserted or updated rows with ReorgFlag 0. For example, a Beleg dated in
            // year Y but booked with Jahr Y+1 is rejected.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            tDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            tDBDefinition.CommandCreate += "\t\t  \r\n";
            tDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted limits this rule to pure inserts, so existing Belege can still
            // be updated after their year is closed.
            tDBDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Abschluss rows with Typ 2 and Status 1 act as closed years, and a closure for year Y
            // blocks new Belege for Y and for every earlier year. For example, with year Y closed,
            // an insert with Jahr Y-1 or Y fails, while Jahr Y+1 passes.
            tDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            tDBDefinition.CommandCreate += "\t\t  \r\n";
            tDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            tDBDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // BelegArt 102 is exempt from the stocktaking rule; this rule also applies to inserts
            // only.
            tDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            tDBDefinition.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // An Abschluss with Typ 1 and Status 1 dated after the Beleg blocks it unless both
            // fall on the same calendar day. Year, month and day are compared separately, so the
            // time of day is ignored. For example, with a stocktaking on day D, a Beleg on D
            // passes, a Beleg on D-1 fails, and a Beleg on D+1 passes because the Abschluss is not
            // later.
            tDBDefinition.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            tDBDefinition.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            tDBDefinition.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            tDBDefinition.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            tDBDefinition.CommandCreate += "\t\t                                                        )\r\n";
            tDBDefinition.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            tDBDefinition.CommandCreate += "\t\t  \r\n";
            tDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // As for Position, the join on BelegNr restricts the signature rules to updated rows.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            tDBDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            tDBDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            tDBDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT finds BelegNr values that disappeared, which only a delete can produce; an
            // update keeps the same key on both sides.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This rule scans the whole Beleg table, not only the changed rows. Rows are grouped
            // by the Beleg they reference and by a bucket that is 1 for BelegArt 2 or 5 and 0
            // otherwise, and two rows in one bucket pointing at the same Beleg fail. For example,
            // two rows with Korrigiert 7 and BelegArt 2 and 5 share bucket 1 and fail, while
            // BelegArt 2 and 1 fall into different buckets and pass.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            // The same grouping is applied to KorrigiertVon.
            tDBDefinition.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // AnbruchZu links to another Beleg, whose Jahr must equal the new row's Jahr. A target
            // with a NULL Jahr passes, and so does a NULL AnbruchZu, because the join then finds
            // no match.
            tDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns are guarded whatever the ReorgFlag or signature state is.
            tDBDefinition.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // BelegNummer maps NULL to -1, so giving a number to a row that had none counts as a
            // change; the other three columns are compared directly.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t  )\r\n";
            tDBDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            // The gate lists RezeptNummer, SGVignetteNummer, KundeNr and LieferantNr, but the
            // comparison below tests only Korrigiert and AnbruchZu, so only changes to those two
            // are rejected. LieferantNr counts toward the gate only while TemporaryCheckDisable is
            // empty.
            tDBDefinition.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            tDBDefinition.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            tDBDefinition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Sig_Signator set on both sides means the row was already signed. A row that this
            // very update signs has NULL in deleted and is not caught. For example, changing
            // Korrigiert from NULL to 12 on a signed row with ReorgFlag 0 fails, while the same
            // change on an unsigned row passes.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // NULL maps to -1 on both sides, so setting or clearing the reference counts as a
            // change.
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            // One rollback for all failed Beleg rules, as in the Position trigger.
            tDBDefinition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\tROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tELSE\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            tDBDefinition.CommandCreate += "\t\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // TemporaryScan
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            // This name uses the trg prefix, unlike the others, and the CREATE and drop strings
            // must repeat that exact spelling.
            tDBDefinition.Name = "trgInsTemporaryScan";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            // The body runs on INSERT, UPDATE and DELETE. On a DELETE, inserted is empty, so the
            // guard below is met and the queues are renumbered.
            tDBDefinition.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            tDBDefinition.CommandCreate += "AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            tDBDefinition.CommandCreate += "\tDECLARE @CallId INT\r\n";
            // Each firing takes the next CallId, starting at 1 when trgDebug is empty, so the
            // before and after snapshots of one firing can be grouped together.
            tDBDefinition.CommandCreate += "\tSELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // If any row written by the statement has a SortOrderId of 300000 or more, the trigger
            // does nothing at all, including the changeset refresh at the end.
            tDBDefinition.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            tDBDefinition.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            // Queues 0 through 6 are processed one after another in seven passes; rows in any
            // other QueueId are never renumbered.
            tDBDefinition.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            tDBDefinition.CommandCreate += "\t\tBEGIN\r\n";
            // Takes a snapshot of the queue before reordering, marked with Before 1; the matching
            // snapshot after reordering uses Before 0.
            tDBDefinition.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            tDBDefinition.CommandCreate += "\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // A written value from -1 to -49999 is read as a requested 1-based position. Only one
            // such row per queue is handled in a firing, picked by TOP 1 without an ORDER BY.
            tDBDefinition.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            tDBDefinition.CommandCreate += "\t\t\t       FROM inserted \r\n";
            tDBDefinition.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            tDBDefinition.CommandCreate += "\t\t\t         AND SortOrderId BETWEEN -49999 AND -1\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            tDBDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            tDBDefinition.CommandCreate += "\t\t\t(\r\n";
            // Numbers only the non-negative rows of the queue, by SortOrderId and then
            // TemporaryScanId, and takes the row at the requested position.
            tDBDefinition.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t(\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t)\r\n";
            // The row to move is found by its negative SortOrderId value.
            tDBDefinition.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            tDBDefinition.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            tDBDefinition.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // The queue is then renumbered 10, 20, 30 and so on. Because the steps leave gaps, the
            // value one below a neighbour that was set above ends up just before that neighbour.
            tDBDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            tDBDefinition.CommandCreate += "\t\t\tFROM\r\n";
            tDBDefinition.CommandCreate += "\t\t\t(\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            // The CASE forms three buckets: 0 for any value other than 0 that is above -50000, 1
            // for 0, and 2 for -50000 and below. For example, SortOrderIds 20, 0, 10 and -60000
            // come out ordered 10, 20, 0, -60000 and are set to 10, 20, 30 and 40.
            tDBDefinition.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            tDBDefinition.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Rows with a ClientAliveSystemId are left out, so they keep their SortOrderId and
            // take no slot in the numbering.
            tDBDefinition.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            tDBDefinition.CommandCreate += "\t\t\t)x\r\n";
            tDBDefinition.CommandCreate += "\t\t\tWHERE\r\n";
            tDBDefinition.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            tDBDefinition.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            // Takes the after-snapshot with Before 0 under the same CallId.
            tDBDefinition.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            tDBDefinition.CommandCreate += "\t\t\t\r\n";
            tDBDefinition.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            tDBDefinition.CommandCreate += "\t\tEND\r\n";
            // TemporaryScanChangeset is emptied and then refilled with exactly one row per firing.
            tDBDefinition.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            tDBDefinition.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            // Stores the largest LastChanged cast to bigint, or 0 when the table is empty,
            // together with the row count of TemporaryScan across all queues.
            tDBDefinition.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Protokoll
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsProtokoll";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            tDBDefinition.CommandCreate += "AFTER INSERT AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            tDBDefinition.CommandCreate += "\tUPDATE Protokoll \r\n";
            // Each of the four values is a MAX over Position joined to Beleg, for a year read from
            // the same Protokoll row. A year with no positions yields NULL.
            tDBDefinition.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            tDBDefinition.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            tDBDefinition.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            tDBDefinition.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            // Limited to the inserted Protokoll rows, and only to those with both BuchungsJahr and
            // ErstesOffenesJahr set; other rows keep the values they were inserted with.
            tDBDefinition.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            tDBDefinition.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(tDBDefinition);

            //------------------------------------------------------------------------
            // Benutzer
            //------------------------------------------------------------------------
            tDBDefinition = new DBDefinition();
            tDBDefinition.Name = "trInsUpdBenutzer";

            // --------------------------------
            // Create
            // --------------------------------
            tDBDefinition.CommandCreate = "";
            tDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            // Fires on INSERT and UPDATE only, so deleting users is not checked.
            tDBDefinition.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            tDBDefinition.CommandCreate += "BEGIN\r\n";
            // Checks the whole Benutzer table, not just the changed rows, and uses LOWER so names
            // that differ only in case collide. For example, inserting admin while Admin exists
            // fails.
            tDBDefinition.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            tDBDefinition.CommandCreate += "\tBEGIN\r\n";
            tDBDefinition.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            // ROLLBACK undoes the insert or rename that produced the duplicate.
            tDBDefinition.CommandCreate += "\t  ROLLBACK\r\n";
            tDBDefinition.CommandCreate += "\tEND\r\n";
            tDBDefinition.CommandCreate += "END\r\n";

            // --------------------------------
            // Drop
            // --------------------------------
            tDBDefinition.CommandDrop = "";
            tDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            tDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            // This is the last entry; the list now holds the twelve definitions in the order built
            // above.
            lstTriggers.Add(tDBDefinition);
        }
    }
}
