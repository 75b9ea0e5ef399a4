using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BLL.XPSOpt;
using ICSharpCode.SharpZipLib.Zip;
using SuchtmittelnachweisService;
using SuchtmittelnachweisService.DAL;
using Xunit;

namespace Tests.Service
{
    public class ServiceTests
    {
        private static byte[] MakeZip(params KeyValuePair<string, byte[]>[] files)
        {
            using (var ms = new MemoryStream())
            {
                // The zip stream must not own ms: disposing it writes the central directory but
                // leaves ms open for ToArray.
                using (var zos = new ZipOutputStream(ms) { IsStreamOwner = false })
                {
                    foreach (var f in files)
                    {
                        // A fixed entry time keeps the zip bytes the same on every run.
                        zos.PutNextEntry(new ZipEntry(f.Key) { DateTime = new DateTime(2026, 1, 2, 3, 4, 6) });
                        zos.Write(f.Value, 0, f.Value.Length);
                        zos.CloseEntry();
                    }
                }
                return ms.ToArray();
            }
        }

        private static KeyValuePair<string, byte[]> Entry(string name, byte[] content)
        {
            return new KeyValuePair<string, byte[]>(name, content);
        }

        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Suchtmittelnachweis.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static List<DBDefinition> Init(DBVersionBase version, bool bUpgrade)
        {
            var init = (IDBVersionInit)version;
            // Cleared first so a second Init on the same object does not list every definition
            // twice, which the duplicate check below would catch.
            version.ClearLists();
            // An upgrade fills the upgrade lists instead of the table creates; triggers, views and
            // procedures follow in both cases.
            if (bUpgrade) init.InitUpgrade(); else init.InitTables();
            init.InitTriggers();
            init.InitViews();
            init.InitProcs();
            // Only the procedures are returned; the other lists stay on the object.
            return version.lstProcs;
        }

        [Fact]
        public void UpgradeChain_DefinesEveryStep_AndEveryExecutedProcedure()
        {
            // The chain runs from 15 to 33 without a gap, and each step writes its own version.
            var steps = DBUpgradeMgmt.UpgradeInfos;
            Assert.Equal("15", steps.First().FromVersion);
            Assert.Equal("33", steps.Last().ToVersion);
            for (int i = 0; i < steps.Count; i++)
            {
                // Step i goes from 15 + i to 16 + i (step 0 is 15 to 16), so reaching 33 takes 18
                // steps.
                Assert.Equal((15 + i).ToString(), steps[i].FromVersion);
                Assert.Equal((16 + i).ToString(), steps[i].ToVersion);

                var procs = Init(steps[i].Upgradeskript, true);
                Assert.NotEmpty(procs);
                // The name under which a procedure is listed must be the one its CREATE statement
                // makes.
                Assert.All(procs, p => Assert.StartsWith("CREATE PROCEDURE " + p.Name, p.CommandCreate.TrimStart()));
                var v = steps[i].Upgradeskript;
                string written = string.Join("\n", v.lstCreates.Concat(v.lstUpgrade).Concat(v.lstPostUpgrade)
                    .SelectMany(d => new[] { d.CommandCreate, d.CommandUpdate }).Where(s => s != null));
                // The new version has to be written either as Versionsnummer = '16' or inside
                // VALUES('16'...; \b keeps 16 from matching 160.
                Assert.Matches(@"(?i)(Versionsnummer\s*=\s*'?|VALUES\s*\(\s*'?)" + steps[i].ToVersion + @"\b", written);
            }

            // A new database is created at 15 and upgraded; the update store has its own schema.
            Assert.NotEmpty(Init(new DBVersion015(), false));
            var defined = new HashSet<string>(Init(new DBVersion033(), false).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            // Counting the case-insensitive set against the list finds names that differ only in
            // case.
            Assert.Equal(defined.Count, Init(new DBVersion033(), false).Count);
            var definedUpd = new HashSet<string>(Init(new UPDDBVersion001(), false).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);

            var executed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Collects names beginning with sp that are run via exec, CommandText, SqlCommand,
            // StoreCommand or StoreQuery.
            var rx = new Regex(@"(?i)(?:\bexec\s+|CommandText\s*=\s*@?""|SqlCommand\(@?""|Store(?:Command|Query<\w+>)\(@?"")(sp[A-Z]\w*)");
            foreach (var file in Directory.GetFiles(RepoRoot(), "*.cs", SearchOption.AllDirectories))
            {
                string rel = file.Substring(RepoRoot().Length);
                // Build output, tests and the version scripts themselves are skipped, so only
                // calls from program code count.
                if (rel.Contains("/obj/") || rel.Contains("/bin/") || rel.Contains("/tests/") || Regex.IsMatch(rel, @"(?i)dbversion"))
                    continue;
                foreach (Match m in rx.Matches(File.ReadAllText(file)))
                    executed.Add(m.Groups[1].Value);
            }

            // Proves the scan finds anything at all; an empty set would let the check below pass
            // unnoticed.
            Assert.Contains("spGetSicherungsstreckeToDo", executed);
            // Each called procedure must exist in the main schema at 33 or in the update store.
            var missing = executed.Where(n => !defined.Contains(n) && !definedUpd.Contains(n)).ToList();
            Assert.Empty(missing);

            // spInsTemporaryScan is executed with @MetadataText since version 30; the backup history
            // gives the copy columns SPAccess reads; the stolen-list mark is never NULL.
            var final = Init(new DBVersion033(), false);
            Assert.Contains("@MetadataText", final.Single(p => p.Name == "spInsTemporaryScan").CommandCreate);
            Assert.Matches(@"SELECT .*CopyWhen, .*CopyStatus FROM @tmpBackup", final.Single(p => p.Name == "spBackup_GetBackupHistory").CommandCreate);
            Assert.Matches(@"(?i)Coalesce\(.*MAX\(LastChanged\).*, 0\)", final.Single(p => p.Name == "spGestohlen_CS").CommandCreate);
        }

        private static byte[] DatendienstXml(string datum, bool tamper)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Datendienst Datum=\"" + datum + "\"><Suchtmittel PZN=\"1234567\" Bezeichnung=\"Morphin\" /></Datendienst>");
            // The hash is taken over the text before the Hash attribute is added, together with
            // the date.
            string hash = DALH.GenerateHash(DALH.GetXmlText(doc), datum);
            doc.DocumentElement.SetAttribute("Hash", hash);
            if (tamper)
                ((XmlElement)doc.DocumentElement.FirstChild).SetAttribute("Bezeichnung", "Fentanyl");
            return Encoding.UTF8.GetBytes(DALH.GetXmlText(doc));
        }

