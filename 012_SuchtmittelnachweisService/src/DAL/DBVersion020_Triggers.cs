/*
 * Registers the SQL Server triggers of this schema step. InitTriggers builds one DBDefinition per
 * trigger, each holding a Name, a CREATE TRIGGER script and a DROP script guarded by IF EXISTS,
 * and appends it to lstTriggers. Some triggers keep derived data in step: StaerkeStueck rows are
 * passed to UpdateGesamtBezeichnung, and Protokoll rows receive maximum numbers. Others give newly
 * inserted rows a DatendienstGuid or reject deletions and later changes to Position, Beleg,
 * Dokument and Benutzer rows. A row in TemporaryCheckDisable switches off the consistency
 * procedure and the changeset update in the Position and Beleg triggers.
 */
using System.Collections.Generic;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion020: DAL.DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// This method only fills lstTriggers and runs no SQL, so each create script and its drop
        /// script must name the same trigger for the drop to remove what the create made.
        /// </summary>
        public void InitTriggers()
        {
            DBDefinition dbDef = null;
            
            // A new DBDefinition is created for each trigger, so reusing dbDef never alters an
            // instance that has already been added to lstTriggers.
            dbDef = new DBDefinition();
            dbDef.Name = "trInsStaerkeStueck";
            // After an insert, a local cursor walks each inserted row joined to its Suchtmittel
            // and calls UpdateGesamtBezeichnung once per row with StaerkeDisplay, the Stueckzahl
            // values and the Suchtmittel's Bezeichnung and Einheit. An inserted row without a
            // matching Suchtmittel drops out of the inner join and gets no call. DatendienstGuid
            // is then set with newid() only where it is still NULL, so a value supplied by the
            // insert is kept.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trInsStaerkeStueck ON StaerkeStueck
AFTER INSERT AS
BEGIN
    --Trigger wird nach Insert in Packungsgröße ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße
    DECLARE cursInsStaerkeStueck CURSOR LOCAL FOR 
            SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit
            FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr
    DECLARE @StaerkeStueckNr INT
    DECLARE @Bezeichnung VARCHAR(100)
    DECLARE @StaerkeAngabe VARCHAR(100)
    DECLARE @StueckZahl INT
    DECLARE @HatStueckZahl BIT
    DECLARE @Einheit VARCHAR(50)
    
    OPEN cursInsStaerkeStueck
    
    FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
    
    WHILE @@FETCH_STATUS = 0
    BEGIN
        EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
        FETCH cursInsStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
    END
    
    CLOSE cursInsStaerkeStueck
    DEALLOCATE cursInsStaerkeStueck
    
    UPDATE StaerkeStueck SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND StaerkeStueckNr IN (SELECT StaerkeStueckNr FROM inserted)
END
";
            // The IF EXISTS check on sys.triggers means that running this drop when the trigger is
            // absent raises no error.
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsStaerkeStueck')
	DROP TRIGGER trInsStaerkeStueck
";

            // Entries appear in lstTriggers in the order of these Add calls.
            this.lstTriggers.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "trUpdStaerkeStueck";
            // UPDATE(StueckZahl) is true whenever the column appears in the SET list, even if no
            // value changes, so such an update repeats the per-row UpdateGesamtBezeichnung calls.
            // Updates that leave StueckZahl out of the SET list skip the cursor entirely. Unlike
            // the insert trigger, this one assigns no DatendienstGuid.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trUpdStaerkeStueck ON StaerkeStueck
AFTER UPDATE AS
BEGIN
    --Trigger wird nach Update auf Packungsgröße.Stueckzahl ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße
    IF UPDATE(StueckZahl)
    BEGIN
        DECLARE cursUpdStaerkeStueck CURSOR LOCAL FOR 
                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit
                FROM inserted p JOIN Suchtmittel s ON p.SuchtmittelNr = s.SuchtmittelNr
        DECLARE @StaerkeStueckNr INT
        DECLARE @Bezeichnung VARCHAR(100)
        DECLARE @StaerkeAngabe VARCHAR(100)
        DECLARE @StueckZahl INT
        DECLARE @HatStueckZahl BIT
        DECLARE @Einheit VARCHAR(50)
        DECLARE @GesamtBezeichnung VARCHAR(250)
        
        OPEN cursUpdStaerkeStueck
        
        FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
        
        WHILE @@FETCH_STATUS = 0
        BEGIN
            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
            FETCH cursUpdStaerkeStueck INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
        END
        
        CLOSE cursUpdStaerkeStueck
        DEALLOCATE cursUpdStaerkeStueck
    END
END
";
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdStaerkeStueck')
	DROP TRIGGER trUpdStaerkeStueck
";

            this.lstTriggers.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "trUpdSuchtmittel";
            // Runs when Bezeichnung or Einheit is in the SET list. The cursor joins the updated
            // Suchtmittel rows to all of their StaerkeStueck rows, so one Suchtmittel with three
            // StaerkeStueck rows yields three UpdateGesamtBezeichnung calls carrying the new
            // Bezeichnung and Einheit. A Suchtmittel with no StaerkeStueck rows yields none.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trUpdSuchtmittel ON Suchtmittel
AFTER UPDATE AS
BEGIN
    --Trigger wird nach Update auf Suchtmittel.Bezeichnung oder Einheit ausgeführt und aktualisiert Gesamtbezeichnungen in der Tabelle Packungsgröße
    IF UPDATE(Bezeichnung) OR UPDATE(Einheit)
    BEGIN
        DECLARE cursUpdSuchtmittel CURSOR LOCAL FOR 
                SELECT StaerkeStueckNr, Bezeichnung, StaerkeDisplay, HatStueckzahl, Stueckzahl, Einheit
                FROM inserted s JOIN StaerkeStueck st ON s.SuchtmittelNr = st.SuchtmittelNr
        DECLARE @StaerkeStueckNr INT
        DECLARE @Bezeichnung VARCHAR(100)
        DECLARE @StaerkeAngabe VARCHAR(100)
        DECLARE @StueckZahl INT
        DECLARE @HatStueckZahl BIT
        DECLARE @Einheit VARCHAR(50)
        DECLARE @GesamtBezeichnung VARCHAR(250)
        
        OPEN cursUpdSuchtmittel
        
        FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
        
        WHILE @@FETCH_STATUS = 0
        BEGIN
            EXEC UpdateGesamtBezeichnung @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
            FETCH cursUpdSuchtmittel INTO @StaerkeStueckNr, @Bezeichnung, @StaerkeAngabe, @HatStueckZahl, @StueckZahl, @Einheit
        END
        
        CLOSE cursUpdSuchtmittel
        DEALLOCATE cursUpdSuchtmittel
    END
END
";
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trUpdSuchtmittel')
	DROP TRIGGER trUpdSuchtmittel
";

            this.lstTriggers.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "trInsSuchtmittel";
            // Applies the same DatendienstGuid rule as StaerkeStueck, matching inserted rows by
            // SuchtmittelNr and filling only NULL values.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trInsSuchtmittel ON Suchtmittel
AFTER INSERT AS
BEGIN
    UPDATE Suchtmittel SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SuchtmittelNr IN (SELECT SuchtmittelNr FROM inserted)
END
";
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSuchtmittel')
	DROP TRIGGER trInsSuchtmittel
";

            this.lstTriggers.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "trInsLieferant";
            // Applies the same rule as above, with rows matched by LieferantNr.
            dbDef.CommandCreate =
@"CREATE TRIGGER trInsLieferant ON Lieferant
AFTER INSERT AS
BEGIN
    UPDATE Lieferant SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND LieferantNr IN (SELECT LieferantNr FROM inserted)
END
";
            dbDef.CommandDrop =
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsLieferant')
	DROP TRIGGER trInsLieferant
";

            this.lstTriggers.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "trInsSubstanzUmrechnung";
            // Applies the same rule as above, with rows matched by SubstanzUmrechnungNr.
            dbDef.CommandCreate =
@"CREATE TRIGGER trInsSubstanzUmrechnung ON SubstanzUmrechnung
AFTER INSERT AS
BEGIN
    UPDATE SubstanzUmrechnung SET DatendienstGuid = newid() WHERE DatendienstGuid IS NULL AND SubstanzUmrechnungNr IN (SELECT SubstanzUmrechnungNr FROM inserted)
END
";
            dbDef.CommandDrop =
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsSubstanzUmrechnung')
	DROP TRIGGER trInsSubstanzUmrechnung
";

            this.lstTriggers.Add(dbDef);

            // A PositionNr that is in deleted with ReorgFlag 0 but not in inserted counts as a
            // deletion and is refused. On an update the key is in both sets, so only real deletes
            // match, and rows with ReorgFlag 1 may be removed. The Sig_Erfasser rules join
            // inserted to deleted on PositionNr, so they only see updated rows and forbid both
            // NULL-to-value and value-to-NULL changes.
            dbDef = new DBDefinition();
            // A failed check raises a severity-16 error and clears @bAllOk but does not stop the
            // trigger. Every violated rule therefore reports its own message before the single
            // ROLLBACK at the end undoes the whole transaction, including the triggering
            // statement.
            dbDef.Name = "trInsUpdPosition";
            // spCheckConsistencyPosition runs only while TemporaryCheckDisable is empty, and a
            // result of 0 rolls back at once. When the table has rows, @ConsistencyCheckTable
            // stays empty, the comparison yields NULL, and the ELSE checks still run. For updated
            // rows with ReorgFlag 0, any change to Menge, AbgabeStueck, PositionsNummer or
            // LagerstandSG3 fails, and ISNULL makes NULL equal NULL. AbgabeStueck may still change
            // from NULL to a value, or from a value to NULL, when its absolute value equals the
            // old StueckVoll: old NULL, new 5 and StueckVoll -5 passes, while new 4 fails.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trInsUpdPosition ON Position
AFTER INSERT, UPDATE, DELETE AS
BEGIN
	DECLARE @ConsistencyCheckTable TABLE(Col1 int)
	
	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
	BEGIN
		INSERT INTO @ConsistencyCheckTable
		exec spCheckConsistencyPosition
	END
	
	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)
	BEGIN
		ROLLBACK
	END
	ELSE
	BEGIN
		DECLARE @bAllOk bit
		SET @bAllOk = 1
	
		-- Erfasser darf nicht nachträglich gesetzt werden
		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr 
				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)
			SET @bAllOk = 0
		END
				
		-- Erfasser darf nicht nachträglich entfernt werden
		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr 
				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Erfasser darf nicht NULL bleiben
		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf
		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.PositionNr = deleted.PositionNr 
		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))
		
		-- Position darf nicht nachträglich gelöscht werden
		IF EXISTS(SELECT PositionNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT PositionNr FROM inserted)
		BEGIN
			raiserror('Fehler bei der Positionsüberprüfung: Positionszeilen dürfen nicht mehr gelöscht werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Positionszeilen dürfen nicht nachträglich geändert werden
		IF (UPDATE(Menge) OR UPDATE(AbgabeStueck) OR UPDATE(PositionsNummer) OR UPDATE(LagerstandSG3))
		BEGIN
			 IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.PositionNr = deleted.PositionNr 
					WHERE deleted.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf
					AND
					(
						(deleted.Menge <> inserted.Menge) OR
						(
							(ISNULL(deleted.AbgabeStueck, -9999999) <> ISNULL(inserted.AbgabeStueck, -9999999)) 
							AND NOT
							(
								--Nachträgliches Befüllen von AbgabeStueck erlauben,                                       wenn Menge = StueckVoll des Originals
								    (ISNULL(deleted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(inserted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))
								--Nachträgliches Leeren von AbgabeStueck erlauben,                                         wenn Menge = StueckVoll des Originals
								OR (ISNULL(inserted.AbgabeStueck, -9999999) = -9999999 AND Abs(ISNULL(deleted.AbgabeStueck, -9999999)) = Abs(ISNULL(deleted.StueckVoll, -9999999)))
							)
						) OR
						--(ISNULL(deleted.Bemerkung, 'NULL') <> ISNULL(inserted.Bemerkung, 'NULL')) OR
						(deleted.PositionsNummer <> inserted.PositionsNummer) OR
						(ISNULL(deleted.LagerstandSG3, -9999999) <> ISNULL(inserted.LagerstandSG3, -9999999))
						)
					)
			BEGIN
				--DECLARE @numRows int
				--SELECT @numRows = COUNT(*) FROM inserted INNER JOIN Position ON inserted.PositionNr = Position.PositionNr 
				--		WHERE Position.PositionNr IS NOT NULL AND inserted.PositionNr IS NOT NULL
			
				DECLARE @ErrorText nvarchar(100)
				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Die Positionen dürfen nicht nachträglich geändert werden.'
			
				raiserror(@ErrorText, 16, 2)
				
				SET @bAllOk = 0
			END
		END
		
		IF @bAllOk = 0
		BEGIN
			ROLLBACK
		END
		ELSE
		BEGIN
			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
			BEGIN
				exec spUpdateChangesetInformation
			END
		END
	END
END
";
            // spUpdateChangesetInformation runs only when every check passed and
            // TemporaryCheckDisable is empty.
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdPosition')
	DROP TRIGGER trInsUpdPosition
";

            this.lstTriggers.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "trDelDokument";
            // Because the trigger fires after the delete, the ROLLBACK restores rows with
            // ReorgFlag 0 together with the rest of the transaction. A delete that mixes such rows
            // with ReorgFlag 1 rows is undone as a whole.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trDelDokument ON Dokument
AFTER DELETE AS
BEGIN
	IF EXISTS(SELECT * FROM deleted WHERE ReorgFlag = 0)
	BEGIN
		raiserror('Fehler bei der Dokumentenüberprüfung: Dokumente dürfen nicht mehr gelöscht werden!', 16, 2)
		ROLLBACK
	END
END
";
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trDelDokument')
	DROP TRIGGER trDelDokument
";

            this.lstTriggers.Add(dbDef);
            
            // Follows the layout of the Position trigger: the same consistency procedure,
            // TemporaryCheckDisable handling, error-then-single-ROLLBACK flow, and write-once
            // Sig_Erfasser and deletion rules, here keyed on BelegNr.
            dbDef = new DBDefinition();
            // Jahr must equal YEAR(Datum) for inserted or updated rows with ReorgFlag 0. Two rules
            // apply only to inserts, where deleted is empty. First, an Abschluss row with Typ 2,
            // Status 1 and a Jahr at or above the new row's Jahr refuses it. Second, unless
            // BelegArt is 102, an Abschluss row with Typ 1 and Status 1 whose DatumStichtag lies
            // after Datum on a different calendar day refuses it. The day-by-day comparison lets a
            // row dated on the DatumStichtag day pass, whatever its time.
            dbDef.Name = "trInsUpdBeleg";
            // The multiple-correction rule scans the whole Beleg table, not just inserted rows. It
            // groups by Korrigiert, and separately by KorrigiertVon, together with a bucket that
            // is 1 for BelegArt 2 or 5 and 0 otherwise, and fails when any group holds more than
            // one row. So one row per bucket may reference the same Beleg. AnbruchZu must point to
            // a Beleg with the same Jahr, unless that Jahr is NULL.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trInsUpdBeleg ON Beleg
AFTER INSERT, UPDATE, DELETE AS
BEGIN
	DECLARE @ConsistencyCheckTable TABLE(Col1 int)
	
	IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
	BEGIN
		INSERT INTO @ConsistencyCheckTable
		exec spCheckConsistencyPosition
	END
	
	IF((SELECT Col1 FROM @ConsistencyCheckTable) = 0)
	BEGIN
		ROLLBACK
	END
	ELSE
	BEGIN
		DECLARE @bAllOk bit
		SET @bAllOk = 1
		
		--DECLARE @Cnt INT  
		--SELECT @Cnt = COUNT(*) FROM inserted
		--DECLARE @Cnt2 INT
		--SELECT @Cnt2 = COUNT(*) FROM deleted
		DECLARE @OUT nvarchar(100)
		
		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag
		   AND EXISTS(SELECT * FROM inserted WHERE inserted.Jahr <> YEAR(inserted.Datum) AND inserted.ReorgFlag = 0)
		BEGIN
		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr stimmt nicht mit dem Belegdatum überein.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))
		  
		  raiserror(@OUT, 16, 2)
			SET @bAllOk = 0
		END
		
		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag
		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen
		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND EXISTS(SELECT * FROM Abschluss WHERE Abschluss.Jahr >= inserted.Jahr AND Typ = 2 AND Status = 1))
		BEGIN
		  SET @OUT = 'Fehler bei der Belegüberprüfung: Das Buchungsjahr ist bereits abgeschlossen.'-- + cast(@Cnt as nvarchar(10)) + ' x ' + cast(@Cnt2 as nvarchar(10))
		  
		  raiserror(@OUT, 16, 2)
			SET @bAllOk = 0
		END
		
		IF EXISTS(SELECT * FROM inserted WHERE ReorgFlag = 0) --Datensätze aktualisiert oder eingefügt, ohne ReorgFlag
		   AND NOT EXISTS(SELECT * FROM deleted) -- nicht für Aktualisierungen prüfen
		   AND EXISTS(SELECT * FROM inserted WHERE inserted.ReorgFlag = 0 AND BelegArt <> 102
		                                       AND EXISTS(SELECT * FROM Abschluss 
		                                                  WHERE Abschluss.DatumStichtag > inserted.Datum AND --Inventur danach
		                                                        (YEAR(Abschluss.DatumStichtag) <> YEAR(inserted.Datum) -- und Inventur-Tag nicht gleich Buchungstag 
		                                                          OR MONTH(Abschluss.DatumStichtag) <> MONTH(inserted.Datum) -- (da am Tag der Inventur gebucht werden darf)
		                                                          OR DAY(Abschluss.DatumStichtag) <> DAY(inserted.Datum)
		                                                        )
		                                                    AND Typ = 1 AND Status = 1))
		BEGIN
		  SET @OUT = 'Fehler bei der Belegüberprüfung: Die aktuelle Buchung würde vor einer Inventur liegen.'
		  
		  raiserror(@OUT, 16, 2)
			SET @bAllOk = 0
		END
	
		-- Erfasser darf nicht nachträglich gesetzt werden
		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
				WHERE (deleted.Sig_Erfasser IS NULL AND inserted.Sig_Erfasser IS NOT NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich gesetzt werden.', 16, 2)
			SET @bAllOk = 0
		END
				
		-- Erfasser darf nicht nachträglich entfernt werden
		IF EXISTS(SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
				WHERE (deleted.Sig_Erfasser IS NOT NULL AND inserted.Sig_Erfasser IS NULL))
		BEGIN
			raiserror('Fehler bei der Signaturüberprüfung: Der Erfasser darf nicht nachträglich entfernt werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Erfasser darf nicht NULL bleiben
		-- @@ Es wird durch spCheckConsistencyPosition sichergestellt, dass nichts ohne Erfasser eingefügt werden darf
		--IF EXISTS(SELECT * FROM inserted INNER JOIN Position ON inserted.BelegNr = deleted.BelegNr 
		--		WHERE (inserted.Erfasser IS NULL AND deleted.Erfasser IS NULL))
		
		-- Beleg darf nicht nachträglich gelöscht werden
		IF EXISTS(SELECT BelegNr FROM deleted WHERE ReorgFlag = 0 EXCEPT SELECT BelegNr FROM inserted)
		BEGIN
			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr gelöscht werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Beleg darf nicht mehrfach korrigiert werden
		IF EXISTS(SELECT Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE Korrigiert IS NOT NULL GROUP BY Korrigiert, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)
		OR EXISTS(SELECT KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end, COUNT(*) FROM Beleg WHERE KorrigiertVon IS NOT NULL GROUP BY KorrigiertVon, case when BelegArt = 2 OR BelegArt = 5 then 1 else 0 end HAVING COUNT(*) > 1)
		BEGIN
			raiserror('Fehler bei der Belegüberprüfung: Belege dürfen nicht mehr mehrfach korrigiert werden.', 16, 2)
			SET @bAllOk = 0
		END
		
		-- Anbruchsbeleg muss im selben Jahr wie der Originalbeleg liegen
		IF EXISTS(SELECT * FROM inserted INNER JOIN Beleg ON inserted.AnbruchZu = Beleg.BelegNr WHERE inserted.Jahr <> Beleg.Jahr AND Beleg.Jahr IS NOT NULL)
		BEGIN
			raiserror('Fehler bei der Belegüberprüfung: Der Anbruchsbeleg muss im selben Jahr, wie der Originalbeleg liegen.', 16, 2)
			SET @bAllOk = 0
		END
				
		--SELECT * FROM Beleg
		
		-- Eigenschaften, die nie geändert werden dürfen
		IF (UPDATE(BelegNummer) OR UPDATE(IstEBBeleg) OR UPDATE(Datum) OR UPDATE(Jahr))
		BEGIN
			IF EXISTS(
						SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL
							  AND (
									(ISNULL(deleted.BelegNummer, -1) <> ISNULL(inserted.BelegNummer, -1)) OR
									(deleted.IstEBBeleg <> inserted.IstEBBeleg) OR
									(deleted.Datum <> inserted.Datum) OR
									(deleted.Jahr <> inserted.Jahr)
								  )
					  )
			BEGIN
				DECLARE @ErrorText nvarchar(100)
				SET @ErrorText = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nicht nachträglich geändert werden.'
			
				raiserror(@ErrorText, 16, 2)
				SET @bAllOk = 0
			END
		END
		
		IF (UPDATE(RezeptNummer) OR UPDATE(SGVignetteNummer) OR UPDATE(RezeptNummer) OR UPDATE(KundeNr)
		 OR (UPDATE(LieferantNr) AND NOT EXISTS(SELECT * FROM TemporaryCheckDisable)) OR UPDATE(Korrigiert) OR UPDATE(AnbruchZu))
		BEGIN
			-- Eigenschaften, die nur unsigniert geändert werden dürfen
			IF EXISTS(
						SELECT * FROM inserted INNER JOIN deleted ON inserted.BelegNr = deleted.BelegNr 
							WHERE deleted.BelegNr IS NOT NULL AND inserted.BelegNr IS NOT NULL --aktualisierte Belegzeilen,
								AND (inserted.Sig_Signator IS NOT NULL AND deleted.Sig_Signator IS NOT NULL) -- die bereits signiert waren (also nicht gerade erst signiert wurden)
								AND ( -- und nicht ohne Änderung sind -> geändert wurden
											--(ISNULL(deleted.RezeptNummer, 'NULL') <> ISNULL(inserted.RezeptNummer, 'NULL')) OR
											--(ISNULL(deleted.SGVignetteNummer, 'NULL') <> ISNULL(inserted.SGVignetteNummer, 'NULL')) OR
											--(ISNULL(deleted.KundeNr, -1) <> ISNULL(inserted.KundeNr, -1)) OR
											--(ISNULL(deleted.LieferantNr, -1) <> ISNULL(inserted.LieferantNr, -1)) OR
											(ISNULL(deleted.Korrigiert, -1) <> ISNULL(inserted.Korrigiert, -1)) OR
											--(ISNULL(deleted.KorrigiertVon, -1) <> ISNULL(inserted.KorrigiertVon, -1)) OR -- das darf geändert werden
											(ISNULL(deleted.AnbruchZu, -1) <> ISNULL(inserted.AnbruchZu, -1)) 
									)
							  AND deleted.ReorgFlag = 0 -- ReorgFlag 0, da bei 1 geändert werden darf
					)
			BEGIN
				DECLARE @ErrorText2 nvarchar(100)
				SET @ErrorText2 = 'Fehler bei der Signaturüberprüfung: Der Beleg darf nach Signatur nicht mehr geändert werden.'-- + cast(@C as nvarchar)
			
				raiserror(@ErrorText2, 16, 2)
				SET @bAllOk = 0
			END
		END
		
		IF @bAllOk = 0
		BEGIN
			ROLLBACK
		END
		ELSE
		BEGIN
			IF NOT EXISTS(SELECT * FROM TemporaryCheckDisable)
			BEGIN
				exec spUpdateChangesetInformation
			END
		END
	END
END
";
            // On update, BelegNummer (with NULL compared as -1), IstEBBeleg, Datum and Jahr must
            // not change, whatever the ReorgFlag. Korrigiert and AnbruchZu are refused changes on
            // rows with ReorgFlag 0 whose Sig_Signator was set both before and after the update. A
            // row signed in this very update may still change them.
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBeleg')
	DROP TRIGGER trInsUpdBeleg
";

            this.lstTriggers.Add(dbDef);
            
            // The body is skipped when any inserted row has a SortOrderId of 300000 or more. A
            // pure delete leaves inserted empty, so renumbering still runs. Queues 0 to 6 are then
            // processed one after another.
            dbDef = new DBDefinition();
            // Per queue, an inserted row with SortOrderId strictly between -50000 and 0 asks to be
            // placed at position -SortOrderId among the queue's non-negative rows, ordered by
            // SortOrderId and then TemporaryScanId. It takes that row's value minus one. When
            // @SortOrderId is NULL, the WHERE matches no row.
            dbDef.Name = "trgInsTemporaryScan";
            // Renumbering covers only the queue's rows whose ClientAliveSystemId is NULL and
            // assigns them 10 times their rank. For example, SortOrderIds 30, 0, -60000 and 10
            // become 20, 30, 40 and 10. Rows that have a ClientAliveSystemId keep their value.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trgInsTemporaryScan ON TemporaryScan AFTER INSERT, UPDATE, DELETE
AS
BEGIN
	--SELECT * FROM TemporaryScan WITH(TABLOCK,UPDLOCK,HOLDLOCK)
	--DECLARE @CallId INT
	--SELECT @CallId = Coalesce(Max(CallId) + 1, 1) FROM trgDebug
	IF(NOT EXISTS(SELECT * FROM inserted WHERE SortOrderId >= 300000))
	BEGIN
		DECLARE @iQueue INT
		SET @iQueue = 0
		
		WHILE(@iQueue < 7)
		BEGIN
			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)
			--SELECT @CallId, @iQueue, 1, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue
		
			DECLARE @SortOrderId int
			SELECT TOP 1 @SortOrderId = SortOrderId 
			       FROM inserted 
			       WHERE QueueId = @iQueue 
			         AND SortOrderId > -50000 AND SortOrderId < 0
			
			--Sortiert ein Element mit einem negativen Sortindex an die entsprechend Positive Position innerhalb der Queue
			-- -> SortOrderId = -10 -> Element soll auf Position 10 kommen -> Element mit Pos 10 hat SortOrderId 100  - 1 = 99 
			-- dadurch erhält das Element bei der nächsten Sortierung die ID 100
			UPDATE TemporaryScan SET SortOrderId =
			(
				SELECT Coalesce(SortOrderId - 1, 0) FROM
				(
					SELECT SortOrderID, 
						   ROW_NUMBER() OVER (ORDER BY SortOrderId, TemporaryScanId) as Num 
					FROM TemporaryScan
					WHERE QueueId = @iQueue 
					  AND SortOrderId >= 0
					
				) x WHERE x.Num = (-1 * @SortOrderId)
			)
			WHERE SortOrderId = @SortOrderId
			--Normale Richtigsortierung der Elemente
			-- Zuerst Elemente mit vorhandener SortorderId
			-- Dann Elemente mit SortOrderId 0 (neu)
			-- Dann Elemente mit SortOrderId < -50000
			-- Dann andere Elemente
			-- SortOrderId wird neu vergeben ... Startend bei 10, in 10er-Schritten
			UPDATE TemporaryScan SET SortOrderId = 10 * x.Num
			FROM
			(
				SELECT TemporaryScanId, 
					   SortOrderID, 
					   ROW_NUMBER() OVER(ORDER BY case when SortOrderId <= -50000 then 2 when SortOrderId = 0 then 1 else 0 end, SortOrderId, TemporaryScanId) as Num 
				FROM TemporaryScan 
				WHERE QueueId = @iQueue
				  AND ClientAliveSystemId IS NULL
			)x
			WHERE
			x.TemporaryScanId = TemporaryScan.TemporaryScanId
			--AND TemporaryScan.SortOrderId = -1
			
			--INSERT INTO trgDebug(CallId, QueueId, Before, TemporaryScanId, SortOrderId)
			--SELECT @CallId, @iQueue, 0, TemporaryScanId, SortOrderId FROM TemporaryScan WHERE QueueId = @iQueue
			
			SET @iQueue = @iQueue + 1
		END
		DELETE FROM TemporaryScanChangeset
		INSERT INTO TemporaryScanChangeset(Changeset, Zeilen)
			SELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM TemporaryScan
	END
END
";
            // TemporaryScanChangeset is then emptied and refilled with one row: the largest
            // LastChanged cast to bigint (0 when TemporaryScan is empty) and the total row count
            // across all queues.
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trgInsTemporaryScan')
	DROP TRIGGER trgInsTemporaryScan
";

            this.lstTriggers.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "trInsProtokoll";
            // Only inserted rows with both BuchungsJahr and ErstesOffenesJahr set are updated.
            // Each of the four columns takes the largest PositionNr (Position joined to Beleg) or
            // JournalNummer (from vwJournal) for that year, and a year with no rows gives NULL.
            dbDef.CommandCreate = 
@"CREATE TRIGGER trInsProtokoll ON Protokoll
AFTER INSERT AS
BEGIN
	UPDATE Protokoll 
			SET MaxPositionNrOffenesJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.ErstesOffenesJahr),
			    MaxPositionNrBuchungsJahr = (SELECT Max(PositionNr) FROM Position INNER JOIN Beleg ON Position.BelegNr = Beleg.BelegNr WHERE Beleg.Jahr = Protokoll.BuchungsJahr),
			    MaxJournalNummerOffenesJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.ErstesOffenesJahr),
			    MaxJournalNummerBuchungsJahr = (SELECT Max(JournalNummer) FROM vwJournal WHERE vwJournal.Jahr = Protokoll.BuchungsJahr)
	WHERE Protokoll.ProtokollNr IN (SELECT ProtokollNr FROM inserted)
	  AND BuchungsJahr IS NOT NULL AND ErstesOffenesJahr IS NOT NULL
END
";
            dbDef.CommandDrop = 
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsProtokoll')
	DROP TRIGGER trInsProtokoll
";

            this.lstTriggers.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "trInsUpdBenutzer";
            // The check runs over the whole table after the write and compares
            // LOWER(BenutzerName), so two names that differ only in letter case count as
            // duplicates and the ROLLBACK undoes the write.
            dbDef.CommandCreate =
@"CREATE TRIGGER trInsUpdBenutzer ON Benutzer
AFTER INSERT, UPDATE AS
BEGIN
	IF EXISTS(SELECT LOWER(BenutzerName), COUNT(*) FROM Benutzer GROUP BY LOWER(BenutzerName) HAVING COUNT(*) > 1)
	BEGIN
	  raiserror('Benutzernamen müssen eindeutig sein!', 16,2)
	  ROLLBACK
	END
END
";
            dbDef.CommandDrop =
@"IF EXISTS(SELECT * FROM sys.triggers where name = 'trInsUpdBenutzer')
	DROP TRIGGER trInsUpdBenutzer
";

            // This method adds twelve definitions to lstTriggers.
            this.lstTriggers.Add(dbDef);
        }
    }
}
