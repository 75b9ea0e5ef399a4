/*
 * Static helpers for the data layer. They read a process's command line through a WMI query and
 * compare byte arrays by value. They read DbDataReader columns by name or index with DBNull
 * handling. They also cut strings to leading or trailing characters and left-pad PZN values with
 * zeros to PZNLENGTH. The reader helpers differ only in what DBNull becomes: default(T), an empty
 * string, or a string the caller supplies when T is string.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Data.Common;
using ScanDAL;
using System.Data;

namespace DAL
{
    /// <summary>
    /// Klasse mit statischen Hilfsmethoden
    /// </summary>
    public static class DALH
    {
        /// <summary>
        /// Länge der PZN
        /// </summary>
        public const int PZNLENGTH = 7;

        /// <summary>
        ///     Retrieves the command line used to launch the specified process.
        /// </summary>
        /// <param name="process">The process for which the command line should be retrieved.</param>
        /// <returns></returns>
        public static string GetCommandLineArgs(Process process)
        {
            // The null guard comes before process.Id is read for the query text.
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }
            var commandLine = string.Empty;
            try
            {
                // The process id is written into the WMI query text, and both the searcher and its
                // result collection are disposed when done.
                using (ManagementObjectSearcher commandLineSearcher =
                    new ManagementObjectSearcher(
                        "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    using (ManagementObjectCollection results = commandLineSearcher.Get())
                    {
                        // SingleOrDefault gives null when no process matches, and the
                        // null-conditional operators turn a missing object or CommandLine value
                        // into an empty string.
                        commandLine =
                            (results.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString() ?? "");
                    }
                }
            }
            catch
            {
                // Any failure of the query, including SingleOrDefault finding more than one match,
                // ends in an empty string rather than an exception.
                return string.Empty;
            }
            return commandLine;
        }

        /// <summary>
        /// http://stackoverflow.com/questions/1933886/why-cant-you-compare-two-byte-arrays-in-reflection-using-the-comparevalue-in-lin
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns></returns>
        public static bool ByteArrayEquals(this byte[] a1, byte[] a2)
        {
            // The same reference, including both arrays being null, counts as equal; after that, a
            // single null array makes them unequal.
            if (a1 == a2)
            {
                return true;
            }
            if (a1 == null || a2 == null)
            {
                return false;
            }
            if (a1.Length != a2.Length)
            {
                return false;
            }
            // Example: {1,2,3} against {1,2,4} passes the length check and returns false at index
            // 2.
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static T GetValue<T>(this DbDataReader dr, string key)
        {
            // The cast is an unboxing one, so T must be the column's stored type or its nullable
            // form; an int column read as long throws InvalidCastException. DBNull gives
            // default(T): 0 for int, and null for int? or string.
            object value = dr[key];
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static T GetValue<T>(this DbDataReader dr, int nColumnID)
        {
            object value = dr[nColumnID];
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static T GetValueLeerstring<T>(this DbDataReader dr, int nColumnID)
        {
            object value = dr[nColumnID];
            // DBNull becomes an empty string only when T is exactly string, and the cast goes
            // through object because T is generic. Other types fall back to default(T), as in
            // GetValue.
            if ((value == DBNull.Value) && (typeof(T) == typeof(string)))
            {
                return (T)(object)string.Empty;
            }
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static T GetValueLeerstring<T>(this DbDataReader dr, string key)
        {
            object value = dr[key];
            if ((value == DBNull.Value) && (typeof(T) == typeof(string)))
            {
                return (T)(object)string.Empty;
            }
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static T GetValueLeerstring<T>(this DbDataReader dr, string key, string strLeerString)
        {
            object value = dr[key];
            // strLeerString replaces DBNull only for string columns, for example "-"; DBNull in a
            // non-string column still gives default(T).
            if ((value == DBNull.Value) && (typeof(T) == typeof(string)))
            {
                return (T)(object)strLeerString;
            }
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        public static string TopChars(this string str, int count)
        {
            if (str == null)
            {
                return "";
            }
            // A count at or above the length returns the whole string, so ("abc", 5) gives "abc"
            // and ("abcdef", 2) gives "ab". A negative count reaches Substring and throws
            // ArgumentOutOfRangeException.
            if (str.Length < count)
            {
                return str;
            }
            else
            {
                return str.Substring(0, count);
            }
        }

        public static string LastChars(this string str, int count)
        {
            if (str == null)
            {
                return "";
            }
            if (str.Length < count)
            {
                return str;
            }
            else
            {
                // Takes the last count characters, so "abcdef" with count 2 gives "ef".
                return str.Substring(str.Length - count, count);
            }
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string PadPZN(this string PZN)
        {
            // Null or empty input becomes "" without padding. Otherwise zeros are added on the
            // left up to seven characters, so "12345" becomes "0012345". Longer values stay as
            // they are, because PadLeft never truncates.
            if (string.IsNullOrEmpty(PZN))
            {
                return "";
            }
            else
            { 
                return PZN.PadLeft(DALH.PZNLENGTH, '0');
            }
        }
    }
}