        [Fact]
        public void DatendienstZip_HashCheck_AcceptsGoodAndRefusesTamperedXml()
        {
            foreach (bool tamper in new[] { true, false })
            {
                byte[] zip = MakeZip(Entry("Datendienst.xml", DatendienstXml("01.02.2026 10:00:00", tamper)));
                // "" is the root of the zip.
                var zi = new ZipInManager(zip).GetFilesFromFolder("").First(n => n.FileName.EndsWith(".xml"));

                if (tamper)
                {
                    // A refused file is not marked as completed.
                    var res = Aufgaben.VerarbeiteDatendienstUpdateZIP(DateTime.Now, zip.Length, zip, zi);
                    Assert.False(res.ActionResult);
                    Assert.False(res.MarkAsCompleted);
                    Assert.Contains("ungültiger Hash", res.Status);
                }
                else
                {
                    // A good file passes the check and goes on to the update store, which these
                    // machines lack.
                    Assert.ThrowsAny<Exception>(() => Aufgaben.VerarbeiteDatendienstUpdateZIP(DateTime.Now, zip.Length, zip, zi));
                }
            }
        }

        [Fact]
        public void UpdateZip_SignatureCheck_RefusesFilesThatDoNotMatchTheirHashes()
        {
            byte[] msi = Encoding.ASCII.GetBytes("msi content");
            byte[] cab = Encoding.ASCII.GetBytes("cab content");
            // A well-formed signature that was not made for these files.
            string foreignSignature = Convert.ToBase64String(new byte[256]);

            Func<byte[], string> check = zip =>
            {
                using (var ms = new MemoryStream(zip))
                    return ImportUpdate.CheckZipFileSignature(ms);
            };

            // The messages show the order of the checks: hash file missing, hash file with one
            // line only, CAB or MSI missing, then the MSI content.
            Assert.Equal("Kein Hashfile gefunden!", check(MakeZip(Entry("AIT2Suchtmittelnachweis.msi", msi), Entry("SMWN1.cab", cab))));
            Assert.Equal("Falsches Hashfile gefunden!", check(MakeZip(Entry("Hashes.txt", Encoding.ASCII.GetBytes(foreignSignature)))));
            Assert.Equal("CAB/MSI fehlt!", check(MakeZip(Entry("Hashes.txt", Encoding.ASCII.GetBytes(foreignSignature + "\r\n" + foreignSignature)),
                Entry("AIT2Suchtmittelnachweis.msi", msi))));
            Assert.Equal("MSI-File beschädigt!", check(MakeZip(Entry("Hashes.txt", Encoding.ASCII.GetBytes(foreignSignature + "\r\n" + foreignSignature)),
                Entry("AIT2Suchtmittelnachweis.msi", msi), Entry("SMWN1.cab", cab))));
        }

