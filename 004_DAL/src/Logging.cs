using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Diagnostics.CodeAnalysis;

namespace DAL
{
	/// <summary>
	/// Writes one log file per day into GLOBAL_pfad. Every write goes through o_lck, so writers on
	/// different threads do not interleave lines.
	/// </summary>
	public static class Logging
	{
		#region private static bool _bConsoleAvailable = false; [only .exe]

		private static bool _bConsoleAvailable = false;

		#endregion

		#region [DllImport("kernel32.dll", SetLastError = true)] [only .exe]

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr GetConsoleWindow();

		#endregion

		#region private const string GLOBAL_dateiPrefix = "DALTATRO2Suchtmittelnachweis"; [only .exe]

		private const string GLOBAL_dateiPrefix = "DALTATRO2Suchtmittelnachweis";

		#endregion
		#region private const string GLOBAL_ProgrammName = "DALTATRO2 Suchtmittelnachweis"; [only .exe]

		private const string GLOBAL_ProgrammName = "DALTATRO2 Suchtmittelnachweis";

		#endregion
		#region private const bool bSoapExceptionHandling = true; [only .exe]

		private const bool bSoapExceptionHandling = true;

		#endregion

		#region		private static string GLOBAL_pfad = @"Log" + @"\";		[only .exe]

		/// <summary>
		/// Der Pfad zu den Logdateien.
		/// </summary>
		private static string GLOBAL_pfad = @"Log";

		/// <summary>
		/// Gets the pfad.
		/// </summary>
		/// <value>
		/// The pfad.
		/// </value>
		public static string GLOBAL_Pfad => GLOBAL_pfad;

		#endregion
		#region		private const string GLOBAL_dateiEndung = ".log";	[only .exe]

		/// <summary>
		/// Dateiendung für Logdateien.
		/// </summary>
		private const string GLOBAL_dateiEndung = ".log";

		#endregion
		#region		private const int KEEP_LOG_DURATION_DAYS = 30;		[only .exe]

		/// <summary>
		/// Anzahl Tage für die wir alte Logdateien nicht löschen sollen
		/// </summary>
		private const int KEEP_LOG_DURATION_DAYS = 30;

		#endregion
		#region		private static FileStream GLOBAL_logDatei = null;	[only .exe]

		/// <summary>
		/// Die Logdatei selbst.
		/// </summary>
		private static FileStream GLOBAL_logDatei = null;

		#endregion
		#region		static Object o_lck = new Object();					[only .exe]

		/// <summary>
		/// Verwendung: lock (o_lck) { Datum- / Datei-Operationen };
		/// </summary>
		static Object o_lck = new Object();

		#endregion

		#region		静的コンストラクタ								[only .exe]

		/// <summary>
		/// Prefers C:\DALTATROUpdate\Log only if it already exists, and otherwise uses the user temp
		/// folder. Both choices end with a separator, which ClearOldLogs_Impl relies on when it
		/// strips the path.
		/// </summary>
		static Logging()
		{
			if (System.IO.Directory.Exists(@"C:\DALTATROUpdate\Log"))
			{
				GLOBAL_pfad = @"C:\DALTATROUpdate\Log" + @"\";
			}
			else
			{
				GLOBAL_pfad = GetTempPath();
			}

			if (GetConsoleWindow() != IntPtr.Zero)
			{
				_bConsoleAvailable = true;
			}

			_bConsoleAvailable = _bConsoleAvailable;
		}

		#endregion


