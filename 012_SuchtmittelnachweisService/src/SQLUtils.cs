/*
 * Lists the SQL Server instances visible on the network as SQLInstance records. It first asks the
 * built-in SqlDataSourceEnumerator. Only if that returns no rows does it time and log a call to
 * SqlServerInfo.Seek, mapping those results into the same shape.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Diagnostics;
using System.Linq;

#endregion

namespace SuchtmittelnachweisService
{
    public class SQLUtils
    {
        public static List<SQLInstance> GetInstances()
        {
            var instances = new List<SQLInstance>();
            // Retrieve the enumerator instance and then the data.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
            stopwatch.Stop();


            // An empty table triggers the fallback, and the first call's duration is logged with
            // it so slow enumeration shows up.
            if (sources.Rows.Count == 0)
            {
                Logging.WriteMessage("SQLUtils.GetInstances", "Lieferte nach " + stopwatch.ElapsedMilliseconds + " ms keine Zeilen zurück. Versuche Eigenimplementierung der Ermittlung.");
                stopwatch.Restart();
                var sqls = SqlServerInfo.Seek();
                stopwatch.Stop();
                Logging.WriteMessage("SQLUtils.GetInstances", "Eigenimplementierung lieferte nach " + stopwatch.ElapsedMilliseconds + " ms " + sqls.Length + " Zeilen zurück.");

                // IsClustered becomes its string form, whereas the enumerator path copies the
                // Clustering column text unchanged.
                return sqls.Select(n => new SQLInstance { Clustering = n.IsClustered.ToString(), InstanceName = n.InstanceName, ServerName = n.ServerName, Version = n.Version }).ToList();
            }

            foreach (DataRow row in sources.Rows)
            {
                var inst = new SQLInstance();
                // Columns are matched by exact name, and any other column is ignored. A column
                // that is absent leaves its property null.
                foreach (DataColumn col in sources.Columns)
                {
                    if (col.ColumnName == "ServerName") inst.ServerName = row[col].ToString();
                    else if (col.ColumnName == "InstanceName") inst.InstanceName = row[col].ToString();
                    else if (col.ColumnName == "Clustering") inst.Clustering = row[col].ToString();
                    else if (col.ColumnName == "Version") inst.Version = row[col].ToString();
                }

                instances.Add(inst);
            }

            return instances;
        }

        /// <summary>
        /// Every field is a string, so both discovery paths can fill this one type.
        /// </summary>
        public class SQLInstance
        {
            public string ServerName { get; set; }

            public string InstanceName { get; set; }

            public string Clustering { get; set; }

            public string Version { get; set; }
        }
    }
}
