namespace SuchtmittelnachweisService.DAL
{
    // Procedures of versions 25 to 33: each version takes over the procedures of the one before
    // and adds or replaces only what its own tables need.

    public partial class DBVersion025
    {
        /// <summary>
        /// Builds version 25's procedure set: everything of version 24, then the Sicherungsstrecke
        /// copy queue, the cache warm-up, the Rezeptkontrolle setup and the upload status of
        /// BelegConf.
        /// </summary>
        public void InitProcs()
        {
            // Version 24's procedures come in first. spBackup_GetBackupHistory and
            // spBackup_GetSettings below reuse names from that set and, as the file comment says,
            // take their place.
            AddProcsOf(new DBVersion024());

            // SicherungsstreckeHistory: CopyStatus 2 = still to copy, 1 = copied, 0 = failed.
            AddProc("spInsSicherungsstreckeHistory",
                "CREATE PROCEDURE spInsSicherungsstreckeHistory(@DBName nvarchar(500), @FromPath nvarchar(500), @ToPath nvarchar(500), @CopyWhen datetime, @CopyStatus int)\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  INSERT INTO SicherungsstreckeHistory(DBName, FromPath, ToPath, CopyWhen, CopyStatus)\r\n" +
                "    VALUES(@DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus)\r\n" +
                "END\r\n");

            // Work list of pending copies: only rows still at CopyStatus 2, in ascending
            // SicherungsstreckeHistoryNr. It is an empty result when nothing is pending.
            AddProc("spGetSicherungsstreckeToDo",
                "CREATE PROCEDURE spGetSicherungsstreckeToDo\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT SicherungsstreckeHistoryNr, DBName, FromPath, ToPath FROM SicherungsstreckeHistory\r\n" +
                "    WHERE CopyStatus = 2\r\n" +
                "  ORDER BY SicherungsstreckeHistoryNr\r\n" +
                "END\r\n");

            // Closes one queued copy by setting CopyStatus (1 copied, 0 failed) and CopyWhen. A
            // row never finished here stays at 2 and comes back from spGetSicherungsstreckeToDo on
            // every call. An unknown number updates no row and raises no error.
            AddProc("spFinishSicherungsstreckeToDo",
                "CREATE PROCEDURE spFinishSicherungsstreckeToDo(@SicherungsstreckeHistoryNr int, @CopyStatus int, @CopyWhen datetime)\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  UPDATE SicherungsstreckeHistory SET CopyStatus = @CopyStatus, CopyWhen = @CopyWhen\r\n" +
                "    WHERE SicherungsstreckeHistoryNr = @SicherungsstreckeHistoryNr\r\n" +
                "END\r\n");

            // As in version 24, plus CopyWhen and CopyStatus of each database's newest
            // SicherungsstreckeHistory row (NULL while it has none).
            AddProc("spBackup_GetBackupHistory",
                "CREATE PROCEDURE spBackup_GetBackupHistory\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  DECLARE @tmpBackup TABLE(DBName nvarchar(255), LastBackup datetime, DBCreateDate datetime)\r\n" +
                "  INSERT INTO @tmpBackup(DBName, LastBackup, DBCreateDate)\r\n" +
                "  SELECT  \r\n" +
                "     msdb.dbo.backupset.database_name,  \r\n" +
                "     MAX(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date,\r\n" +
                "     MAX(msdb.dbo.backupset.database_creation_date) AS DBCreateDate\r\n" +
                "  FROM   msdb.dbo.backupmediafamily  \r\n" +
                "     INNER JOIN msdb.dbo.backupset ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  \r\n" +
                "     INNER JOIN sys.databases ON msdb.dbo.backupset.database_name = sys.databases.name -- Bereits gelöschte Datenbank hier ausfiltern, da diese sonst immer zum Sichern vorgeschlagen werden\r\n" +
                "  WHERE  msdb..backupset.type = 'D' \r\n" +
                "  GROUP BY \r\n" +
                "     msdb.dbo.backupset.database_name  \r\n" +
                "  ORDER BY  \r\n" +
                "     msdb.dbo.backupset.database_name \r\n" +
                "     \r\n" +
                "  INSERT INTO @tmpBackup\r\n" +
                "  SELECT name, NULL, create_date FROM sys.databases WHERE name NOT IN (SELECT DBName FROM @tmpBackup)\r\n" +
                "  \r\n" +
                "  DELETE FROM @tmpBackup WHERE DBName LIKE '%_Upd'\r\n" +
                "  DELETE FROM @tmpBackup WHERE DBName IN ('master', 'model', 'msdb', 'tempdb')\r\n" +
                "  \r\n" +
                "  SELECT tmp.DBName, tmp.LastBackup, tmp.DBCreateDate, SSH.CopyWhen, SSH.CopyStatus FROM @tmpBackup tmp\r\n" +
                "    LEFT JOIN SicherungsstreckeHistory SSH ON SSH.SicherungsstreckeHistoryNr =\r\n" +
                "      (SELECT MAX(SicherungsstreckeHistoryNr) FROM SicherungsstreckeHistory WHERE DBName = tmp.DBName)\r\n" +
                "  ORDER BY tmp.DBName\r\n" +
                "END\r\n");

            // The backup settings now carry the Sicherungsstrecke columns of Parameter.
            AddProc("spBackup_GetSettings",
                "CREATE PROCEDURE spBackup_GetSettings\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT BackupPath, BackupTime, BackupGenerations, SicherungsstreckeAktiv, SicherungsstreckePfad, SicherungsstreckeBenutzer, SicherungsstreckeKennwort FROM Parameter\r\n" +
                "END\r\n");

            // Reads the main tables through their clustered indexes so their pages are in memory;
            // the caller rolls its transaction back.
            AddProc("spWarmupCache",
                "CREATE PROCEDURE spWarmupCache\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SET NOCOUNT ON\r\n" +
                "  DECLARE @n bigint\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM Beleg WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM Position WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM StaerkeStueck WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM Suchtmittel WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM BelegConf WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM DokumentZuordnung WITH(INDEX(0))\r\n" +
                "  SELECT @n = COUNT_BIG(*) FROM Dokument WITH(INDEX(0))\r\n" +
                "END\r\n");

            // First own booking (no opening balance, no taken-over data) and first Flunitrazepam
            // booking that has a document.
            AddProc("spRezeptkontrolle_GetSetup",
                "CREATE PROCEDURE spRezeptkontrolle_GetSetup\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT\r\n" +
                "    (SELECT MIN(Datum) FROM Beleg WHERE IstEBBeleg = 0 AND IstAltbestand = 0) AS ErsteBuchungSMNW2,\r\n" +
                "    (SELECT MIN(Beleg.Datum) FROM Beleg\r\n" +
                "       INNER JOIN Position ON Position.BelegNr = Beleg.BelegNr\r\n" +
                "       INNER JOIN StaerkeStueck ON StaerkeStueck.StaerkeStueckNr = Position.StaerkeStueckNr\r\n" +
                "       INNER JOIN Suchtmittel ON Suchtmittel.SuchtmittelNr = StaerkeStueck.SuchtmittelNr\r\n" +
                "     WHERE Suchtmittel.Flunitrazepam = 1 AND Beleg.IstEBBeleg = 0 AND Position.Storniert = 0\r\n" +
                "       AND EXISTS(SELECT * FROM DokumentZuordnung\r\n" +
                "                    INNER JOIN Dokument ON Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr\r\n" +
                "                  WHERE DokumentZuordnung.BelegNr = Beleg.BelegNr AND Dokument.IstGeloescht = 0)\r\n" +
                "    ) AS ErsteBuchungFlunitrazepamMitDokument\r\n" +
                "END\r\n");

            // Sets ConfStatus of a single BelegConf row. An unknown BelegConfNr changes nothing
            // and raises no error.
            AddProc("spUploadSystemSetBelegStatus",
                "CREATE PROCEDURE spUploadSystemSetBelegStatus(@BelegConfNr int, @ConfStatus int)\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  UPDATE BelegConf SET ConfStatus = @ConfStatus WHERE BelegConfNr = @BelegConfNr\r\n" +
                "END\r\n");
        }
    }