		/// <summary>
		/// Temp Pfad holen
		/// </summary>
		/// <returns></returns>
		private static string GetTempPath()
		{
			return Path.Combine(Path.GetTempPath(), @"SMNW\");
		}

		#region		GLOBAL_LogName									[only .exe]

		/// <summary>
		/// Gibt den vollqualifizierten Namen der Logdatei von heute zurück.
		/// </summary>
		public static string GLOBAL_LogNameToday => LogName(DateTime.Today);

		#endregion

		/// <summary>
		/// DateiPrefix für das Programm
		/// </summary>
		public static string GLOBAL_DateiPrefix => GLOBAL_dateiPrefix;

		/// <summary>
		/// DateiEndung für Logdateien
		/// </summary>
		public static string GLOBAL_DateiEndung => GLOBAL_dateiEndung;

		#region		Start										[only .exe]

		/// <summary>
		/// Initialisiert den Logmechanismus.
		/// </summary>
		public static bool Start()
		{
			// Old logs are deleted only after the log is open, so the deletion messages can be
			// written into today's file.
			if (!OeffneLog())
			{
				return false;
			}

			LoescheLogs();
			return true;
		}

		#endregion
		#region		OeffneLog										[only .exe]

		/// <summary>
		/// Öffnet bzw. generiert eine Logdatei jeweils für den heutigen Tag.
		/// </summary>
		/// <returns></returns>
		private static bool OeffneLog()
		{
			try
			{
				if (!Directory.Exists(GLOBAL_pfad))
				{
					Directory.CreateDirectory(GLOBAL_pfad);
				}
			}
			catch
			{
				// If the log folder cannot be created, logging falls back to the temp folder
				// instead of failing.
				GLOBAL_pfad = GetTempPath();
			}

			bool bDateiGeoeffnet = false;
			int instance = 0;
			string logName = GLOBAL_LogNameToday;

			// Loops until a file opens. A file locked by another process moves on to "_1", "_2"
			// and so on. Any other IO error makes Start return false.
			do
			{
				try
				{
					try
					{
						GLOBAL_logDatei = File.Open
							(
							logName,
							FileMode.Append,
							FileAccess.Write,
							FileShare.Read
							);
					}
					catch (UnauthorizedAccessException ex)
					{
						// Access denied triggers one retry in the temp folder, with the instance
						// counter reset. If the temp folder is also denied, the exception is
						// rethrown out of Start.
						if (GLOBAL_pfad != GetTempPath())
						{
							GLOBAL_pfad = GetTempPath();
							Directory.CreateDirectory(GLOBAL_pfad);
							logName = GLOBAL_LogNameToday;
							instance = 0;
							continue;
						}
						else
						{
							throw ex;
						}
					}
					bDateiGeoeffnet = true;
				}
				catch (IOException ex)
				{
					if (Marshal.GetHRForException(ex) == -2147024864)     // The process cannot access the file '<Logdatei>' because it is being used by another process.
					{
						++instance;
						logName = LogName(DateTime.Today, instance);
					}
					else
					{
						return false;
					}
				}
			} while (bDateiGeoeffnet == false);

			lock (o_lck)
			{
				if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
				{
					// The writer is only flushed and never disposed, because disposing it would
					// close the shared FileStream.
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile(@"Meldung", GLOBAL_ProgrammName + " gestartet (PID=" + Process.GetCurrentProcess().Id.ToString() + ")"));
					try
					{
						// Version and command line are optional. GetEntryAssembly can be null when
						// hosted, so failures here are swallowed and the start line is still
						// flushed.
						System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
						sw.WriteLine(LogZeile(@"Version", FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion));
						sw.WriteLine(LogZeile(@"CommandLine", Environment.CommandLine));
					}
					catch
					{
					}
					sw.Flush();
				}
			}
			return true;
		}

		#endregion

		#region		LoescheLogs										[only .exe]

		/// <summary>
		/// Löscht Logs auf die wir nicht mehr zugreifen müssen.
		/// </summary>
		private static void LoescheLogs()
		{
			LoescheLogs(GLOBAL_pfad, GLOBAL_DateiPrefix, GLOBAL_DateiEndung);
		}

		/// <summary>
		/// Löscht Logs auf die wir nicht mehr zugreifen müssen.
		/// </summary>
		public static void LoescheLogs(String strPfad, String strDateiPrefix, String strDateiEndung)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				lock (o_lck)
				{
#pragma warning disable IDE0007 // Verwenden Sie ein implizites Typisierung.
					if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
					{
						StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
						sw.WriteLine(LogZeile(@"Meldung", "Lösche alte Logfiles..."));
						sw.Flush();
					}
#pragma warning restore IDE0007 // Verwenden Sie ein implizites Typisierung.
				}

				// The file scan runs outside the lock. Its messages are collected in sb and
				// written in one block afterwards.
				ClearOldLogs_Impl(sb, strPfad, strDateiPrefix, strDateiEndung);

