/*
 * Builds the upgrade steps for database version 16 in lstUpgrade: three nullable columns on
 * Parameter, a new LoginInfo table and the version bump. InitUpgrade only adds named SQL texts and
 * executes nothing.
 */
using WebDAL;

namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion016 : DBVersionBase, IDBVersionInit
  {
    public void InitUpgrade()
    {
      DBDefinition _def = null;
      // A fresh DBDefinition per step keeps later edits of _def from changing entries already
      // listed.
      _def = new DBDefinition();
      _def.Name = "Parameter.BackupPath";
      _def.CommandCreate = "";
      _def.CommandCreate += "ALTER TABLE Parameter ADD BackupPath nvarchar(255)\r\n";
      lstUpgrade.Add(_def);

      _def = new DBDefinition();
      _def.Name = "Parameter.BackupTime";
      _def.CommandCreate = "";
      _def.CommandCreate += "ALTER TABLE Parameter ADD BackupTime datetime\r\n";
      lstUpgrade.Add(_def);

      _def = new DBDefinition();
      _def.Name = "Parameter.BackupGenerations";
      _def.CommandCreate = "";
      _def.CommandCreate += "ALTER TABLE Parameter ADD BackupGenerations int\r\n";
      lstUpgrade.Add(_def);

      _def = new DBDefinition();
      _def.Name = "LoginInfo";
      _def.CommandCreate = "";
      _def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
      _def.CommandCreate += "(\r\n";
      // IDENTITY(1,1) numbers rows 1, 2, 3 and so on; UserId may be null, LastLoginTime may not.
      _def.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
      _def.CommandCreate += "\tUserId int,\r\n";
      _def.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
      _def.CommandCreate += ")\r\n";
      lstUpgrade.Add(_def);

      _def = new DBDefinition();
      _def.Name = "DBVersion";
      _def.CommandCreate = "";
      // Added last, so the version bump follows every schema step in list order.
      _def.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 16\r\n";
      lstUpgrade.Add(_def);
    }

  }
}
