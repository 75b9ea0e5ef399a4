using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// The dialog of /showupdateui: shown on the user's desktop while the update installer
    /// (Fixwerte.MSIExecPId) runs, and closed when it has ended.
    /// </summary>
    public class Updatestatus : Form
    {
        private readonly Timer _timer = new Timer { Interval = 2000 };

        public Updatestatus()
        {
            Text = Consts.DISPLAYNAME;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new System.Drawing.Size(420, 110);

            Controls.Add(new Label
            {
                Text = "Das Programm AIT2 Suchtmittelnachweis wird aktualisiert.\r\nBitte warten Sie, bis die Aktualisierung beendet ist ...",
                Left = 12, Top = 12, Width = 396, Height = 40
            });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Left = 12, Top = 62, Width = 396, Height = 23 });

            _timer.Tick += (s, e) => { if (!IsUpdateRunning()) Close(); };
            Shown += (s, e) => _timer.Start();
            FormClosed += (s, e) => _timer.Dispose();
        }

        private static bool IsUpdateRunning()
        {
            int pid = Fixwerte.MSIExecPId;
            if (pid == -1)
                return false;
            try
            {
                using (var proc = Process.GetProcessById(pid))
                    return !proc.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The installer runs as SYSTEM, so this user may not open it: it exists, so it runs.
                return true;
            }
        }
    }
}