				lock (o_lck)
				{
					if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
					{
						StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
						sw.Write(sb);
						sw.Flush();
					}
				}
			}
			catch (Exception e)
			{
				WriteError(e);
			}
		}

		/// <summary>
		/// strPfad must end with a separator, so that the rest of each file path begins with the
		/// file name that is compared against the prefix.
		/// </summary>
		public static void ClearOldLogs_Impl(StringBuilder sb, String strPfad, String strDateiPrefix, String strDateiEndung)
		{
			String strTag;
			String strFile;
			foreach (string file in Directory.GetFiles(strPfad))
			{
				strFile = file.Substring(strPfad.Length);

				if (strFile.StartsWith(strDateiPrefix) && strFile.EndsWith(strDateiEndung))
				{
					// The tag is the text between the prefix and the extension. For example,
					// "<prefix>yyyyMMdd_2.log" gives the tag "yyyyMMdd_2".
					strTag = strFile.Substring(strDateiPrefix.Length, strFile.Length - strDateiPrefix.Length - strDateiEndung.Length);

					// Accepted tags are an 8-digit date, a date followed by "_n", or a tag that
					// starts with "-" and has the date from position 1. Any other file in the
					// folder is left alone.
					bool bYYYYMMDD = (strTag.Length == 8);
					bool bYYYYMMDD_Instance = (strTag.Length > 8) && strTag.Contains("_");
					bool bGUID_YYYYMMDD = (strTag.Length >= 11) && strTag.StartsWith("-");

					if (bYYYYMMDD || bYYYYMMDD_Instance || bGUID_YYYYMMDD)
					{
						bool bSuccess = false;
						DateTime tag = DateTime.MaxValue.AddYears(-1);

						if (bYYYYMMDD || bYYYYMMDD_Instance)
						{
							// The date is rebuilt as "dd.MM.yyyy" from characters 6-7, 4-5 and
							// 0-3, then parsed with the current culture. A tag that fails to parse
							// is skipped.
							strTag = strTag.Substring(6, 2) + "." + strTag.Substring(4, 2) + "." + strTag.Substring(0, 4);

							bSuccess = DateTime.TryParse(strTag, out tag);
						}
						else if (bGUID_YYYYMMDD)
						{
							strTag = strTag.Substring(9, 2) + "." + strTag.Substring(6, 2) + "." + strTag.Substring(1, 4);

							bSuccess = DateTime.TryParse(strTag, out tag);
						}

						if (bSuccess)
						{
							// A log is deleted once its date plus 30 days lies before today. A
							// file dated day 0 therefore survives through day 30 and goes on day
							// 31.
							if (tag.AddDays(KEEP_LOG_DURATION_DAYS).CompareTo(DateTime.Today) < 0)
							{
								try
								{
									File.Delete(file);
								}
								catch (Exception e)
								{
									// A failed delete is logged, but the deletion message below is
									// still appended.
									WriteError(e);
								}

								lock (o_lck)
								{
									sb.AppendLine(LogZeile(@"Meldung", String.Format(@"Veraltete Logdatei '{0}' erfolgreich gelöscht.", file)));
								}
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Schreibt eine Meldung in das Log.
		/// </summary>
		/// <param name="fehler"></param>
		public static void WriteMessage(string typ, string fehler)
		{
			lock (o_lck)
			{
				if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile(typ, fehler));
					sw.Flush();
				}
			}
		}

		/// <summary>
		/// Schreibt eine Meldung in das Log.
		/// </summary>
		/// <param name="fehler"></param>
		public static void TryWriteMessage(string typ, string fehler)
		{
			try
			{
				WriteMessage(typ, fehler);
			}
			catch
			{
			}
		}



		#region		WriteError([String])							[only .exe]

		/// <summary>
		/// Schreibt eine Fehlermeldung in das Log.
		/// </summary>
		/// <param name="fehler"></param>
		public static void WriteError(string fehler)
		{
			lock (o_lck)
			{
				if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile(@"Fehlermeldung", fehler));
					sw.Flush();
				}
			}
		}

		/// <summary>
		/// Schreibt eine Fehlermeldung in das Log.
		/// </summary>
		/// <param name="fehler"></param>
		public static void TryWriteError(string fehler)
		{
			try
			{
				WriteError(fehler);
			}
			catch
			{
			}
		}

		#endregion
		#region		WriteError([Exception])							[only .exe]

		/// <summary>
		/// Schreibt eine Fehlermeldung in das Log.
		/// </summary>
		/// <param name="e"></param>
		public static void WriteError(Exception e)
		{
			// Exceptions are always reported to Sentry, even when no log file is open.
			QUAVABEXSentry.LogExceptionV1Info(e);

			lock (o_lck)
			{
				if ((GLOBAL_logDatei != null) && (GLOBAL_logDatei.CanWrite))
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.Write(GetExceptionText(e));
					sw.Flush();
				}
			}
		}

		/// <summary>
		/// Schreibt eine Fehlermeldung in das Log.
		/// </summary>
		/// <param name="e"></param>
		public static void TryWriteError(Exception e)
		{
			try
			{
				WriteError(e);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Eine Exception als lange Textdarstellung.
		/// </summary>
		/// <param name="e"></param>
		public static string GetExceptionText(Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(LogZeile(@"Exception][Message", e.Message));

			// Uses an exact type check, so subclasses of SoapException do not get their Detail
			// logged.
			if (e.GetType() == typeof(SoapException))
			{
				sb.AppendLine(LogZeile(@"Exception][Detail][Text", ((SoapException)e).Detail?.InnerText));
				sb.AppendLine(LogZeile(@"Exception][Detail][XML", ((SoapException)e).Detail?.InnerXml));
			}

			sb.AppendLine(LogZeile(@"Exception][StackTrace", "\r\n" + e.StackTrace));
			for (Exception innerExp = e.InnerException; innerExp != null; innerExp = innerExp.InnerException)
			{
				sb.AppendLine(LogZeile(@"Exception][InnerException][Message", innerExp.Message));
				sb.AppendLine(LogZeile(@"Exception][InnerException][StackTrace", innerExp.StackTrace));
			}

			return sb.ToString();
		}

		#endregion

		#region		Close											[only .exe]

		/// <summary>
		/// Schließt den Logmechanismus.
		/// </summary>
		public static void Close()
		{
			lock (o_lck)
			{
				if (GLOBAL_logDatei != null)
				{
					StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
					sw.WriteLine(LogZeile(@"Meldung", GLOBAL_ProgrammName + " beendet (PID=" + Process.GetCurrentProcess().Id.ToString() + ", MEM=" + Process.GetCurrentProcess().WorkingSet64 + ")"));
					// Closing the writer also closes the underlying stream. The field is then
					// cleared, so later writes are silently ignored until Start runs again.
					sw.Close();
					GLOBAL_logDatei.Close();
					GLOBAL_logDatei = null;
				}
			}
		}

		/// <summary>
		/// Schließt den Logmechanismus.
		/// </summary>
		public static void TryClose()
		{
			try
			{
				Close();
			}
			catch
			{
			}
		}

		#endregion

		/// <summary>
		/// Formatiert eine Logzeile.
		/// </summary>
		/// <param name="typ"></param>
		/// <param name="text"></param>
		private static string LogZeile(string typ, string text)
		{
			DateTime now = DateTime.Now;
			// Example line: "[14:03:07.512][9][Meldung]: text", showing time, managed thread id
			// and type.
			return "[" + now.ToString(@"HH:mm:ss.fff") + @"][" + Thread.CurrentThread.ManagedThreadId.ToString() + "][" + typ + "]: " + text;
		}

		/// <summary>
		/// Gibt den Logdateinamen für das gegebene Datum zurück.
		/// </summary>
		private static string LogName(DateTime tag, int instance = 0)
		{
			// Example: prefix + "yyyyMMdd" + ".log", with "_n" inserted before ".log" only when
			// instance > 0.
			return Path.Combine(GLOBAL_pfad, GLOBAL_dateiPrefix + tag.Year.ToString() + tag.Month.ToString().PadLeft(2, '0') + tag.Day.ToString().PadLeft(2, '0') + (instance > 0 ? "_" + instance.ToString() : "") + GLOBAL_dateiEndung);
		}
	}
}
