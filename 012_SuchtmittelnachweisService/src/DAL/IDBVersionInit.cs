namespace SuchtmittelnachweisService.DAL
{
    /// <summary>
    /// when DB-Version is incremented new methods have to be added
    /// </summary>
    public interface IDBVersionInit
    {
        void InitTriggers();
        void InitViews();
        void InitTables();
        void InitProcs();
        void InitUpgrade();
    }
}
