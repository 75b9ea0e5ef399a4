/*
 * Shows a dialog listing error messages one per grid row, in red wrapped text under a warning
 * image, and copies all collected messages to the clipboard on Ctrl+C. Callers add lines through
 * AddErrorMessage, which also records each text in lstMessages; EndAddingErrorMessage appends one
 * empty row and one empty line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DraleRia;
using Ribbon;

namespace BelveDex
{
    /// <summary>
    /// Interaction logic for ErrorMessageBox.xaml
    /// </summary>
    public partial class ErrorMessageBox : TDialogWindow
    {
        /// <summary>
        /// Same texts as the grid rows, in insertion order; used only to build the clipboard text.
        /// </summary>
        List<String> lstMessages = new List<string>();

        public ErrorMessageBox()
        {
            InitializeComponent();
            this.topImage.Fill = Application.Current.Resources["ExclamationWarning"] as Brush;
            Init();
            PreviewKeyDown += ErrorMessageBox_PreviewKeyDown;
        }

        private void ErrorMessageBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Matches Control alone, so Ctrl+Shift+C falls through; clipboard failures are
            // swallowed and the key is still marked handled.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var s in lstMessages)
                    {
                        sb.AppendLine(s);
                    }
                    Clipboard.SetText(sb.ToString());
                }
                catch
                {
                }
                e.Handled = true;
            }
        }

        private void Init()
        {
            // Copies the window's LayoutTransform onto stackMain, so scaling set on the window
            // before Init also applies to the content panel.
            stackMain.LayoutTransform = this.LayoutTransform;
        }

        public void AddErrorMessage(string message)
        {
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            grdErrorMessages.RowDefinitions.Add(rd);

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            Image i = new Image();

            TextBlock t = new TextBlock();
            t.Text = message;
            t.Foreground = Brushes.Red;
            t.TextWrapping = TextWrapping.Wrap;
            t.MaxWidth = 450;

            sp.Children.Add(i);
            sp.Children.Add(t);
            grdErrorMessages.Children.Add(sp);
            // Places the panel in the row just added; the third message, for example, lands in row
            // 2.
            sp.SetValue(Grid.RowProperty, grdErrorMessages.RowDefinitions.Count - 1);

            lstMessages.Add(message);
        }

        public void EndAddingErrorMessage()
        {
            AddErrorMessage("");
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
