/*
 * Static helpers for data access and hashing: typed, DBNull-aware reads from SqlDataReader, a
 * case-insensitive column check, string extensions, XML-to-text serialisation, a J/N/- formatter
 * for nullable booleans, and an iterated, salted MD5 hash.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SuchtmittelnachweisService
{
	public static class DALH
	{
		/// <summary>
		/// DBNull becomes default(T); any other value is cast directly. T must therefore match the
		/// column's runtime type exactly: reading an int column as long throws
		/// InvalidCastException.
		/// </summary>
		[DebuggerStepThrough]
		public static T GetValue<T>(SqlDataReader dr, string key)
		{
			object obj = dr[key];
			if (!(obj == DBNull.Value))
			{
				return (T)obj;
			}
			return default(T);
		}

		/// <summary>
		/// Same as GetValue, except that DBNull for a string T yields "" instead of null.
		/// </summary>
		[DebuggerStepThrough]
		public static T GetValueLeerstring<T>(SqlDataReader dr, string key)
		{
			object obj = dr[key];
			if (obj == DBNull.Value && typeof(T) == typeof(string))
			{
				return (T)(object)string.Empty;
			}
			if (!(obj == DBNull.Value))
			{
				return (T)obj;
			}
			return default(T);
		}

		/// <summary>
		/// Null gives "", a string shorter than count is returned unchanged, and anything else is
		/// cut to its first count characters.
		/// </summary>
		public static string TopChars(this string str, int count)
		{
			if (str == null)
			{
				return "";
			}
			if (str.Length < count)
			{
				return str;
			}
			return str.Substring(0, count);
		}

		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}

		/// <summary>
		/// Runs 20 rounds. Each round hashes content plus the previous round's hash, with the round
		/// index prepended to the salt (e.g. "3"+salt). The result is the last two round outputs
		/// concatenated, 64 uppercase hex characters in total.
		/// </summary>
		public static string GenerateHash(string content, string salt)
		{
			string hash = content;
			string previousHash = "";
			for (int i = 0; i < 20; i++)
			{
				previousHash = hash;
				hash = CalcSalted(content + hash, i + salt);
			}
			return previousHash + hash;
		}

		private static string CalcSalted(string content, string salt)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			// Encoding.ASCII replaces each non-ASCII character with '?' before hashing.
			byte[] bytes = Encoding.ASCII.GetBytes(salt + content + "Debug1.0.0.0");
			byte[] array = mD5CryptoServiceProvider.ComputeHash(bytes);
			StringBuilder stringBuilder = new StringBuilder(array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				stringBuilder.Append(array[i].ToString("X2"));
			}
			return stringBuilder.ToString();
		}

		public static string GetXmlText(XmlDocument xmlDoc)
		{
			string result = "";
			using (StringWriter sw = new StringWriter())
			{
				using XmlWriter xmlWriter = XmlWriter.Create(sw);
				xmlDoc.WriteTo(xmlWriter);
				xmlWriter.Flush();
				result = sw.GetStringBuilder().ToString();
			}
			return result;
		}

		public static bool HasColumn(this IDataRecord dr, string columnName)
		{
			for (int i = 0; i < dr.FieldCount; i++)
			{
				if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public static string ToJN(bool? par)
		{
			if (!par.HasValue)
			{
				return "-";
			}
			if (par == true)
			{
				return "J";
			}
			return "N";
		}
	}
}
