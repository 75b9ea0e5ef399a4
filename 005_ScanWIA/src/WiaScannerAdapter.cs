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

        #region Scan

        /// <summary>Brightness step of the dark and the bright scan (WIA range -1000..1000).</summary>
        private const int BRIGHTNESS_STEP = 250;
        private const int WIA_IPS_BRIGHTNESS = 6154;

        /// <summary>
        /// Scans one page in the given format. iDark picks normal, dark or bright, moved by
        /// iHelligkeitsOffset; a device without a brightness setting leaves iDark to the
        /// post-processing. HasFeeder tells whether more paper waits in the feeder.
        /// </summary>
        public WiaScanResult ScanImage(ImageFormat imageFormat, int iDark, int iIteration, int iHelligkeitsOffset)
        {
            try
            {
                Item item = device.Items[1];
                int postProcessing = iDark;
                foreach (Property prop in item.Properties)
                {
                    if (prop.PropertyID == WIA_IPS_BRIGHTNESS)
                    {
                        int brightness = iDark == SCAN_DUNKEL ? -BRIGHTNESS_STEP : iDark == SCAN_HELL ? BRIGHTNESS_STEP : 0;
                        prop.Value = Math.Max(-1000, Math.Min(1000, brightness + iHelligkeitsOffset));
                        postProcessing = SCAN_NORMAL;
                    }
                }

                ImageFile file = (ImageFile)item.Transfer(imageFormat.Guid.ToString("B").ToUpper());
                return new WiaScanResult
                {
                    Image = (byte[])file.FileData.BinaryData,
                    HasFeeder = Utils.FeedReady(device),
                    PostProcessing_iDark = postProcessing
                };
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new WiaOperationException("Fehler bei Scan aufgetreten.", ex);
            }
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
