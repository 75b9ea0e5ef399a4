/*
 * Reads, adds and deletes binary files held in the database through the spFileStore_* stored
 * procedures, keyed by a FileId of up to 50 characters. GetFile opens its own connection. AddFile
 * and DeleteFile run on the caller's connection and transaction, so they commit or roll back
 * together with the caller's other work.
 */
using System.Data;
using System.Data.SqlClient;

namespace SuchtmittelnachweisService
{
	public class FileStore
	{
	}

	public static class FileStoreDAL
	{
		public static byte[] GetFile(string FileId)
		{
			using SqlConnection sqlConnection = new SqlConnection(Fixwerte.GetConnString(3, true));
			sqlConnection.Open();
			using SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Connection = sqlConnection;
			sqlCommand.CommandText = "spFileStore_GetFile @FileId";
			sqlCommand.Parameters.Add("@FileId", SqlDbType.NVarChar, 50).Value = FileId;
			using SqlDataReader dr = sqlCommand.ExecuteReader();
			if (dr.Read())
			{
				// Only the first row is read; a missing row and a NULL Data column both give null.
				return DALH.GetValue<byte[]>(dr, "Data");
			}
			return null;
		}

		/// <summary>
		/// Returns true when the procedure reports at least one affected row.
		/// </summary>
		public static bool AddFile(string Beschreibung, string Node, string FileId, byte[] Data, SqlConnection cn, SqlTransaction st)
		{
			using SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Connection = cn;
			sqlCommand.Transaction = st;
			sqlCommand.CommandText = "spFileStore_AddFile @Beschreibung, @Node, @FileId, @Data";
			sqlCommand.Parameters.Add("@Beschreibung", SqlDbType.NVarChar, 50).Value = Beschreibung;
			sqlCommand.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Node;
			sqlCommand.Parameters.Add("@FileId", SqlDbType.NVarChar, 50).Value = FileId;
			sqlCommand.Parameters.Add("@Data", SqlDbType.VarBinary).Value = Data;
			return sqlCommand.ExecuteNonQuery() > 0;
		}

		public static bool DeleteFile(string FileId, SqlConnection cn, SqlTransaction st)
		{
			using SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Transaction = st;
			sqlCommand.Connection = cn;
			sqlCommand.CommandText = "spFileStore_DeleteFile @FileId";
			sqlCommand.Parameters.Add("@FileId", SqlDbType.NVarChar, 50).Value = FileId;
			return sqlCommand.ExecuteNonQuery() >= 1;
		}
	}
}
