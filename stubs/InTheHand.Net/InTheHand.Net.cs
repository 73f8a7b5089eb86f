/*
 * STAND-IN for the 32feet.NET 3.x Bluetooth library and for the PC's Bluetooth radio, which these
 * machines do not have (the served 32feet 4.x has another API). It holds only the members that
 * ComsLibrary/src/ConnectionBluetooth.cs calls, in the namespaces that file imports.
 *
 * The "radio" is a setting: the environment variable LIVEWIRE318_BLUETOOTH lists the devices in range as
 * ADDRESS=NAME@HOST:PORT separated by ';', e.g. 001BB0123456=WELNONEX-318-0001@127.0.0.1:5318. A device's
 * serial port service is the TCP endpoint HOST:PORT (stubs/Detector318 listens there). Unset, there is no
 * radio: BluetoothClient throws PlatformNotSupportedException, as it does with no Bluetooth stack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>
    /// A device address: 12 hex digits, e.g. 001BB0123456.
    /// </summary>
    public sealed class BluetoothAddress
    {
        private readonly long Value;

        private BluetoothAddress(long value)
        {
            Value = value;
        }

        public static bool TryParse(string s, out BluetoothAddress result)
        {
            long value;
            result = null;
            if (s == null || s.Length != 12 || !long.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
                return false;
            result = new BluetoothAddress(value);
            return true;
        }

        public static BluetoothAddress Parse(string s)
        {
            BluetoothAddress address;
            if (!TryParse(s, out address))
                throw new FormatException("Not a Bluetooth address: " + s);
            return address;
        }

        public override string ToString()
        {
            return Value.ToString("X12", CultureInfo.InvariantCulture);
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address)
        {
            Address = address;
        }

        public BluetoothAddress Address { get; private set; }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode { PowerOff, Connectable, Discoverable }

    public class BluetoothRadio
    {
        private static readonly BluetoothRadio Primary = new BluetoothRadio();

        public static bool IsSupported { get { return StandInRadio.Present; } }

        public static BluetoothRadio PrimaryRadio { get { return IsSupported ? Primary : null; } }

        public RadioMode Mode { get; set; }
    }

    public static class BluetoothService
    {
        /// <summary>
        /// The Serial Port Profile's service class.
        /// </summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        private static readonly HashSet<string> Paired = new HashSet<string>();

        /// <summary>
        /// Pairing succeeds with any PIN for a device in range.
        /// </summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            if (StandInRadio.Find(device) == null)
                return false;
            lock (Paired)
                Paired.Add(device.ToString());
            return true;
        }

        public static bool RemoveDevice(BluetoothAddress device)
        {
            lock (Paired)
                return Paired.Remove(device.ToString());
        }

        internal static bool IsPaired(BluetoothAddress device)
        {
            lock (Paired)
                return Paired.Contains(device.ToString());
        }
    }

    /// <summary>
    /// Runs a client's inquiry on a worker thread and reports the devices found when it ends.
    /// </summary>
    public class BluetoothComponent
    {
        private readonly BluetoothClient Client;

        public BluetoothComponent(BluetoothClient client)
        {
            Client = client;
        }

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        public void DiscoverDevicesAsync(int maxDevices, bool authenticatedDevices, bool rememberedDevices, bool unknownDevices, bool discoverableOnly, object state)
        {
            Task.Run(() =>
            {
                BluetoothDeviceInfo[] devices = Client.DiscoverDevices(maxDevices, authenticatedDevices, rememberedDevices, unknownDevices);
                EventHandler<DiscoverDevicesEventArgs> handler = DiscoverDevicesComplete;
                if (handler != null)
                    handler(this, new DiscoverDevicesEventArgs(devices));
            });
        }
    }

    public class DiscoverDevicesEventArgs : EventArgs
    {
        public DiscoverDevicesEventArgs(BluetoothDeviceInfo[] devices)
        {
            Devices = devices;
        }

        public BluetoothDeviceInfo[] Devices { get; private set; }
    }

    /// <summary>
    /// The devices in range, read from LIVEWIRE318_BLUETOOTH at each use.
    /// </summary>
    internal static class StandInRadio
    {
        private const string Setting = "LIVEWIRE318_BLUETOOTH";

        internal class Device
        {
            public BluetoothAddress Address;
            public string Name;
            public string Host;
            public int Port;
        }

        public static bool Present { get { return Environment.GetEnvironmentVariable(Setting) != null; } }

        public static List<Device> Devices()
        {
            List<Device> devices = new List<Device>();
            foreach (string entry in (Environment.GetEnvironmentVariable(Setting) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // ADDRESS=NAME@HOST:PORT; entries of another form are not devices.
                int equals = entry.IndexOf('='), at = entry.LastIndexOf('@'), colon = entry.LastIndexOf(':');
                BluetoothAddress address;
                int port;
                if (equals > 0 && at > equals && colon > at
                    && BluetoothAddress.TryParse(entry.Substring(0, equals).Trim(), out address)
                    && int.TryParse(entry.Substring(colon + 1), out port))
                {
                    devices.Add(new Device { Address = address, Name = entry.Substring(equals + 1, at - equals - 1), Host = entry.Substring(at + 1, colon - at - 1), Port = port });
                }
            }
            return devices;
        }

        public static Device Find(BluetoothAddress address)
        {
            return Devices().FirstOrDefault(d => d.Address.ToString() == address.ToString());
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, string name)
        {
            DeviceAddress = address;
            DeviceName = name;
        }

        public BluetoothAddress DeviceAddress { get; private set; }

        public string DeviceName { get; private set; }

        /// <summary>
        /// Reads the device's name again from the radio.
        /// </summary>
        public void Refresh()
        {
            StandInRadio.Device device = StandInRadio.Find(DeviceAddress);
            if (device != null)
                DeviceName = device.Name;
        }

        /// <summary>
        /// The stand-in radio keeps no device store on this computer to write the name back to.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>
    /// A serial port profile connection, carried by TCP to the device's endpoint.
    /// </summary>
    public class BluetoothClient
    {
        private readonly TcpClient Tcp = new TcpClient();
        private bool Closed;

        public BluetoothClient()
        {
            if (!StandInRadio.Present)
                throw new PlatformNotSupportedException("No supported Bluetooth protocol stack found.");
            InquiryLength = TimeSpan.FromSeconds(10);
        }

        public TimeSpan InquiryLength { get; set; }

        public BluetoothEndPoint RemoteEndPoint { get; private set; }

        public bool Connected { get { return !Closed && Tcp.Connected; } }

        public int Available
        {
            get
            {
                if (Closed)
                    throw new ObjectDisposedException(GetType().FullName);
                return Tcp.Connected ? Tcp.Available : 0;
            }
        }

        /// <summary>
        /// An inquiry: it lasts InquiryLength, then lists the devices in range, or only the paired
        /// ones when unknown devices are not asked for.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            Thread.Sleep(InquiryLength);
            return StandInRadio.Devices()
                .Where(d => unknown || BluetoothSecurity.IsPaired(d.Address))
                .Take(maxDevices)
                .Select(d => new BluetoothDeviceInfo(d.Address, d.Name))
                .ToArray();
        }

        public string GetRemoteMachineName(BluetoothAddress device)
        {
            StandInRadio.Device found = StandInRadio.Find(device);
            if (found == null)
                throw new SocketException((int)SocketError.HostNotFound);
            return found.Name;
        }

        /// <summary>
        /// Opens the TCP connection to the device's endpoint and calls back once it is open or has
        /// failed; Connected tells which.
        /// </summary>
        public IAsyncResult BeginConnect(BluetoothAddress remoteAddress, Guid service, AsyncCallback requestCallback, object state)
        {
            StandInRadio.Device device = StandInRadio.Find(remoteAddress);
            if (device == null)
                throw new SocketException((int)SocketError.HostNotFound);
            RemoteEndPoint = new BluetoothEndPoint(remoteAddress);

            Task finished = Tcp.ConnectAsync(device.Host, device.Port).ContinueWith((connect, s) => { _ = connect.Exception; }, state);
            finished.ContinueWith(requestCallback.Invoke);
            return finished;
        }

        public NetworkStream GetStream()
        {
            return Tcp.GetStream();
        }

        public void Close()
        {
            Closed = true;
            Tcp.Close();
        }
    }
}
