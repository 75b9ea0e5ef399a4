using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using BelveDex;
using BLL;
using DAL;
using DraleRia;
using Ribbon;
using ScanDAL.Ipc;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Practice mode: copies the live data into the practice database and restarts the program in
    /// practice mode; StartModus alone restarts it in practice (/ueb) or live (/norm) mode with the
    /// given login.
    /// </summary>
    public partial class UebungsDialog : TDialogWindow
    {
        private readonly CursorManager _cm;
        private DUebungsModusCreate _create;
        /// <summary>Set by "Abbrechen" during the copy: the half-copied database starts no practice mode.</summary>
        private bool _bAbgebrochen;

        public UebungsDialog(CursorManager cm)
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
            _cm = cm;
            _cm.ShowDefault();
        }

        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>True once the copy succeeded and the practice mode was started.</summary>
        public bool Success { get; private set; }

        private void btnKopieren_Click(object sender, RoutedEventArgs e)
        {
            btnKopieren.IsEnabled = false;
            txtStatus.Text = "Die Echtdaten werden kopiert ...";

            _create = new DUebungsModusCreate();
            _create.ReportMax += n => Dispatcher.Invoke(() => pbKopieren.Maximum = Math.Max(1, n));
            _create.ReportCurr += n => Dispatcher.Invoke(() => pbKopieren.Value = n);
            bool bRegistered = Fixwerte.IsRegistered();

            new Thread(() =>
            {
                bool bOk;
                string sError;
                try
                {
                    bOk = _create.CreateUebungsDB(bRegistered);
                    sError = _create.ErrorMessage;
                }
                catch (Exception ex)
                {
                    bOk = false;
                    sError = ex.Message;
                }

                Dispatcher.Invoke(() => Kopiert(bOk, sError));
            }).Start();
        }

        private void Kopiert(bool bOk, string sError)
        {
            _create = null;
            if (_bAbgebrochen)
                return;
            if (!bOk)
            {
                txtStatus.Text = "";
                btnKopieren.IsEnabled = true;
                TMessageBox.ShowError("Die Übungsdatenbank konnte nicht erstellt werden!" + "\r\n\r\n" + sError, "AIT2 Suchtmittelnachweis");
                return;
            }

            Success = true;
            txtStatus.Text = "Der Übungsmodus wird gestartet ...";
            DocumentManager.ClientAliveSystem_Die();
            StartModus(true, Username, Password, _cm);
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            if (_create != null)
            {
                _bAbgebrochen = true;
                _create.Cancel();
                return;
            }
            DialogResult = false;
        }

        /// <summary>Esc or the window's X during the copy cancel it as "Abbrechen" does.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_create != null)
                btnAbbrechen_Click(this, null);
            base.OnClosing(e);
        }

        /// <summary>
        /// Hands the login to a new instance of the program through shared memory named after this
        /// process and starts it with /ueb or /norm and this process id. The new instance reads the
        /// login and ends this process, so the call waits for that.
        /// </summary>
        public static void StartModus(bool bUebungsmodus, string sUser, string sPassword, CursorManager cm)
        {
            cm.ShowWait();
            string sPid = Process.GetCurrentProcess().Id.ToString();
            using (new SharedMemory(Fixwerte.UEBSHAREDMEMORYGUID + sPid, new string[] { sUser, sPassword }))
            {
                Process proc = Process.Start(DocumentManager.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE, (bUebungsmodus ? "/ueb " : "/norm ") + sPid);
                proc.WaitForExit();
            }
        }
    }
}
