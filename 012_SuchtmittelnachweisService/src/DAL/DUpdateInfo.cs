/*
 * Reads and writes the records that describe update files, through stored procedures, on a
 * connection and transaction supplied by the caller. GetLastUpdateInfoFromStore returns the newest
 * record of one type, or null. GetUpdateInfoFromStoreToDelete returns every record the database
 * selects for deletion. Both build their objects through GetUpdateInfoFromDR. InsLastUpdate and
 * DelUpdateInfo return whether the database reported any affected row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService.DAL
{
    public class DUpdateInfo
    {
        public const char TYP_PROG = 'X';
        public const char TYP_STAMM = 'S';
        public const char TYP_GESTOHLEN = 'G';
        public const string PRAEFIX_PROG_ = "SMNW_zip_";
        public const string PRAEFIX_STAMM_ = "SMNW_xml_";
        public const string PRAEFIX_GESTOHLEN_ = "GESTOHLEN_xml_";


        #region Parameters

        /// <summary>
        /// Kopf-Parameter
        /// </summary>

        public int UpdateInfoId { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public long FileSize { get; set; }
        public string FileInfoVersion { get; set; } //Abgleich, ob überhaupt was neues am Server gibt. Grundlage ist DB-Version, Programmstand...
        /// <summary>
        /// Read back as a string, while the methods take the type as a char.
        /// </summary>
        public string Typ { get; set; }
        public string FileId { get; set; }

        #endregion Parameters

        public static DUpdateInfo GetLastUpdateInfoFromStore(char typ, SqlConnection cn, SqlTransaction st, bool bGetToDelete = false)
        {
            using (var command = new SqlCommand())
            {
                command.Connection = cn;
                command.Transaction = st;

                // With the default CommandType.Text, a procedure name at the start of the batch is
                // executed without EXEC, and @Typ is passed positionally.
                command.CommandText = "spUpdate_GetLastUpdate @Typ";

                command.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = typ;

                using (var dr = command.ExecuteReader())
                {
                    // Only the first row is used, so ordering is up to the procedure.
                    if (dr.Read())
                        return GetUpdateInfoFromDR(dr);
                }
            }
            // Reached when the procedure returns no row for that type.
            return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when there is nothing to delete.
        /// </summary>
        public static List<DUpdateInfo> GetUpdateInfoFromStoreToDelete(SqlConnection cn, SqlTransaction st)
        {
            List<DUpdateInfo> lst = new List<DUpdateInfo>();

            using (var command = new SqlCommand())
            {
                command.Connection = cn;
                command.Transaction = st;
                command.CommandText = "spUpdateInfo_GetOldFilesToDelete";

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                        lst.Add(GetUpdateInfoFromDR(dr));
                }
            }
            return lst;
        }

        /// <summary>
        /// Maps the current row by column name, so the procedures must return these six column
        /// names.
        /// </summary>
        private static DUpdateInfo GetUpdateInfoFromDR(SqlDataReader dr)
        {
            return
                new DUpdateInfo
                {
                    UpdateInfoId = DALH.GetValue<int>(dr, "UpdateInfoId"),
                    FileSize = DALH.GetValue<long>(dr, "FileSize"),
                    LastModifiedDate = DALH.GetValue<DateTime>(dr, "LastModifiedDate"),
                    FileInfoVersion = DALH.GetValue<string>(dr, "FileInfoVersion"),
                    FileId = DALH.GetValue<string>(dr, "FileId"),
                    Typ = DALH.GetValue<string>(dr, "Typ"),
                };
        }

        /// <summary>
        /// Returns true when the batch reports at least one affected row.
        /// </summary>
        public static bool InsLastUpdate(string strFileId, long lContentLength, DateTime dtLastChanged, char typ, string FileInfoVersion, SqlConnection cn, SqlTransaction st)
        {
            using (var command = new SqlCommand())
            {
                command.Connection = cn;
                command.Transaction = st;
                command.CommandText = "spUpdate_InsLastUpdate @FileSize, @LastModifiedDate, @Typ, @FileId, @FileInfoVersion";

                command.Parameters.Add("@FileSize", SqlDbType.BigInt).Value = lContentLength;
                // SqlDbType.DateTime only holds dates from the year 1753, so an earlier
                // dtLastChanged, such as DateTime.MinValue, fails when the command runs.
                command.Parameters.Add("@LastModifiedDate", SqlDbType.DateTime).Value = dtLastChanged;
                command.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = typ;
                // Because the size is fixed at 50, SqlParameter cuts a longer file id down to 50
                // characters.
                command.Parameters.Add("@FileId", SqlDbType.NVarChar, 50).Value = strFileId;
                command.Parameters.Add("@FileInfoVersion", SqlDbType.NVarChar, 50).Value = FileInfoVersion;

                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Deletes by primary id; returns false when no row matched, for example when the id was
        /// already deleted.
        /// </summary>
        public static bool DelUpdateInfo(int UpdateInfoId, SqlConnection cn, SqlTransaction st)
        {
            using (var command = new SqlCommand())
            {
                command.Connection = cn;
                command.Transaction = st;
                command.CommandText =
                @"spUpdate_DeleteUpdateInfo @UpdateInfoId";

                command.Parameters.Add("@UpdateInfoId", SqlDbType.Int).Value = UpdateInfoId;

                return command.ExecuteNonQuery() > 0;
            }
        }
    }
}
