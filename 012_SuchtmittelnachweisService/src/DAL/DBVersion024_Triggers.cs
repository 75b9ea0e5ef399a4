/*
 * Builds the SQL Server trigger scripts for this schema version as plain strings and appends one
 * DBDefinition per trigger to lstTriggers, in the order written. Each DBDefinition holds the
 * trigger name, a CREATE TRIGGER script and a DROP script guarded by IF EXISTS. Three triggers
 * keep a combined description current through the stored procedure UpdateGesamtBezeichnung, and
 * several insert triggers fill a missing DatendienstGuid with newid(). The Position, Beleg,
 * Dokument and Benutzer triggers reject forbidden changes by raising errors and rolling back, one
 * trigger renumbers the TemporaryScan queues, and one copies maximum numbers into new Protokoll
 * rows. Nothing is executed here, and the procedures, view and helper tables named in the bodies
 * only need to exist when a trigger fires.
 */
namespace SuchtmittelnachweisService.DAL
{
	public partial class DBVersion024 : DBVersionBase, IDBVersionInit
	{
		/// <summary>
		/// Only appends to lstTriggers and never clears it; each block below creates, fills and
		/// adds one definition before the next block starts.
		/// </summary>
		public void InitTriggers()
		{
			// One variable is reused for every trigger, but each block assigns a new DBDefinition
			// before setting fields, so every list entry gets its own instance.
			DBDefinition dbDef = null;
			dbDef = new DBDefinition();
			// This name must match the name in the CREATE TRIGGER line and the name in the
			// sys.triggers lookup of CommandDrop; a rename has to change all three.
			dbDef.Name = "trInsStaerkeStueck";
			// The script is built line by line with a CR LF after each piece. The breaks matter
			// because a "--" SQL comment runs to the end of its line, so without them the SQL
			// after such a comment would be swallowed by it.
			dbDef.CommandCreate = "";
			// CREATE TRIGGER has to be the first statement of its batch in SQL Server, so the
			// script starts with it and contains no batch separator.
			dbDef.CommandCreate += "CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + "\r\n";
			// A LOCAL cursor is visible only inside this trigger's execution, so two trigger runs
			// cannot clash on the cursor name. It yields one row per inserted StaerkeStueck row
			// that has a matching Suchtmittel; the inner join drops rows without one.
			dbDef.CommandCreate += "    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR " + "\r\n";
			// The columns are not qualified with p or s, so each name must exist in only one of
			// the two joined tables, or SQL Server rejects the statement as ambiguous.
			dbDef.CommandCreate += "            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + "\r\n";
			dbDef.CommandCreate += "            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr" + "\r\n";
			// These variables are filled by position from the cursor columns, so StaerkeDisplay
			// lands in @StaerkeAngabe; the INTO lists below must keep the SELECT column order.
			dbDef.CommandCreate += "    DECLARE @StaerkeStueckNr INT" + "\r\n";
			dbDef.CommandCreate += "    DECLARE @Bezeichnung VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "    DECLARE @StaerkeAngabe VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "    DECLARE @StueckZahl INT" + "\r\n";
			dbDef.CommandCreate += "    DECLARE @HatStueckZahl BIT" + "\r\n";
			dbDef.CommandCreate += "    DECLARE @Einheit VARCHAR(50)" + "\r\n";
			dbDef.CommandCreate += "    " + "\r\n";
			dbDef.CommandCreate += "    OPEN cursInsStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "    " + "\r\n";
			// A first fetch is done before the loop so @@FETCH_STATUS is set. With an empty
			// inserted set it is non-zero at once and the loop body never runs.
			dbDef.CommandCreate += "    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "    " + "\r\n";
			dbDef.CommandCreate += "    WHILE @@FETCH_STATUS = 0" + "\r\n";
			dbDef.CommandCreate += "    BEGIN" + "\r\n";
			// Arguments are passed by position, so this order has to match the parameter order of
			// UpdateGesamtBezeichnung. The call runs once per cursor row, so an insert of five
			// rows makes five calls.
			dbDef.CommandCreate += "        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			// The fetch at the end of the body moves to the next row; without it @@FETCH_STATUS
			// would stay 0 and the loop would never end.
			dbDef.CommandCreate += "        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "    END" + "\r\n";
			dbDef.CommandCreate += "    " + "\r\n";
			// CLOSE releases the result set and DEALLOCATE removes the cursor, so the name is free
			// again the next time the trigger fires in the same session.
			dbDef.CommandCreate += "    CLOSE cursInsStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "    DEALLOCATE cursInsStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "    " + "\r\n";
			// Runs after the cursor loop and covers every inserted row, including rows the join
			// skipped. Rows inserted with a DatendienstGuid keep it. If nested triggers are
			// enabled, this UPDATE fires trUpdStaerkeStueck, which does nothing because StueckZahl
			// is not in its SET list.
			dbDef.CommandCreate += "    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			// The existence check against sys.triggers lets the drop script run whether or not the
			// trigger is currently installed.
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsStaerkeStueck" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trUpdStaerkeStueck";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "AFTER UPDATE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + "\r\n";
			// UPDATE(StueckZahl) is true whenever the column appears in the statement's SET list,
			// even if the value stays the same. An update that touches only other columns skips
			// the recomputation.
			dbDef.CommandCreate += "    IF UPDATE(StueckZahl)" + "\r\n";
			dbDef.CommandCreate += "    BEGIN" + "\r\n";
			dbDef.CommandCreate += "        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR " + "\r\n";
			dbDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + "\r\n";
			// Reads from inserted, so UpdateGesamtBezeichnung receives the values after the
			// update, not the old ones.
			dbDef.CommandCreate += "                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StueckZahl INT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @HatStueckZahl BIT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        OPEN cursUpdStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0" + "\r\n";
			dbDef.CommandCreate += "        BEGIN" + "\r\n";
			// Same call and argument order as in the insert trigger; both triggers hand the
			// procedure identical column sets.
			dbDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "        END" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        CLOSE cursUpdStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "        DEALLOCATE cursUpdStaerkeStueck" + "\r\n";
			dbDef.CommandCreate += "    END" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trUpdStaerkeStueck" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trUpdSuchtmittel";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel" + "\r\n";
			dbDef.CommandCreate += "AFTER UPDATE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße" + "\r\n";
			// The recomputation is needed only when one of the two Suchtmittel columns that feed
			// the description is named in the UPDATE.
			dbDef.CommandCreate += "    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)" + "\r\n";
			dbDef.CommandCreate += "    BEGIN" + "\r\n";
			dbDef.CommandCreate += "        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR " + "\r\n";
			dbDef.CommandCreate += "                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit" + "\r\n";
			// The join fans out from a Suchtmittel to all of its StaerkeStueck rows. A Suchtmittel
			// with three StaerkeStueck rows yields three cursor rows and three procedure calls;
			// one with none yields no rows.
			dbDef.CommandCreate += "                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StaerkeStueckNr INT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @Bezeichnung VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StaerkeAngabe VARCHAR(100)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @StueckZahl INT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @HatStueckZahl BIT" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @Einheit VARCHAR(50)" + "\r\n";
			dbDef.CommandCreate += "        DECLARE @GesamtBezeichnung VARCHAR(250)" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        OPEN cursUpdSuchtmittel" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        WHILE @@FETCH_STATUS = 0" + "\r\n";
			dbDef.CommandCreate += "        BEGIN" + "\r\n";
			dbDef.CommandCreate += "            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit" + "\r\n";
			dbDef.CommandCreate += "        END" + "\r\n";
			dbDef.CommandCreate += "        " + "\r\n";
			dbDef.CommandCreate += "        CLOSE cursUpdSuchtmittel" + "\r\n";
			dbDef.CommandCreate += "        DEALLOCATE cursUpdSuchtmittel" + "\r\n";
			dbDef.CommandCreate += "    END" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trUpdSuchtmittel" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsSuchtmittel";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsSuchtmittel ON Suchtmittel" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			// Same DatendienstGuid fill as for StaerkeStueck, limited to the inserted Suchtmittel
			// rows that have no value yet.
			dbDef.CommandCreate += "    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsSuchtmittel" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsLieferant";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsLieferant ON Lieferant" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			// Fills DatendienstGuid for newly inserted Lieferant rows that arrive without one.
			dbDef.CommandCreate += "    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsLieferant" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsSubstanzUmrechnung";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			// Fills DatendienstGuid for newly inserted SubstanzUmrechnung rows that arrive without
			// one.
			dbDef.CommandCreate += "    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsSubstanzUmrechnung" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsUpdPosition";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsUpdPosition ON Position" + "\r\n";
			// Fires on all three operations. An insert fills only inserted, a delete fills only
			// deleted, and an update fills both; the checks below tell the cases apart that way.
			dbDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			// INSERT ... EXEC captures the result set of spCheckConsistencyPosition in this table
			// variable, so the procedure has to return a single int-compatible column.
			dbDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			// Any row in TemporaryCheckDisable skips the consistency procedure, and the table
			// variable then stays empty.
			dbDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable" + "\r\n";
			dbDef.CommandCreate += "\t\texec spCheckConsistencyPosition" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			// A scalar subquery on an empty table gives NULL, and NULL = 0 is not true, so
			// disabled checks lead to the ELSE branch. A result of 0 rolls back without any
			// message. More than one result row makes the subquery itself fail.
			dbDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			// ROLLBACK inside a trigger undoes the whole transaction, including the statement that
			// fired it.
			dbDef.CommandCreate += "\t\tROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "\tELSE" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			// Each check below raises its own message and clears this flag instead of rolling back
			// at once, so several violations can be reported before the single ROLLBACK at the
			// end.
			dbDef.CommandCreate += "\t\tDECLARE @bAllOk bit" + "\r\n";
			dbDef.CommandCreate += "\t\tSET @bAllOk = 1" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden" + "\r\n";
			// The inner join on PositionNr matches only rows present in both inserted and deleted,
			// that is updated rows; inserts and deletes never reach this check.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			// Severity 16 reports an error to the caller but does not stop the trigger, which is
			// why the flag and a later ROLLBACK are still needed.
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden" + "\r\n";
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + "\r\n";
			// The opposite transition: an update that clears a Sig_Erfasser that was already
			// filled.
			dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben" + "\r\n";
			dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf" + "\r\n";
			dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr " + "\r\n";
			dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Position darf nicht nachträglich gelöscht werden" + "\r\n";
			// Lists positions with ReorgFlag 0 that exist in deleted but not in inserted. A DELETE
			// of position 5 gives {5} EXCEPT {} = {5} and fails. An UPDATE of position 5 gives {5}
			// EXCEPT {5}, which is empty and passes. Rows whose ReorgFlag is not 0, including
			// NULL, may be deleted.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Positionszeilen dürfen nicht nachträglich geändert werden" + "\r\n";
			// UPDATE() only tells whether a column was named in the statement. The join below then
			// checks whether a value really changed, so setting Menge to its current value passes.
			dbDef.CommandCreate += "\t\tIF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr " + "\r\n";
			// Only updated rows whose old ReorgFlag is 0 are checked; rows flagged for
			// reorganisation may change freely.
			dbDef.CommandCreate += "\t\t\t\t\tWHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\tAND" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t(deleted.Menge <> inserted.Menge) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t(" + "\r\n";
			// Mapping NULL to -9999999 lets a change from NULL to a value count as a change while
			// NULL to NULL counts as equal. Old NULL and new 3 compares -9999999 with 3, which is
			// a change.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\tAND NOT" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals" + "\r\n";
			// Allows filling an empty AbgabeStueck when its absolute value equals the original
			// StueckVoll. With StueckVoll -20, a new AbgabeStueck of 20 passes (20 = 20), while 15
			// is rejected.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals" + "\r\n";
			// Allows clearing AbgabeStueck when the old absolute value equaled the original
			// StueckVoll. Both exceptions compare against deleted.StueckVoll, the value before the
			// update.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\tOR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t(deleted.PositionsNummer <> inserted.PositionsNummer) OR" + "\r\n";
			// Same NULL mapping as for AbgabeStueck, so setting or clearing LagerstandSG3 counts
			// as a change.
			dbDef.CommandCreate += "\t\t\t\t\t\t(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t--DECLARE @numRows int" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t--\t\tWHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			// A single message is raised, however many positions violate the rule.
			dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			// The final decision: any failed check rolls back the statement. Otherwise the
			// changeset procedure runs, unless checks are disabled. A failed consistency result
			// never reaches this point.
			dbDef.CommandCreate += "\t\tIF @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\tROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tELSE" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation" + "\r\n";
			dbDef.CommandCreate += "\t\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdPosition" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trDelDokument";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trDelDokument ON Dokument" + "\r\n";
			// Only deletions fire this trigger. One deleted row with ReorgFlag 0 rolls back the
			// whole statement, including rows of the same statement whose flag allows deletion.
			dbDef.CommandCreate += "AFTER DELETE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "\tIF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\traiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\tROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trDelDokument" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsUpdBeleg";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsUpdBeleg ON Beleg" + "\r\n";
			// Same structure as the Position trigger: the same consistency procedure, the same
			// TemporaryCheckDisable switch and the same flag with a final ROLLBACK, with
			// Beleg-specific checks in between.
			dbDef.CommandCreate += "AFTER INSERT, UPDATE, DELETE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "\tDECLARE @ConsistencyCheckTable TABLE(Col1 int)" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			dbDef.CommandCreate += "\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\tINSERT INTO @ConsistencyCheckTable" + "\r\n";
			dbDef.CommandCreate += "\t\texec spCheckConsistencyPosition" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			dbDef.CommandCreate += "\tIF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\tROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "\tELSE" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\tDECLARE @bAllOk bit" + "\r\n";
			dbDef.CommandCreate += "\t\tSET @bAllOk = 1" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t--DECLARE @Cnt INT  " + "\r\n";
			dbDef.CommandCreate += "\t\t--SELECT @Cnt = COUNT(*) FROM inserted" + "\r\n";
			dbDef.CommandCreate += "\t\t--DECLARE @Cnt2 INT" + "\r\n";
			dbDef.CommandCreate += "\t\t--SELECT @Cnt2 = COUNT(*) FROM deleted" + "\r\n";
			// One message variable is reused by the three booking checks; T-SQL variables are
			// scoped to the whole trigger, not to the BEGIN block.
			dbDef.CommandCreate += "\t\tDECLARE @OUT nvarchar(100)" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + "\r\n";
			// For rows with ReorgFlag 0, Jahr must equal the calendar year of Datum. A Datum in
			// one year with Jahr set to the next year raises the error.
			dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))" + "\r\n";
			dbDef.CommandCreate += "\t\t  " + "\r\n";
			dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + "\r\n";
			// An empty deleted set means the statement was an insert, so this check and the next
			// one apply only to new Belege. For a delete, inserted is empty and the first
			// condition already fails.
			dbDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen" + "\r\n";
			// Rejects inserts into a year that a Typ 2 Abschluss with Status 1 covers. With such
			// an Abschluss for year N, Belege for years N and earlier fail and Belege for year N+1
			// pass.
			dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))" + "\r\n";
			dbDef.CommandCreate += "\t\t  " + "\r\n";
			dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag" + "\r\n";
			dbDef.CommandCreate += "\t\t   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen" + "\r\n";
			// Rejects inserts dated before the DatumStichtag of a Typ 1 Abschluss with Status 1,
			// except BelegArt 102. Because year, month and day are compared separately, a booking
			// on the same calendar day passes even when DatumStichtag carries a later time of day.
			dbDef.CommandCreate += "\t\t   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102" + "\r\n";
			dbDef.CommandCreate += "\t\t                                       AND EXISTS(SELECT * FROM Abschluss " + "\r\n";
			dbDef.CommandCreate += "\t\t                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach" + "\r\n";
			dbDef.CommandCreate += "\t\t                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag " + "\r\n";
			dbDef.CommandCreate += "\t\t                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)" + "\r\n";
			dbDef.CommandCreate += "\t\t                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)" + "\r\n";
			dbDef.CommandCreate += "\t\t                                                        )" + "\r\n";
			dbDef.CommandCreate += "\t\t                                                    AND Typ = 1 AND Status = 1))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'" + "\r\n";
			dbDef.CommandCreate += "\t\t  " + "\r\n";
			dbDef.CommandCreate += "\t\t  raiserror(@OUT, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich gesetzt werden" + "\r\n";
			// Same rules as for Position, joined on BelegNr: an update may neither set a
			// Sig_Erfasser that was NULL nor clear one that was set.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht nachträglich entfernt werden" + "\r\n";
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tWHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Erfasser darf nicht NULL bleiben" + "\r\n";
			dbDef.CommandCreate += "\t\t-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf" + "\r\n";
			dbDef.CommandCreate += "\t\t--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr " + "\r\n";
			dbDef.CommandCreate += "\t\t--\t\tWHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Beleg darf nicht nachträglich gelöscht werden" + "\r\n";
			// Same EXCEPT test as for Position: a Beleg with ReorgFlag 0 that is in deleted but
			// not in inserted counts as deleted and fails.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Beleg darf nicht mehrfach korrigiert werden" + "\r\n";
			// Scans the whole Beleg table, not just the changed rows. Rows are grouped by
			// Korrigiert and by whether BelegArt is 2 or 5. Two Belege with the same Korrigiert
			// and BelegArt 2 and 5 fall into one group and fail; with BelegArt 2 and 3 they do
			// not. A duplicate already stored makes every later statement that reaches this check
			// fail.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)" + "\r\n";
			// The same grouping applied to KorrigiertVon.
			dbDef.CommandCreate += "\t\tOR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen" + "\r\n";
			// The join to Beleg sees the table after the statement. A NULL AnbruchZu, or one
			// pointing to a missing Beleg, produces no row, and a referenced Beleg with NULL Jahr
			// is exempt.
			dbDef.CommandCreate += "\t\tIF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\traiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t--SELECT * FROM Beleg" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t-- Eigenschaften, die nie geändert werden dürfen" + "\r\n";
			// These columns may not change on any update. Unlike the checks below, there is no
			// ReorgFlag filter, so even rows flagged for reorganisation are covered.
			dbDef.CommandCreate += "\t\tIF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\tIF EXISTS(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t  AND (" + "\r\n";
			// BelegNummer maps NULL to -1 so that setting or clearing it counts as a change; the
			// other three columns are compared directly.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Datum <> inserted.Datum) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t(deleted.Jahr <> inserted.Jahr)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t  )" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t  )" + "\r\n";
			dbDef.CommandCreate += "\t\t\tBEGIN" + "\r\n";
			// A variable name can be declared only once in the whole trigger batch, so the next
			// block uses @ErrorText2.
			dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText nvarchar(100)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			// The guard only decides whether the comparison below runs. The comparison looks at
			// Korrigiert and AnbruchZu, so an update that changes only KundeNr enters the block
			// and still passes. LieferantNr counts only while checks are not disabled.
			dbDef.CommandCreate += "\t\tIF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)" + "\r\n";
			dbDef.CommandCreate += "\t\t OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- Eigenschaften, die nur unsigniert geändert werden dürfen" + "\r\n";
			dbDef.CommandCreate += "\t\t\tIF EXISTS(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\tSELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\tWHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen," + "\r\n";
			// Requires a signature both before and after the update. Signing a Beleg in the same
			// update (old NULL) or removing the signature (new NULL) does not trigger this error.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\tAND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\tAND ( -- und nicht ohne Änderung sind -> geändert wurden" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t\t(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t\t\t\t\t)" + "\r\n";
			// Like the Position rule, old rows with a ReorgFlag other than 0 may be changed.
			dbDef.CommandCreate += "\t\t\t\t\t\t\t  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tDECLARE @ErrorText2 nvarchar(100)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\traiserror(@ErrorText2, 16, 2)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSET @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			// Same final step as in the Position trigger: roll back if any check failed, otherwise
			// run spUpdateChangesetInformation unless checks are disabled.
			dbDef.CommandCreate += "\t\tIF @bAllOk = 0" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\tROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tELSE" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\tIF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\texec spUpdateChangesetInformation" + "\r\n";
			dbDef.CommandCreate += "\t\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdBeleg" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trgInsTemporaryScan";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE" + "\r\n";
			dbDef.CommandCreate += "AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "\t--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)" + "\r\n";
			dbDef.CommandCreate += "\t--DECLARE @CallId INT" + "\r\n";
			dbDef.CommandCreate += "\t--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug" + "\r\n";
			// If any inserted row has SortOrderId 300000 or more, the whole renumbering and
			// changeset refresh is skipped. On a DELETE, inserted is empty, so the work always
			// runs.
			dbDef.CommandCreate += "\tIF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\tDECLARE @iQueue INT" + "\r\n";
			dbDef.CommandCreate += "\t\tSET @iQueue = 0" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			// Queues 0 to 7 are processed one after another; rows in any other QueueId are never
			// resorted here.
			dbDef.CommandCreate += "\t\tWHILE(@iQueue < 8) -- 0-6 Belege, 7 = Benutzer" + "\r\n";
			dbDef.CommandCreate += "\t\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue" + "\r\n";
			dbDef.CommandCreate += "\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\tDECLARE @SortOrderId int" + "\r\n";
			// TOP 1 without ORDER BY picks any one matching row, so at most one negative-index row
			// per queue is moved per firing. With no match, the SELECT leaves @SortOrderId
			// unchanged; while it is still NULL, the following WHERE SortOrderId = @SortOrderId
			// matches no row.
			dbDef.CommandCreate += "\t\t\tSELECT TOP 1 @SortOrderId = SortOrderId " + "\r\n";
			dbDef.CommandCreate += "\t\t\t       FROM inserted " + "\r\n";
			dbDef.CommandCreate += "\t\t\t       WHERE QueueId = @iQueue " + "\r\n";
			dbDef.CommandCreate += "\t\t\t         AND SortOrderId > -50000 AND SortOrderId < 0" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 " + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- dadurch erhält das Element bei der nächsten Sortierung die ID 100" + "\r\n";
			// Numbers the queue's non-negative rows by SortOrderId and then TemporaryScanId, takes
			// the row at position -@SortOrderId, and gives the moved row that row's SortOrderId
			// minus one, so the next ordering places it directly in front of that row.
			dbDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId =" + "\r\n";
			dbDef.CommandCreate += "\t\t\t(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSELECT Coalesce(SortOrderId - 1, 0) FROM" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\tSELECT SortOrderID, " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t\t   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\tFROM TemporaryScan" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\tWHERE QueueId = @iQueue " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t  AND SortOrderId >= 0" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t) x WHERE x.Num = (-1 * @SortOrderId)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tWHERE SortOrderId = @SortOrderId" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--Normale Richtigsortierung der Elemente" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- Zuerst Elemente mit vorhandener SortorderId" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId 0 (neu)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- Dann Elemente mit SortOrderId < -50000" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- Dann andere Elemente" + "\r\n";
			dbDef.CommandCreate += "\t\t\t-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten" + "\r\n";
			// Renumbers the queue as 10, 20, 30 and so on. Rows between -50000 and 0 or above 0
			// come first in SortOrderId order, then rows with 0, then rows at -50000 or below,
			// with TemporaryScanId breaking ties. For example, values 29, 30, 0 and -60000 become
			// 10, 20, 30 and 40.
			dbDef.CommandCreate += "\t\t\tUPDATE TemporaryScan SET SortOrderId = 10 * x.Num" + "\r\n";
			dbDef.CommandCreate += "\t\t\tFROM" + "\r\n";
			dbDef.CommandCreate += "\t\t\t(" + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tSELECT TemporaryScanId, " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t   SortOrderID, " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\t\t   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tFROM TemporaryScan " + "\r\n";
			dbDef.CommandCreate += "\t\t\t\tWHERE QueueId = @iQueue" + "\r\n";
			// Rows with a ClientAliveSystemId keep their SortOrderId and are not counted in the
			// numbering.
			dbDef.CommandCreate += "\t\t\t\t  AND ClientAliveSystemId IS NULL" + "\r\n";
			dbDef.CommandCreate += "\t\t\t)x" + "\r\n";
			dbDef.CommandCreate += "\t\t\tWHERE" + "\r\n";
			dbDef.CommandCreate += "\t\t\tx.TemporaryScanId = TemporaryScan.TemporaryScanId" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--AND TemporaryScan.SortOrderId = -1" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)" + "\r\n";
			dbDef.CommandCreate += "\t\t\t--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue" + "\r\n";
			dbDef.CommandCreate += "\t\t\t" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSET @iQueue = @iQueue + 1" + "\r\n";
			dbDef.CommandCreate += "\t\tEND" + "\r\n";
			// Replaces the single changeset row with the highest LastChanged, read as bigint, and
			// the row count across all queues. An empty TemporaryScan gives Max NULL, turned into
			// 0 by Coalesce, and a count of 0.
			dbDef.CommandCreate += "\t\tDELETE FROM TemporaryScanChangeset" + "\r\n";
			dbDef.CommandCreate += "\t\tINSERT INTO TemporaryScanChangeset(Changeset, Zeilen)" + "\r\n";
			dbDef.CommandCreate += "\t\t\tSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trgInsTemporaryScan" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsProtokoll";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsProtokoll ON Protokoll" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			dbDef.CommandCreate += "\tUPDATE Protokoll " + "\r\n";
			// Each correlated subquery reads the years of the Protokoll row being updated. A year
			// with no positions or journal entries stores NULL.
			dbDef.CommandCreate += "\t\t\tSET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr)," + "\r\n";
			dbDef.CommandCreate += "\t\t\t    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr)," + "\r\n";
			dbDef.CommandCreate += "\t\t\t    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr)," + "\r\n";
			dbDef.CommandCreate += "\t\t\t    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)" + "\r\n";
			dbDef.CommandCreate += "\tWHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)" + "\r\n";
			// Only freshly inserted rows with both years filled are updated; any other row keeps
			// the values it was inserted with.
			dbDef.CommandCreate += "\t  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsProtokoll" + "\r\n";
			this.lstTriggers.Add(dbDef);
			dbDef = new DBDefinition();
			dbDef.Name = "trInsUpdBenutzer";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TRIGGER trInsUpdBenutzer ON Benutzer" + "\r\n";
			dbDef.CommandCreate += "AFTER INSERT, UPDATE AS" + "\r\n";
			dbDef.CommandCreate += "BEGIN" + "\r\n";
			// Scans the whole Benutzer table and ignores case, so "ADMIN" and "admin" collide.
			// GROUP BY also puts all NULL names into one group, so two NULL names fail. A
			// duplicate already stored blocks every later insert or update.
			dbDef.CommandCreate += "\tIF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)" + "\r\n";
			dbDef.CommandCreate += "\tBEGIN" + "\r\n";
			dbDef.CommandCreate += "\t  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)" + "\r\n";
			dbDef.CommandCreate += "\t  ROLLBACK" + "\r\n";
			dbDef.CommandCreate += "\tEND" + "\r\n";
			dbDef.CommandCreate += "END" + "\r\n";
			dbDef.CommandDrop = "";
			dbDef.CommandDrop += "IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')" + "\r\n";
			dbDef.CommandDrop += "\tDROP TRIGGER trInsUpdBenutzer" + "\r\n";
			// The position in lstTriggers follows the order of the blocks in this method.
			this.lstTriggers.Add(dbDef);
		}
	}
}
