/*
 * Builds the SQL Server trigger definitions for one schema version: InitTriggers creates one
 * DBDefinition per trigger, fills its Name, a CREATE TRIGGER script in CommandCreate and a guarded
 * DROP script in CommandDrop, and appends it to lstTriggers; nothing is executed here. The
 * triggers keep derived labels current through UpdateGesamtBezeichnung, give new rows a
 * DatendienstGuid, reject forbidden changes to Position, Beleg, Dokument and Benutzer with
 * raiserror and ROLLBACK, renumber the TemporaryScan queues and record maximum numbers in new
 * Protokoll rows. A non-empty TemporaryCheckDisable table suspends the consistency procedure and
 * the changeset update in the Position and Beleg triggers.
 */
using DAL;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion032 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Member

        /// <summary>
        /// Appends twelve trigger definitions to lstTriggers, in the order they appear below, from
        /// trInsStaerkeStueck to trInsUpdBenutzer. Each block follows the same steps: new
        /// DBDefinition, Name, CREATE script built line by line, DROP script, Add. Nothing here
        /// clears or checks the list, so a second call appends the same twelve entries again.
        /// </summary>
        public void InitTriggers()
        {
            var loDBDefinition = default(DBDefinition);
            // Every SQL line ends with a line break, which is required because several scripts
            // contain "--" comments: without the break, such a comment would run to the end of the
            // concatenated string and silently swallow the rest of the trigger body.
            var nl = Environment.NewLine;

            loDBDefinition = new DBDefinition();
            // Name must stay identical to the trigger name in the CREATE statement and in the
            // sys.triggers lookup of the drop script; renaming one of the three alone would make
            // the drop script miss the trigger.
            loDBDefinition.Name = "trInsStaerkeStueck";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + nl;
            // A LOCAL cursor is visible only inside this trigger execution, so two sessions
            // inserting at the same time cannot collide on the cursor name. The inner join means
            // only inserted rows whose SuchtmittelNr has a matching Suchtmittel row are visited;
            // other rows get no label update.
            loDBDefinition.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR " + nl;
            loDBDefinition.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + nl;
            loDBDefinition.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @StaerkeStueckNr INT" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @StueckZahl INT" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @HatStueckZahl BIT" + nl;
            loDBDefinition.CommandCreate += "    DECLARE @Einheit VARCHAR(50)" + nl;
            loDBDefinition.CommandCreate += "    " + nl;
            loDBDefinition.CommandCreate += "    OPEN cursInsStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "    " + nl;
            // Priming fetch before the loop: @@FETCH_STATUS is 0 only while a row was read, so for
            // an insert with zero matching rows the loop body never runs. The INTO list follows
            // the SELECT column order, with StaerkeDisplay landing in @StaerkeAngabe.
            loDBDefinition.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "    " + nl;
            loDBDefinition.CommandCreate += "    WHILE @@FETCH_STATUS = 0" + nl;
            loDBDefinition.CommandCreate += "    BEGIN" + nl;
            // The procedure is called once per inserted row, so a multi-row insert of n packages
            // leads to n calls. The second FETCH at the end of the body advances the cursor;
            // removing it would loop forever on the same row.
            loDBDefinition.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "    END" + nl;
            loDBDefinition.CommandCreate += "    " + nl;
            // Closing and deallocating releases the cursor before the following UPDATE runs; both
            // are needed so the trigger leaves no open cursor behind.
            loDBDefinition.CommandCreate += "    CLOSE cursInsStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "    " + nl;
            // Runs after the label loop and assigns a fresh newid() only where DatendienstGuid is
            // still NULL, so a row inserted with its own guid keeps it. This statement sets only
            // DatendienstGuid, so UPDATE(StueckZahl) is false in trUpdStaerkeStueck if that
            // trigger fires for it, and no second label update happens.
            loDBDefinition.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            // The IF EXISTS guard on sys.triggers lets the drop script run whether or not the
            // trigger is currently present, so it can be executed before every re-creation.
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trUpdStaerkeStueck";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "AFTER UPDATE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + nl;
            // UPDATE(StueckZahl) is true whenever the column appears in the SET list, even if the
            // value did not change; an update that touches only other columns skips the whole
            // cursor block and leaves the labels as they are.
            loDBDefinition.CommandCreate += "    IF UPDATE(StueckZahl)" + nl;
            loDBDefinition.CommandCreate += "    BEGIN" + nl;
            loDBDefinition.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR " + nl;
            loDBDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + nl;
            // Reads from inserted, so the procedure receives the new StueckZahl after the update,
            // again one call per updated row that has a matching Suchtmittel row.
            loDBDefinition.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StueckZahl INT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        OPEN cursUpdStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0" + nl;
            loDBDefinition.CommandCreate += "        BEGIN" + nl;
            loDBDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "        END" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        CLOSE cursUpdStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck" + nl;
            loDBDefinition.CommandCreate += "    END" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trUpdSuchtmittel";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel" + nl;
            loDBDefinition.CommandCreate += "AFTER UPDATE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + nl;
            // Only a SET on Bezeichnung or Einheit of Suchtmittel triggers the recompute; changing
            // any other Suchtmittel column leaves the StaerkeStueck labels untouched.
            loDBDefinition.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)" + nl;
            loDBDefinition.CommandCreate += "    BEGIN" + nl;
            loDBDefinition.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR " + nl;
            loDBDefinition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + nl;
            // The join fans out from each updated Suchtmittel to all its StaerkeStueck rows:
            // updating one Suchtmittel with three packages yields three cursor rows and three
            // procedure calls, each carrying the new Bezeichnung and Einheit from inserted.
            loDBDefinition.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StaerkeStueckNr INT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @StueckZahl INT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @HatStueckZahl BIT" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)" + nl;
            loDBDefinition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        OPEN cursUpdSuchtmittel" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        WHILE @@FETCH_STATUS = 0" + nl;
            loDBDefinition.CommandCreate += "        BEGIN" + nl;
            // Same per-row pattern as in the StaerkeStueck triggers; the cursor name differs so
            // each trigger declares its own LOCAL cursor.
            loDBDefinition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + nl;
            loDBDefinition.CommandCreate += "        END" + nl;
            loDBDefinition.CommandCreate += "        " + nl;
            loDBDefinition.CommandCreate += "        CLOSE cursUpdSuchtmittel" + nl;
            loDBDefinition.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel" + nl;
            loDBDefinition.CommandCreate += "    END" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsSuchtmittel";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // Works set-based through IN over inserted, so a multi-row insert gets one newid() per
            // row in a single statement; rows that already carry a DatendienstGuid are left
            // unchanged.
            loDBDefinition.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsLieferant";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // Same NULL-only guid rule as for Suchtmittel, keyed by LieferantNr.
            loDBDefinition.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsLieferant" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsSubstanzUmrechnung";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // Same NULL-only guid rule, keyed by SubstanzUmrechnungNr.
            loDBDefinition.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsUpdPosition";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position" + nl;
            // Fires on delete as well: for an insert, deleted is empty; for a delete, inserted is
            // empty; only an update fills both. The checks below that join inserted with deleted
            // therefore match updated rows only.
            loDBDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // INSERT ... EXEC captures the result set of spCheckConsistencyPosition into this
            // table variable so the trigger can read its first column as a flag.
            loDBDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            loDBDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable" + nl;
            loDBDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            // When TemporaryCheckDisable contains rows, the procedure is not run, the table
            // variable stays empty and the scalar subquery yields NULL; NULL = 0 is not true, so
            // the ELSE branch with the detailed checks still runs. A value of 0 rolls back without
            // a message from this trigger.
            loDBDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "\tELSE" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            // @bAllOk collects the outcome of all checks. raiserror with severity 16 does not stop
            // the trigger, so every failing check reports its own message and a single ROLLBACK at
            // the end undoes the statement.
            loDBDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit" + nl;
            loDBDefinition.CommandCreate += "\t\tSET @bAllOk = 1" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden" + nl;
            // INNER MERGE JOIN is a join hint that forces the merge strategy; the result is that
            // of a normal inner join on PositionNr. Together with the next check, Sig_Erfasser may
            // neither go from NULL to a value nor from a value to NULL once a row exists.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden." + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + nl;
            // Any change of IstDokuZeile on an existing row is rejected, in either direction, even
            // though the message only names one direction.
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben" + nl;
            loDBDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf" + nl;
            loDBDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr " + nl;
            loDBDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden" + nl;
            // EXCEPT keeps deleted keys that have no row in inserted. On an update the keys cancel
            // out and nothing remains; on a delete every deleted row with ReorgFlag = 0 remains
            // and fails the check. Rows with ReorgFlag = 1 may be deleted.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen" + nl;
            // This and the next check together require IstDokuZeile to equal the parent Beleg's
            // IstDokuBeleg; they are split by the Beleg value only so each direction raises its
            // own message.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen." + nl;
            // Applies to inserts and updates alike. A NULL Menge is not flagged here, since NULL
            // <> 0 does not evaluate to true; the same holds for AbgabeStueck in the next check.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen." + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen." + nl;
            // A documentation row must have StaerkeStueckNr NULL; any referenced StaerkeStueck
            // fails the statement.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden" + nl;
            // The column-level gate avoids the join when none of the guarded columns is in the SET
            // list; the EXISTS inside then compares old and new values, because UPDATE() alone is
            // also true when a column is set to its current value.
            loDBDefinition.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + nl;
            // ReorgFlag is taken from the old row, so a row that was already flagged 1 before the
            // statement may be changed.
            loDBDefinition.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\tAND" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t(" + nl;
            // ISNULL maps NULL to -9999999 on both sides, so NULL versus NULL counts as unchanged
            // and NULL versus a number counts as changed.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\tAND NOT" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals" + nl;
            // Example: old AbgabeStueck NULL, StueckVoll 20, new AbgabeStueck -20: Abs gives 20 =
            // 20, so filling is allowed; a new value of 15 gives 15 <> 20 and the row is rejected.
            // The second branch allows the reverse, clearing a value whose absolute amount equals
            // the old StueckVoll.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR" + nl;
            // LagerstandSG3 uses the same NULL mapping, so setting it from NULL to a value on an
            // existing row counts as a change and is rejected.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t--DECLARE @numRows int" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            // The single ROLLBACK undoes the whole transaction, including the statement that fired
            // the trigger, after all messages have been raised.
            loDBDefinition.CommandCreate += "\t\tIF @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\tROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tELSE" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            // The changeset procedure runs only after all checks passed and only when
            // TemporaryCheckDisable is empty, so disabling the checks also suspends changeset
            // tracking for Position.
            loDBDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation" + nl;
            loDBDefinition.CommandCreate += "\t\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdPosition" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trDelDokument";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument" + nl;
            loDBDefinition.CommandCreate += "AFTER DELETE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // Rejects the entire delete if any deleted row has ReorgFlag = 0, even when other rows
            // in the same statement have ReorgFlag 1; only statements that delete flagged rows
            // exclusively go through.
            loDBDefinition.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\tROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trDelDokument" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsUpdBeleg";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg" + nl;
            // Same frame as the Position trigger: consistency procedure into a table variable,
            // accumulated @bAllOk, one ROLLBACK, then changeset update; the checks in between are
            // specific to Beleg.
            loDBDefinition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            loDBDefinition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable" + nl;
            loDBDefinition.CommandCreate += "\t\texec spCheckConsistencyPosition" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            loDBDefinition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "\tELSE" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tDECLARE @bAllOk bit" + nl;
            loDBDefinition.CommandCreate += "\t\tSET @bAllOk = 1" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t--DECLARE @Cnt INT  " + nl;
            loDBDefinition.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted" + nl;
            loDBDefinition.CommandCreate += "\t\t--DECLARE @Cnt2 INT" + nl;
            loDBDefinition.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted" + nl;
            loDBDefinition.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + nl;
            // Example: a row with Jahr = N whose Datum falls in year N + 1 fails. Rows with
            // ReorgFlag = 1 are exempt from this comparison.
            loDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))" + nl;
            loDBDefinition.CommandCreate += "\t\t  " + nl;
            loDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + nl;
            // An empty deleted table means the statement was an insert, so this check applies to
            // new Belege only; it fails when an Abschluss row with Typ = 2 and Status = 1 has a
            // Jahr equal to or later than the new row's Jahr.
            loDBDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen" + nl;
            loDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))" + nl;
            loDBDefinition.CommandCreate += "\t\t  " + nl;
            loDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + nl;
            loDBDefinition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen" + nl;
            // Also insert-only, and rows with BelegArt 102 are skipped. It fails when an Abschluss
            // with Typ = 1 and Status = 1 has a DatumStichtag after the Beleg's Datum on a
            // different calendar day. Example: Stichtag on day D, Beleg dated day D - 1 fails; a
            // Beleg on day D passes even if its time is earlier than the Stichtag's time, because
            // year, month and day all match.
            loDBDefinition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102" + nl;
            loDBDefinition.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss " + nl;
            loDBDefinition.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach" + nl;
            loDBDefinition.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag " + nl;
            loDBDefinition.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)" + nl;
            loDBDefinition.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)" + nl;
            loDBDefinition.CommandCreate += "\t\t                                                        )" + nl;
            loDBDefinition.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'" + nl;
            loDBDefinition.CommandCreate += "\t\t  " + nl;
            loDBDefinition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden" + nl;
            // Same Sig_Erfasser rules as for Position, joined on BelegNr, so they apply to updates
            // only.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden" + nl;
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden" + nl;
            // Any change of IstDokuBeleg on an existing Beleg is rejected, in either direction.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben" + nl;
            loDBDefinition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf" + nl;
            loDBDefinition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden" + nl;
            // Same EXCEPT pattern as for Position: on an update the keys cancel out, on a delete
            // each removed Beleg with ReorgFlag = 0 fails the statement.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden" + nl;
            // Scans the whole Beleg table, not only the changed rows: grouping by Korrigiert plus
            // a flag that is 1 for BelegArt 2 or 5, any group with more than one row fails, and
            // the same for KorrigiertVon. So a Beleg can be referenced at most once per flag
            // value. An existing duplicate in the table makes every later statement on Beleg fail
            // here.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)" + nl;
            loDBDefinition.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen" + nl;
            // Compares the Jahr of the row against the Jahr of the Beleg named in AnbruchZu; rows
            // without AnbruchZu find no join partner, and a target with NULL Jahr is skipped.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden." + nl;
            // Fails when a row's Korrigiert points at a Beleg whose IstDokuBeleg is 1, on inserts
            // and updates alike.
            loDBDefinition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t--SELECT * FROM Beleg" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen" + nl;
            // These four columns are frozen for every existing row, independent of ReorgFlag and
            // signature state; inserts pass because the join with deleted finds no partner.
            loDBDefinition.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\tIF EXISTS(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND (" + nl;
            // BelegNummer is compared with NULL mapped to -1, so setting or clearing it counts as
            // a change; the other three columns are compared directly.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t  )" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t  )" + nl;
            loDBDefinition.CommandCreate += "\t\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            // The gate names several columns, and a LieferantNr update counts only while
            // TemporaryCheckDisable is empty, but the comparison inside looks only at Korrigiert
            // and AnbruchZu, so changes to the other listed columns pass this check.
            loDBDefinition.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)" + nl;
            loDBDefinition.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen" + nl;
            loDBDefinition.CommandCreate += "\t\t\tIF EXISTS(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen," + nl;
            // Requires a signature both before and after, so the update that sets the first
            // signature can still change these columns; only rows that were already signed are
            // guarded.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR" + nl;
            // NULL is mapped to -1 on both sides, so linking a previously unlinked signed Beleg,
            // or unlinking it, counts as a change.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)" + nl;
            // Old ReorgFlag 0 is required for the error; rows already flagged 1 may be changed
            // after signing.
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            // One ROLLBACK for all collected failures; on success the changeset update runs unless
            // TemporaryCheckDisable has rows.
            loDBDefinition.CommandCreate += "\t\tIF @bAllOk = 0" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\tROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tELSE" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation" + nl;
            loDBDefinition.CommandCreate += "\t\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trgInsTemporaryScan";
            loDBDefinition.CommandCreate = "";
            // Renumbers each TemporaryScan queue after every insert, update or delete and then
            // stores a one-row snapshot in TemporaryScanChangeset.
            loDBDefinition.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE" + nl;
            loDBDefinition.CommandCreate += "AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)" + nl;
            loDBDefinition.CommandCreate += "\t--DECLARE @CallId INT" + nl;
            loDBDefinition.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug" + nl;
            // If any new or changed row carries SortOrderId 300000 or more, the whole renumbering
            // and snapshot are skipped for this statement. On a delete, inserted is empty, so NOT
            // EXISTS is true and the renumbering runs.
            loDBDefinition.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\tDECLARE @iQueue INT" + nl;
            loDBDefinition.CommandCreate += "\t\tSET @iQueue = 0" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            // Queues are processed one after another, QueueId 0 through 7, eight passes in all;
            // rows with any other QueueId are never renumbered.
            loDBDefinition.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer" + nl;
            loDBDefinition.CommandCreate += "\t\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue" + nl;
            loDBDefinition.CommandCreate += "\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\tDECLARE @SortOrderId int" + nl;
            // Picks one inserted row of this queue whose SortOrderId lies between -49999 and -1,
            // the range that requests a target position. When @SortOrderId is NULL, the later
            // WHERE SortOrderId = @SortOrderId matches no row and that update changes nothing.
            loDBDefinition.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId " + nl;
            loDBDefinition.CommandCreate += "\t\t\t       FROM inserted " + nl;
            loDBDefinition.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue " + nl;
            loDBDefinition.CommandCreate += "\t\t\t         AND SortOrderId BETWEEN -49999 AND -1" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 " + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100" + nl;
            // Example: the queue holds 10, 20, ... 110 and a row arrives with -10. Among rows with
            // SortOrderId >= 0, row number 10 has 100, so the new row gets 99. The renumbering
            // below then orders 10 to 90, 99, 100, 110 and assigns 10 * Num, so the new row
            // becomes 100, the tenth place, and the former 100 moves to 110.
            loDBDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =" + nl;
            loDBDefinition.CommandCreate += "\t\t\t(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\tFROM TemporaryScan" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- Dann andere Elemente" + nl;
            loDBDefinition.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten" + nl;
            // Rows with ClientAliveSystemId set are left out of the numbering and keep their
            // SortOrderId. Each remaining row gets 10 times its rank, so gaps of 10 stay free for
            // later inserts.
            loDBDefinition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num" + nl;
            loDBDefinition.CommandCreate += "\t\t\tFROM" + nl;
            loDBDefinition.CommandCreate += "\t\t\t(" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t\t   SortOrderID, " + nl;
            // Sort key: 0 for all values above -50000 except 0, then 1 for 0, then 2 for -50000
            // and below; ties by SortOrderId, then TemporaryScanId. Example: 20, 10, 0, -50001
            // become 10, 20, 30, 40 in the order 10, 20, 0, -50001.
            loDBDefinition.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tFROM TemporaryScan " + nl;
            loDBDefinition.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue" + nl;
            loDBDefinition.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL" + nl;
            loDBDefinition.CommandCreate += "\t\t\t)x" + nl;
            loDBDefinition.CommandCreate += "\t\t\tWHERE" + nl;
            loDBDefinition.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)" + nl;
            loDBDefinition.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue" + nl;
            loDBDefinition.CommandCreate += "\t\t\t" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1" + nl;
            loDBDefinition.CommandCreate += "\t\tEND" + nl;
            // Replaces the table content with one row: the highest LastChanged cast to bigint and
            // the total row count over all queues; for an empty TemporaryScan, Coalesce gives 0
            // and COUNT gives 0.
            loDBDefinition.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset" + nl;
            loDBDefinition.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)" + nl;
            loDBDefinition.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsProtokoll";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            loDBDefinition.CommandCreate += "  UPDATE Protokoll " + nl;
            // Each of the four values is the maximum over all Positions whose Beleg has the given
            // Jahr; a year with no Positions yields NULL. The Offenes-Jahr pair uses
            // ErstesOffenesJahr, the Buchungs-Jahr pair uses BuchungsJahr.
            loDBDefinition.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr)," + nl;
            loDBDefinition.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)," + nl;
            loDBDefinition.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr)," + nl;
            loDBDefinition.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)" + nl;
            loDBDefinition.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)" + nl;
            // Only the rows just inserted are updated, and only when both years are set; rows with
            // either year NULL keep the values they were inserted with.
            loDBDefinition.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsProtokoll" + nl;
            lstTriggers.Add(loDBDefinition);

            loDBDefinition = new DBDefinition();
            loDBDefinition.Name = "trInsUpdBenutzer";
            loDBDefinition.CommandCreate = "";
            loDBDefinition.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer" + nl;
            loDBDefinition.CommandCreate += "AFTER INSERT, UPDATE AS" + nl;
            loDBDefinition.CommandCreate += "BEGIN" + nl;
            // Checks the whole Benutzer table case-insensitively through LOWER, so "Admin" and
            // "ADMIN" count as duplicates; any such pair, new or old, makes every insert or update
            // on Benutzer roll back with this message.
            loDBDefinition.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)" + nl;
            loDBDefinition.CommandCreate += "\tBEGIN" + nl;
            loDBDefinition.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)" + nl;
            loDBDefinition.CommandCreate += "\t  ROLLBACK" + nl;
            loDBDefinition.CommandCreate += "\tEND" + nl;
            loDBDefinition.CommandCreate += "END" + nl;
            loDBDefinition.CommandDrop = "";
            loDBDefinition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')" + nl;
            loDBDefinition.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer" + nl;
            lstTriggers.Add(loDBDefinition);
        }

        #endregion
    }
}
