/*
 * Builds the SQL Server trigger scripts for schema version 015 and registers each one as a
 * create/drop pair. Each block fills a new DBDefinition with a trigger name, a CREATE TRIGGER
 * script and a guarded DROP script, then appends it to lstTriggers in the order written. The
 * generated triggers keep derived names in step through the UpdateGesamtBezeichnung procedure and
 * give new master rows a DatendienstGuid. They also block later changes and deletions on Position,
 * Beleg and Dokument, renumber the TemporaryScan queues, fill maximum numbers into new Protokoll
 * rows and enforce case-insensitive unique user names. Any row in TemporaryCheckDisable switches
 * off the consistency procedure and the changeset update in the Position and Beleg triggers.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion015 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstTriggers with one DBDefinition per trigger and executes nothing itself. Each
        /// CommandCreate holds exactly one CREATE TRIGGER statement, and SQL Server requires that
        /// statement to be the first in its batch, so each script has to be sent as a batch of its
        /// own. The trigger name appears three times per block: in Name, in the CREATE text and in
        /// the DROP text. A rename must change all three.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for every block, but each block first assigns a fresh
            // instance before filling it. The list therefore holds separate objects, and setting
            // fields on one block does not change an entry added earlier.
            DBDefinition dbDef = null;

            // After an insert into StaerkeStueck, this trigger recomputes the combined name of
            // every new row and gives each new row a DatendienstGuid.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsStaerkeStueck";
            // The script is assembled line by line with CRLF endings. The line breaks matter
            // because the "--" comments inside the SQL run to the end of their line. Without the
            // breaks, a comment would also swallow the statements that follow it.
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The LOCAL cursor lives only for this trigger call, so two triggers running at once
            // cannot collide on the cursor name. The inner join with Suchtmittel drops any
            // inserted row whose SuchtmittelNr has no match, and such a row never reaches
            // UpdateGesamtBezeichnung.
            dbDef.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbDef.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            dbDef.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            dbDef.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDef.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDef.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            dbDef.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            dbDef.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The first FETCH fills the variables before the loop. Each pass then handles one row
            // and fetches the next, and the loop ends once @@FETCH_STATUS is no longer 0. An empty
            // inserted set never enters the loop.
            dbDef.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // The arguments are passed by position. Their order (number, name, strength text,
            // has-count flag, count, unit) must match the parameter order of
            // UpdateGesamtBezeichnung. The FETCH lists above use that same order, which differs
            // from the SELECT column order only in their variable names.
            dbDef.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "    \r\n";
            // The cursor is closed and deallocated before the GUID update, so its resources are
            // released even though the trigger goes on running.
            dbDef.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            dbDef.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Only new rows that arrived without a DatendienstGuid get one. A value supplied in
            // the INSERT is kept.
            dbDef.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";
            // The drop script checks sys.triggers first, so it can run whether or not the trigger
            // currently exists.
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";
            // Registration order here is the order of lstTriggers.
            this.lstTriggers.Add(dbDef); 
            
            // After an update on StaerkeStueck that touches StueckZahl, this trigger recomputes
            // the combined names from the new values in inserted.
            dbDef = new DBDefinition();
            dbDef.Name = "trUpdStaerkeStueck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            dbDef.CommandCreate += "AFTER UPDATE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the SET list, even if the
            // value stays the same. An update that changes other columns only skips the
            // recomputation entirely.
            dbDef.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            dbDef.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            dbDef.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbDef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbDef.CommandCreate += "        BEGIN\r\n";
            dbDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        END\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            dbDef.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";
            this.lstTriggers.Add(dbDef); 

            // When a Suchtmittel changes its Bezeichnung or Einheit, this trigger recomputes the
            // combined name of every StaerkeStueck that belongs to it.
            dbDef = new DBDefinition();
            dbDef.Name = "trUpdSuchtmittel";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            dbDef.CommandCreate += "AFTER UPDATE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            dbDef.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            dbDef.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            dbDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The join runs from the updated Suchtmittel to its StaerkeStueck rows. One changed
            // Suchtmittel with three StaerkeStueck rows therefore makes three
            // UpdateGesamtBezeichnung calls. A Suchtmittel without StaerkeStueck rows makes none.
            dbDef.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            dbDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbDef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbDef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbDef.CommandCreate += "        BEGIN\r\n";
            dbDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        END\r\n";
            dbDef.CommandCreate += "        \r\n";
            dbDef.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            dbDef.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";
            this.lstTriggers.Add(dbDef); 

            // Gives each newly inserted Suchtmittel that arrived without a DatendienstGuid a
            // generated one. The same pattern follows for Lieferant and SubstanzUmrechnung.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsSuchtmittel";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // The inserted set is matched by key against the real table, because the trigger
            // writes the new GUID into Suchtmittel itself after the insert has happened.
            dbDef.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";
            this.lstTriggers.Add(dbDef); 

            dbDef = new DBDefinition();
            dbDef.Name = "trInsLieferant";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";
            this.lstTriggers.Add(dbDef); 

            dbDef = new DBDefinition();
            dbDef.Name = "trInsSubstanzUmrechnung";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";
            this.lstTriggers.Add(dbDef); 

            // On Position, this trigger runs the consistency procedure first and then checks
            // signatures, deletions and protected columns for INSERT, UPDATE and DELETE alike. It
            // rolls back the whole statement if any check fails.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            dbDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // The table variable catches the single integer result that spCheckConsistencyPosition
            // returns, so the trigger can test it. The scalar subquery below expects at most one
            // row here.
            dbDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDef.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable skips the consistency procedure. The same test
            // later skips spUpdateChangesetInformation.
            dbDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\t\r\n";
            // A result of 0 rolls back at once. If the procedure was skipped, the table variable
            // stays empty, the subquery yields NULL and NULL = 0 is not true. Control then goes to
            // the ELSE branch, so the signature and change checks still run.
            dbDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\tELSE\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            // The flag gathers failures from all checks below. Each failing check raises its own
            // message, and one rollback at the end undoes the statement once.
            dbDef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbDef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Joining inserted with deleted on PositionNr limits both Erfasser checks to updates,
            // because on an insert deleted is empty. The check fails when Sig_Erfasser goes from
            // NULL to a value; the next one fails when it goes from a value to NULL.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps the keys that vanished without ReorgFlag. For example, deleting
            // PositionNr 5 with ReorgFlag 0 leaves {5} and fails. Updating row 5 leaves nothing,
            // since 5 is in both sets. Rows with ReorgFlag 1 are filtered out and may be deleted.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() is only a quick gate that tests whether a protected column is in the SET
            // list. The inner query then compares the old and new values, so rewriting an
            // unchanged value passes.
            dbDef.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Only rows whose old ReorgFlag is 0 are protected. A row that already had ReorgFlag 1
            // may have its quantities and numbers changed.
            dbDef.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbDef.CommandCreate += "\t\t\t\t\tAND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL with -9999999 lets NULL be compared as a value. NULL against NULL counts as
            // equal, and NULL against 4 counts as changed, which a plain <> would not report.
            dbDef.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // These two exceptions allow AbgabeStueck to be filled or cleared when its magnitude
            // equals the row's old StueckVoll. For example, old NULL, new 3 and StueckVoll -3
            // gives Abs equal, so the change passes. A new value of 2 is rejected.
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer and LagerstandSG3 are compared the same way. LagerstandSG3 uses the
            // NULL sentinel; PositionsNummer is compared directly.
            dbDef.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            dbDef.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            // The rollback undoes the triggering statement together with any open transaction it
            // belongs to. The messages raised above have already been sent to the caller.
            dbDef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tELSE\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            // The changeset update runs only after every check passed and only while
            // TemporaryCheckDisable is empty.
            dbDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbDef.CommandCreate += "\t\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";
            this.lstTriggers.Add(dbDef); 

            // Refuses any delete from Dokument that includes a row with ReorgFlag 0.
            dbDef = new DBDefinition();
            dbDef.Name = "trDelDokument";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            dbDef.CommandCreate += "AFTER DELETE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // One such row is enough to roll back the whole DELETE, including any rows in it that
            // carry ReorgFlag 1.
            dbDef.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";
            this.lstTriggers.Add(dbDef); 

            // On Beleg, this trigger runs the same consistency gate as the Position trigger. It
            // then checks booking year, closures, stock takes, signatures, deletion, multiple
            // corrections, the Anbruch year and protected columns, and rolls back once if any
            // check failed.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdBeleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            dbDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            // The same spCheckConsistencyPosition is called here, and its 0 result and NULL
            // handling work exactly as in the Position trigger.
            dbDef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\tELSE\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbDef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            dbDef.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            dbDef.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            dbDef.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            dbDef.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // The booking year check applies to inserts and updates. It fails if any inserted row
            // with ReorgFlag 0 has a Jahr that differs from the year of its Datum, for example
            // Jahr 2 against a Datum in year 3.
            dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbDef.CommandCreate += "\t\t  \r\n";
            dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // An empty deleted set means an insert, so the closed-year check never runs on
            // updates.
            dbDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // A year closure is an Abschluss row with Typ 2 and Status 1. A closure for year Y
            // blocks new Belege in Y and in every earlier year, while Y+1 still passes.
            dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbDef.CommandCreate += "\t\t  \r\n";
            dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 \r\n";
            dbDef.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // A stock-take closure (Typ 1, Status 1) blocks a new Beleg dated before its
            // DatumStichtag, unless both fall on the same calendar day. A Stichtag on day D at
            // 10:00 lets a Beleg from day D at 08:00 through, but rejects one from day D-1.
            dbDef.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            dbDef.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            dbDef.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            dbDef.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            dbDef.CommandCreate += "\t\t                                                        )\r\n";
            dbDef.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            dbDef.CommandCreate += "\t\t  \r\n";
            dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // As on Position, the join on BelegNr limits the two Erfasser checks to updated rows.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // The same EXCEPT rule as for Position applies here. A Beleg with ReorgFlag 0 that
            // vanishes without a matching inserted key fails, and flagged Belege may be deleted.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This check scans the whole Beleg table, not just the changed rows. It groups by the
            // corrected key and by whether BelegArt is 2 or 5. Two BelegArt 1 rows with Korrigiert
            // = 7 fail, while one BelegArt 2 row and one BelegArt 1 row with Korrigiert = 7 fall
            // into different groups and pass. KorrigiertVon is checked the same way.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // The referenced Beleg is read from the table after the change. The check applies to
            // inserts and updates regardless of ReorgFlag, and it is skipped when the referenced
            // Beleg has no Jahr.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns may not change on an existing Beleg, whatever its ReorgFlag.
            // Inserts pass because the join with deleted finds no rows.
            dbDef.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            // BelegNummer uses -1 for NULL, so changing it from NULL to a number counts as a
            // change. The other three columns are compared directly.
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t  )\r\n";
            dbDef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            // LieferantNr counts toward the gate only while TemporaryCheckDisable is empty.
            // Whatever opens the gate, the inner query compares only Korrigiert and AnbruchZu, so
            // changes to the other gated columns pass.
            dbDef.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            dbDef.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            dbDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Both the old and the new Sig_Signator must be set. A Beleg being signed by this very
            // update, with Sig_Signator NULL before, may still change Korrigiert or AnbruchZu in
            // the same statement.
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            // The Beleg trigger ends the same way as the Position trigger. Any failure causes one
            // rollback; otherwise the changeset update runs unless checks are disabled.
            dbDef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tELSE\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbDef.CommandCreate += "\t\t\tEND\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";
            this.lstTriggers.Add(dbDef); 
            
            // After any change to TemporaryScan, this trigger renumbers the SortOrderId of queues
            // 0 to 6 and writes before and after snapshots of each queue to trgDebug. It then
            // rebuilds the single summary row in TemporaryScanChangeset.
            dbDef = new DBDefinition();
            dbDef.Name = "trgInsTemporaryScan";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            dbDef.CommandCreate += "\tDECLARE @CallId INT\r\n";
            // Each firing gets the next CallId after the highest one in trgDebug, or 1 when
            // trgDebug is empty. All debug rows of this firing share that id.
            dbDef.CommandCreate += "\tSELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // If any inserted row has a SortOrderId of 300000 or more, the trigger skips all
            // reordering and the changeset refresh. On a DELETE, inserted is empty, so the body
            // runs.
            dbDef.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            dbDef.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            // Queues are processed one at a time with ids 0 through 6. A row with any other
            // QueueId is neither reordered nor logged.
            dbDef.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            // The snapshot rows with Before = 1 record the queue as it was before this firing
            // changed it; the matching rows with 0 are written at the end of each pass.
            dbDef.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDef.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // TOP 1 without ORDER BY picks one SortOrderId value in the range -49999 to -1 from
            // the inserted rows of this queue. Which value is picked is not fixed when several
            // qualify.
            dbDef.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            dbDef.CommandCreate += "\t\t\t       FROM inserted \r\n";
            dbDef.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            dbDef.CommandCreate += "\t\t\t         AND SortOrderId BETWEEN -49999 AND -1\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            dbDef.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            dbDef.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The numbering in x covers all non-negative rows of the queue, including those with
            // ClientAliveSystemId set, ordered by SortOrderId. For example, with rows 10, 20 and
            // 30, a row holding -2 gets Num 2, which is the row at 20, so it becomes 19.
            dbDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            dbDef.CommandCreate += "\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            dbDef.CommandCreate += "\t\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            dbDef.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            dbDef.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            dbDef.CommandCreate += "\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            dbDef.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            dbDef.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            dbDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            dbDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            dbDef.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            dbDef.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbering gives 10, 20, 30 and so on in order of category, then SortOrderId, then
            // TemporaryScanId. For example, rows 20, 0, -60000 and 10 become 20, 30, 40 and 10. A
            // row with 19 lands at 20 and pushes the old 20 to 30. Negative values that were not
            // moved stay in the first group and sort ahead of positive ones.
            dbDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbDef.CommandCreate += "\t\t\tFROM\r\n";
            dbDef.CommandCreate += "\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbDef.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            // Rows whose ClientAliveSystemId is set keep their SortOrderId unchanged and are left
            // out of the new numbering.
            dbDef.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            dbDef.CommandCreate += "\t\t\t)x\r\n";
            dbDef.CommandCreate += "\t\t\tWHERE\r\n";
            dbDef.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbDef.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            // The after-snapshot rows with Before = 0 share the CallId and QueueId of the matching
            // before rows, so a queue can be compared before and after a single firing.
            dbDef.CommandCreate += "\t\t\tINSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDef.CommandCreate += "\t\t\tSELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            // The table is emptied and refilled with exactly one row holding the highest
            // LastChanged cast to bigint (0 when TemporaryScan is empty) and the current row count
            // of TemporaryScan.
            dbDef.CommandCreate += "\t\tTRUNCATE TABLE TemporaryScanChangeset\r\n";
            dbDef.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            dbDef.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";
            this.lstTriggers.Add(dbDef);
            
            
            // Fills four maximum values into each newly inserted Protokoll row.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsProtokoll";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\tUPDATE Protokoll \r\n";
            // Each subquery is correlated with the Protokoll row being updated. It takes the
            // highest PositionNr or JournalNummer among the Positions whose Beleg belongs to
            // ErstesOffenesJahr or to BuchungsJahr. A year without Positions gives NULL.
            dbDef.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            dbDef.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Only rows from this insert that have both years set are filled. Any other new row
            // keeps the values it was inserted with.
            dbDef.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";
            this.lstTriggers.Add(dbDef); 

            // Rejects any insert or update into Benutzer that would leave two user names that are
            // equal apart from letter case.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdBenutzer";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            dbDef.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // LOWER makes "Admin" and "admin" collide even under a case-sensitive collation.
            // Because the whole table is scanned, a duplicate already present makes every later
            // insert or update on Benutzer roll back until it is resolved.
            dbDef.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            dbDef.CommandCreate += "\t  ROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";
            this.lstTriggers.Add(dbDef); 
        }
    }
}