    public partial class DBVersion026
    {
        /// <summary>
        /// Version 26 adds the stolen-number list on top of everything of version 25.
        /// </summary>
        public void InitProcs()
        {
            AddProcsOf(new DBVersion025());

            // Stolen-number ranges (GestohlenInfo) and the last stolen-list update (Typ 5).
            AddProc("spGestohlen_GetList",
                "CREATE PROCEDURE spGestohlen_GetList\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT FromNr, ToNr, CAST(LastChanged AS bigint) AS LastChanged FROM GestohlenInfo ORDER BY FromNr\r\n" +
                "END\r\n");

            // The newest LastChanged, which BelegnummerManager compares with the highest one of
            // the list it holds; 0, its starting value, while the table is empty.
            AddProc("spGestohlen_CS",
                "CREATE PROCEDURE spGestohlen_CS\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT Coalesce(CAST(MAX(LastChanged) AS bigint), 0) AS CS FROM GestohlenInfo\r\n" +
                "END\r\n");

            // Empties GestohlenInfo completely, so the list is then refilled range by range with
            // spGestohlen_Insert. While the table is empty, spGestohlen_CS returns 0.
            AddProc("spGestohlen_Clear",
                "CREATE PROCEDURE spGestohlen_Clear\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  DELETE FROM GestohlenInfo\r\n" +
                "END\r\n");

            // Stores one range FromNr..ToNr exactly as given. LastChanged is not passed, so its
            // value comes from the table itself.
            AddProc("spGestohlen_Insert",
                "CREATE PROCEDURE spGestohlen_Insert(@FromNr bigint, @ToNr bigint)\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  INSERT INTO GestohlenInfo(FromNr, ToNr) VALUES(@FromNr, @ToNr)\r\n" +
                "END\r\n");

            // At most the ten newest successful stolen-list updates, newest first. Failed attempts
            // (Success 0) are left out.
            AddProc("spGetLastGestohlenInfo",
                "CREATE PROCEDURE spGetLastGestohlenInfo\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SELECT TOP 10 * FROM DatendienstInfo\r\n" +
                "    WHERE Typ = 5 -- Gestohlen\r\n" +
                "      AND Success = 1\r\n" +
                "  ORDER BY Datum DESC\r\n" +
                "END\r\n");
        }
    }

