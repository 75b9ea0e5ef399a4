/*
 * Assembles SQL Server trigger scripts for this database version and queues them on lstTriggers
 * without executing anything. InitTriggers builds one DBDefinition per trigger, sets its Name,
 * concatenates a CREATE TRIGGER script into CommandCreate and an existence-guarded DROP TRIGGER
 * into CommandDrop, then appends it, so the list order follows the regions. The triggers fall into
 * three groups. Some call UpdateGesamtBezeichnung for affected StaerkeStueck rows and fill empty
 * DatendienstGuid columns. Some on Position, Beleg, Dokument and Benutzer raise errors and roll
 * back rejected changes. The rest keep derived data in TemporaryScan, TemporaryScanChangeset and
 * Protokoll up to date.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion025 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Each call appends twelve definitions to lstTriggers and never clears the list, so a
        /// second call on the same instance adds every trigger a second time.
        /// </summary>
        public void InitTriggers()
        {
            // One variable is reused for every trigger. Each region assigns a fresh DBDefinition
            // before filling it, so objects already added to lstTriggers are not changed by later
            // regions.
            DBDefinition trg;

            #region "InTrg: trInsStaerkeStueck"
            trg = new DBDefinition();
            trg.Name = "trInsStaerkeStueck";
            // Every fragment ends in \r\n so the assembled script keeps its line breaks. This
            // matters because several lines carry -- comments, and without the break such a
            // comment would swallow all SQL appended after it. CREATE TRIGGER has to start its own
            // batch in SQL Server, so this text cannot be prefixed with other statements such as
            // CommandDrop.
            trg.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            trg.CommandCreate += "AFTER INSERT AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A LOCAL cursor is visible only inside the trigger's batch, so its fixed name cannot
            // clash with a cursor of the same name opened by the caller. It walks the inserted
            // rows joined to their Suchtmittel row; an inserted row whose SuchtmittelNr has no
            // match is skipped by the inner join.
            trg.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            trg.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            trg.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            trg.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            trg.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trg.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trg.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            trg.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            trg.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            trg.CommandCreate += "    \r\n";
            trg.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            trg.CommandCreate += "    \r\n";
            // This uses the usual cursor pattern: one FETCH before the loop and another at the end
            // of its body. @@FETCH_STATUS turns non-zero once the rows run out, which ends the
            // WHILE. For a multi-row insert, UpdateGesamtBezeichnung therefore runs once per row
            // in cursor order, and for zero joined rows it never runs.
            trg.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "    \r\n";
            trg.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            trg.CommandCreate += "    BEGIN\r\n";
            trg.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "    END\r\n";
            trg.CommandCreate += "    \r\n";
            trg.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            trg.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            trg.CommandCreate += "    \r\n";
            // Only rows of this insert whose DatendienstGuid is still NULL get a value from
            // newid(), so a GUID supplied by the inserting statement is kept. This UPDATE does not
            // set StueckZahl. If it makes trUpdStaerkeStueck fire, that trigger's
            // UPDATE(StueckZahl) test is false and its cursor does not run.
            trg.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            trg.CommandCreate += "END\r\n";

            // Because of the sys.triggers lookup, the drop script succeeds whether or not the
            // trigger exists. The same guarded pattern is used for every trigger below.
            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsStaerkeStueck\r\n";

            // Adding the definition to lstTriggers is the only thing that keeps it. A region
            // without this line would have its script discarded when the method returns.
            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trUpdStaerkeStueck"
            trg = new DBDefinition();
            trg.Name = "trUpdStaerkeStueck";
            trg.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            trg.CommandCreate += "AFTER UPDATE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column appears in the statement's SET list,
            // even if the value stays the same. It is false for updates that leave the column out;
            // only the first case recomputes via UpdateGesamtBezeichnung.
            trg.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            trg.CommandCreate += "    BEGIN\r\n";
            trg.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            trg.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // The cursor reads the new row values from inserted; deleted, which holds the old
            // values, is not consulted.
            trg.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            trg.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            trg.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trg.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trg.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            trg.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            trg.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            trg.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            trg.CommandCreate += "        BEGIN\r\n";
            trg.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "        END\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            trg.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            trg.CommandCreate += "    END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trUpdStaerkeStueck\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trUpdSuchtmittel"
            trg = new DBDefinition();
            trg.Name = "trUpdSuchtmittel";
            trg.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            trg.CommandCreate += "AFTER UPDATE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // A change to Suchtmittel.Bezeichnung or Einheit affects every StaerkeStueck row under
            // that Suchtmittel. For that reason the cursor joins the updated Suchtmittel rows to
            // all of their StaerkeStueck rows rather than reading changed StaerkeStueck rows.
            trg.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            trg.CommandCreate += "    BEGIN\r\n";
            trg.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            trg.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Example: updating Bezeichnung of one Suchtmittel that has three StaerkeStueck rows
            // yields three cursor rows and three calls to UpdateGesamtBezeichnung. A Suchtmittel
            // without StaerkeStueck rows yields none.
            trg.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            trg.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            trg.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            trg.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            trg.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            trg.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            trg.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            trg.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            trg.CommandCreate += "        BEGIN\r\n";
            trg.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            trg.CommandCreate += "        END\r\n";
            trg.CommandCreate += "        \r\n";
            trg.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            trg.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            trg.CommandCreate += "    END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trUpdSuchtmittel\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsSuchtmittel"
            trg = new DBDefinition();
            trg.Name = "trInsSuchtmittel";
            trg.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            trg.CommandCreate += "AFTER INSERT AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            // Like the StaerkeStueck insert trigger, this only fills DatendienstGuid for new rows
            // that arrived without one. The IN on inserted limits the update to rows of this
            // statement. Lieferant and SubstanzUmrechnung below use the same shape, each keyed by
            // its own number column.
            trg.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsSuchtmittel\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsLieferant"
            trg = new DBDefinition();
            trg.Name = "trInsLieferant";
            trg.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            trg.CommandCreate += "AFTER INSERT AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsLieferant\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsSubstanzUmrechnung"
            trg = new DBDefinition();
            trg.Name = "trInsSubstanzUmrechnung";
            trg.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            trg.CommandCreate += "AFTER INSERT AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsSubstanzUmrechnung\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsUpdPosition"
            trg = new DBDefinition();
            trg.Name = "trInsUpdPosition";
            trg.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // One body handles all three events. On an insert only inserted has rows, on a delete
            // only deleted has rows, and on an update both do. That is why the checks that join
            // inserted to deleted only ever see updated rows.
            trg.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            // INSERT ... EXEC captures the single-column result of spCheckConsistencyPosition so
            // the trigger can test it as a value.
            trg.CommandCreate += "	DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            trg.CommandCreate += "	\r\n";
            // Any row in TemporaryCheckDisable switches the consistency check off. The table
            // variable then stays empty, the scalar subquery below yields NULL, and NULL = 0 is
            // not true. Control therefore reaches the ELSE branch: the row checks still run, but
            // spUpdateChangesetInformation is skipped at the end.
            trg.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		INSERT INTO @ConsistencyCheckTable\r\n";
            trg.CommandCreate += "		exec spCheckConsistencyPosition\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "	\r\n";
            // A result of 0 from spCheckConsistencyPosition rolls back the whole transaction,
            // including the statement that fired the trigger. This branch issues no raiserror of
            // its own.
            trg.CommandCreate += "	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		ROLLBACK\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "	ELSE\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            // @bAllOk collects the outcome of all checks. raiserror with severity 16 reports the
            // message but does not stop the trigger, so every failing check adds its own message
            // and the single ROLLBACK at the end undoes the statement once.
            trg.CommandCreate += "		DECLARE @bAllOk bit\r\n";
            trg.CommandCreate += "		SET @bAllOk = 1\r\n";
            trg.CommandCreate += "	\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // Both Sig_Erfasser checks compare old and new values of the same PositionNr, so they
            // only apply to updates. A change from NULL to a value and one from a value to NULL
            // are each rejected; an unchanged value of either kind passes.
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trg.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "				\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trg.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht NULL bleiben\r\n";
            trg.CommandCreate += "		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            trg.CommandCreate += "		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            trg.CommandCreate += "		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Position darf nicht nachträglich gelöscht werden\r\n";
            // EXCEPT yields the PositionNr values found in deleted but missing from inserted. On a
            // DELETE that is every deleted row; on an update it is normally none. Rows with a
            // ReorgFlag other than 0 are left out, so only those may be deleted, yet one protected
            // row in the same statement still rolls back the entire delete.
            trg.CommandCreate += "		IF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // The UPDATE() guard skips the join when none of the four columns is in the SET list.
            // On an INSERT, UPDATE() is true for every column, but deleted is empty, so the inner
            // join finds nothing and inserts are not blocked here.
            trg.CommandCreate += "		IF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			 IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            trg.CommandCreate += "					WHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            trg.CommandCreate += "					AND\r\n";
            trg.CommandCreate += "					(\r\n";
            trg.CommandCreate += "						(deleted.Menge <> inserted.Menge) OR\r\n";
            trg.CommandCreate += "						(\r\n";
            // ISNULL maps NULL to -9999999 on both sides, so a change between NULL and a value
            // compares as unequal.
            trg.CommandCreate += "							(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            trg.CommandCreate += "							AND NOT\r\n";
            trg.CommandCreate += "							(\r\n";
            trg.CommandCreate += "								--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // The NOT exempts two AbgabeStueck changes. Example: old AbgabeStueck NULL, old
            // StueckVoll 20, new AbgabeStueck -20. The old side becomes -9999999 and Abs(-20) =
            // Abs(20), so the change is allowed; a new value of 15 fails the equality and is
            // rejected. The second case allows clearing a value whose absolute value equals
            // Abs(old StueckVoll) back to NULL.
            trg.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            trg.CommandCreate += "								--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            trg.CommandCreate += "								OR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            trg.CommandCreate += "							)\r\n";
            trg.CommandCreate += "						) OR\r\n";
            trg.CommandCreate += "						--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            trg.CommandCreate += "						(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            // A difference in any of the four columns on one row with previous ReorgFlag 0 raises
            // the error below. Changes to other Position columns are not compared here.
            trg.CommandCreate += "						(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            trg.CommandCreate += "						)\r\n";
            trg.CommandCreate += "					)\r\n";
            trg.CommandCreate += "			BEGIN\r\n";
            trg.CommandCreate += "				--DECLARE @numRows int\r\n";
            trg.CommandCreate += "				--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            trg.CommandCreate += "				--		WHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            trg.CommandCreate += "			\r\n";
            // A DECLARE inside an IF block is still scoped to the whole trigger batch, so a name
            // such as @ErrorText can be declared only once per trigger body.
            trg.CommandCreate += "				DECLARE @ErrorText nvarchar(100)\r\n";
            trg.CommandCreate += "				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "				raiserror(@ErrorText, 16, 2)\r\n";
            trg.CommandCreate += "				\r\n";
            trg.CommandCreate += "				SET @bAllOk = 0\r\n";
            trg.CommandCreate += "			END\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            // One ROLLBACK for all failed checks undoes the transaction that fired the trigger, so
            // the client sees the raiserror messages together with the aborted statement.
            trg.CommandCreate += "		IF @bAllOk = 0\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			ROLLBACK\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		ELSE\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            // spUpdateChangesetInformation runs only after a change passed every check, and only
            // while TemporaryCheckDisable is empty, matching the switch at the top.
            trg.CommandCreate += "			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trg.CommandCreate += "			BEGIN\r\n";
            trg.CommandCreate += "				exec spUpdateChangesetInformation\r\n";
            trg.CommandCreate += "			END\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsUpdPosition\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trDelDokument"
            trg = new DBDefinition();
            trg.Name = "trDelDokument";
            trg.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            trg.CommandCreate += "AFTER DELETE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            // Only rows with ReorgFlag = 0 block the delete. ROLLBACK undoes the whole
            // transaction, though, so a DELETE that mixes such rows with other rows fails as a
            // whole. An empty deleted table, such as a DELETE that matched nothing, passes.
            trg.CommandCreate += "	IF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		raiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            trg.CommandCreate += "		ROLLBACK\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trDelDokument\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsUpdBeleg"
            trg = new DBDefinition();
            trg.Name = "trInsUpdBeleg";
            trg.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // Beleg uses the same consistency gate as Position, including
            // spCheckConsistencyPosition and the TemporaryCheckDisable switch. Its own row checks
            // follow and accumulate in @bAllOk the same way.
            trg.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "	DECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            trg.CommandCreate += "	\r\n";
            trg.CommandCreate += "	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		INSERT INTO @ConsistencyCheckTable\r\n";
            trg.CommandCreate += "		exec spCheckConsistencyPosition\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "	\r\n";
            trg.CommandCreate += "	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		ROLLBACK\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "	ELSE\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		DECLARE @bAllOk bit\r\n";
            trg.CommandCreate += "		SET @bAllOk = 1\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		--DECLARE @Cnt INT  \r\n";
            trg.CommandCreate += "		--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            trg.CommandCreate += "		--DECLARE @Cnt2 INT\r\n";
            trg.CommandCreate += "		--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            trg.CommandCreate += "		DECLARE @OUT nvarchar(100)\r\n";
            trg.CommandCreate += "		\r\n";
            // Each inserted or updated row with ReorgFlag 0 must have Jahr equal to YEAR(Datum).
            // Example: a row whose Jahr is one below the year of its Datum fails; rows with
            // another ReorgFlag are not compared.
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trg.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            trg.CommandCreate += "		  \r\n";
            trg.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            // NOT EXISTS on deleted limits this check to inserts. A new Beleg with ReorgFlag 0
            // fails when any Abschluss row with Typ 2 and Status 1 has a Jahr greater than or
            // equal to its own. Example: such an Abschluss for year N blocks new Belege for years
            // N and N-1, while year N+1 still passes.
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trg.CommandCreate += "		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            trg.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            trg.CommandCreate += "		  \r\n";
            trg.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            trg.CommandCreate += "		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // This check is also insert-only, and rows with BelegArt 102 are exempt. Otherwise a
            // new Beleg fails when some Abschluss with Typ 1 and Status 1 has a DatumStichtag
            // later than the Beleg's Datum and on a different calendar day.
            trg.CommandCreate += "		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            trg.CommandCreate += "		                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            trg.CommandCreate += "		                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            // Comparing year, month and day separately ignores the time part. Example: a Stichtag
            // at noon and a Beleg dated earlier that same day give DatumStichtag > Datum, but all
            // three parts match, so the Beleg is accepted.
            trg.CommandCreate += "		                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            trg.CommandCreate += "		                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            trg.CommandCreate += "		                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            trg.CommandCreate += "		                                                        )\r\n";
            trg.CommandCreate += "		                                                    AND Typ = 1 AND Status = 1))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "		  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            trg.CommandCreate += "		  \r\n";
            trg.CommandCreate += "		  raiserror(@OUT, 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "	\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // These are the same Sig_Erfasser rules as for Position, matched on BelegNr, so they
            // only affect updated rows.
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trg.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "				\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trg.CommandCreate += "				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Erfasser darf nicht NULL bleiben\r\n";
            trg.CommandCreate += "		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            trg.CommandCreate += "		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            trg.CommandCreate += "		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // This is the same EXCEPT rule as for Position. Deleting a Beleg with ReorgFlag 0 is
            // rejected. Deleting one with another ReorgFlag is allowed unless protected rows are
            // part of the same statement.
            trg.CommandCreate += "		IF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // This check reads the whole Beleg table after the change, not only inserted. Rows are
            // grouped by Korrigiert (and separately by KorrigiertVon) and by whether BelegArt is 2
            // or 5, and any group with more than one row fails. So one row with BelegArt 2 or 5
            // and one with another BelegArt may share a Korrigiert value, but two of the same kind
            // may not. An existing duplicate therefore makes every later change to Beleg fail
            // here.
            trg.CommandCreate += "		IF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            trg.CommandCreate += "		OR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // Each inserted row is joined to the Beleg named in its AnbruchZu, as that table
            // stands after the statement, and a differing Jahr fails. Rows with a NULL AnbruchZu,
            // or whose target has a NULL Jahr, are not checked.
            trg.CommandCreate += "		IF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			raiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            trg.CommandCreate += "			SET @bAllOk = 0\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "				\r\n";
            trg.CommandCreate += "		--SELECT * FROM Beleg\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "		-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // BelegNummer, IstEBBeleg, Datum and Jahr are frozen for every updated row, with no
            // exemption for ReorgFlag or unsigned rows, unlike the block below. BelegNummer is
            // compared through ISNULL(-1), so a change between NULL and a number counts.
            trg.CommandCreate += "		IF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			IF EXISTS(\r\n";
            trg.CommandCreate += "						SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trg.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            trg.CommandCreate += "							  AND (\r\n";
            trg.CommandCreate += "									(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            trg.CommandCreate += "									(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            trg.CommandCreate += "									(deleted.Datum <> inserted.Datum) OR\r\n";
            trg.CommandCreate += "									(deleted.Jahr <> inserted.Jahr)\r\n";
            trg.CommandCreate += "								  )\r\n";
            trg.CommandCreate += "					  )\r\n";
            trg.CommandCreate += "			BEGIN\r\n";
            trg.CommandCreate += "				DECLARE @ErrorText nvarchar(100)\r\n";
            trg.CommandCreate += "				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "				raiserror(@ErrorText, 16, 2)\r\n";
            trg.CommandCreate += "				SET @bAllOk = 0\r\n";
            trg.CommandCreate += "			END\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            // The guard opens the block for several columns, with LieferantNr counting only while
            // TemporaryCheckDisable is empty. The comparison inside only tests Korrigiert and
            // AnbruchZu.
            trg.CommandCreate += "		IF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            trg.CommandCreate += "		 OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            trg.CommandCreate += "			IF EXISTS(\r\n";
            trg.CommandCreate += "						SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            trg.CommandCreate += "							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // Only rows signed both before and after qualify, so a statement that sets
            // Sig_Signator for the first time may change Korrigiert or AnbruchZu in the same step.
            // Example: Sig_Signator NULL before and set now, with AnbruchZu changed, is accepted.
            // Sig_Signator set before and after, with AnbruchZu changed and ReorgFlag 0, is
            // rejected.
            trg.CommandCreate += "								AND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            trg.CommandCreate += "								AND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            trg.CommandCreate += "											--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            trg.CommandCreate += "											--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            trg.CommandCreate += "											--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            trg.CommandCreate += "											--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            trg.CommandCreate += "											(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            trg.CommandCreate += "											--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            trg.CommandCreate += "											(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            trg.CommandCreate += "										)\r\n";
            trg.CommandCreate += "							  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            trg.CommandCreate += "					)\r\n";
            trg.CommandCreate += "			BEGIN\r\n";
            // @ErrorText is already declared in the batch-wide scope of this trigger, so this
            // block needs the second name @ErrorText2.
            trg.CommandCreate += "				DECLARE @ErrorText2 nvarchar(100)\r\n";
            trg.CommandCreate += "				SET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "				raiserror(@ErrorText2, 16, 2)\r\n";
            trg.CommandCreate += "				SET @bAllOk = 0\r\n";
            trg.CommandCreate += "			END\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		\r\n";
            // As in trInsUpdPosition, one ROLLBACK covers all failed checks.
            // spUpdateChangesetInformation runs only for accepted changes, and only while
            // TemporaryCheckDisable is empty.
            trg.CommandCreate += "		IF @bAllOk = 0\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			ROLLBACK\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "		ELSE\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            trg.CommandCreate += "			BEGIN\r\n";
            trg.CommandCreate += "				exec spUpdateChangesetInformation\r\n";
            trg.CommandCreate += "			END\r\n";
            trg.CommandCreate += "		END\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsUpdBeleg\r\n";

            this.lstTriggers.Add(trg);
            #endregion



            #region "InTrg: trgInsTemporaryScan"
            trg = new DBDefinition();
            trg.Name = "trgInsTemporaryScan";
            // This trigger keeps the per-queue ordering of TemporaryScan rows by rewriting
            // SortOrderId in the same table, then refreshes TemporaryScanChangeset after every
            // insert, update or delete.
            trg.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            trg.CommandCreate += "AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "	--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            trg.CommandCreate += "	--DECLARE @CallId INT\r\n";
            trg.CommandCreate += "	--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // The whole body is skipped when any inserted row has a SortOrderId of 300000 or more.
            // On a DELETE, inserted is empty, so NOT EXISTS is true and the renumbering runs.
            trg.CommandCreate += "	IF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "		DECLARE @iQueue INT\r\n";
            trg.CommandCreate += "		SET @iQueue = 0\r\n";
            trg.CommandCreate += "		\r\n";
            // Queues 0 through 7 are handled one after another. The same two steps, targeted
            // placement followed by renumbering, run for each QueueId.
            trg.CommandCreate += "		WHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer\r\n";
            trg.CommandCreate += "		BEGIN\r\n";
            trg.CommandCreate += "			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            trg.CommandCreate += "			--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            trg.CommandCreate += "		\r\n";
            trg.CommandCreate += "			DECLARE @SortOrderId int\r\n";
            // Picks one inserted row of this queue whose SortOrderId lies between -49999 and -1;
            // such a value requests a target position. TOP 1 without ORDER BY takes any matching
            // row, so at most one placement per queue is handled in a trigger run.
            trg.CommandCreate += "			SELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            trg.CommandCreate += "			       FROM inserted \r\n";
            trg.CommandCreate += "			       WHERE QueueId = @iQueue \r\n";
            trg.CommandCreate += "			         AND SortOrderId BETWEEN -49999 AND -1\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "			--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            trg.CommandCreate += "			-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            trg.CommandCreate += "			-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Example: @SortOrderId = -3 asks for position 3. The inner query numbers the queue's
            // rows with SortOrderId >= 0 by SortOrderId, then TemporaryScanId, and takes the
            // third, say with SortOrderId 30. The requesting row gets 29, so the renumbering below
            // places it directly before that row and gives it 30. If the queue has fewer rows than
            // requested, the subquery returns no row and SortOrderId becomes NULL.
            trg.CommandCreate += "			UPDATE TemporaryScan SET SortOrderId =\r\n";
            trg.CommandCreate += "			(\r\n";
            trg.CommandCreate += "				SELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            trg.CommandCreate += "				(\r\n";
            trg.CommandCreate += "					SELECT SortOrderID, \r\n";
            trg.CommandCreate += "						   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            trg.CommandCreate += "					FROM TemporaryScan\r\n";
            trg.CommandCreate += "					WHERE QueueId = @iQueue \r\n";
            trg.CommandCreate += "					  AND SortOrderId >= 0\r\n";
            trg.CommandCreate += "					\r\n";
            trg.CommandCreate += "				) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            trg.CommandCreate += "			)\r\n";
            trg.CommandCreate += "			WHERE SortOrderId = @SortOrderId\r\n";
            trg.CommandCreate += "			--Normale Richtigsortierung der Elemente\r\n";
            trg.CommandCreate += "			-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            trg.CommandCreate += "			-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            trg.CommandCreate += "			-- Dann Elemente mit SortOrderId < -50000\r\n";
            trg.CommandCreate += "			-- Dann andere Elemente\r\n";
            trg.CommandCreate += "			-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Renumbering sorts rows into buckets first: all other values (bucket 0), then exactly
            // 0, then values of -50000 or less. Within a bucket it orders by SortOrderId and
            // TemporaryScanId, then writes 10, 20, 30 and so on. Example: values 29, 30, 0 and
            // -60000 become 10, 20, 30 and 40.
            trg.CommandCreate += "			UPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            trg.CommandCreate += "			FROM\r\n";
            trg.CommandCreate += "			(\r\n";
            trg.CommandCreate += "				SELECT TemporaryScanId, \r\n";
            trg.CommandCreate += "					   SortOrderID, \r\n";
            trg.CommandCreate += "					   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            trg.CommandCreate += "				FROM TemporaryScan \r\n";
            trg.CommandCreate += "				WHERE QueueId = @iQueue\r\n";
            // Rows with a ClientAliveSystemId are neither renumbered nor counted, so they keep
            // their SortOrderId and take no slot in the 10-step sequence.
            trg.CommandCreate += "				  AND ClientAliveSystemId IS NULL\r\n";
            trg.CommandCreate += "			)x\r\n";
            trg.CommandCreate += "			WHERE\r\n";
            trg.CommandCreate += "			x.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            trg.CommandCreate += "			--AND TemporaryScan.SortOrderId = -1\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            trg.CommandCreate += "			--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            trg.CommandCreate += "			\r\n";
            trg.CommandCreate += "			SET @iQueue = @iQueue + 1\r\n";
            trg.CommandCreate += "		END\r\n";
            // After all eight queues, TemporaryScanChangeset is emptied and refilled with exactly
            // one row. It holds the largest LastChanged cast to bigint and the row count of
            // TemporaryScan; for an empty table Coalesce gives 0 and COUNT gives 0.
            trg.CommandCreate += "		DELETE FROM TemporaryScanChangeset\r\n";
            trg.CommandCreate += "		INSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            trg.CommandCreate += "			SELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trgInsTemporaryScan\r\n";

            this.lstTriggers.Add(trg);
            #endregion

            #region "InTrg: trInsProtokoll"
            trg = new DBDefinition();
            trg.Name = "trInsProtokoll";
            trg.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            trg.CommandCreate += "AFTER INSERT AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            trg.CommandCreate += "	UPDATE Protokoll \r\n";
            // For each inserted Protokoll row with both BuchungsJahr and ErstesOffenesJahr set,
            // this stores the highest PositionNr and highest JournalNummer for each of the two
            // years, matched through Beleg.Jahr and vwJournal.Jahr. A year with no matching rows
            // leaves its column NULL, since MAX over no rows returns NULL. Rows with either year
            // NULL are left unchanged.
            trg.CommandCreate += "			SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            trg.CommandCreate += "			    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            trg.CommandCreate += "			    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            trg.CommandCreate += "			    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            trg.CommandCreate += "	WHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            trg.CommandCreate += "	  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsProtokoll\r\n";

            this.lstTriggers.Add(trg);

            #endregion

            #region "InTrg: trInsUpdBenutzer"
            trg = new DBDefinition();
            trg.Name = "trInsUpdBenutzer";
            trg.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            trg.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            trg.CommandCreate += "BEGIN\r\n";
            // Uniqueness is checked across the whole Benutzer table after the change, ignoring
            // case through LOWER. Example: inserting admin while Admin exists rolls back the
            // insert. An existing duplicate that differs only in case makes every later insert or
            // update on Benutzer fail.
            trg.CommandCreate += "	IF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            trg.CommandCreate += "	BEGIN\r\n";
            trg.CommandCreate += "	  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            trg.CommandCreate += "	  ROLLBACK\r\n";
            trg.CommandCreate += "	END\r\n";
            trg.CommandCreate += "END\r\n";

            trg.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            trg.CommandDrop += "	DROP TRIGGER trInsUpdBenutzer\r\n";

            this.lstTriggers.Add(trg);
            #endregion
        }
    }
}