        [Fact]
        public void Program_StartsWithoutTheProductRegistryKey()
        {
            // An empty machine registry: the program's HKLM key is missing, so Sentry stays off.
            string registry = Path.Combine(Path.GetTempPath(), "smnw-registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            try
            {
                // With /? the service prints its short documentation and exits.
                var psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SuchtmittelnachweisService.exe") + "\" /?")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                // Points mono's registry emulation at the empty folder.
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    // Stderr is drained in the background while stdout is read; reading one pipe
                    // to the end first can block when the other fills.
                    var stderr = p.StandardError.ReadToEndAsync();
                    string stdout = p.StandardOutput.ReadToEnd();
                    Assert.True(p.WaitForExit(60000));
                    Assert.True(p.ExitCode == 0, stderr.Result);
                    Assert.Contains("Kurzdokumentation", stdout);
                }
            }
            finally
            {
                // Removes whatever mono wrote into the registry folder.
                Directory.Delete(registry, true);
            }
        }

        [Fact]
        public void ConfigMgmt_TakesTheMainProgramsConnectionString_AndPointsItAtEachDatabase()
        {
            const string ef = "metadata=res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl;provider=System.Data.SqlClient;provider connection string=\"";
            string config = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".config";
            string config32 = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE_32 + ".config";
            // The quotes inside the EF string become &quot; to fit into the XML attribute.
            File.WriteAllText(config, "<configuration><connectionStrings><add name=\"TORVANOREntities\" connectionString=\"" +
                (ef + "Data Source=PC1\\TORVANOR;Initial Catalog=TORVANOR;User ID=Prog;MultipleActiveResultSets=True\"").Replace("\"", "&quot;") +
                "\" providerName=\"System.Data.EntityClient\" /></connectionStrings></configuration>");
            // With the 32-bit config removed first, the equality check below shows that ConfigMgmt
            // writes it.
            File.Delete(config32);
            try
            {
                Assert.Equal("OK", ConfigMgmt.FindDBAndSetConnStrFromFile());

                var cs = new System.Data.SqlClient.SqlConnectionStringBuilder(Fixwerte.GetConnString(Fixwerte.EDBModus.WS));
                Assert.Equal("PC1\\TORVANOR", cs.DataSource);
                // Server and user stay the same; only the catalog changes per database: WS gives
                // _Ueb, 3 gives _Upd, DB_NORMAL the main one.
                Assert.Equal("TORVANOR_Ueb", cs.InitialCatalog);
                Assert.Equal("Prog", cs.UserID);
                Assert.Equal("TORVANOR_Upd", new System.Data.SqlClient.SqlConnectionStringBuilder(Fixwerte.GetConnString(3)).InitialCatalog);
                Assert.Equal("TORVANOR", new System.Data.SqlClient.SqlConnectionStringBuilder(Fixwerte.GetConnString(TransPortStatics.DBType.DB_NORMAL)).InitialCatalog);
                // DB's server-level operations (attach, detach, restore, drop) run from master.
                Assert.Equal("master", new System.Data.SqlClient.SqlConnectionStringBuilder(Fixwerte.GetConnString(4)).InitialCatalog);

                // The 32-bit program gets the same config.
                Assert.True(ConfigMgmt.FilesContentsAreEqual(config, config32));
            }
            finally
            {
                File.Delete(config);
                File.Delete(config32);
            }
        }
    }
}
