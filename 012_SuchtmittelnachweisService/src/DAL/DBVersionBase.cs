/*
 * Collects the SQL definitions of one database version in six lists and runs them on a connection.
 * A version class fills the lists through its IDBVersionInit methods. UpgradeDB walks the lists in
 * a fixed order: upgrade, creates, views, procs, triggers, then post-upgrade. For each definition
 * it runs drop, create, alter, index and update. It then grants execute rights on every procedure.
 * The lists keep their entries between calls, so ClearLists has to run before a fresh fill.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
    //Liste aller Definitionen für die Datenbank. Wird beim Updateschritt gefüllt und zur Datenbank hinzu- bzw. abgezogen.
    public class DBVersionBase
    {
        internal List<DBDefinition> lstTriggers = new List<DBDefinition>();
        internal List<DBDefinition> lstProcs = new List<DBDefinition>();
        internal List<DBDefinition> lstViews = new List<DBDefinition>();
        internal List<DBDefinition> lstCreates = new List<DBDefinition>();
        internal List<DBDefinition> lstUpgrade = new List<DBDefinition>();
        internal List<DBDefinition> lstPostUpgrade = new List<DBDefinition>();

        /// <summary>
        /// Takes over every procedure of the previous version, so a version only adds or replaces
        /// what its own tables need.
        /// </summary>
        internal void AddProcsOf(DBVersionBase previous)
        {
            ((IDBVersionInit)previous).InitProcs();
            // AddRange adds the same DBDefinition instances, so a later version shares its
            // predecessor's entries. previous must implement IDBVersionInit, or the cast above
            // throws InvalidCastException.
            lstProcs.AddRange(previous.lstProcs);
        }

        /// <summary>
        /// Adds a procedure, or replaces the one of the same name; the drop runs before the create.
        /// </summary>
        internal void AddProc(string name, string create)
        {
            // Keeps at most one entry per name (case-sensitive match): if AddProcsOf brought in
            // "spA", AddProc("spA", ...) drops that entry and appends the new one at the end of
            // the list.
            lstProcs.RemoveAll(n => n.Name == name);
            // The drop is guarded by IF EXISTS, so the same definition works whether the procedure
            // is new or already exists.
            lstProcs.Add(new DBDefinition
            {
                Name = name,
                CommandCreate = create,
                CommandDrop = "IF EXISTS(SELECT * FROM sys.procedures WHERE name = '" + name + "')\r\n  DROP PROCEDURE " + name + "\r\n"
            });
        }

        /// <summary>
        /// Empties all six lists so a following Init run starts from nothing instead of appending
        /// to an earlier fill.
        /// </summary>
        public void ClearLists()
        {
            lstTriggers.Clear();
            lstProcs.Clear();
            lstViews.Clear();
            lstCreates.Clear();
            lstUpgrade.Clear();
            lstPostUpgrade.Clear();
        }

        /// <summary>
        /// With st left null the commands run outside any transaction; the callers in this program
        /// pass their open transaction.
        /// </summary>
        public bool UpgradeDB(SqlConnection cn, SqlTransaction st = null)
        {
            //Liste Reihenfolge  der Bearbeitung der Schnittstellen
            List<List<DBDefinition>> lists = new List<List<DBDefinition>>();
            // Later lists can rely on objects made by earlier ones: table changes and creates run
            // before the views, procedures and triggers that may refer to them.
            lists.Add(lstUpgrade);
            lists.Add(lstCreates);
            lists.Add(lstViews);
            lists.Add(lstProcs);
            lists.Add(lstTriggers);
            lists.Add(lstPostUpgrade);

            //es müssen alle Statements ausgeführt werden, bevor ein anderes auf Selectstufe gebracht wird
            foreach (var lst in lists)
                foreach (var dbdefinition in lst)
                {
                    // Drop comes before create, so an existing object of the same name is replaced
                    // rather than causing a duplicate-object error.
                    if (!string.IsNullOrEmpty(dbdefinition.CommandDrop))
                        Execute(cn, st, dbdefinition.CommandDrop);
                    if (!string.IsNullOrEmpty(dbdefinition.CommandCreate))
                        Execute(cn, st, dbdefinition.CommandCreate);
                    if (!string.IsNullOrEmpty(dbdefinition.CommandAlter))
                        Execute(cn, st, dbdefinition.CommandAlter);
                    if (!string.IsNullOrEmpty(dbdefinition.CommandIndex))
                        Execute(cn, st, dbdefinition.CommandIndex);
                    if (!string.IsNullOrEmpty(dbdefinition.CommandUpdate))
                        Execute(cn, st, dbdefinition.CommandUpdate);
                }

            //SQL um EXECUTE-Rechte auf alle Stored Procedures zu vergeben
            const string sqlAllProc =
                @"DECLARE @Function_Name nvarchar(250);
DECLARE @CMDEXEC1 nvarchar(2000);
DECLARE db_cursor CURSOR LOCAL FOR SELECT [name] FROM sys.objects WHERE Type = 'P' 
OPEN db_cursor   
FETCH NEXT FROM db_cursor INTO @Function_Name 
WHILE @@FETCH_STATUS = 0   
BEGIN
  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'Prog'))
  BEGIN
    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [Prog]'
    EXEC(@CMDEXEC1) 
  END
  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'ProgAdmin'))
  BEGIN
    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [ProgAdmin]'
    EXEC(@CMDEXEC1) 
  END
  IF(EXISTS(SELECT * FROM sys.database_principals WHERE name = 'Bridalin'))
  BEGIN
    SET @CMDEXEC1 = 'GRANT EXECUTE ON [' + @Function_Name + '] TO [Bridalin]'
    EXEC(@CMDEXEC1) 
  END
  FETCH NEXT FROM db_cursor INTO @Function_Name
END
CLOSE db_cursor
DEALLOCATE db_cursor
";

            // Runs after all lists, so procedures created above get rights too; each grant is made
            // only if that principal exists in the database.
            Execute(cn, st, sqlAllProc);

            // Returns true whenever it gets here; a failing statement makes ExecuteNonQuery throw,
            // and rollback is left to the caller.
            return true;
        }

        /// <summary>
        /// Each statement runs as its own command on the shared connection and transaction.
        /// </summary>
        private static void Execute(SqlConnection cn, SqlTransaction st, string sql)
        {
            using (var command = new SqlCommand())
            {
                command.Connection = cn;
                command.CommandText = sql;
                command.Transaction = st;

                command.ExecuteNonQuery();
            }
        }
    }
}
