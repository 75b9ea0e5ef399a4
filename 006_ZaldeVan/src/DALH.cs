/*
 * Helpers that read DbDataReader columns with DBNull mapped to defaults, plus string extensions
 * for length limiting and null checks.
 */
using System;
using System.Data.Common; 

namespace ZaldeVan
{
    public static class DALH
    {
        /// <summary>
        /// Unboxes directly, so T must match the column's runtime type; DBNull yields default(T).
        /// </summary>
        public static T  GetValue<T>(DbDataReader dr, string key)
        {
            object oTmp = dr[key]; 
            if (oTmp == DBNull.Value)
            {
                return default(T); 
            }
            return (T)oTmp; 
        }

        public static T GetValueLeerstring<T>(DbDataReader dr, string key)
        {
            object oTmp = dr[key];
            if (oTmp == DBNull.Value && typeof(T) == typeof(string))
            {
                return (T)(object)string.Empty;
            }else if(oTmp == DBNull.Value)
            {
                return default(T); 
            }
            return (T)oTmp;
        }

        /// <summary>
        /// Null gives an empty string; longer strings are cut to count characters.
        /// </summary>
        public static string TopChars(this string str, int count)
        {
            if (str == null)
            { return ""; }
            if (str.Length < count)
            { return str; }

            return str.Substring(0, count); 
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str); 
        }

        
    }

}
