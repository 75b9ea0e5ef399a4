using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WIA;

namespace ScanWIA
{
    public static partial class Utils
    {
        /// <summary>
        /// Status flag tested against the document handling status property value.
        /// </summary>
        private class WIA_DPS_DOCUMENT_HANDLING_STATUS
        {
            public const uint FEED_READY = 1u;
        }

        /// <summary>
        /// The values are bit flags, so they can be combined: FEEDER | DUPLEX gives 5.
        /// </summary>
        private class WIA_DPS_DOCUMENT_HANDLING_SELECT
        {
            public const uint FEEDER = 1u;

            public const uint FLATBED = 2u;

            public const uint DUPLEX = 4u;

            public const uint ADVANCED_DUPLEX = 1024u;
        }

        /// <summary>
        /// Each range starts 1024 after the previous: 2 + 1024 = 1026, then 2050, then 3074. The
        /// two document handling IDs sit at WIA_DPS_FIRST + 13 = 3087 and + 14 = 3088.
        /// </summary>
        private class WIA_PROPERTIES
        {
            public const uint WIA_RESERVED_FOR_NEW_PROPS = 1024u;

            public const uint WIA_DIP_FIRST = 2u;

            public const uint WIA_DPA_FIRST = 1026u;

            public const uint WIA_DPC_FIRST = 2050u;

            public const uint WIA_DPS_FIRST = 3074u;

            public const uint WIA_DPS_DOCUMENT_HANDLING_STATUS = 3087u;

            public const uint WIA_DPS_DOCUMENT_HANDLING_SELECT = 3088u;
        }

        private static WIA.Device device = null;
        public static bool HasFeeder { get; set; }
        public static string DeviceName { get; set; }
        /// <summary>
        /// Null means no integer value was read from the registry.
        /// </summary>
        public static int? DocumentHandlingSelect = null;

        public static bool InitScanner(string scannerId, string REGPATH, bool bDuplex)
        {
            // If the subkey is missing, key is null and the failure is swallowed, so
            // DocumentHandlingSelect keeps its previous value.
            try {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(REGPATH, false);
                object objVal = key.GetValue("DocumentHandlingSelect");
                // Only integer (DWORD) values are taken; other value types are ignored.
                if (objVal != null && objVal is int value) {
                    DocumentHandlingSelect = value;
                }
            } catch {
                /// Ignored
            }

            try {
                var deviceManager = new DeviceManager();

                // A blank id skips the lookup and goes straight to the picker.
                if (!string.IsNullOrWhiteSpace(scannerId)) {
                    foreach (WIA.DeviceInfo info in deviceManager.DeviceInfos) {
                        if (info.DeviceID == scannerId) {
                            device = info.Connect();
                            break;
                        }
                    }
                }

                // Reached when no saved id matched. ShowDeviceSelection sets device itself.
                if (device == null) {
                    Tuple<string, string> d = ShowDeviceSelection();
                    // Null means the user cancelled, so nothing is saved and the method returns
                    // false.
                    if (d != null) {
                        RegistryKey key = Registry.CurrentUser.CreateSubKey(REGPATH);
                        key.SetValue("DefaultScanner", d.Item1);
                        key.SetValue("DefaultScannerName", d.Item2);
                    }
                }

                if (device != null) {
                    var p = GetDeviceProps(device, bDuplex);
                    HasFeeder = p.Item1;
                    DeviceName = p.Item2;
                    return true;
                }
                
            } catch (COMException ex) {
                throw new WiaOperationException("Fehler bei Scan aufgetreten.", ex);
            }
            return false;
        }

        public static Tuple<string, string> ShowDeviceSelection()
        {
            var dialog = new WIA.CommonDialog();
            // With CancelError false, cancelling returns null instead of throwing.
            device = dialog.ShowSelectDevice(WiaDeviceType.ScannerDeviceType, true, false);
            if (device == null) {
                return null;
            }
            foreach (Property prop in device.Properties) {
                // If no property has ID 7, DeviceName keeps its previous value.
                if (prop.PropertyID == 7) {
                    DeviceName = (prop.Value).ToString();
                }
            }
            return new Tuple<string, string>(device.DeviceID, DeviceName);
        }

        public static IDisposable GetWiaScannerAdapter()
        {
            // Wraps the current static device, which is null if no scanner was connected.
            return new WiaScannerAdapter(device);
        }

        public static WiaScanResult ScanImage(IDisposable ScannerAdapter, ImageFormat imageFormat, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration)
        {
            // The argument must come from GetWiaScannerAdapter, or the cast yields null.
            return (ScannerAdapter as WiaScannerAdapter).ScanImage(imageFormat, iDark, iIteration, iHelligkeitsOffset);
        }
    }
}
