/*
 * Renders a data reader's rows as a plain-text table with space-aligned columns. Values are first
 * cached per column, header first, so each column's width can be measured before any row is
 * written. When Columns is omitted, the header texts double as the reader's column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrasaVik
{
	public static class QueryFormatter
	{
		public static string FormatQuery(System.Data.Common.DbDataReader dr, string[] Header, string[] Columns = null)
		{
			if (Columns == null)
			{
				Columns = Header;
			}
			// A count mismatch returns a message string instead of throwing, so the caller
			// receives it as ordinary output.
			if (Columns.Length != Header.Length)
			{
				return "Fehler bei der Ausgabe: Anzahl Spalten passt mit Spaltenköpfen nicht zusammen!";
			}

			//cache the list in strings
			List<List<string>> lines = new List<List<string>>();
			for (int i = 0; i < Columns.Length; i++)
			{
				lines.Add(new List<string>());
			}
			for (int i = 0; i < Header.Length; i++)
			{
				lines[i].Add(Header[i]);
			}
			while (dr.Read())
			{
				for (int i = 0; i < Header.Length; i++)
				{
					// Database nulls print as [NULL], and that text also counts toward the column
					// width.
					if (dr[Columns[i]] != DBNull.Value)
					{
						lines[i].Add(dr[Columns[i]].ToString());
					}
					else
					{
						lines[i].Add("[NULL]");
					}
				}
			}
			//find longest item, used to align text
			List<int> pads = new List<int>();

			for (int i = 0; i < Header.Length; i++)
			{
				// Width includes the header: a column "Id" with values "7" and "1234" gets 4, so
				// each cell is padded to 7 and the rule under the header is four dashes plus three
				// spaces.
				pads.Add(lines[i].Max((n) => n.Length));
			}

			StringBuilder result = new StringBuilder();

			//write query
			for (int i = 0; i < lines[0].Count; i++)
			{
				for (int j = 0; j < lines.Count; j++)
				{
					result.Append(lines[j][i].PadRight(pads[j] + 3));
				}
				result.AppendLine();
				if (i == 0)
				{
					for (int j = 0; j < Header.Length; j++)
					{
						result.Append("".PadLeft(pads[j], '-'));
						result.Append("   ");
					}
					result.AppendLine();
				}
			}
			return result.ToString();
		}
	}
}
