using System;
using System.Data;
using System.Text;

namespace ScanDAL
{
    public static class ScanDALUtils
    {
        /// <summary>
        /// Base64 of the UTF-8 bytes; used to pass the connection string on the command line.
        /// </summary>
        public static string EncodeTo64(string toEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }

        public static string EncodeTo64(byte[] toEncode)
        {
            return Convert.ToBase64String(toEncode);
        }

        public static string DecodeFrom64(string encodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encodedData));
        }
    }

    /// <summary>
    /// ScanDAL's own reader extension. Internal, so it never competes with DAL's GetValue&lt;T&gt;.
    /// </summary>
    internal static class ScanDALH
    {
        /// <summary>
        /// A NULL column gives default(T).
        /// </summary>
        public static T GetValue<T>(this IDataRecord r, string column)
        {
            object o = r[column];
            if (o == null || o == DBNull.Value)
                return default(T);
            return (T)o;
        }
    }
}
