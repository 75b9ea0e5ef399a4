/*
 * Maps rows of the LieferscheinInfo table to DALieferscheinInfo objects and writes them back, each
 * call running on a connection and transaction supplied by the caller. Both GetLieferscheinInfo
 * overloads run a parameterised SELECT and pass every reader row to Get, so the result is a list
 * that is empty when nothing matches. InsLieferscheinInfo stores a new row and writes the
 * generated key back into the object. UpdLieferscheinInfo later uses that key to pick the row it
 * overwrites. GetForLog and GetHerNAR only build strings from fields already loaded.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace DAL
{
    public class DALieferscheinInfo
    {

        /// <summary>
        /// Primary key of the row. It is filled by Get when reading and by InsLieferscheinInfo from
        /// the new identity, and UpdLieferscheinInfo uses it as its only WHERE criterion.
        /// </summary>
        public int LieferscheinInfoNr { get; set; }
        public bool HatSG { get; set; }
        public bool HatSGSchein { get; set; }
        /// <summary>
        /// Nullable because the column may be empty; both write methods store null as DBNull.
        /// </summary>
        public DateTime? DDVers { get; set; }
        public DateTime BelegDatum { get; set; }
        public string BelegNummer { get; set; }
        public string HUID { get; set; }

        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentTyp { get; set; }
        public string ArchiveId { get; set; }

        /// <summary>
        /// String concatenation turns null BelegNummer, HUID or ArchiveDocumentId into empty text,
        /// so this never throws on missing values. BelegDatum is formatted with the current
        /// culture.
        /// </summary>
        public string GetForLog()
        {
            return BelegNummer+" "+HUID+" "+BelegDatum.ToString()+" "+ArchiveDocumentId;
        }

        public byte[] PDFData { get; set; }

        /// <summary>
        /// Returns every row with this BelegNummer, in the order the server delivers them. The
        /// connection must already be open, and st must be null or a transaction on cn, or
        /// ExecuteReader throws.
        /// </summary>
        public static List<DALieferscheinInfo> GetLieferscheinInfo(SqlConnection cn, SqlTransaction st, string BelegNummer)
        {
            List<DALieferscheinInfo> output = new List<DALieferscheinInfo>();
            using (SqlCommand s = new SqlCommand("SELECT * FROM LieferscheinInfo WHERE BelegNummer = @BelegNummer"))
            {
                s.Connection = cn;
                s.Transaction = st;
                // The parameter is typed NVarChar(50), and the value is compared to the column as
                // is.
                s.Parameters.Add("@BelegNummer", SqlDbType.NVarChar, 50).Value = BelegNummer;
                using (SqlDataReader dr = s.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DALieferscheinInfo v = Get(dr);
                        output.Add(v);
                    }
                }
            }
            return output;
        }


        /// <summary>
        /// Narrows the match to one archive entry: all three values must be equal. A null argument
        /// is sent as a parameter with no value, and SqlClient rejects that at execution.
        /// </summary>
        public static List<DALieferscheinInfo> GetLieferscheinInfo(SqlConnection cn, SqlTransaction st, string deliveryNumber, string archiveDocumentId, string archiveId)
        {
            List<DALieferscheinInfo> output = new List<DALieferscheinInfo>();
            using (SqlCommand s = new SqlCommand("SELECT * FROM LieferscheinInfo WHERE BelegNummer = @BelegNummer AND ArchiveDocumentId = @ArchiveDocumentId AND ArchiveId = @ArchiveId"))
            {
                s.Connection = cn;
                s.Transaction = st;
                s.Parameters.Add("@BelegNummer", SqlDbType.NVarChar, 50).Value = deliveryNumber;
                s.Parameters.Add("@ArchiveDocumentId", SqlDbType.NVarChar, 50).Value = archiveDocumentId;
                s.Parameters.Add("@ArchiveId", SqlDbType.NVarChar, 5).Value = archiveId;
                using (SqlDataReader dr = s.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        DALieferscheinInfo v = Get(dr);
                        output.Add(v);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Maps the current reader row, including ArchiveDocumentId and ArchiveId which the
        /// queries select.
        /// </summary>
        private static DALieferscheinInfo Get(SqlDataReader dr)
        {
            DALieferscheinInfo output = new DALieferscheinInfo()
            {
                LieferscheinInfoNr = DALH.GetValue<int>(dr, "LieferscheinInfoNr"),
                DDVers = DALH.GetValue<DateTime?>(dr, "DDVers"),
                HatSG = DALH.GetValue<bool>(dr, "HatSG"),
                HatSGSchein = DALH.GetValue<bool>(dr, "HatSGSchein"),
                BelegDatum = DALH.GetValue<DateTime>(dr, "BelegDatum"),
                BelegNummer = DALH.GetValue<string>(dr, "BelegNummer"),
                HUID = DALH.GetValue<string>(dr, "HUID"),
                ArchiveDocumentTyp = DALH.GetValue<string>(dr, "ArchiveDocumentTyp"),
                ArchiveDocumentId = DALH.GetValue<string>(dr, "ArchiveDocumentId"),
                ArchiveId = DALH.GetValue<string>(dr, "ArchiveId")
            };
            return output;
        }



        public static void InsLieferscheinInfo(SqlConnection cn, SqlTransaction st, DALieferscheinInfo input)
        {
            // Runs the INSERT and then copies @@IDENTITY into the output parameter @temp in the
            // same batch, so the new key comes back without a second round trip.
            using (SqlCommand s = new SqlCommand("INSERT INTO LieferscheinInfo(HatSG, HatSGSchein, BelegDatum, DDVers, BelegNummer, HUID, ArchiveDocumentId, ArchiveDocumentTyp, ArchiveId) VALUES(@HatSG, @HatSGSchein, @BelegDatum, @DDVers, @BelegNummer, @HUID, @ArchiveDocumentId, @ArchiveDocumentTyp, @ArchiveId) SELECT @temp = @@IDENTITY"))
            {
                s.Connection = cn;
                s.Transaction = st;


                s.Parameters.Add("@HatSG", SqlDbType.Bit).Value = input.HatSG;
                s.Parameters.Add("@HatSGSchein", SqlDbType.Bit).Value = input.HatSGSchein;
                s.Parameters.Add("@BelegDatum", SqlDbType.DateTime).Value = input.BelegDatum;
                // The ?? (object)DBNull.Value pattern sends SQL NULL for missing values; a plain
                // null would leave the parameter without a value.
                s.Parameters.Add("@DDVers", SqlDbType.DateTime).Value = input.DDVers ?? (object)DBNull.Value;
                s.Parameters.Add("@BelegNummer", SqlDbType.NVarChar, 20).Value = input.BelegNummer ?? (object)DBNull.Value;
                s.Parameters.Add("@HUID", SqlDbType.NVarChar, 20).Value = input.HUID ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveDocumentId", SqlDbType.NVarChar, 50).Value = input.ArchiveDocumentId ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveDocumentTyp", SqlDbType.NVarChar, 5).Value = input.ArchiveDocumentTyp ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveId", SqlDbType.NVarChar, 5).Value = input.ArchiveId ?? (object)DBNull.Value;
                s.Parameters.Add("@temp", SqlDbType.Int).Direction = ParameterDirection.Output;
                // r is the number of rows the INSERT affected. The output parameter @temp holds
                // its value only after ExecuteNonQuery has finished, which is why it is read
                // afterwards.
                int r = s.ExecuteNonQuery();

                int newIdentity = (int)s.Parameters["@temp"].Value;
                if (r < 1)
                {
                    throw new Exception("Keine Daten eingefuegt: spInsLieferscheinInfo");
                }
                // Writing the key back lets the same object go straight to UpdLieferscheinInfo.
                // Example: if the identity comes back as 42, input.LieferscheinInfoNr becomes 42
                // and a later update targets WHERE LieferscheinInfoNr = 42.
                input.LieferscheinInfoNr = newIdentity;
            }
        }

        public static void UpdLieferscheinInfo(SqlConnection cn, SqlTransaction st, DALieferscheinInfo input)
        {
            // Overwrites all nine mapped columns of the row picked by LieferscheinInfoNr, so every
            // field must hold its wanted value, not just the changed ones.
            using (SqlCommand s = new SqlCommand("UPDATE LieferscheinInfo SET HatSG = @HatSG, HatSGSchein = @HatSGSchein, BelegDatum = @BelegDatum, DDVers = @DDVers, BelegNummer = @BelegNummer, HUID = @HUID, ArchiveDocumentId = @ArchiveDocumentId, ArchiveDocumentTyp = @ArchiveDocumentTyp, ArchiveId = @ArchiveId WHERE LieferscheinInfoNr = @LieferscheinInfoNr"))
            {
                s.Connection = cn;
                s.Transaction = st;

                s.Parameters.Add("@HatSG", SqlDbType.Bit).Value = input.HatSG;
                s.Parameters.Add("@HatSGSchein", SqlDbType.Bit).Value = input.HatSGSchein;
                s.Parameters.Add("@BelegDatum", SqlDbType.DateTime).Value = input.BelegDatum;
                s.Parameters.Add("@DDVers", SqlDbType.DateTime).Value = input.DDVers ?? (object)DBNull.Value;
                s.Parameters.Add("@BelegNummer", SqlDbType.NVarChar, 20).Value = input.BelegNummer;
                s.Parameters.Add("@HUID", SqlDbType.NVarChar, 20).Value = input.HUID ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveDocumentId", SqlDbType.NVarChar, 50).Value = input.ArchiveDocumentId ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveDocumentTyp", SqlDbType.NVarChar, 5).Value = input.ArchiveDocumentTyp ?? (object)DBNull.Value;
                s.Parameters.Add("@ArchiveId", SqlDbType.NVarChar, 5).Value = input.ArchiveId ?? (object)DBNull.Value;
                
                s.Parameters.Add("@LieferscheinInfoNr", SqlDbType.Int).Value = input.LieferscheinInfoNr;
                int r = s.ExecuteNonQuery();
                // An object whose LieferscheinInfoNr is still the default 0 matches no row unless
                // a row has key 0. In that case r is 0 and the method throws.
                if (r < 1)
                {
                    throw new Exception("Keine Daten verändert: spUpdLieferscheinInfo");
                }                
            }
        }

        public static readonly string SGSCHEIN_TYP = "ZOD_001";

        /// <summary>
        /// Returns the fixed prefix followed by BelegNummer and then HUID, or null when HUID is
        /// null or empty. Example: BelegNummer "4711" and HUID "9" give the prefix plus "47119".
        /// The return type is object so callers can store null directly.
        /// </summary>
        public object GetHerNAR()
        {
            if (!string.IsNullOrEmpty(this.HUID))
            {
                return "HERNARXXXX" + this.BelegNummer + this.HUID;
            }
            else
            {
                return null;
            }
        }
    }
}
