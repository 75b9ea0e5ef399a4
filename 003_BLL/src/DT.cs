/*
 * Creates and hands out Entity Framework contexts for the TORVANOREntities model, and offers
 * helpers that detect, save or undo the changes a context is tracking. Every context is built from
 * DraleRia.Fixwerte.cnStrEN, with the provider login replaced by fixed SQL credentials. Depending
 * on DALFixwerte.UebungsModus or an explicit flag, the catalog name also gets the suffix "_Ueb".
 * One shared context, created in the static constructor, is reached through ASEntities, which
 * repairs and reopens its connection under a lock. The GetNew* methods return separate contexts
 * whose connections are already open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Reflection;
using DAL;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using ScanDAL;

namespace BLL
{
    public static class DT
    {
        /// <summary>
        /// Shared context behind ASEntities; it is built once in the static constructor and can be
        /// replaced through the setter.
        /// </summary>
        private static DAL.TORVANOREntities _asentities = null;
        /// <summary>
        /// This builder is passed to CreateEntities in the static constructor, so its provider
        /// connection string already holds the rewritten catalog and login.
        /// </summary>
        private static EntityConnectionStringBuilder _entityBuilder;
        /// <summary>
        /// Guards the ASEntities getter, so only one thread at a time can repair and reopen the
        /// shared connection.
        /// </summary>
        private static object _lck = new object();

        private static Dictionary<DateTime, List<TempPosition>> _alphascheine;

        static DT()
        {
            _entityBuilder = BuildEntities();
            _asentities = CreateEntities(_entityBuilder);

        }

        /// <summary>
        /// Returns a new context whose connection is already open; no field here keeps it, so the
        /// caller is its only holder. The catalog follows DALFixwerte.UebungsModus.
        /// </summary>
        public static TORVANOREntities GetNewEntities()
        {
            var en = CreateEntities(BuildEntities());
            en.Connection.Open();
            return en;
        }

        /// <summary>
        /// Always uses the "_Ueb" catalog, whatever DALFixwerte.UebungsModus says.
        /// </summary>
        public static TORVANOREntities GetNewUebEntities()
        {
            var en = CreateEntities(BuildEntities(), true);
            en.Connection.Open();
            return en;
        }

        /// <summary>
        /// Always uses the catalog without the suffix, whatever DALFixwerte.UebungsModus says.
        /// </summary>
        public static TORVANOREntities GetNewNormEntities()
        {
            var en = CreateEntities(BuildEntities(), false);
            en.Connection.Open();
            return en;
        }

        /// <summary>
        /// Same as GetNewEntities, but the command timeout is set before the connection is opened.
        /// </summary>
        public static TORVANOREntities GetNewEntities(int iCommandTimeout)
        {
            var en = CreateEntities(BuildEntities());
            en.CommandTimeout = iCommandTimeout;
            en.Connection.Open();
            return en;
        }

        /// <summary>
        /// Collects the entities of entries in the Added state. If one entry throws, the exception
        /// is swallowed and the loop goes on.
        /// </summary>
        public static List<EntityObject> GetAddedChanges(DAL.TORVANOREntities en)
        {
            List<EntityObject> lststate = new List<EntityObject>();

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Added))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        lststate.Add(state.Entity as System.Data.Objects.DataClasses.EntityObject);
                }
                catch { }

            return lststate;
        }

        /// <summary>
        /// Same as GetAddedChanges, for entries in the Modified state.
        /// </summary>
        public static List<EntityObject> GetModifiedChanges(DAL.TORVANOREntities en)
        {
            List<EntityObject> lststate = new List<EntityObject>();

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Modified))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        lststate.Add(state.Entity as System.Data.Objects.DataClasses.EntityObject);
                }
                catch { }

            return lststate;
        }

        /// <summary>
        /// Saves with SaveOptions.None, which neither runs the context-wide DetectChanges nor
        /// accepts changes. Detection comes from DetectSingleObjectChanges for this entity alone,
        /// and afterwards only this entity's entry is accepted.
        /// </summary>
        public static void DetectSingleObjectChangesAndSave(ObjectContext ctx, object entity)
        {
            DetectSingleObjectChanges(ctx, entity);

            ctx.SaveChanges(SaveOptions.None);

            ObjectStateEntry state;

            if (ctx.ObjectStateManager.TryGetObjectStateEntry(entity, out state))
                state.AcceptChanges();

            // Once its entry is accepted, a deleted entity is detached, so a delete skips the
            // reload. In every other case StoreWins reloads the values from the store, including
            // values the database computed.
            if ((entity as EntityObject).EntityState != EntityState.Detached)
                ctx.Refresh(RefreshMode.StoreWins, entity);
        }

        /// <summary>
        /// Runs change detection on one entity only. A list holding just this entry is passed by
        /// reflection to the non-public ObjectStateManager method
        /// DetectChangesInScalarAndComplexProperties. If the entity is not tracked, nothing
        /// happens.
        /// </summary>
        public static void DetectSingleObjectChanges(ObjectContext ctx, object entity)
        {
            ObjectStateEntry state;

            if (ctx.ObjectStateManager.TryGetObjectStateEntry(entity, out state))
            {
                // The list is created for the entry's runtime type rather than for
                // ObjectStateEntry. Add is then called through reflection, because that type is
                // only known at run time.
                object lst = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { state.GetType() }));

                lst.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.Public).Invoke(lst, new object[] { state });
                ctx.ObjectStateManager.GetType().GetMethod("DetectChangesInScalarAndComplexProperties",
                    BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctx.ObjectStateManager, new object[] { lst });
            }
        }

        /// <summary>
        /// Deleting an Added entity takes it out of the context rather than scheduling a delete in
        /// the store, so pending inserts are dropped.
        /// </summary>
        public static void RejectAddedChanges(DAL.TORVANOREntities en)
        {
            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Added))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        en.DeleteObject(state.Entity);
                }
                catch { }
        }

        /// <summary>
        /// Reloads each entity marked for deletion with StoreWins, overwriting its local values
        /// with those in the store.
        /// </summary>
        public static void RejectDeletedChanges(DAL.TORVANOREntities en)
        {
            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, state.Entity);
                }
                catch { }
        }

        /// <summary>
        /// Undoes pending changes in three passes: Added entities are deleted out of the context,
        /// then Modified and Deleted ones are reloaded with StoreWins. Each pass queries the state
        /// manager when its loop begins, so it sees the states left by the pass before. Exceptions
        /// for single entries are swallowed.
        /// </summary>
        public static void RejectChanges(DAL.TORVANOREntities en)
        {
            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Added))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        en.DeleteObject(state.Entity);
                }
                catch { }

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Modified))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, state.Entity);
                }
                catch { }

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        en.Refresh(RefreshMode.StoreWins, state.Entity);
                }
                catch { }
        }

        /// <summary>
        /// Same three passes as RejectChanges, limited to entities assignable to T. T may therefore
        /// be a base class or an interface that covers several entity types.
        /// </summary>
        public static void RejectChanges<T>(DAL.TORVANOREntities en)
        {
            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Added))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        if (state.Entity is T)
                            en.DeleteObject(state.Entity);
                }
                catch { }

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Modified))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        if (state.Entity is T)
                            en.Refresh(RefreshMode.StoreWins, state.Entity);
                }
                catch { }

            foreach (ObjectStateEntry state in en.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted))
                try
                {
                    if (state.State != EntityState.Detached && state.Entity != null)
                        if (state.Entity is T)
                            en.Refresh(RefreshMode.StoreWins, state.Entity);
                }
                catch { }
        }



        /// <summary>
        /// Parses the provider string out of the entity builder, sets the catalog and login, and
        /// writes the result back into the builder that was passed in. This is why the GetNew*
        /// methods pass a fresh builder on every call, so the suffix is never added twice.
        /// </summary>
        static DAL.TORVANOREntities CreateEntities(EntityConnectionStringBuilder entityBuilder, bool? bUebungsmodus = null)
        {
            SqlConnectionStringBuilder sqlkonnstrbuild = new SqlConnectionStringBuilder(entityBuilder.ProviderConnectionString);

            // Because && binds before ||, a null argument follows DALFixwerte.UebungsModus, true
            // always adds the suffix and false never does. For example, catalog "Db" becomes
            // "Db_Ueb".
            if (DALFixwerte.UebungsModus && bUebungsmodus == null || bUebungsmodus == true)
                sqlkonnstrbuild.InitialCatalog = sqlkonnstrbuild.InitialCatalog + "_Ueb";

            // The connection string's own login is replaced by a fixed SQL login, and integrated
            // Windows authentication is turned off so that this login is the one used.
            sqlkonnstrbuild.UserID = "Prog";
            sqlkonnstrbuild.Password = MiniCrypt.DecodeString("<ENCODED_PROG_PASSWORD>");
            sqlkonnstrbuild.IntegratedSecurity = false;

            entityBuilder.ProviderConnectionString = sqlkonnstrbuild.ConnectionString;

            return new DAL.TORVANOREntities(entityBuilder.ToString());
        }



        /// <summary>
        /// Returns the given SQL connection string with the same fixed-credential swap, using the
        /// ProgAdmin login. Catalog and all other settings stay as they were.
        /// </summary>
        public static string GetSqlConnectionProgAdmin(string sConnStr)
        {
            SqlConnectionStringBuilder sqlkonnstrbuild = new SqlConnectionStringBuilder(sConnStr);

            sqlkonnstrbuild.UserID = "ProgAdmin";
            sqlkonnstrbuild.Password = MiniCrypt.DecodeString("<ENCODED_PROGADMIN_PASSWORD>");
            sqlkonnstrbuild.IntegratedSecurity = false;

            return sqlkonnstrbuild.ConnectionString;
        }

        /// <summary>
        /// Parses the connection string anew on each call, so every caller gets its own builder.
        /// </summary>
        static EntityConnectionStringBuilder BuildEntities()
        {
            return new EntityConnectionStringBuilder(DraleRia.Fixwerte.cnStrEN);
        }



        public static EntityConnectionStringBuilder EntityBuilder { get => _entityBuilder; }

        /// <summary>
        /// The getter repairs the shared connection under _lck. A Broken connection is closed first
        /// so that it can then be opened like any Closed one. The lock ends at return, so callers
        /// use the context outside it.
        /// </summary>
        public static DAL.TORVANOREntities ASEntities
        {
            get
            {
                lock (_lck)
                {
                    if (_asentities.Connection.State == ConnectionState.Broken)
                        _asentities.Connection.Close();
                    
                    if (_asentities.Connection.State == ConnectionState.Closed)
                        _asentities.Connection.Open();

                    return _asentities;
                }
            }
            set
            {
                _asentities = value;
            }
        }

        /// <summary>
        /// With no argument, the shared context is used, and its connection is opened through
        /// ASEntities. The final as cast yields null if the entity connection's store connection is
        /// not a SqlConnection.
        /// </summary>
        public static SqlConnection GetSqlConnection(TORVANOREntities param = null)
        {

            return ((param != null ? param.Connection as EntityConnection : ASEntities.Connection as EntityConnection)).StoreConnection as SqlConnection;
        }

        /// <summary>
        /// Starts out null, and nothing in this class fills it.
        /// </summary>
        public static Dictionary<DateTime, List<TempPosition>> Alphascheine { get => _alphascheine; set => _alphascheine = value; }

        /// <summary>
        /// Opens the context's connection if it is not Open and starts a transaction on it; the
        /// caller commits or rolls back the returned transaction.
        /// </summary>
        public static System.Data.Common.DbTransaction BeginTransaction(this ObjectContext context)
        {
            if (context.Connection.State != ConnectionState.Open)
                context.Connection.Open();

            return context.Connection.BeginTransaction();
        }

    }
}
