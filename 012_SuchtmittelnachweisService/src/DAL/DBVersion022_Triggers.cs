/*
 * Builds the SQL Server trigger definitions for DBVersion022 and appends them to lstTriggers;
 * nothing is executed here. InitTriggers fills a fresh DBDefinition per trigger with its name, the
 * full CREATE TRIGGER text and a DROP guarded by a sys.triggers lookup, then adds it to the list
 * in the order the regions appear. Several triggers recompute UpdateGesamtBezeichnung per
 * StaerkeStueck row or fill a missing DatendienstGuid. Others reject changes to Position, Beleg,
 * Dokument and Benutzer by raising errors and rolling back. One renumbers the TemporaryScan queues
 * and refreshes TemporaryScanChangeset, and one fills maximum numbers into new Protokoll rows.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion022 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends twelve DBDefinition entries to lstTriggers, one per trigger, in region order.
        /// Nothing here clears the list, so a second call would append all twelve again.
        /// </summary>
        public void InitTriggers()
        {
            #region definition of triggers (suchtmittelnachweis.dbo): trInsStaerkeStueck
            // dbdef is reassigned to a new DBDefinition at the start of every region, so each list
            // entry is its own object. Reusing a single instance would leave every entry holding
            // the last trigger's text.
            DBDefinition dbdef = null;
            dbdef = new DBDefinition();
            // The same name appears three times: in Name, in the CREATE TRIGGER text and in the
            // sys.triggers lookup of CommandDrop. A rename has to change all three, or the drop
            // will look for a trigger that does not exist.
            dbdef.Name = "trInsStaerkeStueck";

            // Each CommandCreate holds one CREATE TRIGGER as its first statement, because SQL
            // Server requires CREATE TRIGGER to start its batch. Every appended piece ends in
            // CRLF, so the stored script keeps its line structure and the inline "--" SQL comments
            // end where intended.
            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck\r\n";
            // An AFTER INSERT trigger fires once per statement, not once per row. The inserted
            // pseudo-table can therefore hold many rows, which is why a cursor walks them.
            dbdef.CommandCreate += "AFTER INSERT AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The inner join to Suchtmittel drops inserted rows whose SuchtmittelNr has no match,
            // so those rows get no UpdateGesamtBezeichnung call. LOCAL limits the cursor name to
            // this trigger execution, so it cannot collide with a cursor of the same name
            // elsewhere in the connection.
            dbdef.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbdef.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            dbdef.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbdef.CommandCreate += "    DECLARE @StaerkeStueckNr INT\r\n";
            dbdef.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbdef.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbdef.CommandCreate += "    DECLARE @StueckZahl INT\r\n";
            dbdef.CommandCreate += "    DECLARE @HatStueckZahl BIT\r\n";
            dbdef.CommandCreate += "    DECLARE @Einheit VARCHAR(50)\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    OPEN cursInsStaerkeStueck\r\n";
            dbdef.CommandCreate += "    \r\n";
            // The first FETCH primes the loop, which runs while @@FETCH_STATUS is 0, meaning the
            // last fetch returned a row. FETCH INTO binds by position, so the SELECT column order
            // must match the variable order: StaerkeDisplay goes into @StaerkeAngabe, and
            // HatStueckzahl comes before Stueckzahl.
            dbdef.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "    \r\n";
            dbdef.CommandCreate += "    WHILE @@FETCH_STATUS = 0\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            // The procedure is called once per fetched row. Example: a three-row INSERT whose rows
            // all match a Suchtmittel produces three calls, each with that row's values.
            dbdef.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "    \r\n";
            // The cursor is closed and deallocated before the GUID update, so its resources are
            // released even though the trigger continues.
            dbdef.CommandCreate += "    CLOSE cursInsStaerkeStueck\r\n";
            dbdef.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck\r\n";
            dbdef.CommandCreate += "    \r\n";
            // Only rows from this statement that arrived without a DatendienstGuid get newid(); an
            // explicitly supplied GUID is kept. If nested triggers are enabled, this UPDATE fires
            // trUpdStaerkeStueck, but UPDATE(StueckZahl) is false for it, so that trigger does no
            // cursor work.
            dbdef.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)\r\n";
            dbdef.CommandCreate += "END\r\n";

            // The IF EXISTS guard lets the drop script run whether or not the trigger is present.
            // The lookup matches sys.triggers by name only.
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trUpdStaerkeStueck
            dbdef = new DBDefinition();
            dbdef.Name = "trUpdStaerkeStueck";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck\r\n";
            dbdef.CommandCreate += "AFTER UPDATE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // UPDATE(StueckZahl) is true whenever the column is named in the statement's SET list,
            // even if the value stays the same. UPDATE statements that do not name StueckZahl skip
            // the whole body.
            dbdef.CommandCreate += "    IF UPDATE(StueckZahl)\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            // This is the same per-row walk as the insert trigger. It reads the new values from
            // inserted, so UpdateGesamtBezeichnung receives the values after the update.
            dbdef.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR \r\n";
            dbdef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            dbdef.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr\r\n";
            dbdef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbdef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbdef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbdef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbdef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbdef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbdef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        OPEN cursUpdStaerkeStueck\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbdef.CommandCreate += "        BEGIN\r\n";
            dbdef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "        END\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        CLOSE cursUpdStaerkeStueck\r\n";
            dbdef.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trUpdSuchtmittel
            dbdef = new DBDefinition();
            dbdef.Name = "trUpdSuchtmittel";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel\r\n";
            dbdef.CommandCreate += "AFTER UPDATE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße\r\n";
            // The recalculation runs only for statements that name Bezeichnung or Einheit. Other
            // Suchtmittel updates, such as the GUID fill from trInsSuchtmittel, leave the
            // StaerkeStueck rows alone.
            dbdef.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)\r\n";
            dbdef.CommandCreate += "    BEGIN\r\n";
            dbdef.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR \r\n";
            dbdef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit\r\n";
            // Here inserted holds Suchtmittel rows, so each updated Suchtmittel fans out to every
            // StaerkeStueck row that references it. Example: one updated Suchtmittel with four
            // StaerkeStueck rows gives four procedure calls, and one with none gives zero.
            dbdef.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr\r\n";
            dbdef.CommandCreate += "        DECLARE @StaerkeStueckNr INT\r\n";
            dbdef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)\r\n";
            dbdef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)\r\n";
            dbdef.CommandCreate += "        DECLARE @StueckZahl INT\r\n";
            dbdef.CommandCreate += "        DECLARE @HatStueckZahl BIT\r\n";
            dbdef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)\r\n";
            dbdef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        OPEN cursUpdSuchtmittel\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        WHILE @@FETCH_STATUS = 0\r\n";
            dbdef.CommandCreate += "        BEGIN\r\n";
            dbdef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit\r\n";
            dbdef.CommandCreate += "        END\r\n";
            dbdef.CommandCreate += "        \r\n";
            dbdef.CommandCreate += "        CLOSE cursUpdSuchtmittel\r\n";
            dbdef.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel\r\n";
            dbdef.CommandCreate += "    END\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsSuchtmittel
            dbdef = new DBDefinition();
            dbdef.Name = "trInsSuchtmittel";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel\r\n";
            dbdef.CommandCreate += "AFTER INSERT AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // This is the same DatendienstGuid fill as for StaerkeStueck, limited to the rows this
            // INSERT added. The pattern repeats for Lieferant and SubstanzUmrechnung, each keyed
            // by its own number column.
            dbdef.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)\r\n";
            dbdef.CommandCreate += "END\r\n";
            
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsLieferant
            dbdef = new DBDefinition();
            dbdef.Name = "trInsLieferant";

            dbdef.CommandCreate = "";
            // Lieferant rows inserted with a GUID keep it; only NULL values among this statement's
            // rows are filled.
            dbdef.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant\r\n";
            dbdef.CommandCreate += "AFTER INSERT AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)\r\n";
            dbdef.CommandCreate += "END\r\n";
            
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsLieferant\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsSubstanzUmrechnung
            dbdef = new DBDefinition();
            dbdef.Name = "trInsSubstanzUmrechnung";

            dbdef.CommandCreate = "";
            // SubstanzUmrechnung follows the same pattern, matching on SubstanzUmrechnungNr
            // against inserted.
            dbdef.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung\r\n";
            dbdef.CommandCreate += "AFTER INSERT AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)\r\n";
            dbdef.CommandCreate += "END\r\n";
            
            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsUpdPosition
            dbdef = new DBDefinition();
            dbdef.Name = "trInsUpdPosition";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position\r\n";
            // The trigger fires for INSERT, UPDATE and DELETE. inserted has rows only for INSERT
            // and UPDATE, and deleted only for UPDATE and DELETE. The checks below join the two to
            // pick out updated rows.
            dbdef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // INSERT ... EXEC captures the result set of spCheckConsistencyPosition into this
            // one-column table variable, so that procedure must return a single int-compatible
            // column.
            dbdef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbdef.CommandCreate += "\t\r\n";
            // Any row in TemporaryCheckDisable skips the consistency procedure and, further down,
            // the changeset update. The table variable then stays empty.
            dbdef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "\t\r\n";
            // The scalar subquery yields NULL when the table variable is empty, and NULL = 0 is
            // not true, so the per-row checks still run while checks are disabled. A result of 0
            // rolls back without raising a message. A result set with more than one row makes the
            // subquery itself fail.
            dbdef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tROLLBACK\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "\tELSE\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            // @bAllOk collects failures because raiserror at severity 16 does not stop the
            // trigger. Each failing check reports its own message, and a single ROLLBACK at the
            // end undoes the transaction once.
            dbdef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbdef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbdef.CommandCreate += "\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // The inner join on PositionNr keeps only rows present in both pseudo-tables, that is,
            // updated rows. Plain inserts and deletes never match this check or the next one.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbdef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            // Together with the previous check, this forbids an update that moves Sig_Erfasser
            // between NULL and non-NULL in either direction. A change from one non-NULL value to
            // another is not compared by these two checks.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbdef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbdef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbdef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr \r\n";
            dbdef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden\r\n";
            // These are rows that left the table and were not re-supplied by an update. Example: a
            // DELETE of PositionNr 5 with ReorgFlag 0 and PositionNr 6 with ReorgFlag 1 leaves 5
            // after the filter, inserted is empty, and 5 survives the EXCEPT, so the statement is
            // rejected. An UPDATE keeps its PositionNr in inserted and passes.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden\r\n";
            // UPDATE() is also true for every INSERT, but inserts have no deleted rows, so the
            // inner join below finds nothing for them. Updates that name none of the four columns
            // skip the comparison entirely.
            dbdef.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr \r\n";
            // The exemption tests the old ReorgFlag from deleted. A statement that changes Menge
            // and switches ReorgFlag from 0 to 1 at the same time is still rejected, while rows
            // that were already flagged may be changed freely.
            dbdef.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbdef.CommandCreate += "\t\t\t\t\tAND\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t(\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t(\r\n";
            // ISNULL with the sentinel makes NULL compare equal to NULL and unequal to any real
            // value. A stored value equal to the sentinel is treated like NULL.
            dbdef.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\tAND NOT\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t(\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals\r\n";
            // Example with an old StueckVoll of -20: AbgabeStueck NULL to 20 is allowed because
            // Abs(20) = Abs(-20), and NULL to 15 is rejected. Likewise, 20 back to NULL is
            // allowed. Abs makes the sign irrelevant in both directions.
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR\r\n";
            // LagerstandSG3 uses the same NULL sentinel, so a change from NULL to any value, or
            // from a value to NULL, counts as a change.
            dbdef.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t\t--DECLARE @numRows int\r\n";
            dbdef.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr \r\n";
            dbdef.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            // If any check failed, the whole transaction is rolled back once. Otherwise
            // spUpdateChangesetInformation runs, but only while TemporaryCheckDisable is empty, so
            // disabling checks also suppresses the changeset update.
            dbdef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tELSE\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbdef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbdef.CommandCreate += "\t\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsUpdPosition\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trDelDokument
            dbdef = new DBDefinition();
            dbdef.Name = "trDelDokument";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument\r\n";
            dbdef.CommandCreate += "AFTER DELETE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // Only rows with ReorgFlag 0 block the delete, but the ROLLBACK undoes the whole
            // transaction. Example: a DELETE removing one flagged and one unflagged Dokument keeps
            // both rows.
            dbdef.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\tROLLBACK\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trDelDokument\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsUpdBeleg
            dbdef = new DBDefinition();
            dbdef.Name = "trInsUpdBeleg";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg\r\n";
            // This uses the same gate-and-collect structure as the Position trigger, with the
            // consistency result taken from spCheckConsistencyPosition. The row checks then apply
            // to Beleg columns.
            dbdef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)\r\n";
            dbdef.CommandCreate += "\t\r\n";
            dbdef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable\r\n";
            dbdef.CommandCreate += "\t\texec spCheckConsistencyPosition\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "\t\r\n";
            dbdef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tROLLBACK\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "\tELSE\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tDECLARE @bAllOk bit\r\n";
            dbdef.CommandCreate += "\t\tSET @bAllOk = 1\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t--DECLARE @Cnt INT  \r\n";
            dbdef.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted\r\n";
            dbdef.CommandCreate += "\t\t--DECLARE @Cnt2 INT\r\n";
            dbdef.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted\r\n";
            dbdef.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // This applies to inserted and updated rows alike whenever ReorgFlag is 0. Example: a
            // Beleg whose Jahr is one less than YEAR(Datum) is rejected; flagged rows are not
            // checked.
            dbdef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbdef.CommandCreate += "\t\t  \r\n";
            dbdef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            // NOT EXISTS on deleted restricts the check to INSERT statements. An UPDATE always has
            // deleted rows, and a DELETE has no inserted rows, so the first condition already
            // fails for it.
            dbdef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // A new unflagged Beleg is rejected when any Abschluss row with Typ 2 and Status 1 has
            // a Jahr at or after the Beleg's Jahr. Example: with such an Abschluss at Jahr J,
            // Belege for J or J-1 are rejected and those for J+1 are accepted.
            dbdef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))\r\n";
            dbdef.CommandCreate += "\t\t  \r\n";
            dbdef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag\r\n";
            dbdef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen\r\n";
            // This is limited to new unflagged Belege whose BelegArt is not 102, compared against
            // Abschluss rows with Typ 1 and Status 1.
            dbdef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102\r\n";
            dbdef.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss \r\n";
            // The Abschluss must lie after Datum and on a different calendar day, because year,
            // month and day are compared separately and time of day is ignored. Example: a
            // DatumStichtag later on the same day as Datum is allowed, while one on the following
            // day is rejected.
            dbdef.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach\r\n";
            dbdef.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag \r\n";
            dbdef.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)\r\n";
            dbdef.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)\r\n";
            dbdef.CommandCreate += "\t\t                                                        )\r\n";
            dbdef.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'\r\n";
            dbdef.CommandCreate += "\t\t  \r\n";
            dbdef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden\r\n";
            // These are the same NULL/non-NULL Sig_Erfasser rules as for Position, matched on
            // BelegNr so that only updated rows are compared.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbdef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden\r\n";
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbdef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben\r\n";
            dbdef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf\r\n";
            dbdef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbdef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden\r\n";
            // The EXCEPT logic is the same as for Position: unflagged rows that disappear are
            // rejected, while updated rows reappear in inserted and pass.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden\r\n";
            // Both queries scan the whole Beleg table after the change, not only this statement's
            // rows, so any duplicate already stored makes every later write to Beleg fail.
            // BelegArt 2 and 5 share bucket 1 and all others fall into bucket 0. Example: two rows
            // with Korrigiert 40 and BelegArt 2 and 5 are rejected, while BelegArt 2 and 3 are
            // allowed.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbdef.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen\r\n";
            // Rows with a NULL AnbruchZu do not join, and a referenced Beleg with a NULL Jahr is
            // skipped. Because the trigger runs after the write, the referenced Beleg can be one
            // inserted by the same statement.
            dbdef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t--SELECT * FROM Beleg\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen\r\n";
            // These columns stay fixed for every updated row, regardless of ReorgFlag or signature
            // state. BelegNummer is compared through ISNULL with -1, so NULL to a number counts as
            // a change.
            dbdef.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t  AND (\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t  )\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t  )\r\n";
            dbdef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            // LieferantNr counts for the guard only while TemporaryCheckDisable is empty. Of the
            // guarded columns, the query below compares only Korrigiert and AnbruchZu.
            dbdef.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)\r\n";
            dbdef.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen\r\n";
            dbdef.CommandCreate += "\t\t\tIF EXISTS(\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,\r\n";
            // The check covers only rows signed both before and after the update, so the statement
            // that first sets Sig_Signator is not covered. Example: on a signed row with ReorgFlag
            // 0, Korrigiert NULL to 17 compares -1 with 17 and is rejected; with an old ReorgFlag
            // of 1 it is allowed.
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)\r\n";
            dbdef.CommandCreate += "\t\t\t\tSET @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            // The final step mirrors the Position trigger: one ROLLBACK on any failure, otherwise
            // the changeset update unless TemporaryCheckDisable has rows.
            dbdef.CommandCreate += "\t\tIF @bAllOk = 0\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\tROLLBACK\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tELSE\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)\r\n";
            dbdef.CommandCreate += "\t\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation\r\n";
            dbdef.CommandCreate += "\t\t\tEND\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trgInsTemporaryScan
            dbdef = new DBDefinition();
            dbdef.Name = "trgInsTemporaryScan";

            dbdef.CommandCreate = "";
            // Any insert, update or delete on TemporaryScan triggers a renumbering of each queue
            // and a refresh of the single summary row in TemporaryScanChangeset.
            dbdef.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE\r\n";
            dbdef.CommandCreate += "AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)\r\n";
            dbdef.CommandCreate += "\t--DECLARE @CallId INT\r\n";
            dbdef.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug\r\n";
            // On a DELETE, inserted is empty, so the condition holds and renumbering runs. A
            // statement that writes any row with SortOrderId at or above 300000 skips the whole
            // body, including the changeset refresh.
            dbdef.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\tDECLARE @iQueue INT\r\n";
            dbdef.CommandCreate += "\t\tSET @iQueue = 0\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            // Queues 0 through 6 are processed in turn. Rows with any other QueueId are never
            // renumbered here.
            dbdef.CommandCreate += "\t\tWHILE(@iQueue < 7)\r\n";
            dbdef.CommandCreate += "\t\tBEGIN\r\n";
            dbdef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbdef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbdef.CommandCreate += "\t\t\r\n";
            dbdef.CommandCreate += "\t\t\tDECLARE @SortOrderId int\r\n";
            // This picks one row from this statement with a SortOrderId strictly between -50000
            // and 0. TOP 1 without ORDER BY positions only one such row per queue. Other negative
            // rows fall into renumbering group 0 and, being negative, sort before the positive
            // ones.
            dbdef.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId \r\n";
            dbdef.CommandCreate += "\t\t\t       FROM inserted \r\n";
            dbdef.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue \r\n";
            dbdef.CommandCreate += "\t\t\t         AND SortOrderId < 0 AND SortOrderId > -50000\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue\r\n";
            dbdef.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 \r\n";
            dbdef.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100\r\n";
            // Example: queue rows with SortOrderId 10, 20, 30, 40 and a new row at -3. The third
            // non-negative row has 30, so the new row gets 29, and renumbering then yields 10, 20,
            // 30, 40, 50 with the new row third.
            dbdef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =\r\n";
            dbdef.CommandCreate += "\t\t\t(\r\n";
            dbdef.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM\r\n";
            dbdef.CommandCreate += "\t\t\t\t(\r\n";
            dbdef.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num \r\n";
            dbdef.CommandCreate += "\t\t\t\t\tFROM TemporaryScan\r\n";
            dbdef.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0\r\n";
            dbdef.CommandCreate += "\t\t\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)\r\n";
            dbdef.CommandCreate += "\t\t\t)\r\n";
            dbdef.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId\r\n";
            dbdef.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente\r\n";
            dbdef.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId\r\n";
            dbdef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)\r\n";
            dbdef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000\r\n";
            dbdef.CommandCreate += "\t\t\t-- Dann andere Elemente\r\n";
            dbdef.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten\r\n";
            // Example: rows with SortOrderId 20, 0, -60000 and 10 fall into groups 0, 1, 2 and 0,
            // giving the order 10, 20, 0, -60000 and new values 10, 20, 30, 40. Rows with a
            // ClientAliveSystemId keep their SortOrderId and are left out of the numbering.
            dbdef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num\r\n";
            dbdef.CommandCreate += "\t\t\tFROM\r\n";
            dbdef.CommandCreate += "\t\t\t(\r\n";
            dbdef.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t   SortOrderID, \r\n";
            dbdef.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num \r\n";
            dbdef.CommandCreate += "\t\t\t\tFROM TemporaryScan \r\n";
            dbdef.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue\r\n";
            dbdef.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL\r\n";
            dbdef.CommandCreate += "\t\t\t)x\r\n";
            dbdef.CommandCreate += "\t\t\tWHERE\r\n";
            dbdef.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId\r\n";
            dbdef.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)\r\n";
            dbdef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue\r\n";
            dbdef.CommandCreate += "\t\t\t\r\n";
            dbdef.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1\r\n";
            dbdef.CommandCreate += "\t\tEND\r\n";
            // The table is emptied and refilled with one row holding the highest LastChanged value
            // cast to bigint, or 0 when TemporaryScan is empty, together with the current row
            // count.
            dbdef.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset\r\n";
            dbdef.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)\r\n";
            dbdef.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsProtokoll
            dbdef = new DBDefinition();
            dbdef.Name = "trInsProtokoll";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll\r\n";
            dbdef.CommandCreate += "AFTER INSERT AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            dbdef.CommandCreate += "\tUPDATE Protokoll \r\n";
            // The subqueries are correlated with each Protokoll row being updated, so every new
            // row gets maxima for its own years. Max over no matching rows yields NULL.
            dbdef.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbdef.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),\r\n";
            // Journal numbers are read from vwJournal and filtered by its Jahr column, in the same
            // way that the PositionNr maxima are filtered by Beleg.Jahr.
            dbdef.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),\r\n";
            dbdef.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)\r\n";
            dbdef.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)\r\n";
            // Only rows from this INSERT are updated, and only when both BuchungsJahr and
            // ErstesOffenesJahr are set. Rows with either one NULL keep whatever values they were
            // inserted with.
            dbdef.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsProtokoll\r\n";

            lstTriggers.Add(dbdef);
            #endregion
            #region definition of triggers (suchtmittelnachweis.dbo): trInsUpdBenutzer
            dbdef = new DBDefinition();
            dbdef.Name = "trInsUpdBenutzer";

            dbdef.CommandCreate = "";
            dbdef.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer\r\n";
            dbdef.CommandCreate += "AFTER INSERT, UPDATE AS\r\n";
            dbdef.CommandCreate += "BEGIN\r\n";
            // Uniqueness is checked case-insensitively through LOWER over the whole Benutzer
            // table, independent of the column's collation. Example: "ABC" and "abc" are rejected
            // together. Several NULL names form one group and also count as a duplicate, and any
            // stored duplicate blocks every later insert or update.
            dbdef.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)\r\n";
            dbdef.CommandCreate += "\tBEGIN\r\n";
            dbdef.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)\r\n";
            dbdef.CommandCreate += "\t  ROLLBACK\r\n";
            dbdef.CommandCreate += "\tEND\r\n";
            dbdef.CommandCreate += "END\r\n";

            dbdef.CommandDrop = "";
            dbdef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')\r\n";
            dbdef.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer\r\n";

            lstTriggers.Add(dbdef);
            #endregion
        }
    }
}
