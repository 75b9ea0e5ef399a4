using System;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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

        /// <summary>
        /// The settings file the main program ships: Fixwerte takes the connection string that
        /// holds "res://", EF opens the model through it, and the data layer's plain SQL
        /// connections (ViewAccess.GetConn) are the same database without MARS.
        /// </summary>
        [Fact]
        public void ShippedSettings_PointEntityModelAndPlainSqlAtTheLocalInstance()
        {
            XDocument doc = XDocument.Load(Path.Combine(RepoRoot(), "001_FensaRex", "App.config"));
            var lst = doc.Root.Element("connectionStrings").Elements("add")
                         .Select(n => (string)n.Attribute("connectionString"))
                         .Where(n => n.Contains("res://")).ToList();
            Assert.Single(lst);

            var ecsb = new EntityConnectionStringBuilder(lst[0]);
            Assert.Equal("System.Data.SqlClient", ecsb.Provider);
            Assert.Equal("res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl", ecsb.Metadata);

            var sql = new SqlConnectionStringBuilder(ecsb.ProviderConnectionString);
            Assert.Equal(@".\TORVANOR", sql.DataSource);
            Assert.Equal("TORVANOR", sql.InitialCatalog);
            Assert.True(sql.MultipleActiveResultSets);

            global::DAL.ViewAccess.ConnectionString = ecsb.ProviderConnectionString;
            var plain = new SqlConnectionStringBuilder(global::DAL.ViewAccess.GetConn());
            Assert.False(plain.MultipleActiveResultSets);
            Assert.Equal("TORVANOR", plain.InitialCatalog);
        }
    }
}
