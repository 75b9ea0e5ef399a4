// Plain stand-in for the WIA scripting library (COM, wiaaut.dll), which these machines lack.
// It exposes only the members ScanWIA calls and offers one simulated flatbed scanner whose
// transfer is a blank white page. Errors are the WIA HRESULTs as COMExceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WIA
{
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0,
        ScannerDeviceType = 1,
        CameraDeviceType = 2,
        VideoDeviceType = 3
    }

    internal static class WiaErrors
    {
        public const int NoDeviceAvailable = unchecked((int)0x80210015);
        public const int InvalidProperty = unchecked((int)0x80070057);
    }

    public class Property
    {
        internal Property(int id, string name, object value)
        {
            PropertyID = id;
            Name = name;
            Value = value;
        }

        public int PropertyID { get; }
        public string Name { get; }
        public object Value { get; set; }
    }

    public class Properties : IEnumerable
    {
        private readonly List<Property> _props;

        internal Properties(params Property[] props)
        {
            _props = props.ToList();
        }

        public int Count => _props.Count;

        /// <summary>Looks a property up by its id (int) or name (string).</summary>
        public Property this[object index]
        {
            get
            {
                var p = _props.FirstOrDefault(x => index is string s ? x.Name == s : x.PropertyID == Convert.ToInt32(index));
                if (p == null)
                    throw new COMException("Property not found", WiaErrors.InvalidProperty);
                return p;
            }
        }

        public bool Exists(object index)
        {
            return _props.Any(x => index is string s ? x.Name == s : x.PropertyID == Convert.ToInt32(index));
        }

        public IEnumerator GetEnumerator() => _props.GetEnumerator();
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
        internal ImageFile(byte[] data, string formatID)
        {
            FileData = new Vector(data);
            FormatID = formatID;
        }

        public Vector FileData { get; }
        public string FormatID { get; }
    }

    public class Item
    {
        internal Item()
        {
            Properties = new Properties(
                new Property(6147, "Horizontal Resolution", 300),
                new Property(6148, "Vertical Resolution", 300),
                new Property(6154, "Brightness", 0),
                new Property(6155, "Contrast", 0));
        }

        public Properties Properties { get; }

        /// <summary>
        /// Scans one A4 page at the set resolution: a blank white page, encoded in the format whose
        /// GUID is given (BMP when none).
        /// </summary>
        public object Transfer(string FormatID = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}")
        {
            int dpi = Convert.ToInt32(Properties[6147].Value);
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
                return new ImageFile(ms.ToArray(), FormatID);
            }
        }
    }

    public class Items : IEnumerable
    {
        private readonly List<Item> _items;

        internal Items(params Item[] items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;

        /// <summary>1-based, as in WIA.</summary>
        public Item this[int index] => _items[index - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Device
    {
        internal Device(string id, string name)
        {
            DeviceID = id;
            Properties = new Properties(
                new Property(2, "Unique Device ID", id),
                new Property(7, "Name", name),
                new Property(3087, "Document Handling Status", 0),
                new Property(3088, "Document Handling Select", 2));
            Items = new Items(new Item());
        }

        public string DeviceID { get; }
        public WiaDeviceType Type => WiaDeviceType.ScannerDeviceType;
        public Properties Properties { get; }
        public Items Items { get; }
    }

    public class DeviceInfo
    {
        internal DeviceInfo(string id, string name)
        {
            DeviceID = id;
            Properties = new Properties(new Property(2, "Unique Device ID", id), new Property(7, "Name", name));
        }

        public string DeviceID { get; }
        public WiaDeviceType Type => WiaDeviceType.ScannerDeviceType;
        public Properties Properties { get; }

        public Device Connect()
        {
            return new Device(DeviceID, Convert.ToString(Properties[7].Value));
        }
    }

    public class DeviceInfos : IEnumerable
    {
        private readonly List<DeviceInfo> _infos;

        internal DeviceInfos(params DeviceInfo[] infos)
        {
            _infos = infos.ToList();
        }

        public int Count => _infos.Count;

        public IEnumerator GetEnumerator() => _infos.GetEnumerator();
    }

    public class DeviceManager
    {
        internal static readonly DeviceInfo Scanner =
            new DeviceInfo("{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0001", "WIA Stand-in Scanner");

        public DeviceInfos DeviceInfos { get; } = new DeviceInfos(Scanner);
    }

    public class CommonDialog
    {
        /// <summary>
        /// With one device of the type it is taken without asking. No device of that type throws
        /// WIA_S_NO_DEVICE_AVAILABLE.
        /// </summary>
        public Device ShowSelectDevice(WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, bool AlwaysSelectDevice = false, bool CancelError = false)
        {
            if (DeviceType != WiaDeviceType.UnspecifiedDeviceType && DeviceType != DeviceManager.Scanner.Type)
                throw new COMException("No WIA device of the selected type is available.", WiaErrors.NoDeviceAvailable);
            return DeviceManager.Scanner.Connect();
        }
    }
}
