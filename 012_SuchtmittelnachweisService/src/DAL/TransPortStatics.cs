namespace SuchtmittelnachweisService.DAL
{
    public static class TransPortStatics
    {
        /// <summary>
        /// Database numbers as GetConnString, GetDBName and DBUpgradeMgmt take them.
        /// </summary>
        public static class DBType
        {
            public const int DB_NORMAL = 1;
            public const int DB_TRAINING = 2;
            public const int DB_LEGACY = 3;
        }
    }
}
