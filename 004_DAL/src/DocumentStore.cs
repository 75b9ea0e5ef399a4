/*
 * Stores and reads document blobs in per-year archive databases. AddToStore looks up the
 * DokumentDBInfo row for a year through the entity context, has SPAccess create it when missing,
 * and runs UpdateDokDB's version steps. It then connects to the catalog named in that row, inserts
 * the data and returns the new id with the archive info. GetFromStore runs the same version steps
 * before reading both blobs back by id. DTemporaryScan holds scan data and derives shortened
 * display texts from MetadataText.
 */
using System;
using System.Data;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    public static class DocumentStore
    {
        public class DBDokumentStoreResult
        {
            public int DokumentId { get; set; }
            public DokumentDBInfo DokumentDB { get; set; }
        }

        public static DBDokumentStoreResult AddToStore(TORVANOREntities en, byte[] data, byte[] data2, int Jahr)
        {
            // StoreWins overwrites cached values with the database's, so rows added or changed
            // outside this context are seen.
            en.Refresh(RefreshMode.StoreWins, en.DokumentDBInfo);
            DokumentDBInfo ddi = en.DokumentDBInfo.FirstOrDefault(n => n.Jahr == Jahr);
            if (ddi != null)
            {
                en.Refresh(RefreshMode.StoreWins, ddi);
            }

            if (ddi == null)
            {
                // The archive row is created outside the context, so the set is refreshed again
                // before the second lookup.
                SPAccess.CreateDokumentDB(Jahr);
                en.Refresh(RefreshMode.StoreWins, en.DokumentDBInfo);
                ddi = en.DokumentDBInfo.FirstOrDefault(n => n.Jahr == Jahr);
            }

            if (ddi != null)
            {
                UpdateDokDB(ddi);
            }

            // If creation produced no row for Jahr, this throws before anything is inserted.
            ddi = en.DokumentDBInfo.FirstOrDefault(n => n.Jahr == Jahr);
            if (ddi == null)
            {
                throw new Exception("Dokumentarchiv nach Anlage nicht gefunden! Kontaktieren Sie bitte Ihren Kundenbetreuer!");
            }

            // The shared connection settings are reused, but the database is switched to the one
            // named in ddi.Name, so each year writes to its own catalog.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(ViewAccess.GetConn());
            sb.InitialCatalog = ddi.Name;

            using (SqlConnection con = new SqlConnection(sb.ToString()))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("INSERT INTO DokumentDaten(Daten, DatenImg, UebungsModus) VALUES(@Daten, @DatenImg, @UebungsModus); SELECT cast(SCOPE_IDENTITY() AS int)"))
                {
                    // When ByteArrayEquals reports both blobs equal, DatenImg is stored as NULL so
                    // the content is kept once; GetFromStore then returns null for the second
                    // blob.
                    if (data != null && data2 != null && data.ByteArrayEquals(data2))
                    {
                        data2 = null;
                    }


                    cmd.Connection = con;
                    cmd.Parameters.Add("@Daten", SqlDbType.VarBinary).Value = data;
                    // A parameter whose Value is null counts as not supplied, so DBNull is bound
                    // to write SQL NULL.
                    cmd.Parameters.Add("@DatenImg", SqlDbType.VarBinary).Value = data2 ?? (object)DBNull.Value;
                    cmd.Parameters.Add("@UebungsModus", SqlDbType.Bit).Value = DALFixwerte.UebungsModus;

                    // The batch returns the identity value generated by this insert, cast to int,
                    // which becomes DokumentId.
                    int MaxKey = (int)cmd.ExecuteScalar();

                    return new DBDokumentStoreResult() { DokumentId = MaxKey, DokumentDB = ddi };
                }
            }
        }

        public const int DBVERSION100 = 100;
        public const int DBVERSION101 = 101;
        public const int DBVERSION102 = 102;
        public const int DBVERSION103 = 103;

        /// <summary>
        /// UpdateDokDB's last step targets this version.
        /// </summary>
        public const int LATESTDOCDBVERSION = DBVERSION103;

        /// <summary>
        /// Each step checks the version left by the one before, so an archive at 100 can go through
        /// 101 and 102 to 103 in one call. Any other version is left unchanged.
        /// </summary>
        private static void UpdateDokDB(DokumentDBInfo ddi)
        {
            if (ddi.DBVersion == DBVERSION100)
            {
                SPAccess.UpdateDokumentDB(ddi.Jahr, DBVERSION101);

                // Without the reload, ddi.DBVersion would keep the old value and the next step
                // would not run.
                ddi.GetContext().Refresh(RefreshMode.StoreWins, ddi);
            }

            if (ddi.DBVersion == DBVERSION101)
            {
                SPAccess.UpdateDokumentDB(ddi.Jahr, DBVERSION102);

                ddi.GetContext().Refresh(RefreshMode.StoreWins, ddi);
            }

            if (ddi.DBVersion == DBVERSION102)
            {
                SPAccess.UpdateDokumentDB(ddi.Jahr, DBVERSION103);

                ddi.GetContext().Refresh(RefreshMode.StoreWins, ddi);
            }
        }

        /// <summary>
        /// Returns Daten and DatenImg for the matching row, or two nulls when no row has that id.
        /// </summary>
        public static Tuple<byte[], byte[]> GetFromStore(DokumentDBInfo dokumentDBInfo, Int32 DokumentId)
        {
            UpdateDokDB(dokumentDBInfo);

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(ViewAccess.GetConn());
            sb.InitialCatalog = dokumentDBInfo.Name;

            using (SqlConnection con = new SqlConnection(sb.ToString()))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT Daten, DatenImg, UebungsModus FROM DokumentDaten WHERE DokumentDatenNr = @DokumentDatenNr"))
                {
                    cmd.Connection = con;
                    cmd.Parameters.Add("@DokumentDatenNr", SqlDbType.Int).Value = DokumentId;

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            return new Tuple<byte[], byte[]>(rd.GetValue<byte[]>("Daten"), rd.GetValue<byte[]>("DatenImg"));
                        }
                    }
                }
            }

            return new Tuple<byte[], byte[]>(null, null);
        }
    }

    public class DTemporaryScan
    {
        public byte[] Data { get; set; }
        public byte[] DataHighRes { get; set; }
        public byte[] DataLowRes { get; set; }
        public string Typ { get; set; }
        public string SVNummer { get; set; }
        public string RezeptNummer { get; set; }
        public string VignetteNummer { get; set; }
        public long Changeset { get; set; }
        public int SortOrderId { get; set; }
        public int Rotation { get; set; }
        public int TemporaryScanId { get; set; }

        public string NAR { get; set; }

        public string HERNAR { get; set; }

        /// <summary>
        /// Splits MetadataText on CRLF. With two lines it returns the first line plus
        /// parts[1].LastChars(3). With three lines and HERNAR set, it returns the first line plus
        /// parts[1].LastChars(4) and drops the third line. Without HERNAR it keeps all three lines,
        /// passing the middle one through LastChars(3). Null or any other line count returns
        /// MetadataText unchanged.
        /// </summary>
        public string MetadataTextShort
        {
            get
            {
                if (this.MetadataText == null)
                {
                    return this.MetadataText;
                }

                // Example: "A\r\nB\r\nC" gives three parts; a trailing CRLF adds an empty last
                // part and raises the count.
                string[] parts = this.MetadataText.Split(new string[] { "\r\n"}, StringSplitOptions.None).ToArray();

                if (parts != null && parts.Length == 2)
                {
                    return parts[0] + "\r\n" + parts[1].LastChars(3);
                }
                else if (parts != null && parts.Length == 3)
                {
                    if (!string.IsNullOrEmpty(this.HERNAR))
                    {
                        return parts[0] + "\r\n" + parts[1].LastChars(4);
                    }
                    else
                    {
                        return parts[0] + "\r\n" + parts[1].LastChars(3) + "\r\n" + parts[2];
                    }
                }
                else
                {
                    return this.MetadataText;
                }
            }
        }

        /// <summary>
        /// Only for three lines with HERNAR set does this return two line breaks followed by
        /// parts[2].LastChars(4), the line MetadataTextShort drops. Other non-null cases return
        /// empty.
        /// </summary>
        public string MetadataTextShort2
        {
            get
            {
                if (this.MetadataText == null)
                {
                    return this.MetadataText;
                }

                string[] parts = this.MetadataText.Split(new string[] { "\r\n"}, StringSplitOptions.None).ToArray();

                if (parts != null && parts.Length == 2)
                {
                    return "";
                }
                else if (parts != null && parts.Length == 3)
                {
                    if (!string.IsNullOrEmpty(this.HERNAR))
                    {
                        return "\r\n\r\n" + parts[2].LastChars(4);
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        public string MetadataText { get; set; }
    }
}
