/*
 * Writes each message to two places. Each Write method first passes it to Logging.TryWriteMessage
 * under a tag made of a severity letter and the code, so WriteWarning(1903, …) is tagged "w1903".
 * It then records an event of the matching type under the source "SMNWService", with the code as
 * event ID. The constants are the event codes used by callers.
 */
using System.Diagnostics;

namespace SuchtmittelnachweisService
{
	public static class QUAVABEXEventlog
	{
		public const int INFO_BACKUP_SUCCESS = 55;

		public const int ERROR_BACKUP_CLEANUP = 56;

		public const int ERROR_BACKUP = 155;

		public const int INFO_BACKUP = 156;

		public const int ERROR_BACKUP_FOLDER = 160;

		public const int ERROR_UNHANDLED_EXCEPTION = 501;

		public const int EVTL_INITIALIZING_SHUTDOWN = 2999;

		public const int EVTL_INITIALIZED = 3000;

		public const int EVTL_UPLOADPROGUPDATE_1 = 3001;

		public const int EVTL_UPLOADPROGUPDATE_2 = 3002;

		public const int EVTL_UPLOADPROGUPDATE_3 = 3003;

		public const int EVTL_UPLOADPROGUPDATE_4 = 3004;

		public const int INFO_SERVICE_STARTS = 5001;

		public const int EXITCODE_UNKNOWNINITERROR = 1550;

		public const int WARNING_DOWNLOAD_UPDATE = 6000;

		public const int WARNING_DOWNLOAD_DATENDIENST = 6001;

		public const int WARNING_DOWNLOAD_GESTOHLEN_DD = 6002;

		public const int WARNING_UPLOAD_DD_UPDATE = 6011;

		public const int WARNING_UPLOAD_GESTOHLEN_DD_UPDATE = 6012;

		public const int EVTL_ERROR_INIT_LOGGING = 8000;

		public static void WriteError(int iCode, string sMessage)
		{
			Logging.TryWriteMessage("e" + iCode, sMessage);
			InnerWrite(sMessage, EventLogEntryType.Error, iCode);
		}

		public static void WriteWarning(int iCode, string sMessage)
		{
			Logging.TryWriteMessage("w" + iCode, sMessage);
			InnerWrite(sMessage, EventLogEntryType.Warning, iCode);
		}

		public static void WriteInfo(int iCode, string sMessage)
		{
			Logging.TryWriteMessage("i" + iCode, sMessage);
			InnerWrite(sMessage, EventLogEntryType.Information, iCode);
		}

		private static void InnerWrite(string sMessage, EventLogEntryType type, int iCode)
		{
			// Event log failures, such as an unregistered source or missing rights, are swallowed
			// so this write cannot throw.
			try
			{
				EventLog.WriteEntry("SMNWService", sMessage, type, iCode);
			}
			catch
			{
			}
		}
	}
}
