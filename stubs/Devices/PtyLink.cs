// Stand-in device plumbing: a serial pseudo-terminal made by socat, whose other end is this
// process's pipe to socat. Bytes the program writes to the port arrive on Input; bytes written to
// Output arrive at the program.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Devices
{
    public sealed class PtyLink : IDisposable
    {
        private readonly Process _socat;

        public string PortPath { get; }
        public Stream Input => _socat.StandardOutput.BaseStream;
        public Stream Output => _socat.StandardInput.BaseStream;

        /// <summary>
        /// Starts socat with a raw pty linked at portPath (for example /dev/ttyUSB0, which Mono's
        /// SerialPort.GetPortNames lists) and waits until the link exists.
        /// </summary>
        public PtyLink(string portPath)
        {
            PortPath = portPath;
            if (File.Exists(portPath)) File.Delete(portPath);
            _socat = Process.Start(new ProcessStartInfo("socat", "-b 4096 pty,raw,echo=0,link=" + portPath + " STDIO")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            for (int i = 0; i < 100 && !File.Exists(portPath); i++) Thread.Sleep(20);
            if (!File.Exists(portPath)) throw new IOException("socat did not create " + portPath);
        }

        /// <summary>
        /// Reads one byte, or -1 when the link closed.
        /// </summary>
        public int ReadByte() => Input.ReadByte();

        public void Write(byte[] data)
        {
            Output.Write(data, 0, data.Length);
            Output.Flush();
        }

        public void Dispose()
        {
            try { if (!_socat.HasExited) _socat.Kill(); _socat.WaitForExit(1000); } catch (InvalidOperationException) { }
            _socat.Dispose();
            // A killed socat leaves its link behind, pointing at a pty that may be reused.
            if (File.Exists(PortPath)) File.Delete(PortPath);
        }
    }
}
