/*
 * Shared properties of the DD record classes: entity key, DatendienstGuid, import id, sync state,
 * tag, entity and temporary id.
 */
using DAL;

namespace BLL
{
    public class DDBase
    {
        public int EF_Id { get; set; }
        public string DatendienstGuid { get; set; }
        public int ImportId { get; set; }
        public SyncState SyncStatus { get; set; }
        public int Tag { get; set; }
        public object Entity { get; set; }
        public int TempId { get; set; }
    }
}
