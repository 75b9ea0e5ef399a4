/*
 * Builds the SQL Server trigger set as data. InitTriggers creates one DBDefinition per trigger,
 * fills in its Name, a CREATE TRIGGER script and a DROP script guarded by IF EXISTS, and appends
 * it to lstTriggers in a fixed order; it executes nothing itself. The StaerkeStueck and
 * Suchtmittel triggers pass each affected row to the stored procedure UpdateGesamtBezeichnung, and
 * several insert triggers fill a missing DatendienstGuid with newid(). The Position and Beleg
 * triggers collect rule violations with raiserror and roll back once at the end. Both treat any
 * row in TemporaryCheckDisable as a switch that skips the consistency procedure and the changeset
 * update.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion031 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Nothing here touches the database; the scripts only take effect once other code runs
        /// them. Each CommandCreate holds exactly one CREATE TRIGGER statement, because SQL Server
        /// requires that statement to come first in its batch, so two scripts must not be joined
        /// into one. Every appended line ends in \r\n, and that line break also ends any SQL "--"
        /// comment inside the script. Without it, the code that follows would become part of the
        /// comment text.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for every trigger, but each region assigns a new DBDefinition
            // before filling it. If the old object were reused instead, every list entry would
            // refer to the same, last-written definition.
            DBDefinition definition = null;

            #region trInsStaerkeStueck
            // Name, the CREATE statement and the sys.triggers lookup in CommandDrop all spell the
            // same trigger name, so keep all three in step when renaming a trigger.
            definition = new DBDefinition();
            definition.Name = "trInsStaerkeStueck";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n"; 
            definition.CommandCreate += "AFTER INSERT AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            definition.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n"; 
            // The cursor walks the new StaerkeStueck rows joined to their Suchtmittel. EXEC takes
            // one set of scalar values at a time, so each row of a multi-row insert needs its own
            // call. LOCAL limits the cursor name to this trigger execution, so another trigger run
            // cannot collide with it. Rows whose SuchtmittelNr matches no Suchtmittel are dropped
            // by the inner join and get no call.
            definition.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n"; 
            definition.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n"; 
            definition.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n"; 
            definition.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n"; 
            definition.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n"; 
            definition.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n"; 
            definition.CommandCreate += "    DECLARE @StueckZahl INT\r\n"; 
            definition.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n"; 
            definition.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n"; 
            definition.CommandCreate += "    \r\n"; 
            definition.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n"; 
            definition.CommandCreate += "    \r\n"; 
            // A priming FETCH before the WHILE fills the variables, and the FETCH at the end of
            // the body moves to the next row. @@FETCH_STATUS becomes non-zero after the last row,
            // so an empty result skips the body entirely. The INTO list must follow the SELECT
            // column order, with HatStueckzahl before Stueckzahl.
            definition.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "    \r\n"; 
            definition.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n"; 
            definition.CommandCreate += "    BEGIN\r\n"; 
            // Arguments are positional, so their order must follow the procedure's parameter
            // order; the same six-value call appears in all three naming triggers.
            definition.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "    END\r\n"; 
            definition.CommandCreate += "    \r\n"; 
            // The cursor is closed and released before the GUID update, so its resources are not
            // held while that statement runs.
            definition.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n"; 
            definition.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n"; 
            definition.CommandCreate += "    \r\n"; 
            // Runs after the naming loop and only fills DatendienstGuid where the insert left it
            // NULL, so a GUID supplied by the caller is kept. If nested triggers are enabled, this
            // UPDATE on StaerkeStueck can fire trUpdStaerkeStueck. That trigger's IF
            // UPDATE(StueckZahl) is false here, because only DatendienstGuid is in the SET list,
            // so the names are not rebuilt a second time.
            definition.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n"; 
            definition.CommandCreate += "END\r\n";

            // The drop script looks in sys.triggers first, so running it when the trigger does not
            // exist does nothing instead of raising an error.
            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            // Entries are appended in region order; no trigger script here refers to another
            // trigger by name.
            this.lstTriggers.Add(definition);
            #endregion

            #region trUpdStaerkeStueck
            // Unlike the insert trigger, this one has no GUID step: updates leave DatendienstGuid
            // as it is.
            definition = new DBDefinition();
            definition.Name = "trUpdStaerkeStueck";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n"; 
            definition.CommandCreate += "AFTER UPDATE AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            definition.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n"; 
            // UPDATE(StueckZahl) is true whenever the column appears in the SET list, even if its
            // value does not change, so such a statement still rebuilds the names. Updates of
            // other columns skip the whole cursor block. The cursor reads inserted, that is, the
            // values after the update.
            definition.CommandCreate += "    IF UPDATE(StueckZahl)\r\n"; 
            definition.CommandCreate += "    BEGIN\r\n"; 
            definition.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n"; 
            definition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n"; 
            definition.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n"; 
            definition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n"; 
            definition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n"; 
            definition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n"; 
            definition.CommandCreate += "        DECLARE @StueckZahl INT\r\n"; 
            definition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n"; 
            definition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n"; 
            definition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n"; 
            definition.CommandCreate += "        BEGIN\r\n"; 
            definition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "        END\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n"; 
            definition.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n"; 
            definition.CommandCreate += "    END\r\n"; 
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trUpdSuchtmittel
            // Keeps the names of StaerkeStueck rows in step when their Suchtmittel changes.
            // trInsSuchtmittel below only fills the GUID and calls no rebuild.
            definition = new DBDefinition();
            definition.Name = "trUpdSuchtmittel";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n"; 
            definition.CommandCreate += "AFTER UPDATE AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            definition.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n"; 
            // The rebuild runs when Bezeichnung or Einheit is in the SET list; both are
            // Suchtmittel columns, so the call receives the new text. Here inserted holds
            // Suchtmittel rows, and the join expands each one to all of its StaerkeStueck rows.
            // For example, an updated Suchtmittel with three StaerkeStueck rows gives three EXEC
            // calls, and one with none gives no call.
            definition.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n"; 
            definition.CommandCreate += "    BEGIN\r\n"; 
            definition.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n"; 
            definition.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n"; 
            definition.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n"; 
            definition.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n"; 
            definition.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n"; 
            definition.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n"; 
            definition.CommandCreate += "        DECLARE @StueckZahl INT\r\n"; 
            definition.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n"; 
            definition.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n"; 
            definition.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n"; 
            definition.CommandCreate += "        BEGIN\r\n"; 
            definition.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n"; 
            definition.CommandCreate += "        END\r\n"; 
            definition.CommandCreate += "        \r\n"; 
            definition.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n"; 
            definition.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n"; 
            definition.CommandCreate += "    END\r\n"; 
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsSuchtmittel
            definition = new DBDefinition();
            definition.Name = "trInsSuchtmittel";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n"; 
            definition.CommandCreate += "AFTER INSERT AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            // Sets a GUID only on new rows whose insert left DatendienstGuid NULL. If this UPDATE
            // fires trUpdSuchtmittel through nested triggers, that trigger's UPDATE(Bezeichnung)
            // OR UPDATE(Einheit) test is false for this SET list, so no name rebuild follows.
            definition.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n"; 
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsLieferant
            definition = new DBDefinition();
            definition.Name = "trInsLieferant";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n"; 
            definition.CommandCreate += "AFTER INSERT AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            // Same GUID fill as for Suchtmittel, matched to inserted on LieferantNr; GUIDs given
            // explicitly in the insert stay untouched.
            definition.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n"; 
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsSubstanzUmrechnung
            definition = new DBDefinition();
            definition.Name = "trInsSubstanzUmrechnung";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n"; 
            definition.CommandCreate += "AFTER INSERT AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            // Same pattern, keyed on SubstanzUmrechnungNr. The IN list covers every new row of a
            // multi-row insert at once, so no cursor is needed.
            definition.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n"; 
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsUpdPosition
            definition = new DBDefinition();
            definition.Name = "trInsUpdPosition";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // One trigger handles INSERT, UPDATE and DELETE, so each check depends on which
            // pseudo-table is empty. On INSERT, deleted is empty, so every join of inserted with
            // deleted finds nothing and only the checks on inserted alone apply. On DELETE,
            // inserted is empty, so among the rule checks only the deletion check can match.
            definition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // The table variable captures the result set of spCheckConsistencyPosition through
            // INSERT ... EXEC, because an IF cannot test a procedure's rows directly.
            definition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            definition.CommandCreate += "\t\r\n";
            // Any row at all in TemporaryCheckDisable switches the procedure off. The table
            // variable then stays empty and the scalar subquery below yields NULL. NULL = 0 is not
            // true, so control goes to the ELSE branch: the rule checks still run, while the
            // consistency procedure and the final changeset update are skipped.
            definition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "\t\r\n";
            // Only a Col1 value of exactly 0 leads to an immediate rollback, and this trigger
            // raises no message of its own for it. Any other value, or NULL, goes on to the rule
            // checks.
            definition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tROLLBACK\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "\tELSE\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects the outcome. Each failed rule raises its message with severity 16
            // and clears the flag, but raiserror does not stop the trigger. Later rules therefore
            // still run, and the client can receive several messages before the single ROLLBACK at
            // the end.
            definition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            definition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            definition.CommandCreate += "\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // INNER MERGE JOIN forces the merge join algorithm but matches the same rows as a
            // plain join on PositionNr. Pairing old and new rows this way limits the signature
            // checks to updates. The two checks reject Sig_Erfasser going from NULL to a value and
            // from a value to NULL; a change from one non-NULL value to another passes both.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\t\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // Any difference in IstDokuZeile between the old and new row fails, in whichever
            // direction it changed.
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            definition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            definition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            definition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT keeps the old PositionNr values with ReorgFlag 0 that are missing from
            // inserted. Deleting such a row therefore fails, while rows whose ReorgFlag is not 0
            // may be deleted; an update that keeps its keys passes. For example, deleting row 5
            // (ReorgFlag 0) and row 6 (ReorgFlag 1) in one statement fails, and the rollback also
            // undoes the removal of row 6.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // This check and the next compare each new or changed position with its Beleg. A Beleg
            // with IstDokuBeleg = 1 rejects positions whose IstDokuZeile differs, and a Beleg with
            // IstDokuBeleg = 0 does the same, so together they require the position flag to equal
            // the Beleg flag. A position whose BelegNr matches no Beleg is not checked here.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // For rows with IstDokuZeile = 1, Menge and AbgabeStueck must be 0 and StaerkeStueckNr
            // must be NULL. A NULL Menge or AbgabeStueck passes, because NULL <> 0 is not true.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() is true for columns in the SET list, and for every column on an INSERT. On
            // an insert, though, the join with deleted is empty, so nothing fails. Inside this
            // block, only old rows with ReorgFlag = 0 are protected from changes.
            definition.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            definition.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            definition.CommandCreate += "\t\t\t\t\tAND\r\n";
            definition.CommandCreate += "\t\t\t\t\t(\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL maps NULL to -9999999 on both sides, so NULL to NULL counts as unchanged and
            // NULL to a number counts as changed. A change of AbgabeStueck is still allowed when
            // it fills a NULL value, or clears a value, whose absolute amount equals the old
            // StueckVoll. For example, with old AbgabeStueck NULL, StueckVoll 20 and new
            // AbgabeStueck -20, Abs(-20) = Abs(20), so the change passes; a new value of 15 fails.
            definition.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n"; 
            definition.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n"; 
            definition.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            // PositionsNummer is compared directly, while LagerstandSG3 uses the same NULL
            // mapping, so it may stay NULL without counting as changed.
            definition.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            definition.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            definition.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            definition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n"; 
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\t\tEND\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            // The single ROLLBACK undoes the whole transaction that fired the trigger, including
            // earlier work in that transaction, and ends the batch. The messages raised above
            // reach the client along with it.
            definition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\tROLLBACK\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\tELSE\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            // spUpdateChangesetInformation runs only after all rules have passed, and only while
            // TemporaryCheckDisable is empty, matching the switch at the top.
            definition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            definition.CommandCreate += "\t\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            definition.CommandCreate += "\t\t\tEND\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trDelDokument
            definition = new DBDefinition();
            definition.Name = "trDelDokument";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            definition.CommandCreate += "AFTER DELETE AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // Only deleted rows with ReorgFlag = 0 are protected. If one statement deletes a mix
            // of rows, a single protected row rolls back the removal of all of them. Inserts and
            // updates on Dokument are not covered by this trigger.
            definition.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            definition.CommandCreate += "\t\tROLLBACK\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsUpdBeleg
            definition = new DBDefinition();
            definition.Name = "trInsUpdBeleg";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            definition.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // Starts the same way as the Position trigger, with the same procedure call and the
            // same TemporaryCheckDisable switch. While the switch table is empty, the procedure's
            // Col1 decides whether the Beleg rules run at all.
            definition.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            definition.CommandCreate += "\t\r\n";
            definition.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            definition.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "\t\r\n";
            definition.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tROLLBACK\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "\tELSE\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            definition.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            definition.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            definition.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            definition.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            definition.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            definition.CommandCreate += "\t\t\r\n";
            // Rejects any new or updated row with ReorgFlag 0 whose Jahr differs from the calendar
            // year of its Datum; for example, a Jahr one below YEAR(Datum) fails. A NULL Jahr or
            // Datum passes, since the comparison is then not true. Rows with any other ReorgFlag
            // may carry any Jahr.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            definition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n"; 
            definition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            definition.CommandCreate += "\t\t  \r\n";
            definition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted limits this check to inserts. A new row with ReorgFlag 0 is
            // rejected when any Abschluss row with Typ = 2 and Status = 1 has a Jahr equal to or
            // later than the row's Jahr. So such an Abschluss for a later year blocks new rows for
            // earlier years as well.
            definition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            definition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n"; 
            definition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            definition.CommandCreate += "\t\t  \r\n";
            definition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            definition.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Also insert-only, and BelegArt 102 is exempt. A new Beleg fails when an Abschluss
            // with Typ = 1 and Status = 1 has a DatumStichtag later than its Datum and on a
            // different calendar day. The day is compared by its year, month and day parts, so a
            // Datum earlier on the same day as DatumStichtag is still allowed, even though
            // DatumStichtag > Datum holds.
            definition.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            definition.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            definition.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            definition.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            definition.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            definition.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            definition.CommandCreate += "\t\t                                                        )\r\n";
            definition.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n"; 
            definition.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            definition.CommandCreate += "\t\t  \r\n";
            definition.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Same signature rules as for positions, keyed on BelegNr: on update, Sig_Erfasser may
            // not go from NULL to a value or from a value to NULL.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\t\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            // Any change of IstDokuBeleg on an existing row fails. Together with the Position
            // trigger's flag comparison, this keeps the flags of positions and their Beleg equal
            // from both sides.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            definition.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            definition.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Works like the position deletion check: on DELETE, every old row with ReorgFlag 0 is
            // missing from inserted and fails.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Scans the whole Beleg table, not only the changed rows, so an existing duplicate
            // makes any later statement that reaches this point fail. Rows are grouped by
            // Korrigiert, and separately by KorrigiertVon, together with a flag that is 1 for
            // BelegArt 2 or 5 and 0 otherwise; a group with more than one row fails. For example,
            // two rows with Korrigiert = 7, one with BelegArt 2 and one with BelegArt 3, fall into
            // different groups and pass. With BelegArt 2 and 5 they share a group and fail.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            definition.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // Compares the Jahr of a new or updated row with the Jahr of the Beleg named in its
            // AnbruchZu. A referenced Beleg with NULL Jahr is skipped, and a NULL AnbruchZu
            // matches nothing.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // Rejects any new or updated row whose Korrigiert points to a Beleg with IstDokuBeleg
            // = 1.
            definition.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            definition.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\t\t\r\n";
            definition.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns are checked whatever the ReorgFlag or signature state: any
            // difference between the old and new value on an update fails. BelegNummer goes
            // through ISNULL(-1), so a NULL that stays NULL counts as unchanged. IstEBBeleg, Datum
            // and Jahr are compared directly.
            definition.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            definition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            definition.CommandCreate += "\t\t\t\t\t  )\r\n";
            definition.CommandCreate += "\t\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            definition.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n"; 
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\t\tEND\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            // Of the columns in this test, only a change of Korrigiert or AnbruchZu raises the
            // error below. It does so only for rows that had Sig_Signator set both before and
            // after the statement and had ReorgFlag 0. LieferantNr counts toward the test only
            // while TemporaryCheckDisable is empty. For example, setting Korrigiert on a row that
            // was already signed fails. The same change passes in the statement that first sets
            // Sig_Signator, because deleted.Sig_Signator is still NULL there.
            definition.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            definition.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            definition.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            definition.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            definition.CommandCreate += "\t\t\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            definition.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            definition.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\t\tEND\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\t\r\n";
            // Same ending as the Position trigger: one ROLLBACK when any rule failed; otherwise
            // the changeset update, unless TemporaryCheckDisable has a row.
            definition.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\tROLLBACK\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\t\tELSE\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            definition.CommandCreate += "\t\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            definition.CommandCreate += "\t\t\tEND\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "END\r\n";

            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trgInsTemporaryScan
            definition = new DBDefinition();
            definition.Name = "trgInsTemporaryScan";
            definition.CommandCreate = "";
            // Fires on every kind of change to TemporaryScan, including DELETE. Since inserted is
            // empty on a delete, the NOT EXISTS test below holds, and the queues are renumbered
            // after each removal.
            definition.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            definition.CommandCreate += "AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            definition.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            definition.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            definition.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole body is skipped when any inserted row has a SortOrderId of 300000 or more.
            // The UPDATE statements below write to TemporaryScan again, so whether they fire this
            // trigger recursively depends on the database's RECURSIVE_TRIGGERS option.
            definition.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            definition.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            definition.CommandCreate += "\t\tBEGIN\r\n";
            definition.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            definition.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            definition.CommandCreate += "\t\t\r\n";
            definition.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Takes at most one inserted row of the current queue whose SortOrderId lies between
            // -49999 and -1; its negated value is used as a 1-based target rank. If several rows
            // qualify, TOP 1 without ORDER BY picks any one of them.
            definition.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            definition.CommandCreate += "\t\t\t       FROM inserted \r\n";
            definition.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            definition.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            definition.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            definition.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The subquery ranks the queue's non-negative rows by SortOrderId and then
            // TemporaryScanId; the moved row is negative and so is not ranked itself. The row
            // whose rank equals the target gives up its SortOrderId minus 1, which places the
            // moved row just ahead of it. For example, with queue values 10, 20, 30 and a new row
            // at -2, rank 2 is 20, so the new row gets 19. The renumbering below then yields 10,
            // 20, 30, 40, with the new row second.
            definition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            definition.CommandCreate += "\t\t\t(\r\n";
            definition.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            definition.CommandCreate += "\t\t\t\t(\r\n";
            definition.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            definition.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            definition.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            definition.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            definition.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            definition.CommandCreate += "\t\t\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            definition.CommandCreate += "\t\t\t)\r\n";
            definition.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            definition.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            definition.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            definition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            definition.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            definition.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            definition.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Only rows with NULL ClientAliveSystemId are renumbered; rows with a
            // ClientAliveSystemId keep their values and take no rank. Numbering in steps of 10
            // means the value just below an existing row, used by the placement above, never
            // equals another renumbered value.
            definition.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            definition.CommandCreate += "\t\t\tFROM\r\n";
            definition.CommandCreate += "\t\t\t(\r\n";
            definition.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            definition.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            definition.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            definition.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            definition.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            definition.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            definition.CommandCreate += "\t\t\t)x\r\n";
            definition.CommandCreate += "\t\t\tWHERE\r\n";
            definition.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            definition.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            definition.CommandCreate += "\t\t\t\r\n";
            definition.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            definition.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            definition.CommandCreate += "\t\t\t\r\n";
            // Eight passes, one for each QueueId from 0 to 7; rows in any other QueueId are never
            // renumbered.
            definition.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            definition.CommandCreate += "\t\tEND\r\n";
            // After all queues, TemporaryScanChangeset is emptied and refilled with exactly one
            // row. That row holds the highest LastChanged cast to bigint, or 0 when TemporaryScan
            // is empty (Coalesce replaces the NULL Max), and the current row count.
            definition.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            definition.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            definition.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "END\r\n";
            
            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsProtokoll
            definition = new DBDefinition();
            definition.Name = "trInsProtokoll";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n"; 
            definition.CommandCreate += "AFTER INSERT AS\r\n"; 
            definition.CommandCreate += "BEGIN\r\n"; 
            // Each subquery is correlated to the Protokoll row being updated. It takes the highest
            // PositionNr or JournalNummer among positions whose Beleg has the Jahr named in that
            // row. When a year has no positions, Max yields NULL.
            definition.CommandCreate += "  UPDATE Protokoll \r\n"; 
            definition.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n"; 
            definition.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n"; 
            definition.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n"; 
            definition.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n"; 
            definition.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n"; 
            // Only newly inserted rows that have both BuchungsJahr and ErstesOffenesJahr set are
            // filled; rows with either year NULL are left as inserted.
            definition.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n"; 
            definition.CommandCreate += "END\r\n";
            
            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            this.lstTriggers.Add(definition);
            #endregion

            #region trInsUpdBenutzer
            definition = new DBDefinition();
            definition.Name = "trInsUpdBenutzer";
            definition.CommandCreate = "";
            definition.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            definition.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            definition.CommandCreate += "BEGIN\r\n";
            // Compares names case-insensitively across the whole table, not just the changed rows,
            // so ABC and abc count as duplicates. Because all rows are rechecked, an insert or
            // update fails whenever any duplicate exists, even one the statement did not touch.
            // The ROLLBACK then undoes the statement's transaction.
            definition.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            definition.CommandCreate += "\tBEGIN\r\n";
            definition.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            definition.CommandCreate += "\t  ROLLBACK\r\n";
            definition.CommandCreate += "\tEND\r\n";
            definition.CommandCreate += "END\r\n";
            
            definition.CommandDrop = "";
            definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            definition.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            this.lstTriggers.Add(definition);
            #endregion 
        }
    }
}
