/*
 * Wraps SQL Server access for temporary scan rows on a connection the caller owns and has already
 * opened; no method here opens or closes it. Uploads take an exclusive lock on a separate lock
 * table inside a ReadCommitted transaction, then run the insert procedure. They are retried while
 * the failure message mentions a deadlock. The other methods read one image column of a row,
 * replace the high-resolution bytes, change the sort order, or read a flag from the parameter
 * table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Media.Imaging;
using ScanDAL;
using Image = System.Drawing.Image;

namespace ScanDAL
{
    public static class ScanDataAccess
    {
        /// <summary>
        /// Returns a fixed device identifier; the connection is not used.
        /// </summary>
        public static string GetScannerId(SqlConnection cn)
        {
            return "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0001";
        }

        public static void SetScannerId(SqlConnection cn, string id)
        {

        }

        /// <summary>
        /// Retries the whole upload, each time in a new transaction, whenever the exception message
        /// contains "deadlock" in any casing; there is no attempt limit or delay. Any other
        /// exception is rethrown. UploadImageImpl takes SortIndex before QueueId, the reverse of
        /// this signature.
        /// </summary>
        public static int UploadImage(ScanData sd, SqlConnection cn, int QueueId, long lAliveId ,int SortIndex = -50000)
        {
            while (true)
            {
                try
                {
                    return UploadImageImpl(sd, cn, SortIndex, QueueId, lAliveId);
                }
                catch (Exception ex)
                {
                        if (ex.Message.ToLower().Contains("deadlock"))
                        {
                            // retry!
                            continue;
                        }

                    throw ex;
                }
            }

        }

        /// <summary>
        /// Returns the new TemporaryScanId from the procedure, or 0 when it returns null or DBNull.
        /// In that case the method returns before Commit, and disposing the uncommitted transaction
        /// rolls the insert back.
        /// </summary>
        private static int UploadImageImpl(ScanData sd, SqlConnection cn, int SortIndex, int QueueId, long lAliveId)
        {
            SqlTransaction tx = cn.BeginTransaction(IsolationLevel.ReadCommitted);
            
            try
            {
                int newScanId;

                // TABLOCKX with HOLDLOCK keeps an exclusive lock on TempLockTable until the
                // transaction ends, so concurrent uploads run one after another. LOCK_TIMEOUT is
                // 20000 ms and CommandTimeout 25 s, so a blocked wait ends with the lock-timeout
                // error before the client timeout.
                using (var cmdLockTable = new SqlCommand("SET LOCK_TIMEOUT 20000; SELECT * FROM TempLockTable WITH(TABLOCKX,HOLDLOCK)"))
                {
                    cmdLockTable.CommandTimeout = 25;
                    cmdLockTable.Transaction = tx;
                    cmdLockTable.Connection = cn;
                    cmdLockTable.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand("exec spInsTemporaryScan @SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation, @MetadataText"))
                {

                    cmd.Transaction = tx;
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = SortIndex;
                    cmd.Parameters.Add("@QueueId", SqlDbType.Int).Value = QueueId;
                    // -1 means no alive id and is sent as NULL.
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = lAliveId == -1 ? DBNull.Value : (object)lAliveId;
                    cmd.Parameters.Add("@Typ", SqlDbType.NVarChar, 10).Value = sd.Typ;
                    cmd.Parameters.Add("@ImageBytes", SqlDbType.VarBinary).Value = sd.ImageBytes ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@ImageBytesLowRes", SqlDbType.VarBinary).Value = sd.BitmapLowRes ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@ImageBytesHighRes", SqlDbType.VarBinary).Value = sd.BitmapHighRes ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@SVNr", SqlDbType.NVarChar, 50).Value = sd.SvNr ?? (object)DBNull.Value;
                    // A non-blank eRezId takes precedence over RezeptNr for the single @RezeptNr
                    // parameter.
                    if (!string.IsNullOrWhiteSpace(sd.eRezId))
                    {
                        cmd.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = sd.eRezId ?? (object)DBNull.Value;
                    }
                    else
                    {
                        cmd.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = sd.RezeptNr ?? (object)DBNull.Value;
                    }

                    cmd.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 50).Value = sd.SgNr ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@NAR", SqlDbType.NVarChar, 50).Value = sd.NAR ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@HERNAR", SqlDbType.NVarChar, 50).Value = sd.HERNAR ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@Rotation", SqlDbType.Int).Value = sd.Rotation;
                    cmd.Parameters.Add("@MetadataText", SqlDbType.NVarChar, 100).Value = sd.MetadataText ?? (object)DBNull.Value;

                    // ExecuteScalar yields the first column of the first row the procedure
                    // returns.
                    object r = cmd.ExecuteScalar();

                    if (r == null || r == DBNull.Value)
                    {
                        return 0;
                    }

                    newScanId = int.Parse(r.ToString());
                }

                tx.Commit();
                return newScanId;
            }
            finally
            {
                tx.Dispose();                

            }
        }
        /// <summary>
        /// Reads the flag from the first row of Parameter and returns false when the table has no
        /// rows.
        /// </summary>
        public static bool GetDisableSGScheinSharp(SqlConnection cn)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 DisableSGScheinSharp FROM Parameter"))
            {
                cmd.Connection = cn;

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return dr.GetValue<bool>("DisableSGScheinSharp");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the * in the query to select only ImageBytes, or ImageBytesHighRes when
        /// bHighRes is set, and fills only that field of the returned ScanData. Returns null when
        /// no row has the id. The transaction is never committed, since nothing is written.
        /// </summary>
        public static ScanData GetImage(SqlConnection cn, int TemporaryScanId, bool bHighRes = false)
        {
            var typeCol = bHighRes ? "ImageBytesHighRes" : "ImageBytes";
            using (SqlTransaction tx = cn.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId"))
                {                    
                    cmd.CommandText = cmd.CommandText.Replace("*", typeCol);
                    cmd.Transaction = tx;
                    cmd.Connection = cn;
                    
                    cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            ScanData sd = new ScanData();
                            if (bHighRes)
                            {
                                sd.BitmapHighRes = dr.GetValue<byte[]>(typeCol);

                            }
                            else
                            {
                                sd.ImageBytes = dr.GetValue<byte[]>(typeCol);
                            }
                            return sd;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Replaces ImageBytesHighRes in its own committed transaction and always returns null.
        /// </summary>
        public static ScanData UpdateHighRes(SqlConnection cn, int TemporaryScanId, byte[] highres)
        {
            using (SqlTransaction tx = cn.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE TemporaryScan SET ImageBytesHighRes = @HighRes WHERE TemporaryScanId = @TemporaryScanId"))
                {
                    cmd.Transaction = tx;
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@HighRes", SqlDbType.VarBinary).Value = highres;
                    cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;

                    cmd.ExecuteNonQuery();
                    tx.Commit();
                }
            }

            return null;
        }

        /// <summary>
        /// Runs without a transaction; the default -50000 is the same default UploadImage uses for
        /// new rows.
        /// </summary>
        public static void UpdateImagePosition(int TemporaryScanId, SqlConnection cn, int SortIndex = -50000)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE TemporaryScan SET SortOrderId = @SortOrderId WHERE TemporaryScanId = @TemporaryScanId"))
            {
                cmd.Connection = cn;
                cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = SortIndex;
                cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same SortOrderId update as UpdateImagePosition; no image columns are changed.
        /// </summary>
        public static void UpdateImageThumbs(int TemporaryScanId, SqlConnection cn, int SortIndex = -50000)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE TemporaryScan SET SortOrderId = @SortOrderId WHERE TemporaryScanId = @TemporaryScanId"))
            {
                cmd.Connection = cn;
                cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = SortIndex;
                cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
