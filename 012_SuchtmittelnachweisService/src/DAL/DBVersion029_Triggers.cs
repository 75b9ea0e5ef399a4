/*
 * Builds the SQL Server create and drop scripts for the twelve triggers of this database version
 * and appends each pair, with its trigger name, to lstTriggers as a DBDefinition. InitTriggers
 * fills one fresh DBDefinition per trigger. It concatenates the CREATE TRIGGER text line by line
 * and pairs it with a drop script guarded by a sys.triggers lookup. The triggers do five kinds of
 * work. They rebuild combined designations through UpdateGesamtBezeichnung and fill missing
 * DatendienstGuid values on insert. They reject forbidden writes to Position, Beleg, Dokument and
 * Benutzer with raiserror and ROLLBACK, renumber TemporaryScan queues, and snapshot maximum
 * numbers into new Protokoll rows. Any row in TemporaryCheckDisable switches off the
 * procedure-based consistency check and the changeset update in the Position and Beleg triggers.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion029 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersion Members

        /// <summary>
        /// Only appends to lstTriggers and neither clears the list nor looks for existing entries,
        /// so a second call would add all twelve definitions again. Entries are added in the order
        /// of the regions below.
        /// </summary>
        public void InitTriggers()
        {
            // One variable serves every trigger, but each region assigns a new DBDefinition before
            // filling it. An entry already added to lstTriggers is therefore not touched by a
            // later region.
            DBDefinition dbDef = null;

            #region trInsStaerkeStueck

            // After an insert into StaerkeStueck, this trigger rebuilds the combined designation
            // for each new row and then fills DatendienstGuid where it is missing. Name must match
            // the trigger name in CommandCreate and CommandDrop, because the drop script finds the
            // trigger in sys.triggers by that name.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsStaerkeStueck";

            // The script starts from an empty string and every line ends in CRLF. SQL Server
            // requires CREATE TRIGGER to be the first statement of its batch, so nothing may be
            // placed in front of it in this text.
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The cursor joins the new StaerkeStueck rows to their Suchtmittel, so a row whose
            // SuchtmittelNr matches no Suchtmittel gets no UpdateGesamtBezeichnung call. LOCAL
            // limits the cursor name to this trigger run, so nested or concurrent runs cannot
            // collide on it.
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
            // FETCH binds columns by position: the six SELECT columns map in order onto the
            // variables, so StaerkeDisplay lands in @StaerkeAngabe. Reordering the column list
            // means reordering both FETCH statements the same way. With an empty inserted set this
            // first fetch fails and the loop body never runs.
            dbDef.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // Each joined row makes one procedure call. Example: an insert of five StaerkeStueck
            // rows that all match a Suchtmittel runs UpdateGesamtBezeichnung five times, fetching
            // the next row after each call until @@FETCH_STATUS becomes nonzero.
            dbDef.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbDef.CommandCreate += "    END\r\n";
            dbDef.CommandCreate += "    \r\n";
            dbDef.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            dbDef.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            dbDef.CommandCreate += "    \r\n";
            // Sets a GUID only where DatendienstGuid is still NULL and only for the keys just
            // inserted, so a GUID supplied by the inserting statement is kept. If nested triggers
            // are enabled, this UPDATE on StaerkeStueck fires trUpdStaerkeStueck. It does not set
            // StueckZahl, so UPDATE(StueckZahl) is false there and no rebuild runs.
            dbDef.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";

            // The drop script first checks sys.triggers, so running it when the trigger does not
            // exist does nothing instead of raising an error.
            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            // The finished definition is appended here. Every later region follows the same
            // pattern: build a fresh definition, then add it.
            lstTriggers.Add(dbDef);

            #endregion

            #region trUpdStaerkeStueck

            // Rebuilds the combined designation after an update on StaerkeStueck, but only when
            // StueckZahl appears in the UPDATE statement's SET list. UPDATE() reports whether the
            // column is present in the SET list, not whether its value changed. Setting StueckZahl
            // to its old value therefore still triggers the rebuild for each updated row.
            dbDef = new DBDefinition();
            dbDef.Name = "trUpdStaerkeStueck";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            dbDef.CommandCreate += "AFTER UPDATE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            dbDef.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            dbDef.CommandCreate += "    BEGIN\r\n";
            // Reads the post-update values from inserted joined to Suchtmittel, so the designation
            // is built from the new StueckZahl. There is no DatendienstGuid step in this trigger;
            // GUIDs are filled only by the insert trigger.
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
            
            lstTriggers.Add(dbDef);
            #endregion

            #region trUpdSuchtmittel

            // When Bezeichnung or Einheit of a Suchtmittel is in the SET list, each StaerkeStueck
            // of every updated Suchtmittel gets its designation rebuilt. Both values are arguments
            // to UpdateGesamtBezeichnung.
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
            // The join fans out from Suchtmittel to StaerkeStueck. Example: updating one
            // Suchtmittel that has three StaerkeStueck rows gives three cursor rows and three
            // procedure calls, while a Suchtmittel with no StaerkeStueck gives none.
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
            
            lstTriggers.Add(dbDef);
            #endregion

            #region trInsSuchtmittel

            // Fills DatendienstGuid only for inserted Suchtmittel rows that arrived without one;
            // rows that already carry a value keep it.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsSuchtmittel";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsLieferant

            // The same fill of NULL DatendienstGuid values on insert as for Suchtmittel, keyed by
            // LieferantNr.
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

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsSubstanzUmrechnung

            // The same fill of NULL DatendienstGuid values on insert, keyed by
            // SubstanzUmrechnungNr.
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

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsUpdPosition

            // Fires on insert, update and delete of Position. First spCheckConsistencyPosition can
            // veto the statement. Then a series of row checks runs; each failing check raises an
            // error and clears @bAllOk instead of stopping, so one statement can report several
            // violations before the single ROLLBACK at the end. If every check passes, the
            // changeset information is updated.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdPosition";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            dbDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            // INSERT ... EXEC stores the procedure's result set in this table variable. If
            // TemporaryCheckDisable holds any row, the procedure is skipped and the table stays
            // empty. The scalar subquery below then yields NULL, NULL = 0 is not true, and
            // execution continues to the row checks.
            dbDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbDef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\t\r\n";
            // If the procedure returned 0, the whole transaction is rolled back. This trigger
            // raises no message of its own in that case.
            dbDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "\tELSE\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbDef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // INNER MERGE JOIN with deleted keeps only rows that exist both before and after the
            // statement, which means updated rows. On an insert deleted is empty, and on a delete
            // inserted is empty, so these checks find nothing then. MERGE is a join hint that
            // fixes the physical join strategy, not the result.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            // Severity 16 returns an error to the caller but does not end the trigger body. That
            // is why each check records its failure in @bAllOk and the rollback happens later.
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Beleg-Positionen können keine Doku-Beleg-Positionen werden.\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuZeile <> inserted.IstDokuZeile))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Beleg-Positionen dürfen nicht zu Dokumentationsbeleg-Positionen konvertiert werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT leaves the PositionNr values that are in deleted but not in inserted, which
            // happens only for rows actually deleted. Example: deleting position 5 (ReorgFlag 0)
            // and position 6 (ReorgFlag 1) leaves 5 after the filter and EXCEPT, so the delete
            // fails. Deleting only 6 passes.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "    -- Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen\r\n";
            // Together with the next check, this requires IstDokuZeile to equal IstDokuBeleg of
            // the owning Beleg for every new or changed row. The two cases are split only to give
            // different messages. A row whose BelegNr matches no Beleg is not joined and passes
            // both checks.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 1)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbelege dürfen nur Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Belege dürfen keine Dokumentationsbeleg-Positionen besitzen\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.BelegNr = Beleg.BelegNr WHERE inserted.IstDokuZeile <> Beleg.IstDokuBeleg AND Beleg.IstDokuBeleg = 0)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Belege dürfen keine Dokumentationsbeleg-Positionen besitzen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.\r\n";
            // A row flagged IstDokuZeile = 1 must carry Menge 0. A NULL Menge makes the comparison
            // unknown, so it is not reported; the same holds for AbgabeStueck in the next check.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.Menge <> 0)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Menge besitzen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND (inserted.AbgabeStueck <> 0))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen keine Stückmenge besitzen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Dokumentationsbeleg-Positionen dürfen keine StaerkeStueck besitzen.\r\n";
            // A doku row must have no StaerkeStueckNr at all. Any non-NULL reference fails,
            // whatever the referenced row contains.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE inserted.IstDokuZeile = 1 AND inserted.StaerkeStueckNr IS NOT NULL)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Dokumentationsbeleg-Positionen dürfen nur ohne Suchtmittel gebucht werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() here is only a cheap gate for statements that name these four columns; the
            // comparison inside decides. On an insert UPDATE() is true, but the join with the
            // empty deleted set finds nothing. Rows whose old ReorgFlag is 1 are exempt. Menge and
            // PositionsNummer are compared directly, so a change to or from NULL goes unnoticed.
            // AbgabeStueck and LagerstandSG3 go through ISNULL with -9999999, so NULL against a
            // value counts as a change and NULL against NULL does not.
            dbDef.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbDef.CommandCreate += "\t\t\t\t\tAND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // A change to AbgabeStueck is allowed in two cases, both measured against the old
            // StueckVoll, with signs ignored through Abs. Example: old AbgabeStueck NULL,
            // StueckVoll 20, new AbgabeStueck -20 gives Abs(-20) = Abs(20), so the fill is
            // allowed; a new value of 15 is rejected. Clearing an old 20 or -20 back to NULL while
            // StueckVoll is 20 is allowed in the same way.
            dbDef.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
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
            // This is the single decision point. Any failed check rolls back the transaction,
            // which also aborts the caller's batch. Only a statement that passes every check
            // reaches spUpdateChangesetInformation, and only while TemporaryCheckDisable is empty.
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
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(dbDef);

            #endregion            
            
            #region trDelDokument

            // Any deleted Dokument row with ReorgFlag 0 raises the error and rolls back the whole
            // statement. A multi-row delete that mixes rows with ReorgFlag 0 and 1 therefore
            // deletes nothing. Inserts and updates on Dokument are not checked by this trigger.
            dbDef = new DBDefinition();
            dbDef.Name = "trDelDokument";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            dbDef.CommandCreate += "AFTER DELETE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\tROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(dbDef);
            #endregion

            #region trInsUpdBeleg

            // Same structure as the Position trigger: the consistency procedure runs first, then
            // accumulating checks on Beleg, then a single rollback or changeset update at the end.
            // It calls spCheckConsistencyPosition as well, so that procedure also runs for every
            // insert, update and delete on Beleg.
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
            // Year consistency is checked for inserted and updated rows with ReorgFlag 0. Any such
            // row whose Jahr differs from YEAR(Datum) fails, for example a Jahr one above the year
            // of its Datum. Rows with another ReorgFlag are not checked.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbDef.CommandCreate += "\t\t  \r\n";
            dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // Runs only for inserts, because deleted is empty only then. A new Beleg fails if any
            // Abschluss row with Typ 2 and Status 1 has a Jahr equal to or after the Beleg's Jahr.
            // Example: with such a row for year Y, Belege for Y or any earlier year are refused
            // and a Beleg for Y + 1 is accepted.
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
            // Also insert-only, and skipped for BelegArt 102. A new Beleg fails when an Abschluss
            // with Typ 1 and Status 1 has a DatumStichtag later than the Beleg's Datum and on a
            // different calendar day. Comparing YEAR, MONTH and DAY separately ignores the time of
            // day. A Beleg dated on the Stichtag day but at an earlier hour still passes; one
            // dated a day before fails.
            dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            dbDef.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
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
            // These update-only checks mirror the Position trigger, keyed on BelegNr. Sig_Erfasser
            // may neither appear nor disappear once the row exists, and IstDokuBeleg may not
            // change in either direction.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- IstDokuBeleg darf nicht nachträglich geändert werden\r\n";
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.IstDokuBeleg <> inserted.IstDokuBeleg))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Ein Beleg kann nicht nachträglich zu einem Dokumentationsbeleg konvertiert werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // Same EXCEPT pattern as for Position: only rows that are really deleted and have
            // ReorgFlag 0 cause a failure.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Scans the whole Beleg table rather than inserted, so the rule is checked on every
            // insert, update or delete on Beleg. A duplicate already stored would make each such
            // statement fail. Rows are grouped by target and by whether BelegArt is 2 or 5.
            // Example: two Belege with Korrigiert 7 and BelegArt 3 and 4 form one group of count 2
            // and fail; BelegArt 2 and 3 fall into different groups and pass. KorrigiertVon is
            // checked the same way.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // The join reaches the Beleg named in AnbruchZu. A NULL AnbruchZu or a missing target
            // joins nothing, and a target whose Jahr is NULL is ignored. Otherwise the new or
            // changed row's Jahr must equal the target's Jahr.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Dokumentationsbelege können nicht korrigiert werden.\r\n";
            // Korrigiert may only point to a Beleg whose IstDokuBeleg is not 1. Because the check
            // joins inserted to the stored Beleg rows, it applies to inserts and updates alike.
            dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER MERGE JOIN Beleg ON inserted.Korrigiert = Beleg.BelegNr WHERE Beleg.IstDokuBeleg = 1)\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Eine Korrektur von Dokumentationsbelegen ist nicht möglich!', 16, 2)\r\n";
            dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            dbDef.CommandCreate += "\t\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These four columns are frozen for existing rows, whatever the ReorgFlag or
            // signature. BelegNummer goes through ISNULL with -1, so a change from NULL to a value
            // counts. IstEBBeleg, Datum and Jahr are compared directly, so a change involving NULL
            // there is not detected.
            dbDef.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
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
            // The gate lists RezeptNummer, SGVignetteNummer, KundeNr and LieferantNr, but the
            // comparison below looks only at Korrigiert and AnbruchZu. An update that touches only
            // the other listed columns therefore enters this block without failing. LieferantNr
            // counts for the gate only while TemporaryCheckDisable is empty.
            dbDef.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            dbDef.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            dbDef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER MERGE JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Old and new Sig_Signator must both be set, so neither the statement that first signs
            // a row nor one that clears the signature is restricted here. Example: a signed row
            // with ReorgFlag 0 whose AnbruchZu changes from NULL to 12 compares -1 with 12 and
            // fails. The same change with ReorgFlag 1 passes.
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
            // As in the Position trigger, any failed check leads to one rollback here. Otherwise
            // spUpdateChangesetInformation runs, unless TemporaryCheckDisable holds a row.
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

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsTemporaryScan

            // After every insert, update or delete, keeps each TemporaryScan queue numbered 10,
            // 20, 30 and so on in SortOrderId. A row inserted with a small negative SortOrderId is
            // first moved to the position it asks for. The trigger then records a changeset row.
            // The trigger is named trgInsTemporaryScan in Name, in CREATE and in DROP alike.
            dbDef = new DBDefinition();
            dbDef.Name = "trgInsTemporaryScan";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            dbDef.CommandCreate += "AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            dbDef.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            dbDef.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole body is skipped if any row in inserted has a SortOrderId of 300000 or
            // more. On a delete inserted is empty, so the NOT EXISTS holds and the remaining rows
            // are renumbered.
            dbDef.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            dbDef.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            // Each pass handles one QueueId from 0 through 7; rows with any other QueueId are
            // never renumbered.
            dbDef.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            dbDef.CommandCreate += "\t\tBEGIN\r\n";
            dbDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDef.CommandCreate += "\t\t\r\n";
            dbDef.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // Picks one inserted row of this queue whose SortOrderId lies strictly between -50000
            // and 0. Its negated value is the 1-based position wanted among the queue's
            // non-negative rows. If several such rows arrive in one statement, TOP 1 takes only
            // one of them.
            dbDef.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            dbDef.CommandCreate += "\t\t\t       FROM inserted \r\n";
            dbDef.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            dbDef.CommandCreate += "\t\t\t         AND SortOrderId > -50000 AND SortOrderId < 0\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            dbDef.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            dbDef.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // The picked row gets the SortOrderId of the row now at that position, minus one, so
            // the renumbering below sorts it just ahead of that row. Example: a queue holds 10, 20
            // and 30, and a new row has -2. Row 2 holds 20, so the new row gets 19. Renumbering
            // then gives the old rows 10, 30 and 40 and the new row 20.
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
            // Only rows whose ClientAliveSystemId is NULL are renumbered; the others keep their
            // values and take no place in the count. Positive and small negative values come
            // first, then 0, then values at or below -50000, each group ordered by SortOrderId and
            // TemporaryScanId. Example: the values 30, 0, -60000 and 5 become 20, 30, 40 and 10.
            dbDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbDef.CommandCreate += "\t\t\tFROM\r\n";
            dbDef.CommandCreate += "\t\t\t(\r\n";
            dbDef.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            dbDef.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbDef.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            dbDef.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            dbDef.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            dbDef.CommandCreate += "\t\t\t)x\r\n";
            dbDef.CommandCreate += "\t\t\tWHERE\r\n";
            dbDef.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbDef.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbDef.CommandCreate += "\t\t\t\r\n";
            dbDef.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            dbDef.CommandCreate += "\t\tEND\r\n";
            // Once all eight queues are done, the TemporaryScanChangeset table is replaced by one
            // row. It holds the highest LastChanged cast to bigint and the row count over all
            // queues. On an empty TemporaryScan both values become 0.
            dbDef.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            dbDef.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            dbDef.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsProtokoll

            // For each inserted Protokoll row with both BuchungsJahr and ErstesOffenesJahr set,
            // stores the highest PositionNr and JournalNummer among positions whose Beleg has the
            // matching Jahr. Rows missing either year are left as inserted. If a year has no
            // positions, Max returns NULL for that column. Example: positions 4, 9 and 7 in Belege
            // of the BuchungsJahr give MaxPositionNrBuchungsJahr 9.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsProtokoll";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            dbDef.CommandCreate += "AFTER INSERT AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "  UPDATE Protokoll \r\n";
            dbDef.CommandCreate += "      SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbDef.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)\r\n";
            dbDef.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            dbDef.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(dbDef);

            #endregion

            #region trInsUpdBenutzer

            // After any insert or update, checks the entire Benutzer table for names that are
            // equal after LOWER, which makes uniqueness case-insensitive. Example: adding 'Admin'
            // while 'admin' exists forms a group of two, raises the error and rolls back. Because
            // the whole table is scanned, an existing duplicate blocks every later insert or
            // update on Benutzer. Two NULL names also form a group of two and fail.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdBenutzer";

            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            dbDef.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            dbDef.CommandCreate += "BEGIN\r\n";
            dbDef.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            dbDef.CommandCreate += "\tBEGIN\r\n";
            dbDef.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            dbDef.CommandCreate += "\t  ROLLBACK\r\n";
            dbDef.CommandCreate += "\tEND\r\n";
            dbDef.CommandCreate += "END\r\n";

            dbDef.CommandDrop = "";
            dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(dbDef);
            #endregion
        }

        #endregion
    }
}
