using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Livewire318.Tests
{
    /// <summary>
    /// Test helpers for the far end of a link: devices put in range of the stand-in radio, loopback
    /// listeners, and waiting for what arrives.
    /// </summary>
    static class Links
    {
        private static readonly object RadioLock = new object();

        /// <summary>
        /// Adds a device at 127.0.0.1:port to LIVEWIRE318_BLUETOOTH and returns its address. Devices
        /// are only ever added, so tests running side by side keep each other's.
        /// </summary>
        public static string AddBluetoothDevice(string name, int port)
        {
            string address = (0x001BB0000000L + port).ToString("X12");
            lock (RadioLock)
            {
                string devices = Environment.GetEnvironmentVariable("LIVEWIRE318_BLUETOOTH");
                Environment.SetEnvironmentVariable("LIVEWIRE318_BLUETOOTH", (devices == null ? "" : devices + ";") + address + "=" + name + "@127.0.0.1:" + port);
            }
            return address;
        }

        public static TcpListener Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        public static int Port(this TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Reads from the device's side of a link until the text read ends with the given end.
        /// </summary>
        public static string ReadUntil(Stream stream, string end)
        {
            StringBuilder text = new StringBuilder();
            stream.ReadTimeout = 5000;
            while (!text.ToString().EndsWith(end))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    break;
                text.Append((char)b);
            }
            return text.ToString();
        }

        public static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
