// Plain stand-in for the WIA scripting library (COM, wiaaut.dll), which these machines lack.
// It exposes only the members ScanWIA calls and offers one simulated flatbed scanner whose
// transfer is a blank white page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace WIA
{
    public enum WiaDeviceType
    {
        ScannerDeviceType = 1
    }

    public class Property
    {
        internal Property(int id, object value)
        {
            PropertyID = id;
            Value = value;
        }

        public int PropertyID { get; }
        public object Value { get; set; }
    }

    public class Vector
    {
        internal Vector(byte[] data)
        {
            BinaryData = data;
        }

        public object BinaryData { get; }
    }

    public class ImageFile
    {
        internal ImageFile(byte[] data)
        {
            FileData = new Vector(data);
        }

        public Vector FileData { get; }
    }

    public class Item
    {
        internal Item()
        {
            // Brightness.
            Properties = new[] { new Property(6154, 0) };
        }

        public IEnumerable<Property> Properties { get; }

        /// <summary>
        /// Scans one A4 page at 300 dpi: a blank white page, encoded in the format whose GUID is
        /// given (BMP when none).
        /// </summary>
        public object Transfer(string FormatID)
        {
            const int dpi = 300;
            Guid guid = new Guid(FormatID);
            ImageFormat format = new[] { ImageFormat.Bmp, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Tiff }
                .FirstOrDefault(f => f.Guid == guid) ?? ImageFormat.Bmp;
            using (var bmp = new Bitmap(dpi * 827 / 100, dpi * 1169 / 100))
            using (var ms = new MemoryStream())
            {
                bmp.SetResolution(dpi, dpi);
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.Save(ms, format);
                return new ImageFile(ms.ToArray());
            }
        }
    }

    public class Items
    {
        private readonly List<Item> _items;

        internal Items(params Item[] items)
        {
            _items = items.ToList();
        }

        /// <summary>1-based, as in WIA.</summary>
        public Item this[int index] => _items[index - 1];
    }

    public class Device
    {
        internal Device(string id, string name)
        {
            DeviceID = id;
            // Name, document handling status (feeder empty) and select (flatbed).
            Properties = new[] { new Property(7, name), new Property(3087, 0), new Property(3088, 2) };
            Items = new Items(new Item());
        }

        public string DeviceID { get; }
        public IEnumerable<Property> Properties { get; }
        public Items Items { get; }
    }

    public class DeviceInfo
    {
        private readonly string _name;

        internal DeviceInfo(string id, string name)
        {
            DeviceID = id;
            _name = name;
        }

        public string DeviceID { get; }

        public Device Connect()
        {
            return new Device(DeviceID, _name);
        }
    }

    public class DeviceManager
    {
        internal static readonly DeviceInfo Scanner =
            new DeviceInfo("{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0001", "WIA Stand-in Scanner");

        public IEnumerable<DeviceInfo> DeviceInfos { get; } = new[] { Scanner };
    }

    public class CommonDialog
    {
        /// <summary>
        /// The one scanner is taken without asking.
        /// </summary>
        public Device ShowSelectDevice(WiaDeviceType DeviceType, bool AlwaysSelectDevice, bool CancelError)
        {
            return DeviceManager.Scanner.Connect();
        }
    }
}
