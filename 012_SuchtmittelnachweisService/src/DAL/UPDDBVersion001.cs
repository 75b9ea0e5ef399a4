/*
 * Collects the SQL that sets up version 1 of the database without running it. Tables and row
 * updates go into the inherited lstCreates list, and stored procedures into lstProcs. Each entry
 * is a DBDefinition holding SQL text: the tables carry only a create command, the two version-row
 * steps carry only an update command and no name, and each procedure pairs its create command with
 * a guarded drop.
 */
using DAL;

namespace SuchtmittelnachweisService.DAL
{
  public class UPDDBVersion001 : DBVersionBase, IDBVersionInit
  {
    public void InitTables()
    {
      DBDefinition def = null;

      def = new DBDefinition();
      def.Name = "DBVersion";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE TABLE DBVersion\r\n";
      def.CommandCreate += "(\r\n";
      // IDENTITY(1,1) has the database number rows from 1 upward, so inserts name only the version
      // column.
      def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
      def.CommandCreate += ")\r\n";
      this.lstCreates.Add(def);

      def = new DBDefinition();
      def.CommandUpdate = "";
      // This DELETE is added before the INSERT below. If the list runs in the order it was filled,
      // the table is left with exactly one version row, even when these steps run again.
      def.CommandUpdate += "DELETE FROM DBVersion\r\n";
      this.lstCreates.Add(def);

      def = new DBDefinition();
      def.CommandUpdate = "";
      // The literal 1 goes into a VARCHAR column, so the database converts it and stores the text
      // '1'.
      def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(1)\r\n";
      this.lstCreates.Add(def);

      def = new DBDefinition();
      def.Name = "FileStore";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE TABLE FileStore\r\n";
      def.CommandCreate += "(\r\n";
      def.CommandCreate += "  FileStoreId int PRIMARY KEY IDENTITY(1,1), \r\n";
      def.CommandCreate += "  FileCreateDate datetime NOT NULL, \r\n";
      def.CommandCreate += "  Beschreibung nvarchar(50), \r\n";
      def.CommandCreate += "  Node nvarchar(25), \r\n";
      def.CommandCreate += "  FileId nvarchar(50), \r\n";
      def.CommandCreate += "  Data varbinary(max), \r\n";
      def.CommandCreate += "  CanPick bit \r\n";
      def.CommandCreate += ")\r\n";
      this.lstCreates.Add(def);
    }
    public void InitProcs()
    {
      DBDefinition def = null;

      def = new DBDefinition();
      def.Name = "spFileStore_AddFile";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spFileStore_AddFile(@Beschreibung nvarchar(50), @Node nvarchar(25), @FileId nvarchar(50), @Data varbinary(max))\r\n";
      def.CommandCreate += "AS\r\n";
      def.CommandCreate += "BEGIN\r\n";
      def.CommandCreate += "  INSERT INTO FileStore(Beschreibung, Node, FileId, Data, CanPick, FileCreateDate)\r\n";
      // CanPick and FileCreateDate are set here on the server, so callers of the procedure cannot
      // supply them.
      def.CommandCreate += "    SELECT @Beschreibung, @Node, @FileId, @Data, 1, getdate()\r\n";
      def.CommandCreate += "END\r\n";
      def.CommandDrop = "";
      // Checking sys.procedures first lets the drop succeed even when the procedure does not exist
      // yet.
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_AddFile')\r\n";
      def.CommandDrop += "  DROP PROCEDURE spFileStore_AddFile\r\n";
      this.lstProcs.Add(def);

      def = new DBDefinition();
      def.Name = "spFileStore_GetFile";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spFileStore_GetFile(@FileId nvarchar(50))\r\n";
      def.CommandCreate += "AS\r\n";
      def.CommandCreate += "BEGIN\r\n";
      // FileId has no unique constraint, so this can return several rows, and the delete procedure
      // removes every row that matches.
      def.CommandCreate += "  SELECT * FROM FileStore WHERE FileId = @FileId\r\n";
      def.CommandCreate += "END\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_GetFile')\r\n";
      def.CommandDrop += "  DROP PROCEDURE spFileStore_GetFile\r\n";
      this.lstProcs.Add(def);

      def = new DBDefinition();
      def.Name = "spFileStore_DeleteFile";
      def.CommandCreate = "";
      def.CommandCreate += "CREATE PROCEDURE spFileStore_DeleteFile(@FileId nvarchar(50))\r\n";
      def.CommandCreate += "AS\r\n";
      def.CommandCreate += "BEGIN\r\n";
      def.CommandCreate += "  DELETE FROM FileStore WHERE FileId = @FileId\r\n";
      def.CommandCreate += "END\r\n";
      def.CommandDrop = "";
      def.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spFileStore_DeleteFile')\r\n";
      def.CommandDrop += "  DROP PROCEDURE spFileStore_DeleteFile\r\n";
      this.lstProcs.Add(def);
    }
    /// <summary>
    /// The trigger, upgrade and view hooks are left empty because version 1 defines none.
    /// </summary>
    public void InitTriggers()
    {
    }
    public void InitUpgrade()
    {
    }
    public void InitViews()
    {
    }
  }
}
