using System;
using System.Windows;
using BelveDex;

namespace FensaRex
{
    /// <summary>
    /// Error and warning messages of the program with an OK button, logged before they are shown.
    /// </summary>
    public static class ExceptionManager
    {
        private const string TITLE = "AIT2 Suchtmittelnachweis";

        public static MessageBoxResult ShowErrorWithOK(string text)
        {
            // The message is logged before the box blocks, so the log holds it even if the box is
            // never closed.
            DAL.Logging.WriteError(text);
            return TMessageBox.ShowError(text, TITLE);
        }

        public static MessageBoxResult ShowWarningWithOK(string text)
        {
            DAL.Logging.WriteMessage("Warnung", text);
            return TMessageBox.Show(text, TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowErrorWithExceptionAndOK(Exception ex, string text)
        {
            // The text and the exception are logged as two separate entries.
            DAL.Logging.WriteMessage("Fehlermeldung", text);
            DAL.Logging.WriteError(ex);
            return TMessageBox.ShowError(text, ex, TITLE);
        }
    }
}
