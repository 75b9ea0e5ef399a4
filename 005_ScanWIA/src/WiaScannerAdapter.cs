using System;
using System.Drawing.Imaging;
using WIA;

namespace ScanWIA
{
    /// <summary>
    /// WiaScanner adapter class.
    /// </summary>
    public class WiaScannerAdapter : IDisposable
    {
        #region Constants

        public const int SCAN_NORMAL = 0;
        public const int SCAN_DUNKEL = 1;
        public const int SCAN_HELL = 2;

        #endregion

        #region Private fields

        private bool _disposed = false;
        /// <summary>
        /// Same object as the static device in Utils; Dispose does not release it.
        /// </summary>
        private Device device;

        #endregion

        #region Constructors

        /// <summary>
        ///   Constructor.
        /// </summary>
        public WiaScannerAdapter(WIA.Device device)
        {
            this.device = device;
        }

        #endregion

        #region Deconstructors

        /// <summary>
        ///   Deconstructor.
        /// </summary>
        ~WiaScannerAdapter()
        {
            // Passes false because managed objects may already be finalized here.
            this.Dispose(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Explicit disposal makes the finalizer unnecessary.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///   Dispose existing resources.
        /// </summary>
        /// <param name="disposing">The flag of full disposing.</param>
        private void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
