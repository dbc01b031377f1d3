// Stand-in for the CyUSB.dll library that drives the USB adapter board; the board can't be had here.
// Only the members the program calls. The folder named by the environment variable USB_BUS plays
// the USB bus: each file in it named VVVV_PPPP (vendor and product ID, 4 upper-case hex digits each)
// is one attached board, and every call that reaches a board appends one line to its file.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 1;
        public const byte TGT_DEVICE = 0;
        public const byte REQ_VENDOR = 0x40;
        public const byte DIR_TO_DEVICE = 0;
    }

    public class USBEventArgs : EventArgs
    {
        public string FriendlyName;
    }

    public class USBDeviceList
    {
        readonly string bus = Environment.GetEnvironmentVariable("USB_BUS");
        string[] attached;
        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public USBDeviceList(byte deviceMask)
        {
            attached = Scan();
            // the bus is rescanned about twice a second; the events come on the UI thread
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += delegate
            {
                string[] before = attached;
                attached = Scan();
                foreach (string name in attached.Except(before)) { Raise(DeviceAttached, name); }
                foreach (string name in before.Except(attached)) { Raise(DeviceRemoved, name); }
            };
            timer.Start();
        }

        void Raise(EventHandler handler, string name)
        {
            if (handler != null) { handler(this, new USBEventArgs { FriendlyName = name }); }
        }

        string[] Scan()
        {
            if (bus == null || !Directory.Exists(bus)) { return new string[0]; }
            return Directory.GetFiles(bus).Select(Path.GetFileName)
                .Where(name => Regex.IsMatch(name, "^[0-9A-F]{4}_[0-9A-F]{4}$")).ToArray();
        }

        public CyFX2Device this[int vendorId, int productId]
        {
            get
            {
                string name = string.Format("{0:X4}_{1:X4}", vendorId, productId);
                return Scan().Contains(name) ? new CyFX2Device(Path.Combine(bus, name), name) : null;
            }
        }
    }

    public class CyFX2Device
    {
        readonly string transcript;
        public string FriendlyName { get; private set; }
        public CyControlEndPoint ControlEndPt { get; private set; }

        internal CyFX2Device(string path, string name)
        {
            transcript = path;
            FriendlyName = name;
            ControlEndPt = new CyControlEndPoint(this);
        }

        internal bool Append(string line)
        {
            if (!File.Exists(transcript)) { return false; }
            File.AppendAllText(transcript, line + "\n");
            return true;
        }

        // Loads an Intel HEX image: true only when every record's checksum is right and an
        // end-of-file record closes it.
        public bool LoadExternalRam(string path)
        {
            if (!File.Exists(path)) { return false; }
            bool ended = false;
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
            {
                string record = line.Trim();
                if (ended || record[0] != ':' || record.Length % 2 == 0) { return false; }
                byte[] bytes = Enumerable.Range(0, record.Length / 2)
                    .Select(i => Convert.ToByte(record.Substring(1 + 2 * i, 2), 16)).ToArray();
                if (bytes.Length != bytes[0] + 5 || bytes.Sum(b => b) % 256 != 0) { return false; }
                ended = bytes[3] == 1;
            }
            return ended && Append("firmware " + path.Split('\\', '/').Last());
        }

        public void Reset() { Append("reset"); }

        public void Dispose() { Append("closed"); }
    }

    public class CyControlEndPoint
    {
        readonly CyFX2Device device;
        public byte Target, ReqType, Direction, ReqCode;
        public ushort Value, Index;

        internal CyControlEndPoint(CyFX2Device device) { this.device = device; }

        public bool XferData(ref byte[] buffer, ref int length)
        {
            return device.Append(string.Format("xfer {0:X2} {1}", ReqCode, BitConverter.ToString(buffer, 0, length)));
        }
    }
}
