/*
 * Shows a modal message dialog with up to three buttons, an icon and a title, and returns the
 * chosen button as a MessageBoxResult. Every constructor ends in Init, which sizes the window from
 * a measurement of the text, removes and labels buttons for the requested set, focuses the default
 * button, picks the icon brush from application resources and presets the result for a close
 * without a click. The static Show helpers build one dialog, optionally relabel buttons or change
 * that preset, then call ShowDialog(bool, bool), which returns the field the click handlers
 * overwrite. Ctrl+C copies the message text to the clipboard.
 */
using System;
using System.Collections.Generic;
using Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Media;
using System.Threading;
using System.Data.SqlClient;

namespace BelveDex
{
    /// <summary>
    /// Interaktionslogik für TMessageBox.xaml
    /// </summary>
    public partial class TMessageBox : TDialogWindow
    {
        /// <summary>
        /// Optional hook, shared by all dialogs, that receives the text of every dialog built with
        /// the Hand icon.
        /// </summary>
        public delegate void dlgLogException(string sMessage);
        public static dlgLogException LogError { set; get; }

        /// <summary>
        /// Button set chosen at construction; the click handlers map each button to a result
        /// through it.
        /// </summary>
        MessageBoxButton _mb;
        /// <summary>
        /// Result returned by ShowDialog(bool, bool): preset by Init or SetESCAction for a close
        /// without a click, replaced by whichever button is clicked.
        /// </summary>
        MessageBoxResult _ReturnButton;

        const string Titel = "JALVORA Suchtmittelnachweis";

