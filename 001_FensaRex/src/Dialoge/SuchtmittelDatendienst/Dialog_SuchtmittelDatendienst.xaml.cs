/*
 * LogWrapper hands out delegates for DatendienstManager's callbacks, each bound to one of its own
 * methods. Only status text is kept: ReportStatus appends each message as a line to a buffer. The
 * progress, progress-maximum and log callbacks ignore their input. Reading the result needs an
 * explicit ClearStatus call after reporting, which copies the buffer into ResultString and empties
 * it.
 */
using DraleRia;
using DAL;
using System.Data.Entity;
using System.Text;
using System.Windows;

namespace FensaRex.Dialoge.SuchtmittelDatendienst
{
    public class LogWrapper
    {
        /// <summary>
        /// Grows with every ReportStatus call until ClearStatus drains it.
        /// </summary>
        private StringBuilder _sb = new StringBuilder();

        public DatendienstManager.dlgReportStatus GetDlg_ReportStatus()
        {
            return new DatendienstManager.dlgReportStatus(ReportStatus);
        }

        public DatendienstManager.dlgReportProgress GetDlg_ReportProgress()
        {
            return new DatendienstManager.dlgReportProgress(ReportProgress);
        }

        public DatendienstManager.dlgReportProgress GetDlg_ReportProgressMax()
        {
            return new DatendienstManager.dlgReportProgress(ReportProgressMax);
        }

        public DatendienstManager.dlgLogStatus GetDlg_LogStatus()
        {
            return new DatendienstManager.dlgLogStatus(LogStatus);
        }

        public DatendienstManager.dlgLogStatusWithNewContext GetDlg_LogStatusWithNewContext()
        {
            return new DatendienstManager.dlgLogStatusWithNewContext(LogStatusWithNewContext);
        }

        public DatendienstManager.dlgLogClearStatus GetDlg_ClearStatus()
        {
            // Bound to the no-op ClearStatusDummy, so clear requests through this delegate keep
            // the collected lines.
            return new DatendienstManager.dlgLogClearStatus(ClearStatusDummy);
        }
        
        public void ReportStatus(string status)
        {
            _sb.AppendLine(status);
        }

        public void ReportProgress(int progress)
        {
        }

        public void ReportProgressMax(int progress)
        {
        }

        public void LogStatus(TORVANOREntities en)
        {
        }

        public void LogStatusWithNewContext()
        {
        }

        /// <summary>
        /// Null until ClearStatus first runs; afterwards it holds the text from the latest call.
        /// </summary>
        public string ResultString { get; private set; }

        public void ClearStatusDummy()
        {

        }

        public void ClearStatus()
        {
            // For example, after ReportStatus("a") and ReportStatus("b") this is "a" and "b", each
            // followed by a newline.
            ResultString = _sb.ToString();
            _sb.Clear();
        }
    }
}
