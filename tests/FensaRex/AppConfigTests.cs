using System;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Tests.FensaRex
{
    public class AppConfigTests
    {
        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Suchtmittelnachweis.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Reads the settings as the program does, in a domain whose settings file is the shipped one.</summary>
        public class SettingsReader : MarshalByRefObject
        {
            public string[] Read()
            {
                return new[] { global::DraleRia.Fixwerte.cnStrEN, global::DraleRia.Fixwerte.cnStr };
            }
        }

        /// <summary>
        /// The settings file the main program ships: Fixwerte takes the connection string that
        /// holds "res://" (EF) and the plain SQL one inside it; the data layer's plain SQL
        /// connections (ViewAccess.GetConn) are the same database without MARS.
        /// </summary>
        [Fact]
        public void ShippedSettings_PointEntityModelAndPlainSqlAtTheLocalInstance()
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(RepoRoot(), "001_FensaRex", "App.config")
            };
            AppDomain dom = AppDomain.CreateDomain("ShippedSettings", null, setup);
            string[] read;
            try
            {
                var reader = (SettingsReader)dom.CreateInstanceAndUnwrap(typeof(SettingsReader).Assembly.FullName, typeof(SettingsReader).FullName);
                read = reader.Read();
            }
            finally
            {
                AppDomain.Unload(dom);
            }

            var ecsb = new EntityConnectionStringBuilder(read[0]);
            Assert.Equal("System.Data.SqlClient", ecsb.Provider);
            Assert.Equal("res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl", ecsb.Metadata);
            Assert.Equal(ecsb.ProviderConnectionString, read[1]);

            var sql = new SqlConnectionStringBuilder(read[1]);
            Assert.Equal(@".\TORVANOR", sql.DataSource);
            Assert.Equal("TORVANOR", sql.InitialCatalog);
            Assert.True(sql.MultipleActiveResultSets);

            global::DAL.ViewAccess.ConnectionString = read[1];
            var plain = new SqlConnectionStringBuilder(global::DAL.ViewAccess.GetConn());
            Assert.False(plain.MultipleActiveResultSets);
            Assert.Equal("TORVANOR", plain.InitialCatalog);
        }
    }
}
