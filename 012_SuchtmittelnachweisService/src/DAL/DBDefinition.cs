/*
 * Holds one database object's SQL statements by name; DBVersionBase.UpgradeDB runs each non-empty
 * one in a fixed order.
 */
namespace SuchtmittelnachweisService.DAL
{
    public class DBDefinition
    {
        public string CommandCreate { get; set; }
        public string CommandAlter { get; set; }
        public string CommandDrop { get; set; }
        public string CommandIndex { get; set; }
        public string CommandUpdate { get; set; }
        public string Name { get; set; }
    }
}
