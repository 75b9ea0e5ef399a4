using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace BelveDex.PflegeControls
{
    /// <summary>
    /// Popup that does not stay above other applications' windows: WPF opens popups topmost, this
    /// one drops the topmost state when it opens and whenever SetTopmostState(false) is called.
    /// </summary>
    public class NonTopmostPopup : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            SetTopmostState(false);
        }

        public void SetTopmostState(bool isTop)
        {
            if (Child == null)
                return;

            HwndSource hwndSource = PresentationSource.FromVisual(Child) as HwndSource;
            if (hwndSource == null)
                return;

            BDSPInvoke.SetWindowPos(hwndSource.Handle, isTop ? BDSPInvoke.HWND_TOPMOST : BDSPInvoke.HWND_NOTOPMOST, 0, 0, 0, 0,
                BDSPInvoke.SWP_NOMOVE | BDSPInvoke.SWP_NOSIZE | BDSPInvoke.SWP_NOACTIVATE);
        }
    }
}