    public partial class DBVersion027
    {
        /// <summary>
        /// Version 27 has no procedures of its own and uses version 26's unchanged.
        /// </summary>
        public void InitProcs()
        {
            AddProcsOf(new DBVersion026());
        }
    }

    public partial class DBVersion028
    {
        /// <summary>
        /// Version 28 adds only spKundeUmbuchung. Kunden with a NULL or empty KundenNummer are
        /// never joined. Example: KundeNr 4, 9 and 12 share one KundenNummer, so the Belege of 9
        /// and 12 move to 4, and 9 and 12 are deactivated. Deactivated Kunden still count in the
        /// grouping, so a second run gives the same pairs and changes nothing more.
        /// </summary>
        public void InitProcs()
        {
            AddProcsOf(new DBVersion027());

            // Run once by InitUpgrade: Kunden with the same KundenNummer are joined on the oldest
            // one; the Belege of the others are rebooked to it and the others are deactivated.
            AddProc("spKundeUmbuchung",
                "CREATE PROCEDURE spKundeUmbuchung\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  DECLARE @Umbuchung TABLE(OldKundeNr int, NewKundeNr int)\r\n" +
                "  INSERT INTO @Umbuchung(OldKundeNr, NewKundeNr)\r\n" +
                "  SELECT Kunde.KundeNr, Erster.KundeNr FROM Kunde\r\n" +
                "    INNER JOIN (SELECT KundenNummer, MIN(KundeNr) AS KundeNr FROM Kunde\r\n" +
                "                WHERE Coalesce(KundenNummer, '') <> '' GROUP BY KundenNummer) Erster\r\n" +
                "      ON Erster.KundenNummer = Kunde.KundenNummer AND Erster.KundeNr <> Kunde.KundeNr\r\n" +
                "  UPDATE Beleg SET KundeNr = Umb.NewKundeNr FROM Beleg INNER JOIN @Umbuchung Umb ON Beleg.KundeNr = Umb.OldKundeNr\r\n" +
                "  UPDATE Kunde SET istDeaktiviert = 1 FROM Kunde INNER JOIN @Umbuchung Umb ON Kunde.KundeNr = Umb.OldKundeNr\r\n" +
                "END\r\n");
        }
    }

    public partial class DBVersion029
    {
        /// <summary>
        /// Version 29 has no procedures of its own.
        /// </summary>
        public void InitProcs()
        {
            AddProcsOf(new DBVersion028());
        }
    }

    public partial class DBVersion030
    {
        public void InitProcs()
        {
            AddProcsOf(new DBVersion029());

            // TemporaryScan has MetadataText now.
            AddProc("spInsTemporaryScan",
                "CREATE PROCEDURE spInsTemporaryScan(@SortOrderId int, @QueueId int, @ClientAliveSystemId bigint, @Typ nvarchar(10), @ImageBytes varbinary(max), @ImageBytesLowRes varbinary(max), @ImageBytesHighRes varbinary(max), @SVNr nvarchar(50), @RezeptNr nvarchar(50), @SGVignetteNr nvarchar(50), @NAR nvarchar(50), @HERNAR nvarchar(50), @Rotation int, @MetadataText nvarchar(100))\r\n" +
                "AS\r\n" +
                "BEGIN\r\n" +
                "  SET NOCOUNT ON\r\n" +
                "  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation, MetadataText) \r\n" +
                "             VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation, @MetadataText)\r\n" +
                "  IF (@ClientAliveSystemId IS NOT NULL)\r\n" +
                "  BEGIN\r\n" +
                "    exec spClientAliveSystem_Alive @ClientAliveSystemId\r\n" +
                "  END\r\n" +
                "  SELECT SCOPE_IDENTITY() \r\n" +
                "END\r\n");
        }
    }

    public partial class DBVersion031
    {
        /// <summary>
        /// Versions 31 to 33 take the set of their predecessor unchanged.
        /// </summary>
        public void InitProcs()
        {
            AddProcsOf(new DBVersion030());
        }
    }

    public partial class DBVersion032
    {
        public void InitProcs()
        {
            AddProcsOf(new DBVersion031());
        }
    }

    public partial class DBVersion033
    {
        public void InitProcs()
        {
            AddProcsOf(new DBVersion032());
        }
    }
}
