/*
 * Defines an event-argument type that carries one exception to its handlers, and a static class
 * holding five routed UI commands for the document viewer: barcode recognition, text recognition,
 * rotation, and moving to the next or previous page. Each command is created once when the class
 * is first used and handed out through a read-only property, so every binding and handler sees the
 * same instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveDex
{
    #region "Events"
    public class ExceptionEventArgs : EventArgs
    {

        private Exception _e;

        public ExceptionEventArgs(Exception e)
        {
            _e = e;
        }

        public Exception Exception
        {
            get { return _e; }
        }
    }

    #endregion

    #region "Commands"
    public static class TDocumentViewerCommands
    {
        /// <summary>
        /// Each command's first argument is its display text and the second its name; the owner
        /// type ties the command to this class for routing.
        /// </summary>
        private static RoutedUICommand _RecognizeBarcode = new RoutedUICommand("BarcodeRecognition", "RecognizeBarcode", typeof(TDocumentViewerCommands));
        private static RoutedUICommand _RecognizeText = new RoutedUICommand("TextRecognition", "RecognizeText", typeof(TDocumentViewerCommands));
        private static RoutedUICommand _Rotate = new RoutedUICommand("Rotation", "Rotate", typeof(TDocumentViewerCommands));
        private static RoutedUICommand _NextPage = new RoutedUICommand("NextPage", "NextPage", typeof(TDocumentViewerCommands));
        private static RoutedUICommand _PreviousPage = new RoutedUICommand("PreviousPage", "PreviousPage", typeof(TDocumentViewerCommands));

        public static RoutedUICommand RecognizeBarcode { get { return _RecognizeBarcode; } }

        public static RoutedUICommand RecognizeText { get { return _RecognizeText; } }

        public static RoutedUICommand Rotate { get { return _Rotate; } }

        public static RoutedUICommand NextPage { get { return _NextPage; } }

        public static RoutedUICommand PreviousPage { get { return _PreviousPage; } }
    }
    #endregion
}
