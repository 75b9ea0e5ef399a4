/*
 * Null-aware typed column reads from a DbDataRecord by column name. Each method first checks the
 * value for DBNull through the name indexer. Only when a value is present does it call the
 * matching typed getter through the column ordinal. DBNull yields null, or an empty string in one
 * string variant. BelegArtExtensions exposes a BelegArt's underlying int.
 */
using System;
using System.Data.Common;
using System.Text;

namespace DAL
{
    public static class DALExtensionMethods
    {
        #region String-Methoden

        /// <summary>
        /// The column name is resolved twice, once by the indexer for the DBNull check and once by
        /// GetOrdinal for the typed read.
        /// </summary>
        public static String GetStringEx(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetString(record.GetOrdinal(name));
            }
            return null;
        }

        /// <summary>
        /// Same read as GetStringEx, but DBNull maps to an empty string, so callers can concatenate
        /// or compare without a null check.
        /// </summary>
        public static String GetStringOrEmptyIfNull(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetString(record.GetOrdinal(name));
            }
            return string.Empty;
        }
        #endregion

        #region Decimal-Methoden

        /// <summary>
        /// Returning null rather than 0m for DBNull lets callers tell a missing amount from a real
        /// zero.
        /// </summary>
        public static Decimal? GetDecimal(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetDecimal(record.GetOrdinal(name));
            }
            return null;
        }
        #endregion

        #region Integer-Methoden

        public static Int64? GetInt64(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetInt64(record.GetOrdinal(name));
            }
            return null;
        }

        /// <summary>
        /// Each integer width has its own method, so the caller picks the one whose getter matches
        /// the column.
        /// </summary>
        public static Int32? GetInt32(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetInt32(record.GetOrdinal(name));
            }
            return null;
        }

        public static Int16? GetInt16(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetInt16(record.GetOrdinal(name));
            }
            return null;
        }
        #endregion

        #region Boolean-Methoden

        public static Byte? GetByte(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetByte(record.GetOrdinal(name));
            }
            return null;
        }

        public static Boolean? GetBoolean(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetBoolean(record.GetOrdinal(name));
            }
            return null;
        }
        #endregion

        #region DateTime-Methoden

        /// <summary>
        /// Null stands for a missing date, so callers don't need a sentinel value such as
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime? GetDateTime(this DbDataRecord record, String name)
        {
            if (!Convert.IsDBNull(record[name]))
            {
                return record.GetDateTime(record.GetOrdinal(name));
            }
            return null;
        }
        #endregion
    }

    public static class BelegArtExtensions
    {
        /// <summary>
        /// The stored value of a BelegArt, for splicing into SQL text.
        /// </summary>
        public static int AsInt(this BelegArt ba)
        {
            // The cast yields the enum member's underlying number, so renumbering BelegArt members
            // changes the value that ends up in SQL.
            return (int)ba;
        }
    }
}
