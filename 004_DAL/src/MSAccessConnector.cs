/*
 * Runs SQL text against a Jet database file over OLE DB. The constructor builds the connection
 * string from the file name and a password decoded by MiniCrypt.DecodeString. Each query method
 * opens its own connection through GetDataReader or a command, reads, and disposes it, so no
 * connection is held between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace DAL
{
    public class MSAccessConnector
    {
        private string _ConnectionString;

        public MSAccessConnector(string filename)
        {
            string EncodeString = "<ENCODED_DATABASE_PASSWORD>";
            _ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}; User Id=admin; Jet OLEDB:Database Password=" + MiniCrypt.DecodeString(EncodeString), filename);
        }

        public IEnumerable<DbDataRecord> GetData(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(_ConnectionString))
            {
                using (OleDbDataReader dr = GetDataReader(SQLStatement, cn))
                {
                    // Because this is an iterator, the connection opens only when enumeration
                    // starts and stays open until it ends or the enumerator is disposed. Each
                    // record is valid only while the reader is positioned on it, so callers must
                    // copy values before moving on.
                    foreach (DbDataRecord record in dr)
                    {
                        yield return record;
                    }
                }
            }
        }

        public DbDataRecord GetSingleRecord(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(this._ConnectionString))
            {
                using (OleDbDataReader dr = this.GetDataReader(SQLStatement, cn))
                {
                    DbEnumerator record = (DbEnumerator)dr.GetEnumerator();
                    record.MoveNext();
                    return (DbDataRecord)record.Current;
                }
            }
        }

        public T GetScalar<T>(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(this._ConnectionString))
            {
                OleDbCommand sqlOleDbCommand = cn.CreateCommand();
                sqlOleDbCommand.CommandText = SQLStatement;
                sqlOleDbCommand.CommandType = CommandType.Text;
                cn.Open();
                object result = sqlOleDbCommand.ExecuteScalar();
                // DBNull is mapped to null before the cast, so a null result works when T is a
                // reference or nullable type.
                return (T)(result == DBNull.Value ? null : result);
            }
        }

        public Boolean Exists(string SQLStatement)
        {
            using (OleDbConnection cn = new OleDbConnection(this._ConnectionString))
            {
                using (OleDbDataReader ddr = GetDataReader(SQLStatement, cn))
                {
                    // This only checks whether the query returns any row; no row is read.
                    if (ddr.HasRows)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        private OleDbDataReader GetDataReader(string SQLStatement, OleDbConnection cn)
        {
            OleDbCommand sqlOleDbCommand = cn.CreateCommand();
            sqlOleDbCommand.CommandText = SQLStatement;
            sqlOleDbCommand.CommandType = CommandType.Text;
            // The method opens the caller's connection, so the caller owns it, and the caller's
            // using block closes it together with the reader.
            cn.Open();
            return sqlOleDbCommand.ExecuteReader();
        }
    }
}
