using System;
using WIA;

namespace ScanWIA
{
    public static partial class Utils
    {
        /// <summary>
        /// Item1 tells whether the feeder holds paper, Item2 is the device name. The document
        /// handling is set to the value from the registry when one was read, else to the feeder
        /// (with duplex when asked) when it holds paper, else to the flatbed.
        /// </summary>
        public static Tuple<bool, string> GetDeviceProps(Device device, bool bDuplex)
        {
            bool hasFeeder = FeedReady(device);
            string name = DeviceName;
            Property select = null;
            foreach (Property prop in device.Properties)
            {
                if (prop.PropertyID == 7)
                    name = prop.Value.ToString();
                else if (prop.PropertyID == WIA_PROPERTIES.WIA_DPS_DOCUMENT_HANDLING_SELECT)
                    select = prop;
            }

            if (select != null)
            {
                if (DocumentHandlingSelect != null)
                    select.Value = DocumentHandlingSelect.Value;
                else if (hasFeeder)
                    select.Value = (int)(WIA_DPS_DOCUMENT_HANDLING_SELECT.FEEDER | (bDuplex ? WIA_DPS_DOCUMENT_HANDLING_SELECT.DUPLEX : 0));
                else
                    select.Value = (int)WIA_DPS_DOCUMENT_HANDLING_SELECT.FLATBED;
            }
            return new Tuple<bool, string>(hasFeeder, name);
        }

        /// <summary>
        /// True while the feeder of the device still holds paper.
        /// </summary>
        internal static bool FeedReady(Device device)
        {
            foreach (Property prop in device.Properties)
                if (prop.PropertyID == WIA_PROPERTIES.WIA_DPS_DOCUMENT_HANDLING_STATUS)
                    return (Convert.ToUInt32(prop.Value) & WIA_DPS_DOCUMENT_HANDLING_STATUS.FEED_READY) != 0;
            return false;
        }
    }
}