        public TMessageBox(string text)
        {
            Init(text, Titel, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }
        public TMessageBox(string text, string header)
        {
            Init(text, header, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }
        public TMessageBox(string text, string header, MessageBoxButton mb, MessageBoxImage mi)
        {
            // Picks the button that gets focus: OK for OK and OKCancel, Yes for YesNo and
            // YesNoCancel, None otherwise, which focuses no button.
            MessageBoxResult mbResult = MessageBoxResult.None;

            switch (mb)
            {
                case MessageBoxButton.OK:
                    mbResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    mbResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    mbResult = MessageBoxResult.Yes;
                    break;
                case MessageBoxButton.YesNoCancel:
                    mbResult = MessageBoxResult.Yes;
                    break;
            }
            Init(text, header, mb, mi, mbResult);
        }
        public TMessageBox(string text, string header, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult ms)
        {
            Init(text, header, mb, mi, ms);
        }

        /// <summary>
        /// Wraps a caption in an AccessText padded with two spaces on each side, so an underscore
        /// in the caption marks the access key.
        /// </summary>
        public AccessText GetAccessText(string content) {
            AccessText accessText = new AccessText();
            accessText.Text = "  " + content + "  ";
            return accessText;
        }

        /// <summary>
        /// Relabels only the first and third buttons; the results they return still follow the
        /// button set. It must run after construction, because Init sets the default captions.
        /// </summary>
        public void SetTexts(string text1, string text3)
        {
            cmd1.Content = GetAccessText(text1);
            cmd3.Content = GetAccessText(text3);
        }

        public void Set3Texts(string text1, string text2, string text3)
        {
            cmd1.Content = GetAccessText(text1); 
            cmd2.Content = GetAccessText(text2);
            cmd3.Content = GetAccessText(text3);
        }

        /// <summary>
        /// text must not be null, as its Length is read first; the named elements used below exist
        /// only after InitializeComponent.
        /// </summary>
        private void Init(string text, string header, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult ms)
        {
            this.LateZoom = true;
            InitializeComponent();

            // Short texts widen the window to fit one line: measured at size 12.5, a text 300
            // units wide gives a MinWidth of 400. Longer texts are wrapped at 570 units and raise
            // MinHeight instead, e.g. a wrapped height of 60 gives 175; texts taller than 275
            // leave MinHeight unchanged.
            if (text.Length <= 80)
            {
                System.Windows.Media.FormattedText formattedTextTitle = new System.Windows.Media.FormattedText(
                text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight,
                new Typeface("MS Shell Dlg 2"), 12.5, System.Windows.Media.Brushes.Black);
                this.MinWidth = 100.0 + formattedTextTitle.Width;
            }
            else
            {
                System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, 
                new Typeface("MS Shell Dlg 2"), 12.5, System.Windows.Media.Brushes.Black);
                formattedText.MaxTextWidth = 570;
                if (formattedText.Height <= 275)
                    this.MinHeight = 115.0 + formattedText.Height;
            }

            lblContent.Text = text;

            // A null header falls back to the default title constant.
            if (header != null)
                this.Title = header;
            else
                this.Title = Titel;
            _mb = mb;

            // Unused buttons are taken out of the panel: OK keeps only cmd1, OKCancel and YesNo
            // keep cmd1 and cmd3, YesNoCancel keeps all three. Each case also presets
            // _ReturnButton to the result of closing without a click: OK for OK, No for YesNo,
            // Cancel for the other two.
            switch (mb)
            {
                case MessageBoxButton.OK:
                    stp.Children.Remove(this.cmd2);
                    stp.Children.Remove(this.cmd3);
                    this.cmd1.Content = "OK";
                    if (ms == MessageBoxResult.OK)
                        this.cmd1.Focus();
                    _ReturnButton = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    stp.Children.Remove(this.cmd2);
                    this.cmd1.Content = "OK";
                    this.cmd3.Content = "Abbrechen";
                    if (ms == MessageBoxResult.OK)
                        this.cmd1.Focus();
                    else if (ms == MessageBoxResult.Cancel)
                        this.cmd3.Focus();
                    _ReturnButton = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    stp.Children.Remove(this.cmd2);
                    this.cmd1.Content = "_Ja";
                    this.cmd3.Content = "_Nein";
                    if (ms == MessageBoxResult.Yes)
                        this.cmd1.Focus();
                    else if (ms == MessageBoxResult.No)
                        this.cmd3.Focus();
                    _ReturnButton = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.cmd1.Content = "_Ja";
                    this.cmd2.Content = "_Nein";
                    this.cmd3.Content = "Abbrechen";

                    if (ms == MessageBoxResult.Yes)
                        this.cmd1.Focus();
                    else if (ms == MessageBoxResult.No)
                        this.cmd2.Focus();
                    else if (ms == MessageBoxResult.Cancel)
                        this.cmd3.Focus();
                    _ReturnButton = MessageBoxResult.Cancel;
                    break;
            }


            // Any image other than the four handled values, including None, gets the information
            // brush.
            switch (mi)
            {
                case MessageBoxImage.Hand:
                    bImage.Background = Application.Current.Resources["ErrorHandStop"] as Brush;
                    break;
                case MessageBoxImage.Asterisk:
                    bImage.Background = Application.Current.Resources["AsterikInformation"] as Brush;
                    break;
                case MessageBoxImage.Exclamation:
                    bImage.Background = Application.Current.Resources["ExclamationWarning"] as Brush;
                    break;
                case MessageBoxImage.Question:
                    bImage.Background = Application.Current.Resources["Question"] as Brush;
                    break;
                default:
                    bImage.Background = Application.Current.Resources["AsterikInformation"] as Brush;
                    break;
            }

            // Layout work that needs the loaded window is deferred to the Loaded event.
            this.Loaded += new RoutedEventHandler(TMessageBox_Loaded);

            // Only error dialogs reach LogError; any exception from the hook is swallowed, so
            // logging cannot stop the dialog from appearing.
            if (mi == MessageBoxImage.Hand)
            {
                try{
                    if (LogError != null)
                        LogError(text);
                }
                catch { }
            }
        }

        void TMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
            ResetZoomStore();
            RecalcWindowSize2(true);
        }

