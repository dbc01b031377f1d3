// Stand-in for the sdpApi1 library that drives the evaluation controller; the controller can't be
// had here. Only the members the program calls. The controller is the file named sdp in the folder
// named by the environment variable USB_BUS, and every call that reaches it appends one line to it.
using System;
using System.IO;

namespace sdpApi1
{
    public class SdpBase
    {
        readonly string transcript;

        protected SdpBase(string name)
        {
            string bus = Environment.GetEnvironmentVariable("USB_BUS");
            transcript = Path.Combine(bus ?? "", name);
            if (bus == null || !File.Exists(transcript)) { throw new IOException("No controller " + name + " on the bus."); }
        }

        internal void Append(string line)
        {
            if (File.Exists(transcript)) { File.AppendAllText(transcript, line + "\n"); }
        }
    }

    public class CsaController : SdpBase
    {
        public CsaController() : base("sdp") { }

        public void Unlock() { Append("unlocked"); }
    }
}

namespace sdpApi1.Generic
{
    // the session that shifts 32-bit words out to the chip
    public class Spi
    {
        readonly SdpBase controller;

        public Spi(SdpBase controller) { this.controller = controller; }

        public void Write(uint word) { controller.Append("spi " + word.ToString("X8")); }
    }

    // the pins that drive the chip, its LE among them
    public class Gpio
    {
        readonly SdpBase controller;

        public Gpio(SdpBase controller) { this.controller = controller; }

        public void Set(byte mask) { controller.Append("gpio set " + mask.ToString("X2")); }

        public void Clear(byte mask) { controller.Append("gpio clear " + mask.ToString("X2")); }
    }
}
