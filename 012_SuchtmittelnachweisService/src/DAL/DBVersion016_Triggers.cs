/*
 * Builds the SQL Server trigger definitions for this database version. Each block fills one
 * DBDefinition with a trigger name, a CREATE TRIGGER script and a drop script, then appends it to
 * lstTriggers; this method only assembles the strings and runs none of them. The triggers fall
 * into groups: recomputing combined names through UpdateGesamtBezeichnung when StaerkeStueck or
 * Suchtmittel change, filling DatendienstGuid on insert, guarding Position, Beleg, Dokument and
 * Benutzer rows with ROLLBACK, re-sorting the TemporaryScan queues, and recording maxima in
 * Protokoll. Position and Beleg share one pattern: an optional consistency procedure, accumulated
 * rule checks, a single rollback, then changeset bookkeeping.
 */
using System.Collections.Generic;

using BLL;
using DAL;


namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion016 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends twelve definitions in the order the blocks appear. Each block must keep three
        /// names in step: Name, the name after CREATE TRIGGER, and the name in the drop script's
        /// sys.triggers lookup and DROP TRIGGER.
        /// </summary>
        public void InitTriggers()
        {
            // DBDefinition can be assigned null, so it is a reference type and the list holds
            // references. Each block must therefore create a new instance before setting fields;
            // otherwise it would overwrite the object the previous block already added.
            DBDefinition x = null;

            #region StaerkeStueck
            #region trInsStaerkeStueck
            // A fresh object per trigger; the one added above stays in the list unchanged.
            x = new DBDefinition();
            x.Name = "trInsStaerkeStueck";
            // Every script line ends in \r\n because a T-SQL -- comment runs to the end of its
            // line; without the break, the embedded German comments would swallow the statements
            // that follow them.
            x.CommandCreate = "";
            // SQL Server requires CREATE TRIGGER to be the first statement of its batch, so
            // nothing precedes it here and the drop is kept in a separate string.
            x.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            x.CommandCreate += "AFTER INSERT AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            x.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // LOCAL scopes the cursor to this trigger execution; it is closed and deallocated
            // below so the next firing can declare it again.
            x.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            // FETCH binds by position, so StaerkeDisplay lands in @StaerkeAngabe and HatStueckzahl
            // in @HatStueckZahl; the SELECT list and every INTO list must keep the same order.
            x.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // inserted holds the new StaerkeStueck rows; the inner join drops any row whose
            // SuchtmittelNr has no Suchtmittel, so no name is computed for it.
            x.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            x.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            x.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            x.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            x.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            x.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            x.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            x.CommandCreate += "    \r\n";
            x.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            x.CommandCreate += "    \r\n";
            // One fetch before the loop and one at the end of its body: @@FETCH_STATUS is 0 only
            // after a successful fetch, so an empty inserted set skips the loop entirely.
            x.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "    \r\n";
            x.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            x.CommandCreate += "    BEGIN\r\n";
            // Called once per cursor row with the six fetched values; a three-row INSERT runs the
            // procedure three times.
            x.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "    END\r\n";
            x.CommandCreate += "    \r\n";
            // Releasing the cursor here finishes the per-row work before the GUID step.
            x.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            x.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            x.CommandCreate += "    \r\n";
            // Rows inserted with a DatendienstGuid keep it; only those still NULL get newid(). If
            // this UPDATE fires trUpdStaerkeStueck, UPDATE(StueckZahl) is false there, so the
            // names are not recomputed a second time.
            x.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            // The existence check lets the drop script run without error when the trigger is
            // absent; the lookup matches by name alone.
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            lstTriggers.Add(x);
            #endregion
            #region trUpdStaerkeStueck
            x = new DBDefinition();
            x.Name = "trUpdStaerkeStueck";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            x.CommandCreate += "AFTER UPDATE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            x.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true when the column appears in the statement's SET list, even
            // if the value stays the same, and then applies to every row of the statement; an
            // UPDATE that sets only other columns skips the recalculation.
            x.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            x.CommandCreate += "    BEGIN\r\n";
            x.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            x.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // inserted holds the rows as they are after the update, so the new Stueckzahl is what
            // reaches UpdateGesamtBezeichnung.
            x.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            x.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            x.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            x.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            x.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            x.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            x.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            x.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            x.CommandCreate += "        BEGIN\r\n";
            // Same per-row call as the insert trigger, so inserts and count changes produce names
            // the same way.
            x.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "        END\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            x.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            x.CommandCreate += "    END\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Suchtmittel
            #region trUpdSuchtmittel
            x = new DBDefinition();
            x.Name = "trUpdSuchtmittel";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            x.CommandCreate += "AFTER UPDATE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            x.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // Either column in the SET list starts the recalculation; other Suchtmittel updates
            // leave StaerkeStueck untouched.
            x.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            x.CommandCreate += "    BEGIN\r\n";
            x.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            x.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The join runs the other way than in the StaerkeStueck triggers: each updated
            // Suchtmittel yields one cursor row per StaerkeStueck row that references it. A
            // Suchtmittel with three StaerkeStueck rows causes three procedure calls; one with
            // none causes none.
            x.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            x.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            x.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            x.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            x.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            x.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            x.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            x.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            x.CommandCreate += "        BEGIN\r\n";
            // The select leaves Bezeichnung and Einheit unqualified, and this trigger tests them
            // as Suchtmittel columns, so they resolve to the inserted side and each call receives
            // the new values.
            x.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            x.CommandCreate += "        END\r\n";
            x.CommandCreate += "        \r\n";
            x.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            x.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            x.CommandCreate += "    END\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(x);
            #endregion
            #region trInsSuchtmittel
            x = new DBDefinition();
            x.Name = "trInsSuchtmittel";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            x.CommandCreate += "AFTER INSERT AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Same rule as for StaerkeStueck: only rows of this insert whose DatendienstGuid is
            // still NULL receive newid().
            x.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Lieferant
            #region trInsLieferant
            x = new DBDefinition();
            x.Name = "trInsLieferant";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            x.CommandCreate += "AFTER INSERT AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Same GUID fill, keyed on LieferantNr.
            x.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion
            
            #region SubstanzUmrechnung
            #region trInsSubstanzUmrechnung
            x = new DBDefinition();
            x.Name = "trInsSubstanzUmrechnung";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            x.CommandCreate += "AFTER INSERT AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Same GUID fill, keyed on SubstanzUmrechnungNr.
            x.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Position
            #region trInsUpdPosition
            x = new DBDefinition();
            x.Name = "trInsUpdPosition";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // For an insert deleted is empty, for a delete inserted is empty, and only an update
            // fills both; the change checks below join the two on PositionNr for that reason.
            x.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Receives the consistency procedure's result; it stays empty when the procedure is
            // not run.
            x.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            x.CommandCreate += "\t\r\n";
            x.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            // INSERT ... EXEC captures the procedure's result set, so that set must have one
            // column convertible to int.
            x.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            x.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "\t\r\n";
            // A result of 0 rolls back before any row rule runs. If TemporaryCheckDisable has any
            // row, the table variable is empty, the subquery yields NULL and NULL = 0 is not true,
            // so the ELSE branch runs: the row rules still apply and only the procedure and the
            // changeset update are skipped.
            x.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            // ROLLBACK inside a trigger undoes the whole transaction containing the statement,
            // including earlier work of an outer transaction.
            x.CommandCreate += "\t\tROLLBACK\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "\tELSE\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            // Starts at 1 and every failed rule clears it, so all rules are checked and reported
            // before one rollback decides the statement.
            x.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            x.CommandCreate += "\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // The inner join keeps only updated rows; inserts and deletes produce no pairs, so a
            // new row may arrive already carrying Sig_Erfasser.
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            x.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            // Severity 16 reports the error without leaving the trigger, so later rules still run
            // and may add their own messages; the rollback comes at the end.
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\t\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            x.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            x.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            x.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            x.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps old keys that do not reappear. A DELETE of PositionNr 5 with ReorgFlag
            // 0 leaves 5 in the result and fails; an UPDATE of row 5 lists 5 on both sides and
            // passes; rows with ReorgFlag 1 may be deleted.
            x.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() tests only whether a column is in the statement's column list; for an
            // INSERT it is true, but deleted is then empty and the join below finds nothing.
            x.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Only rows that had ReorgFlag 0 before the update are protected; a row with ReorgFlag
            // 1 may change any of these columns.
            x.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            x.CommandCreate += "\t\t\t\t\tAND\r\n";
            x.CommandCreate += "\t\t\t\t\t(\r\n";
            x.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL maps NULL to the same value on both sides, so NULL against NULL counts as
            // equal and NULL against a number as a change.
            x.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            x.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // Example with an old StueckVoll of 20: AbgabeStueck going from NULL to 20 or to -20
            // passes, because Abs compares magnitudes; NULL to 15 is rejected. Both exceptions use
            // StueckVoll from deleted, the value before the update.
            x.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            // The reverse case: an old AbgabeStueck of 20 or -20 may be cleared to NULL when the
            // old StueckVoll is 20; clearing 15 is rejected.
            x.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            x.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            x.CommandCreate += "\t\t\t\t\t\t)\r\n";
            x.CommandCreate += "\t\t\t\t\t)\r\n";
            x.CommandCreate += "\t\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            x.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            x.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            // The message is held in an nvarchar(100), so a longer text assigned here would be cut
            // to 100 characters.
            x.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            x.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            x.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            x.CommandCreate += "\t\t\t\t\r\n";
            x.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\t\tEND\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            // One ROLLBACK covers every failed rule above, however many messages were raised.
            x.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\tROLLBACK\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\tELSE\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            // The changeset procedure runs only after all rules passed and only while
            // TemporaryCheckDisable is empty, so suspending checks also suspends this bookkeeping.
            x.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            x.CommandCreate += "\t\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            x.CommandCreate += "\t\t\tEND\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Dokument
            #region trDelDokument
            x = new DBDefinition();
            x.Name = "trDelDokument";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            x.CommandCreate += "AFTER DELETE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Any deleted Dokument with ReorgFlag 0 aborts the entire DELETE: removing one such
            // row together with ten rows flagged 1 rolls back all eleven.
            x.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            x.CommandCreate += "\t\tROLLBACK\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Beleg
            #region trInsUpdBeleg
            x = new DBDefinition();
            x.Name = "trInsUpdBeleg";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Same skeleton as trInsUpdPosition: optional consistency procedure, accumulated
            // rules, one rollback, then the changeset update when checks are enabled.
            x.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            x.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            x.CommandCreate += "\t\r\n";
            x.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            // The same procedure as in the Position trigger; its int result decides the early
            // rollback in the same way.
            x.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "\t\r\n";
            x.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\tROLLBACK\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "\tELSE\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            x.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            x.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            x.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            x.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            // Shared by the three date rules below; each sets it before raising.
            x.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // Applies to inserted and updated rows alike: with ReorgFlag 0, Jahr must equal the
            // year of Datum. A row whose Jahr is one above the year of its Datum fails; rows with
            // ReorgFlag 1 are not checked.
            x.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            x.CommandCreate += "\t\t  \r\n";
            x.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // An empty deleted table means the statement was an INSERT, so the closed-year and
            // inventory rules skip updates.
            x.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // A row fails when some Abschluss row with Typ 2 and Status 1 has Jahr greater than or
            // equal to its Jahr: with such a row for year N, inserting Jahr N or earlier fails and
            // Jahr N+1 passes.
            x.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            x.CommandCreate += "\t\t  \r\n";
            x.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            x.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Rows with BelegArt 102 are exempt from the inventory rule; the matching Abschluss
            // rows are those with Typ 1 and Status 1.
            x.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            x.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // Year, month and day are compared separately, so only the calendar day counts: a
            // Stichtag on the evening of day D and a Datum that morning satisfy > but match on all
            // three parts and pass, while a Datum on the day before fails.
            x.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            x.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            x.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            x.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            x.CommandCreate += "\t\t                                                        )\r\n";
            x.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            x.CommandCreate += "\t\t  \r\n";
            x.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // As for Position, only rows present before and after an update are compared, here
            // keyed on BelegNr.
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            x.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\t\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            x.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            x.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            x.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            x.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Same EXCEPT rule as for Position: an old BelegNr with ReorgFlag 0 that is missing
            // from inserted means a delete and fails.
            x.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Reads the whole Beleg table, not just the changed rows, so a duplicate that existed
            // before the statement also fails it. Rows group by Korrigiert and by whether BelegArt
            // is 2 or 5: two rows with Korrigiert 7 and BelegArt 2 and 5 share class 1 and fail;
            // BelegArt 2 and 1 fall into classes 1 and 0 and pass.
            x.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            // The same grouping applied to KorrigiertVon; a group of two or more in either query
            // fails the rule.
            x.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // The join reads Beleg as it stands after the statement, so the referenced row may
            // come from the same statement. A row with Jahr N whose AnbruchZu points to a Beleg of
            // Jahr N-1 fails; a referenced Beleg with NULL Jahr passes.
            x.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            x.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\t\t\r\n";
            x.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns are fixed for every updated row; unlike the signed-change block
            // below, no ReorgFlag or signature exception applies.
            x.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            x.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            x.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // ISNULL(..., -1) on both sides makes a change between NULL and a number count as a
            // difference, while two NULLs compare equal.
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            x.CommandCreate += "\t\t\t\t\t  )\r\n";
            x.CommandCreate += "\t\t\tBEGIN\r\n";
            // Declared inside the IF, but T-SQL variables live for the whole batch; the next block
            // therefore uses the separate name @ErrorText2, since declaring the same name twice
            // fails.
            x.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            x.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            x.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            x.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\t\tEND\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            // Any listed column in the statement opens the block, LieferantNr only while
            // TemporaryCheckDisable is empty. Inside, only the Korrigiert and AnbruchZu values are
            // compared.
            x.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            x.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            x.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            x.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            x.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Both versions must carry Sig_Signator, so the update that first sets the signature,
            // or one that removes it, is not blocked here.
            x.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            // Example: a signed Beleg with Korrigiert NULL updated to Korrigiert 12 compares -1
            // with 12 and fails.
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            x.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            // Rows that had ReorgFlag 1 before the update may change these values even when
            // signed.
            x.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            x.CommandCreate += "\t\t\t\t\t)\r\n";
            x.CommandCreate += "\t\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            x.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            x.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            x.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            x.CommandCreate += "\t\t\tEND\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\t\r\n";
            // One rollback for all failed Beleg rules; otherwise the changeset update follows
            // under the same TemporaryCheckDisable condition as for Position.
            x.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\tROLLBACK\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\t\tELSE\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            x.CommandCreate += "\t\t\tBEGIN\r\n";
            x.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            x.CommandCreate += "\t\t\tEND\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region TemporaryScan
            #region trgInsTemporaryScan
            x = new DBDefinition();
            x.Name = "trgInsTemporaryScan";
            x.CommandCreate = "";
            // Re-sorts every queue, not only the ones the statement touched, and logs each queue's
            // rows before and after into trgDebug.
            x.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            x.CommandCreate += "AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            x.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            x.CommandCreate += "\tDECLARE @CallId INT\r\n";
            // CallId groups this firing's debug rows: one above the highest CallId in trgDebug, or
            // 1 when trgDebug is empty.
            x.CommandCreate += "\tSELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // Any inserted row with SortOrderId of 300000 or more skips the whole body, including
            // the changeset refresh. A DELETE has no inserted rows, so it always proceeds.
            x.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            x.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            x.CommandCreate += "\t\t\r\n";
            // Processes queue ids 0 through 6 in seven passes; rows with other QueueId values are
            // neither re-sorted nor logged.
            x.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            x.CommandCreate += "\t\tBEGIN\r\n";
            // Before = 1 marks the snapshot taken ahead of re-sorting; the snapshot at the end of
            // the pass uses 0.
            x.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            x.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            x.CommandCreate += "\t\t\r\n";
            x.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Picks one inserted row of this queue with SortOrderId strictly between -50000 and 0
            // as the move request; when several exist, only one is handled, with no ORDER BY
            // choosing which.
            x.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            x.CommandCreate += "\t\t\t       FROM inserted \r\n";
            x.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            x.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            x.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            x.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            x.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The inner select numbers only this queue's rows with SortOrderId >= 0 and takes the
            // one at position -@SortOrderId. With rows at 10, 20, up to 100 and a request of -10,
            // the request becomes 99; after renumbering it is tenth with 100 and the old tenth row
            // becomes eleventh with 110.
            x.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            x.CommandCreate += "\t\t\t(\r\n";
            x.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            x.CommandCreate += "\t\t\t\t(\r\n";
            x.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            x.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            x.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            x.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            x.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            x.CommandCreate += "\t\t\t\t\t\r\n";
            x.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            x.CommandCreate += "\t\t\t)\r\n";
            x.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            x.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            x.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            x.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            x.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            x.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            x.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbering assigns 10, 20, 30 by rank, leaving gaps of nine so a later move request
            // can slot in at n - 1. Only rows with ClientAliveSystemId NULL are counted and
            // changed; the others keep their SortOrderId.
            x.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            x.CommandCreate += "\t\t\tFROM\r\n";
            x.CommandCreate += "\t\t\t(\r\n";
            x.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            x.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            // The CASE puts all values other than 0 and above -50000 first, then 0, then values of
            // -50000 or less; NULL lands in the first group. Example: 20, 0, -60000, 10 become 10
            // (was 10), 20 (was 20), 30 (was 0) and 40 (was -60000).
            x.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            x.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            x.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            x.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            x.CommandCreate += "\t\t\t)x\r\n";
            x.CommandCreate += "\t\t\tWHERE\r\n";
            x.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            x.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            // After-snapshot of the same queue, so each CallId and QueueId pair shows the order
            // before and after.
            x.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            x.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            x.CommandCreate += "\t\t\t\r\n";
            x.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            x.CommandCreate += "\t\tEND\r\n";
            // The changeset table is emptied and refilled with one row: the highest LastChanged
            // cast to bigint, 0 for an empty TemporaryScan, and the row count over all queues.
            x.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            x.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            x.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Protokoll
            #region trInsProtokoll
            x = new DBDefinition();
            x.Name = "trInsProtokoll";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            x.CommandCreate += "AFTER INSERT AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // For each inserted Protokoll row, stores the highest PositionNr and JournalNummer
            // among positions whose Beleg lies in the first open year and in the booking year. A
            // year without positions gives MAX over nothing, so that column becomes NULL.
            x.CommandCreate += "\tUPDATE Protokoll \r\n";
            x.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            x.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            x.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            x.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            x.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Rows with either year NULL are left as inserted.
            x.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion

            #region Benutzer
            #region trInsUpdBenutzer
            x = new DBDefinition();
            x.Name = "trInsUpdBenutzer";
            x.CommandCreate = "";
            x.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            x.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            x.CommandCreate += "BEGIN\r\n";
            // Scans all of Benutzer after the change. LOWER makes the comparison case-insensitive
            // whatever the collation: 'admin' beside 'Admin' groups under 'admin' with count 2 and
            // fails. Two NULL names also form one group and fail, and a duplicate already present
            // blocks every later insert or update.
            x.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            x.CommandCreate += "\tBEGIN\r\n";
            x.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            // Undoes the whole transaction, so a multi-row insert containing one clashing name
            // keeps none of its rows.
            x.CommandCreate += "\t  ROLLBACK\r\n";
            x.CommandCreate += "\tEND\r\n";
            x.CommandCreate += "END\r\n";
            x.CommandDrop = "";
            x.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            x.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(x);
            #endregion
            #endregion
        }
    }
}