        /// <summary>
        /// True while a Ctrl key is held: set on its key down and cleared on its key up, for the
        /// Ctrl+C check in OnKeyUp.
        /// </summary>
        bool Ctrl;
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                Ctrl = true;
            base.OnKeyDown(e);
        }
        private void Copy2Clip()
        {
            string sError = "";
            // Up to three attempts, since setting clipboard text can fail while another process
            // holds the clipboard. Success clears the error and leaves at once, and each failure
            // waits 50 ms. If all three fail, the last error message is shown in a new dialog.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    System.Windows.Clipboard.SetText(lblContent.Text);
                    sError = "";
                    break;
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                }
                Thread.Sleep(50);
            }
            if (sError != "")
                Show("Fehler beim Kopieren in das Clipboard!\r\n\r\n" + sError);
        }
        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                Ctrl = false;
            // Copies when C is released while Ctrl is still held; releasing Ctrl first clears the
            // flag, so no copy happens.
            if (Ctrl && e.Key == Key.C)
            {
                Copy2Clip();
            }
            base.OnKeyUp(e);
        }
        /// <summary>
        /// Uses the parameterless ShowDialog and returns OK whatever the user did.
        /// </summary>
        public static MessageBoxResult Show(string text)
        {
            TMessageBox dlg = new TMessageBox(text);
            dlg.ShowDialog();

            return MessageBoxResult.OK;
        }

        public static MessageBoxResult ShowError(string text, string header)
        {
            return Show(text, header, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static MessageBoxResult ShowError(Exception ex, string header)
        {
            return ShowError(null, ex, header);
        }

        /// <summary>
        /// ex must not be null. When its inner exception is an SqlException, the inner message
        /// leads instead of the outer one. The full ex.ToString() follows, and message, if given,
        /// is put in front after a blank line.
        /// </summary>
        public static MessageBoxResult ShowError(string message, Exception ex, string header)
        {
            string msg;
            if (ex.InnerException is SqlException && ex.InnerException.Message != null)
                msg = ex.InnerException.Message + "\r\n\r\nAusführliche Informationen:" + "\r\n" + ex.ToString();
            else
                msg = ex.Message + "\r\n\r\nAusführliche Informationen:" + "\r\n" + ex.ToString();

            if (message != null)
                msg = message + "\r\n\r\n" + msg;

            return Show(msg, header, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Zeigt die Messagebox
        /// </summary>
        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb, MessageBoxImage mi, bool CenterScreen)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi);
            return dlg.ShowDialog(true, CenterScreen);
        }

        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult ms, bool CenterScreen)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            return dlg.ShowDialog(true, CenterScreen);
        }

        /// <summary>
        /// ButtonOK labels the first button and ButtonAbbrechen the third; the results still follow
        /// mb.
        /// </summary>
        public static MessageBoxResult ShowCustomButtons(string text, string header, string ButtonOK, string ButtonAbbrechen, MessageBoxButton mb,
            MessageBoxImage mi, MessageBoxResult ms)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            dlg.SetTexts(ButtonOK, ButtonAbbrechen);
            return dlg.ShowDialog(true, false);
        }
        /// <summary>
        /// All three captions only show with YesNoCancel, since every other button set removes the
        /// middle button.
        /// </summary>
        public static MessageBoxResult Show3CustomButtons(string text, string header, string ButtonYes, string ButtonNo, string ButtonCancel, MessageBoxButton mb,
            MessageBoxImage mi, MessageBoxResult ms, MessageBoxResult msESC)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            dlg.Set3Texts(ButtonYes, ButtonNo, ButtonCancel);
            // Must follow construction, because Init has already preset the close result that this
            // replaces.
            dlg.SetESCAction(msESC);
            return dlg.ShowDialog(true, false);
        }
        public static MessageBoxResult Show2CustomButtons(string text, string header, string ButtonOk, string ButtonCancel, MessageBoxButton mb,
            MessageBoxImage mi, MessageBoxResult ms, MessageBoxResult msESC)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            dlg.SetTexts(ButtonOk, ButtonCancel);
            dlg.SetESCAction(msESC);
            return dlg.ShowDialog(true, false);
        }
        /// <summary>
        /// Replaces the result returned when the dialog closes without a button click.
        /// </summary>
        void SetESCAction(MessageBoxResult msESC)
        {
            _ReturnButton = msESC;
        }

        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb, bool CenterScreen)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, MessageBoxImage.None);
            return dlg.ShowDialog(true, CenterScreen);
        }

        public static MessageBoxResult Show(string text, string header, bool CenterScreen)
        {
            TMessageBox dlg = new TMessageBox(text, header);
            return dlg.ShowDialog(true, CenterScreen);
        }

        /// <summary>
        /// The null header makes Init use the default title.
        /// </summary>
        public static MessageBoxResult Show(string text, MessageBoxImage mi, bool CenterScreen)
        {
            TMessageBox dlg = new TMessageBox(text, null, MessageBoxButton.OK, mi);
            return dlg.ShowDialog(true, CenterScreen);
            
        }

        /// <summary>
        /// Show the Dialog
        /// </summary>
        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb, MessageBoxImage mi)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi);
            return dlg.ShowDialog(true, false);
        }

        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult ms)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            return dlg.ShowDialog(true, false);
        }

        public static MessageBoxResult ShowCustomButtons(string text, string header, MessageBoxButton mb, MessageBoxImage mi, MessageBoxResult ms,
            string TextYes, string TextNo)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, mi, ms);
            dlg.SetTexts(TextYes, TextNo);
            return dlg.ShowDialog(true, false);
        }

        /// <summary>
        /// ZeigtdieMessageBox ohne Image
        /// </summary>
        public static MessageBoxResult Show(string text, string header, MessageBoxButton mb)
        {
            TMessageBox dlg = new TMessageBox(text, header, mb, MessageBoxImage.None);
            return dlg.ShowDialog(true, false);
        }

        /// <summary>
        /// Show default MessageBox
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="header">Header</param>
        public static MessageBoxResult Show(string text, string header)
        {
            TMessageBox dlg = new TMessageBox(text, header);
            return dlg.ShowDialog(true, false);
        }

        /// <summary>
        /// Zeigt nur Die MesageBox ohne Header
        /// </summary>
        public static MessageBoxResult Show(string text, MessageBoxImage mi)
        {
            TMessageBox dlg = new TMessageBox(text, null, MessageBoxButton.OK, mi);
            return dlg.ShowDialog(true, false);
        }

        /// <summary>
        /// ShowDialog for Typical MessageBox
        /// </summary>
        public bool? ShowDialog()
        {
            // Any failure assigning the main window as owner is ignored, and the dialog opens
            // without one; the bool? from the base ShowDialog is returned unchanged.
            try { this.Owner = Application.Current.MainWindow; }
            catch { }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            return ((Window)this).ShowDialog();
        }

        /// <summary>
        /// ShowDialog for customized MessageBox
        /// </summary>
        public MessageBoxResult ShowDialog(bool CustomButtons, bool CenterScreen)
        {
            try
            {
                // The main window cannot own itself, so the owner is set only when this dialog is
                // not the main window; any exception here is ignored.
                if (this != Application.Current.MainWindow)
                    this.Owner = Application.Current.MainWindow;
            }
            catch { }

            if (CenterScreen) 
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ((Window)this).ShowDialog();
            // The bool? from the base ShowDialog is discarded; the caller gets _ReturnButton, set
            // by a click handler or left at its preset.
            return _ReturnButton;
        }

        /// <summary>
        /// First button: OK for OK and OKCancel, Yes for YesNo and YesNoCancel. Setting
        /// DialogResult closes the modal window.
        /// </summary>
        private void cmd1_Click(object sender, RoutedEventArgs e)
        {
            switch (_mb)
            {
                case MessageBoxButton.OK:
                    _ReturnButton = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    _ReturnButton = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    _ReturnButton = MessageBoxResult.Yes;
                    break;
                case MessageBoxButton.YesNoCancel:
                    _ReturnButton = MessageBoxResult.Yes;
                    break;
            }
            this.DialogResult = true;
        }

        /// <summary>
        /// The middle button stays in the panel only for YesNoCancel, where it means No; the other
        /// cases give None.
        /// </summary>
        private void cmd2_Click(object sender, RoutedEventArgs e)
        {
            switch (_mb)
            {
                case MessageBoxButton.OK:
                    _ReturnButton = MessageBoxResult.None;
                    break;
                case MessageBoxButton.OKCancel:
                    _ReturnButton = MessageBoxResult.None;
                    break;
                case MessageBoxButton.YesNo:
                    _ReturnButton = MessageBoxResult.None;
                    break;
                case MessageBoxButton.YesNoCancel:
                    _ReturnButton = MessageBoxResult.No;
                    break;
            }
            this.DialogResult = false;
        }
        /// <summary>
        /// Third button: None for OK, where the button is removed, Cancel for OKCancel and
        /// YesNoCancel, No for YesNo.
        /// </summary>
        private void cmd3_Click(object sender, RoutedEventArgs e)
        {
            switch (_mb)
            {
                case MessageBoxButton.OK:
                    _ReturnButton = MessageBoxResult.None;
                    break;
                case MessageBoxButton.OKCancel:
                    _ReturnButton = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    _ReturnButton = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    _ReturnButton = MessageBoxResult.Cancel;
                    break;
            }
            this.DialogResult = false;
        }
    }
}
