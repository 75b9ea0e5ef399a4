/*
 * Window base class for dialogs that share one static zoom factor, shown through a ScaleTransform
 * layout transform, and that resize and re-center themselves when it changes. Each instance adds
 * itself to a static list in its constructor and leaves it on Closed, so RecalcAllSizes can apply
 * the current zoom to every open dialog. Ctrl plus mouse wheel steps the zoom through
 * Fixwerte.ZoomFactors, then RecalcWindowSize2 rescales the window from its stored unzoomed size;
 * the same recalculation runs on Loaded. Escape closes the window and F1 calls StartHilfe. Static
 * helpers convert between device pixels and device-independent units through a visual's
 * presentation source or the primary monitor's pixel ratio.
 */
namespace Ribbon
{
    using DraleRia;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class TDialogWindow : Window
    {
        public delegate void dlgStartHelp();
        public delegate void dlgSyncZoom(int idx, Window current);

        /// <summary>
        /// When true, Ctrl plus mouse wheel leaves the zoom unchanged for this dialog.
        /// </summary>
        public bool NoZoomWithMouseWheel;

        /// <summary>
        /// Shared by all dialogs; 1.0 means 100 percent, and the wheel handler maps it to a percent
        /// entry by multiplying by 100.
        /// </summary>
        private static double _ZoomFactor = 1.0;
        /// <summary>
        /// Zoom already applied to this window's current Width and Height; RecalcWindowSize2 scales
        /// by ZoomFactor / _OldZoom and then stores ZoomFactor here.
        /// </summary>
        private double _OldZoom = 1.0;
        /// <summary>
        /// -1 marks that no unzoomed size has been captured from a SizeToContent pass yet;
        /// ChangeHeight uses this to choose its path.
        /// </summary>
        private double baseHeight = -1.0;
        private double baseMinHeight = -1.0;
        private double baseWidth = -1.0;
        /// <summary>
        /// Set after the first SizeToContent capture; from then on every recalculation starts from
        /// the base sizes instead of the current window size.
        /// </summary>
        private bool bSizeToContent;
        private static object lck_Dialoges = new object();
        public static List<TDialogWindow> lstAllDialoges = new List<TDialogWindow>();

        public static double ZoomFactor
        {
            get
            {
                return _ZoomFactor;
            }
            set
            {
                _ZoomFactor = value;
            }
        }

        public static TDialogWindow.dlgSyncZoom SyncZoom { get; set; }

        public static TDialogWindow.dlgStartHelp StartHilfe { get; set; }

        public static global::Ribbon.Ribbon.RibbonWindow Main { get; set; }

        public static System.Windows.Media.TextFormattingMode TextFormattingMode { get; set; }

        public object NewCreated { get; set; }

        public TDialogWindow()
        {
            // Escape is bound to ApplicationCommands.Close, whose handlers below close this
            // window.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnExecutedClose, OnCanExecuteClose));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.Escape, ModifierKeys.None));

            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            try
            {
                // Any failure to load the icon is swallowed so the dialog still opens without it.
                var di = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/TORVANORICO.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
                Icon = di.Frames[0];
            }
            catch { }
            ShowInTaskbar = false;
            // Later code casts LayoutTransform back to ScaleTransform and changes it in place, so
            // it must stay a ScaleTransform; it starts at the zoom current at construction.
            LayoutTransform = new ScaleTransform(TDialogWindow.ZoomFactor, TDialogWindow.ZoomFactor);
            Loaded += TDialogWindow_Loaded;
            PreviewMouseWheel += TDialogWindow_PreviewMouseWheel;
            PreviewKeyDown += TDialogWindow_PreviewKeyDown;
            Closed += TDialogWindow_Closed;
            // The window joins the shared list here and leaves it only in the Closed handler.
            Register(this);
        }

        private void TDialogWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                if (TDialogWindow.StartHilfe != null)
                {
                    StartHilfe();
                }
                // F1 is marked handled even when no StartHilfe delegate is set, so it stops
                // routing to ordinary handlers.
                e.Handled = true;
            }
        }

        private void TDialogWindow_Closed(object sender, EventArgs e)
        {
            UnRegister(this);
        }

        private void TDialogWindow_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (NoZoomWithMouseWheel)
            {
                return;
            }
            // Exact match: Ctrl together with Shift or Alt does not zoom.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Finds the current zoom as a percent entry, truncated to int; if it is not in the
                // list nIdx is -1, so wheel up selects the first entry and wheel down changes
                // nothing.
                var nIdx = Fixwerte.ZoomFactors.ToList().IndexOf((int)(100.0 * TDialogWindow.ZoomFactor));
                if (e.Delta > 0)
                {
                    if (nIdx + 1 < Fixwerte.ZoomFactors.Length)
                    {
                        // E.g. with entries 100 and 125 next to each other and ZoomFactor 1.0, one
                        // notch up sets ZoomFactor to 1.25; at the last entry it stays.
                        TDialogWindow.ZoomFactor = Fixwerte.ZoomFactors[++nIdx] / 100.0;
                    }
                }
                else if (e.Delta < 0)
                {
                    if (nIdx > 0)
                    {
                        TDialogWindow.ZoomFactor = Fixwerte.ZoomFactors[--nIdx] / 100.0;
                    }
                }
                (LayoutTransform as ScaleTransform).ScaleX = TDialogWindow.ZoomFactor;
                (LayoutTransform as ScaleTransform).ScaleY = TDialogWindow.ZoomFactor;

                // Resizes and re-centers this window for the new scale before the SyncZoom
                // delegate receives the new index and this window.
                RecalcWindowSize2();
                TDialogWindow.SyncZoom(nIdx, this);
            }
        }

        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // On first layout a SizeToContent dialog has its unzoomed size captured here and is
            // switched to manual sizing.
            RecalcWindowSize2();
        }

        /// <summary>
        /// Applies the current shared ZoomFactor to this window; RecalcAllSizes calls it for every
        /// registered dialog.
        /// </summary>
        public void UpdateScaleAndRecalcWindowSize()
        {
            (LayoutTransform as ScaleTransform).ScaleX = TDialogWindow.ZoomFactor;
            (LayoutTransform as ScaleTransform).ScaleY = TDialogWindow.ZoomFactor;
            RecalcWindowSize2();
        }

        public void ChangeHeight(double nDeltaHeight)
        {
            // After a SizeToContent capture the change goes into the unzoomed base height and is
            // scaled on recalculation without re-centering; otherwise it is scaled by the zoom
            // last applied, e.g. 20 at _OldZoom 1.5 adds 30.
            if (baseHeight != -1)
            {
                baseHeight += nDeltaHeight;
                RecalcWindowSize2(false);
            }
            else
            {
                this.Height += nDeltaHeight * _OldZoom;
            }
        }

        public void ResetZoomStore()
        {
            // For a window without captured base sizes, the next RecalcWindowSize2 then treats the
            // current size as unzoomed, e.g. height 400 at ZoomFactor 1.25 becomes 500.
            _OldZoom = 1.0;
        }

        /// <summary>
        /// When true, a WidthAndHeight content size is treated as already unzoomed (scale 1) when
        /// it is captured.
        /// </summary>
        public bool LateZoom { get; set; }

        public void RecalcWindowSize2(bool bCenterWindow = true)
        {
            // Usable area of the monitor holding this window, converted from pixels to
            // device-independent units, e.g. a 1920 x 1040 work area at 150 percent scaling gives
            // 1280 x 693.3.
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            var toDip = GetDeviceMatrix(false, this);
            var m_SizeUsableAreaWithoutBorders = new Size(screen.WorkingArea.Width * toDip.M11, screen.WorkingArea.Height * toDip.M22);

            // Frame and caption sizes come from SystemInformation in pixels and are subtracted
            // without conversion; the sizes below all exclude them.
            int nBorders = SystemInformation.FrameBorderSize.Width * SystemInformation.BorderMultiplierFactor * 2;
            int nTitleBar = SystemInformation.FrameBorderSize.Height * SystemInformation.BorderMultiplierFactor * 2 + SystemInformation.CaptionButtonSize.Height;
            m_SizeUsableAreaWithoutBorders.Height -= nTitleBar;
            m_SizeUsableAreaWithoutBorders.Width -= nBorders;

            double dH = this.Height - nTitleBar;
            double dMinH = 0.0;

            // A MinHeight of 0 counts as unset and is left untouched below.
            if (this.MinHeight != 0.0f)
            {
                dMinH = this.MinHeight - nTitleBar; // alte min hoehe
            }

            var w = this.Width - nBorders;

            // Runs only while SizeToContent is active: the content-sized dimension already
            // reflects the current ZoomFactor, the other one the zoom last applied, and dividing
            // by that scale gives the unzoomed base sizes.
            if (this.SizeToContent != SizeToContent.Manual)
            {
                double dHeightScale = _OldZoom;
                double dWidthScale = _OldZoom;
                if (this.SizeToContent == SizeToContent.Height)
                {
                    dHeightScale = TDialogWindow.ZoomFactor;
                }
                if (this.SizeToContent == SizeToContent.Width)
                {
                    dWidthScale = TDialogWindow.ZoomFactor;
                }
                if (this.SizeToContent == SizeToContent.WidthAndHeight)
                {
                    if (LateZoom)
                    {
                        dHeightScale = 1;
                        dWidthScale = 1;
                    }
                    else
                    {
                        dHeightScale = TDialogWindow.ZoomFactor;
                        dWidthScale = TDialogWindow.ZoomFactor;
                    }
                }
                this.UpdateLayout();
                //wenn SizeToContent gesetzt wurde, die jetzige Fensterhöhe speichern (als "logische" Höhe)
                bSizeToContent = true;
                baseHeight = dH / dHeightScale;
                baseMinHeight = dMinH / dHeightScale;
                baseWidth = w / dWidthScale;
                // Switching to Manual keeps WPF from sizing to content again, so this branch runs
                // once unless SizeToContent is set again, and lifting the maxima lets the zoomed
                // size grow.
                this.SizeToContent = SizeToContent.Manual;
                this.MaxWidth = double.PositiveInfinity;
                this.MaxHeight = double.PositiveInfinity;
            }
            //wurde die Dialoggröße SizeToContent überlassen: die "logische" Fensterhöhe zurückschreiben
            if (bSizeToContent)
            {
                // E.g. base height 400 at _OldZoom 1.0 gives 400 here, and the next step turns it
                // into 400 * 1.25 / 1.0 = 500 for ZoomFactor 1.25.
                dH = baseHeight * _OldZoom;
                w = baseWidth * _OldZoom;
                dMinH = baseMinHeight * _OldZoom;
            }

            // Scales by the ratio of new to old zoom; without a captured base, e.g. a current 600
            // at _OldZoom 1.5 and ZoomFactor 1.0 becomes 400.
            dH *= TDialogWindow.ZoomFactor / _OldZoom;
            w *= TDialogWindow.ZoomFactor / _OldZoom;
            dMinH *= TDialogWindow.ZoomFactor / _OldZoom;

            // Caps each size at the usable screen area, e.g. a computed height of 500 becomes 450
            // on a working height of 450.
            dH = Math.Min(dH, m_SizeUsableAreaWithoutBorders.Height);
            dMinH = Math.Min(dMinH, m_SizeUsableAreaWithoutBorders.Height);
            w = Math.Min(w, m_SizeUsableAreaWithoutBorders.Width);

            this.Width = w + nBorders;
            this.Height = dH + nTitleBar;
            if (this.MinHeight != 0.0f)
            {
                this.MinHeight = dMinH + nTitleBar;
            }

            Window W = this.Owner;
            // Owner-relative placement happens only when requested; ChangeHeight passes false to
            // keep the current position.
            if (W != null && bCenterWindow)
            {
                double pLeft = 0;
                double pTop = 0;
                // For a maximized owner the screen's bounds, converted to device-independent
                // units, serve as origin instead of its Left and Top.
                if (W.WindowState == WindowState.Maximized)
                {
                    pLeft = screen.Bounds.Left * toDip.M11;
                    pTop = screen.Bounds.Top * toDip.M22;
                }
                else
                {
                    pLeft = W.Left;
                    pTop = W.Top;
                }

                // The dialog is centered over the owner when its size without frame fits inside
                // the owner, and Math.Max keeps it from starting left of or above the origin;
                // otherwise it is centered in the screen's working area.
                if (W != null && w <= W.ActualWidth && dH <= W.ActualHeight)
                {
                    Top = pTop + Math.Max(0, (W.ActualHeight - this.Height) / 2);
                    Left = pLeft + Math.Max(0, (W.ActualWidth - this.Width) / 2);
                }
                else
                {
                    Top = screen.Bounds.Y * toDip.M22 + Math.Max(0, (screen.WorkingArea.Height * toDip.M22 - this.Height) / 2);
                    Left = screen.Bounds.X * toDip.M11 + Math.Max(0, (screen.WorkingArea.Width * toDip.M11 - this.Width) / 2);
                }
            }

            // Records the zoom now applied, so the next call scales relative to it.
            _OldZoom = TDialogWindow.ZoomFactor;

        }

        /// <summary>
        /// Walks up the visual tree recursively and returns the first ancestor of type T, or null
        /// once the root is passed.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject sender) where T : class
        {
            var parentDep = VisualTreeHelper.GetParent(sender);

            if (parentDep is T)
            {
                return parentDep as T;
            }
            else if (parentDep != null)
            {
                return FindVisualParent<T>(parentDep);
            }
            else
            {
                return null;
            }
        }

        private void OnCanExecuteClose(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Close)
            {
                e.CanExecute = true;
            }
        }

        private void OnExecutedClose(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Close)
            {
                Close();
            }
        }

        public static void RecalcAllSizes()
        {
            // Recalculates every registered dialog while holding the list lock, so Register and
            // UnRegister wait until it finishes.
            lock (lck_Dialoges)
                lstAllDialoges.ForEach(n =>
                {
                    n.UpdateScaleAndRecalcWindowSize();
                });
        }

        private static void UnRegister(TDialogWindow tDialogWindow)
        {
            lock (TDialogWindow.lck_Dialoges)
            {
                TDialogWindow.lstAllDialoges.Remove(tDialogWindow);
            }
        }

        private static void Register(TDialogWindow tDialogWindow)
        {
            lock (TDialogWindow.lck_Dialoges)
            {
                TDialogWindow.lstAllDialoges.Add(tDialogWindow);
            }
        }

        /// <summary>
        /// Uses the window's HwndSource transform when it has a handle, else the primary-monitor
        /// ratio value by value; results are rounded away from zero, e.g. 10.5 becomes 11.
        /// </summary>
        public static Win32.POINT ConvertFromLogicalPixels(Window window, double x, double y)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            IntPtr windowHandle = helper.Handle;
            HwndSource windowSource = (windowHandle != IntPtr.Zero) ? HwndSource.FromHwnd(windowHandle) : null;
            Point transformedPoint;

            if (windowSource != null)
            {
                transformedPoint = windowSource.CompositionTarget.TransformToDevice.Transform(new Point(x, y));
            }
            else
            {
                transformedPoint = new Point(
                    ConvertFromLogicalPixels(x),
                    ConvertFromLogicalPixels(y)
                );
            }

            return new Win32.POINT(
                (int)Math.Round(transformedPoint.X, MidpointRounding.AwayFromZero),
                (int)Math.Round(transformedPoint.Y, MidpointRounding.AwayFromZero)
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ConvertFromLogicalPixels(double logicalPixelValue)
        {
            return ConvertFromLogicalPixels(logicalPixelValue, null);
        }

        public static int ConvertFromLogicalPixels(double logicalPixelValue, Visual relativeVisual)
        {
            var matrix = GetDeviceMatrix(true, relativeVisual);
            // Uses the vertical scale for every value and truncates, e.g. 10.5 at scale 1.5 gives
            // 15.75 and returns 15.
            return (int)(matrix.M22 * logicalPixelValue);
        }

        /// <summary>
        /// Converts X, Y, Width and Height each from logical units to truncated device pixels with
        /// the vertical scale.
        /// </summary>
        internal static Rect ConvertFromLogicalPixels(Rect deviceRect, Visual relativeElement)
        {
            return new Rect(
                ConvertFromLogicalPixels(deviceRect.X, relativeElement),
                ConvertFromLogicalPixels(deviceRect.Y, relativeElement),
                ConvertFromLogicalPixels(deviceRect.Width, relativeElement),
                ConvertFromLogicalPixels(deviceRect.Height, relativeElement)
            );
        }

        internal static Matrix GetDeviceMatrix(bool toDevice, Visual relativeVisual)
        {
            // A null visual, a visual without an HwndSource, or a SecurityException while reading
            // it all fall back to the primary-monitor ratio.
            if(relativeVisual != null)
            {
                try
                {
                    return GetDeviceMatrixImpl(toDevice, relativeVisual);
                }
                catch(System.Security.SecurityException)
                {
                    // Handled outside the catch-clause
                }
            }
            return GetDeviceMatrixImpl(toDevice);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Matrix GetDeviceMatrixImpl(bool toDevice, Visual relativeElement)
        {
            HwndSource source = PresentationSource.FromVisual(relativeElement) as HwndSource;
            if(source != null)
            {
                if(toDevice)
                {
                    return source.CompositionTarget.TransformToDevice;
                }
                else
                {
                    return source.CompositionTarget.TransformFromDevice;
                }
            }
            else
            {
                return GetDeviceMatrixImpl(toDevice);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Matrix GetDeviceMatrixImpl(bool toDevice)
        {
            // PrimaryMonitorSize is in physical pixels and PrimaryScreenWidth and
            // PrimaryScreenHeight in device-independent units, so their ratio is the scale, e.g.
            // 2880 / 1920 = 1.5 toward the device and 1920 / 2880 back.
            var _physicalResolution = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
            var scalingX = System.Windows.SystemParameters.PrimaryScreenWidth;
            var scalingY = System.Windows.SystemParameters.PrimaryScreenHeight;
            var logicalResolution = new Size(_physicalResolution.Width, _physicalResolution.Height);
            if(toDevice)
            {
                return new Matrix(logicalResolution.Width / scalingX, 0.0f,
                                  0.0f, logicalResolution.Height / scalingY,
                                  0.0f, 0.0f);
            }
            else
            {
                return new Matrix(scalingX / logicalResolution.Width, 0.0f,
                                  0.0f, scalingY / logicalResolution.Height,
                                  0.0f, 0.0f);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ConvertToLogicalPixels(int pixelValue)
        {
            return ConvertToLogicalPixels(pixelValue, null);
        }

        public static double ConvertToLogicalPixels(int pixelValue, Visual relativeVisual)
        {
            var matrix = GetDeviceMatrix(false, relativeVisual);
            // Uses the horizontal scale, e.g. 15 pixels at a factor of 1/1.5 give 10 logical
            // units.
            return matrix.M11 * pixelValue;
        }

        internal static Point ConvertToLogicalPixels(int pixelX, int pixelY, Visual relativeElement)
        {
            var matrix = GetDeviceMatrix(false, relativeElement);
            return matrix.Transform(new Point(pixelX, pixelY));
        }

        internal static Rect ConvertToLogicalPixels(Rect deviceRect, Visual relativeElement)
        {
            // Converts the top-left and bottom-right corners, truncated to int, and builds the
            // rectangle spanning them.
            return new Rect(
                ConvertToLogicalPixels((int)deviceRect.Left, (int)deviceRect.Top, relativeElement),
                ConvertToLogicalPixels((int)deviceRect.Right, (int)deviceRect.Bottom, relativeElement)
            );
        }
    }
}
