/*
 * Provides data-reorganisation functions: listing the years that may be reorganised, and running
 * the reorganisation for one year. Reorganisiere first checks within a transaction that every
 * document reference in the main database has its data row in the matching document database, and
 * only then calls the stored procedure spDoReorganisation and commits. Shrinking the document
 * databases comes last, after the context and transaction are closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;

namespace BLL
{
    public class SystemBO
    {
        public class ReorgCheck_DokumentRefs
        {
            public Guid DBGuid { get; set; }
            public string Name { get; set; }
            public int DokumentNr { get; set; }
            public int DokumentdatenId { get; set; }
        }

        public class ReorgCheck_Dokument
        {
            public int DokumentdatenNr { get; set; }
            public int DokumentDBInfoNr { get; set; }
            public Guid DBGuid { get; set; }
            public string Name { get; set; }
        }

        public List<string> GetReorganisationsDaten()
        {
            List<string> lstRes = new List<string>();
            // Only years more than three years back qualify: in year Y that means Y-4 and earlier,
            // newest first, each shown as its December 31.
            foreach (var item in DT.ASEntities.Beleg.AsQueryable().
                Where(b => b.Jahr + 3 < DateTime.Now.Year).Select(b => b.Jahr).Distinct()
                .OrderByDescending(jahr => jahr))
            {
                lstRes.Add(new DateTime(item, 12, 31).ToShortDateString());
            }
            return lstRes;
        }

        public void Reorganisiere(DateTime dt)
        {
            var sb = new StringBuilder();
            // A very long command timeout is used because the checks and the stored procedure may
            // take long.
            using (var en = DT.GetNewEntities(DALFixwerte.VERY_LONG_SQLCOMMANDTIMEOUT))
            {
                using (var t = DT.BeginTransaction(en))
                {
                    bool bIncomplete = false;

                    // Ordering by database name groups the references, so each document database
                    // is queried again only when name or GUID changes.
                    var refs = en.ExecuteStoreQuery<ReorgCheck_DokumentRefs>(@"SELECT DokumentDBInfo.DBGuid, DokumentDBInfo.Name, Dokument.DokumentNr, Dokument.DokumentdatenId FROM 
                                                         Dokument INNER JOIN DokumentZuordnung ON Dokument.DokumentZuordnungNr = DokumentZuordnung.DokumentZuordnungNr
                                                                  INNER JOIN DokumentDBInfo ON Dokument.DokumentDBInfoNr = DokumentDBInfo.DokumentDBInfoNr ORDER BY DokumentDBInfo.Name").ToList();

                    var dok = new List<ReorgCheck_Dokument>();
                    string sOldName = "";
                    foreach (var refer in refs)
                    {
                        var refCmp = refer.Name + "_" + refer.DBGuid.ToString();
                        if (sOldName != refCmp)
                        {
                            // A name must start with the expected prefix and be at most four
                            // characters longer before it is put into the SQL text; otherwise the
                            // run stops.
                            if (!refer.Name.StartsWith("TORVANORDok_") || refer.Name.Length > "TORVANORDok_xxxx".Length)
                            {
                                throw new Exception("Die Reorganisation konnte aufgrund eines internen Fehlers nicht abgeschlossen werden.");
                            }
                            // The name is bracket-quoted with any closing bracket doubled, so it
                            // is read as a single identifier.
                            var dbName = "[" + refer.Name.Replace("]", "]]") + "]";
                            dok = en.ExecuteStoreQuery<ReorgCheck_Dokument>("SELECT DokumentDatenNr, DokumentDBInfoNr, DBGuid, Name " +
                                "FROM " + dbName + ".dbo.DokumentDaten, " + dbName + ".dbo.DokumentDBInfo WHERE UebungsModus = 0").ToList();
                            sOldName = refCmp;
                        }
                        // A reference counts as present only if GUID, name and data number all
                        // match a loaded row.
                        if (!dok.Any(n => n.DBGuid == refer.DBGuid && n.Name == refer.Name && n.DokumentdatenNr == refer.DokumentdatenId))
                        {
                            bIncomplete = true;
                            sb.AppendLine("Fehlendes Dokument: " + refer.Name + ", " + refer.DBGuid.ToString() + ", " + 
                                refer.DokumentdatenId.ToString() + ", " + refer.DokumentNr.ToString());
                        }
                    }

                    // With any missing document the list is logged and an exception is thrown
                    // before the stored procedure runs, so the transaction is never committed.
                    if (bIncomplete)
                    {
                        Logging.WriteMessage("Konsistenzprüfung", sb.ToString());
                        throw new Exception("Die Reorganisation konnte aufgrund eines internen Fehlers nicht abgeschlossen werden.");
                    }

                    // Only the year of the date is passed to the procedure.
                    en.ExecuteStoreCommand("exec spDoReorganisation @Jahr", new System.Data.SqlClient.SqlParameter() { ParameterName = "@Jahr", Value = dt.Year });
                    t.Commit();
                }
            }

            SPAccess.ShrinkDokDBs();
        }
    }
}
