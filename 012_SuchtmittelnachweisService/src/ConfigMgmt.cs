/*
 * Finds the SQL Server instance for the application and stores its connection string in the main
 * executable's .config file. FindDBAndSetConnStrFromFile reads that file first. Only when that
 * fails does it run FindSQLAndCreateConfigFile, which ranks the detected instances, writes the
 * best one as Data Source through SetDBToConfigFile, and lets the file be read again.
 * SyncConfigFiles then copies the main config over the 32-bit executable's config whenever their
 * bytes differ. Most failures become German result strings or event log entries instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace SuchtmittelnachweisService
{
	public static class ConfigMgmt
	{
		public static string FindSQLAndCreateConfigFile()
		{
			try
			{
				List<SQLUtils.SQLInstance> list;
				// On EP or server installations nothing is scanned; the local server "." with the
				// fixed instance name is assumed.
				if (Fixwerte.IsEPInstallation() || Fixwerte.IsServerInstallation())
				{
					list = new List<SQLUtils.SQLInstance>
					{
						new SQLUtils.SQLInstance
						{
							ServerName = ".",
							InstanceName = Fixwerte.SQL_INSTANCE
						}
					};
				}
				else
				{
					list = SQLUtils.GetInstances();
					// Only instances named Fixwerte.SQL_INSTANCE are kept; if none are left, the
					// method returns the "no SQL Server found" text.
					list = list.Where((SQLUtils.SQLInstance n) => n.InstanceName == Fixwerte.SQL_INSTANCE).ToList();
				}
				if (list.Count > 0)
				{
					// Preference order: server names containing "server" come first, then the name
					// equal to this machine's name (both case-insensitive), then alphabetical
					// order. Example on machine PC2 with PC1, SERVER01 and pc2 found: the order is
					// SERVER01, pc2, PC1, so SERVER01 is written to the config.
					list = list.OrderByDescending((SQLUtils.SQLInstance n) => n.ServerName.ToLower().Contains("server")).ThenByDescending((SQLUtils.SQLInstance n) => n.ServerName.ToLower() == Environment.MachineName.ToLower()).ThenBy((SQLUtils.SQLInstance n) => n.ServerName).ToList();
					StringBuilder sb = new StringBuilder();
					list.ForEach(delegate(SQLUtils.SQLInstance n)
					{
						sb.AppendLine(n.ServerName + "\\" + n.InstanceName);
					});
					QUAVABEXEventlog.WriteInfo(1902, "Ergebnis der Datenbankerkennung: \r\n" + sb.ToString());
					SQLUtils.SQLInstance instance = Enumerable.FirstOrDefault(list);
					// TrimEnd drops the separator when the instance name is empty, so "." plus an
					// empty instance becomes "." rather than ".\".
					return "Config-File (" + SetDBToConfigFile((instance.ServerName + "\\" + instance.InstanceName).TrimEnd('\\')) + ") geändert, Server=\"" + instance.ServerName + "\\" + instance.InstanceName + "\"";
				}
				return "Keinen SQL Server gefunden!";
			}
			catch (Exception ex)
			{
				// This also catches the FileNotFoundException thrown by SetDBToConfigFile and
				// returns it as text.
				return "Fehler beim Setzen der Konfig-Datei:\r\n" + ex.ToString();
			}
		}

		public static string ListSQLs()
		{
			try
			{
				List<SQLUtils.SQLInstance> instances = SQLUtils.GetInstances();
				if (instances.Count > 0)
				{
					string text = "";
					foreach (SQLUtils.SQLInstance item in instances)
					{
						text = text + (item.ServerName + "\\" + item.InstanceName).TrimEnd('\\') + "\r\n";
					}
					return text;
				}
				return "Keinen SQL Server gefunden!";
			}
			catch (Exception ex)
			{
				return "Fehler beim Auflisten der SQL-Server:\r\n" + ex.ToString();
			}
		}

		public static string FindDBAndSetConnStrFromFile()
		{
			// An existing connection string always wins; detection only runs when the config file
			// is missing, unreadable or has no matching entry.
			string connStr = FindDBFromConfigFile();
			if (connStr != null)
			{
				Fixwerte.SetConnStr(connStr);
				SyncConfigFiles();
				return "OK";
			}
			string result = FindSQLAndCreateConfigFile();
			connStr = FindDBFromConfigFile();
			if (connStr != null)
			{
				Fixwerte.SetConnStr(connStr);
			}
			SyncConfigFiles();
			return result;
		}

		/// <summary>
		/// Returns the connectionString of the first add element that also has a name attribute.
		/// The Entity Framework metadata prefix and every double quote are removed, leaving a plain
		/// SqlClient connection string. A missing file, bad XML or no match all give null.
		/// </summary>
		private static string FindDBFromConfigFile()
		{
			try
			{
				string configFile = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".config";
				if (File.Exists(configFile))
				{
					string xml = null;
					using (StreamReader streamReader = new StreamReader(configFile))
					{
						xml = streamReader.ReadToEnd();
					}
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(xml);
					foreach (XmlNode item in Enumerable.OfType<XmlNode>(xmlDocument.GetElementsByTagName("add")).ToList())
					{
						if (item.Attributes.GetNamedItem("name") != null)
						{
							XmlNode namedItem = item.Attributes.GetNamedItem("connectionString");
							if (namedItem != null)
							{
								return namedItem.Value.Replace("metadata=res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl;provider=System.Data.SqlClient;provider connection string=\"", "").Replace("\"", "");
							}
						}
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// FilesContentsAreEqual reports false when either file is missing, so a missing 32-bit
		/// config gets created by the copy. A missing main config makes File.Copy fail, which is
		/// only logged as warning 1903.
		/// </summary>
		private static void SyncConfigFiles()
		{
			string configFile = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".config";
			string configFile32 = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE_32 + ".config";
			try
			{
				if (!FilesContentsAreEqual(configFile, configFile32))
				{
					File.Copy(configFile, configFile32, overwrite: true);
				}
			}
			catch (Exception ex)
			{
				QUAVABEXEventlog.WriteWarning(1903, "Fehler beim Synchronisieren der Konfigurationsdatei.\r\nQuelle: " + configFile + "\r\nZiel: " + configFile32 + ex.ToString());
			}
		}

		private static string SetDBToConfigFile(string Server_Instance)
		{
			bool bCopiedDefault = false;
			string defaultConfigFile = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".default.config";
			string configFile = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE + ".config";
			// A missing config is seeded from the .default.config template; bCopiedDefault records
			// this for the event log entry.
			if (!File.Exists(configFile) && File.Exists(defaultConfigFile))
			{
				File.Copy(defaultConfigFile, configFile);
				bCopiedDefault = true;
			}
			if (File.Exists(configFile))
			{
				string xml = null;
				using (StreamReader streamReader = new StreamReader(configFile))
				{
					xml = streamReader.ReadToEnd();
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(xml);
				foreach (XmlNode item in Enumerable.OfType<XmlNode>(xmlDocument.GetElementsByTagName("add")).ToList())
				{
					if (item.Attributes.GetNamedItem("name") != null)
					{
						XmlNode namedItem = item.Attributes.GetNamedItem("connectionString");
						if (namedItem != null)
						{
							// The round trip through SqlConnectionStringBuilder keeps the other
							// keys and replaces only the Data Source. For example, "Data
							// Source=OLD\X;Initial Catalog=DB" becomes "Data Source=NEW\Y;Initial
							// Catalog=DB". The Entity Framework wrapper and quotes are then put
							// back around it.
							SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(namedItem.Value.Replace("metadata=res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl;provider=System.Data.SqlClient;provider connection string=\"", "").Replace("\"", ""));
							sqlConnectionStringBuilder.DataSource = Server_Instance;
							namedItem.Value = "metadata=res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl;provider=System.Data.SqlClient;provider connection string=\"" + sqlConnectionStringBuilder.ToString() + "\"";
						}
					}
				}
				xmlDocument.Save(configFile);
				QUAVABEXEventlog.WriteInfo(1901, "Konfigurationsdatei geändert.\r\n" + Server_Instance + " " + bCopiedDefault);
				SyncConfigFiles();
				return configFile;
			}
			throw new FileNotFoundException("Es wurde keine Konfigurationsdatei '" + configFile + "' und keine Standard-Konfigurationsdatei '" + defaultConfigFile + "' gefunden!");
		}

		/// <summary>
		/// Byte-for-byte comparison. A missing file counts as unequal, and a length mismatch
		/// decides the result before either file is opened.
		/// </summary>
		public static bool FilesContentsAreEqual(string file1, string file2)
		{
			if (!File.Exists(file1) || !File.Exists(file2))
			{
				return false;
			}
			FileInfo fileInfo = new FileInfo(file1);
			FileInfo fileInfo2 = new FileInfo(file2);
			if (fileInfo.Length != fileInfo2.Length)
			{
				return false;
			}
			using FileStream stream = fileInfo.OpenRead();
			using FileStream stream2 = fileInfo2.OpenRead();
			return StreamsContentsAreEqual(stream, stream2);
		}

		/// <summary>
		/// Reads both streams in 8192-byte chunks and compares each chunk as 8-byte Int64 values.
		/// Differing read counts break out as unequal; both reads returning 0 means every chunk
		/// matched.
		/// </summary>
		private static bool StreamsContentsAreEqual(Stream stream1, Stream stream2)
		{
			byte[] buffer1 = new byte[8192];
			byte[] buffer2 = new byte[8192];
			while (true)
			{
				int read1 = stream1.Read(buffer1, 0, 8192);
				int read2 = stream2.Read(buffer2, 0, 8192);
				if (read1 != read2)
				{
					break;
				}
				if (read1 == 0)
				{
					return true;
				}
				// Number of 8-byte comparisons for this chunk, rounded up: 8192 bytes give 1024
				// comparisons and 10 bytes give 2.
				int blocks = (int)Math.Ceiling(read1 / 8.0);
				for (int i = 0; i < blocks; i++)
				{
					if (BitConverter.ToInt64(buffer1, i * 8) != BitConverter.ToInt64(buffer2, i * 8))
					{
						return false;
					}
				}
			}
			return false;
		}
	}
}
