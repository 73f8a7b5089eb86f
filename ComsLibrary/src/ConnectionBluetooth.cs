/*****************************************************************
 * File name: ConnectionBluetooth.cs
 * 
 * Purpose:
 * 
 * This file contains the definition of the ConnectionBluetooth class which implements the Connection interface. This allow the connection class to 
 * use a bluetooth protocol when connected to a robot.
 * 
 * *****************************************************************/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using System.ComponentModel;

//Bluetooth library
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace ComsLibrary
{
    /// <summary>
    /// Bluetooth serial-port connection built on 32feet.NET. BeginSearchForAddresses runs repeated
    /// device inquiries, whose completion handlers fill Addresses and restart the inquiry until the
    /// timeout budget runs out. BeginConnect pairs with the device and connects asynchronously, and
    /// the receive callback keeps reading the stream into byte and message queues that work like
    /// the telnet class's. The callbacks run on library threads, so the queues are accessed under
    /// locks.
    /// </summary>
    public class ConnectionBluetooth : Connection
    {
         //_Members
        private List<char> EOMdelim = new List<char>();

        //Bluetooth Managment members
        private BluetoothClient client;
        /// <summary>
        /// Wraps client for asynchronous discovery; InitBluetooth wires its completion event to
        /// AddressFound and SearchComplete.
        /// </summary>
        private BluetoothComponent Search;
        /// <summary>
        /// Obtained from the client once the connection is made; it is null before that, which both
        /// Send overloads check.
        /// </summary>
        private System.Net.Sockets.NetworkStream _bluetoothStream;

        //Searching
        //Search Control flags
        private bool IgnoreSearch { get; set; }
        /// <summary>
        /// Remaining search budget in seconds; SearchComplete subtracts 10 for each finished
        /// inquiry.
        /// </summary>
        private int SearchTimeout = 0;


        /// <summary>
        /// Read target for BeginRead. Only one read is pending at a time, because Receiver starts
        /// the next one only after copying this buffer out.
        /// </summary>
        private byte[] RXBuffer = new byte[4096];
        /// <summary>
        /// Text received since the last delimiter; it survives across reads so a message can arrive
        /// in pieces.
        /// </summary>
        private String Message = "";
        private Queue<byte> InboxBytes = new Queue<byte>();
        private Queue<String> InboxMessages = new Queue<String>();
        /// <summary>
        /// Guards both queues. The readers replace the queue objects, so the queues themselves
        /// cannot serve as locks, and several readers change both queues in one step.
        /// </summary>
        private readonly object InboxLock = new object();

        //Perform network init as soon as this class is created
        public ConnectionBluetooth()
        {
            //Add default EOM/EOL chars
            EOMdelim.Add('\r');
            // '\r' and '\n' both end a message, so "\r\n" yields two messages, the second being
            // "\n".
            EOMdelim.Add('\n');

            //Clear the search variable
            SearchingForAddresses = false;

            //Initialize the bluetooth classes and start scan to monitor for new connections.
            try
            {
                // Creating the client fails with PlatformNotSupportedException when no usable
                // Bluetooth stack is present, so constructing this class can throw.
                InitBluetooth();
            }
            catch (PlatformNotSupportedException e)
            {
                throw new PlatformNotSupportedException(e.ToString());
            }
        }

        //BeginSearchForAddresses() function initiates an asynchronous search for addresses. Paired robot devices are cleared on a background worker
        //while the discovery runs.

        //After the search, the addressess attribute will be a list of bluetooth addresses that are available for connection.
        public override bool BeginSearchForAddresses()
        {
            // 3600 seconds at 10 seconds per inquiry allows up to 360 inquiry rounds before the
            // search ends by itself.
            return BeginSearchForAddresses(3600); //Default 3600 seconds, 1 hour
        }
        public override bool BeginSearchForAddresses(int TimeoutSeconds)
        {
            // Checked before any radio access, so a machine without a radio gets an IOException
            // rather than a failure inside the library.
            if (!BluetoothRadio.IsSupported)
                throw new System.IO.IOException("Unsupported or not connected Bluetooth device.");

            SearchTimeout = TimeoutSeconds;
            // Switches the local radio to discoverable for the whole search; it is not switched
            // back here.
            BluetoothRadio.PrimaryRadio.Mode = RadioMode.Discoverable;

                    // Removing old pairings runs on a background thread in parallel with
                    // discovery, so a matching device can lose its pairing at any point during the
                    // search.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(delegate(object a, DoWorkEventArgs b)
                    {
                        ClearPairedDevices();
                    });
                    worker.RunWorkerAsync();

                // Clearing the flag re-enables AddressFound and SearchComplete after an earlier
                // EndSearchForAddresses.
                IgnoreSearch = false;
                // Each inquiry lasts about ten seconds, which matches the 10 subtracted from
                // SearchTimeout per round.
                client.InquiryLength = new TimeSpan(0, 0, 10);
                // Only starts the inquiry; results arrive through DiscoverDevicesComplete.
                Search.DiscoverDevicesAsync(255, false, false, true, false, null);
                SearchingForAddresses = true;

            return true;
        }
        /// <summary>
        /// A running inquiry is not cancelled. Setting IgnoreSearch makes both completion handlers
        /// skip its results, and because SearchComplete is what starts the next round, the chain of
        /// inquiries stops after the current one.
        /// </summary>
        public override bool EndSearchForAddresses()
        {
            //Ignore any currently running async search
            IgnoreSearch = true;

            SearchingForAddresses = false;
            // Raised directly here because SearchComplete will not raise it once IgnoreSearch is
            // set.
            OnSearchComplete(null);
            return true;
        }

        //BeginConnect function connects to a robot either passed the address string or the known default address. This function then
        //returns a Connection reference and performs further communication with the robot in an asynchronous mannor. The class fires connection
        //finished event handlers when a :connection and startup sequence has finished. 

        //This functions makes reference to the assisting functions AsyncConnectFinished and WaitForRXData.

        //Bluetooth addresses have no IP or port associated with them, follow the format 001B_B0123456
        public override Connection BeginConnect()
        {
            // Uses the MAC saved by AsyncConnectFinished; an empty or missing value means there
            // was no earlier connection, and null is returned.
            if (Properties.Settings.Default.LastBluetoothMac != "" && Properties.Settings.Default.LastBluetoothMac != null)
                return BeginConnect(Properties.Settings.Default.LastBluetoothMac);
            else
                return null;

        }
        public override Connection BeginConnect(String Address)
        {
            BluetoothAddress RemoteAddress;
            // An unparsable address returns null before any pairing is changed.
            if (!BluetoothAddress.TryParse(Address, out RemoteAddress))
                return null;

            //Make sure we are not already paired first.
            try
            {
                // Any existing pairing is removed first so the pair request below starts from an
                // unpaired state; the exception raised when no pairing exists is ignored.
                BluetoothSecurity.RemoveDevice(RemoteAddress);
            }
            catch { } //Remove will fail if not exisitng, ignore this.

            //Make sure the previous client has been reinitialized to fix disconnection crashes
            try
            {
                // Reading Available on a closed client throws ObjectDisposedException; in that
                // case InitBluetooth builds a new client and search component, because Close
                // closes the old client.
                int alive = client.Available;
            }
            catch (ObjectDisposedException)
            {
                InitBluetooth();
            }

            //Start a secure read
            try
            {
                //Pair device through code
                //Generic bond password 1452 can be used in all robot cases
                BluetoothSecurity.PairRequest(RemoteAddress, "1452");

                //Asynchronous client connect
                client.BeginConnect(RemoteAddress, BluetoothService.SerialPort, new AsyncCallback(AsyncConnectFinished), this);


            }
            catch
            {
                // Any exception while pairing or starting the connect returns null.
                return null;
            }


            // Returned before the link is up; the connect-finished event or IsConnected tells the
            // caller when it can send.
            return this;
        }

        //Send function takes a message in format of Bytes and sends it across the bluetooth network.
        public override bool Send(byte[] OutboxBytes)
        {
            try
            {
                // Returns true whenever no exception occurs, including when the array is empty or
                // no stream is open yet; in those cases nothing is written. A null array throws
                // inside the try and gives false.
                if (OutboxBytes.Length > 0 && _bluetoothStream != null)
                {
                    _bluetoothStream.Write(OutboxBytes, 0, OutboxBytes.Length);
                }

                return true;
            }
            catch { return false; }
        }

        //Send function takes a message in format of a string and sends it across the bluetooth network.
        public override bool Send(String message)
        {
            try
            {
                // Unlike the byte overload, this one also requires IsConnected, and it returns
                // false when nothing was written.
                if (message != null && _bluetoothStream != null && IsConnected)
                {
                    // ASCII encoding turns characters above 127 into '?'.
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    Byte[] sendBytes = encoding.GetBytes(message);

                    _bluetoothStream.Write(sendBytes, 0, sendBytes.Length);
                    return true;
                }
            }
            catch { }
            return false;
        }

        //ClearBuffers function, clears the RX buffers from the current connection
        public override void ClearBuffers()
        {
            // One queue is cleared at a time, the same way Receiver fills them. Text waiting for
            // its delimiter is dropped too, so it cannot start the first message of a later
            // connection.
            lock (InboxLock)
            {
                InboxBytes.Clear();
            }
            lock (InboxLock)
            {
                InboxMessages.Clear();
            }
            Message = "";
        }

        //Close function attempts to close the selected connection. This is done through the network level bindings.
        public override void Close()
        {
            // Only a connected client is closed; on the next connect, BeginConnect detects the
            // closed client and rebuilds it.
            if (client != null && client.Connected)
            {
                _bluetoothStream.Close();
                client.Close();
                this.CurrentAddress = "";
                EventsRemove();
            }
            // Both queues are cleared in every case, so unread data is discarded.
            ClearBuffers();
        }


        //Class Properties

        //Properties of the form getvar() provide the Connection specific information. These include the address of the current robot connected, a list of currently found robot addresses,
        //a property name used to used  distiguish variations of a robot like the 1300 from the 2333, Different firmware versions on the same/similar robot, etc...
        //The name of the connection protocol currently in use. The number of bytes still waiting to be processed in the current buffer so the user can take apporpriate action, and many others.

        public override bool ReadMessages(out String[] Msgs)
        {
            // Hands out every message and discards all raw bytes, keeping the byte view and the
            // message view in step.
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {
                    Msgs = InboxMessages.ToArray();
                    this.InboxMessages.Clear();
                    this.InboxMessages = new Queue<string>();
                    this.InboxBytes.Clear();
                    this.InboxBytes = new Queue<byte>();

                    return true;
                }
                else
                    Msgs = null;
            }
            return false;
        }
        /// <summary>
        /// Removes the oldest message plus one byte per character from the front of InboxBytes; the
        /// Count check stops the byte removal early once InboxBytes is empty.
        /// </summary>
        public override bool ReadMessage(out string Msg)
        {
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {
                    //Grab the first message in the queue
                    Msg = InboxMessages.Dequeue();

                    for (int i = 0; i < Msg.Length; i++)
                    {
                        if (InboxBytes.Count > 0)
                            InboxBytes.Dequeue();
                    }

                    if (InboxMessages.Count == 0)
                        this.InboxMessages = new Queue<string>();
                    if (InboxBytes.Count == 0)
                        this.InboxBytes = new Queue<byte>();

                    return true;
                }
                else
                    Msg = null;
            }
            return false;
        }
        /// <summary>
        /// Copy of the queued messages; nothing is removed.
        /// </summary>
        public override bool PeekMessages(out String[] Msg)
        {
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {

                    Msg = InboxMessages.ToArray();

                    return true;
                }
                else
                    Msg = null;
            }
            return false;
        }
        /// <summary>
        /// Returns every buffered byte and also discards the messages, the mirror image of
        /// ReadMessages.
        /// </summary>
        public override bool ReadBytes(out byte[] bytes)
        {
            lock (InboxLock)
            {
                if (InboxBytes.Count > 0)
                {
                    bytes = InboxBytes.ToArray();
                    InboxBytes.Clear();
                    InboxBytes = new Queue<byte>();

                    InboxMessages.Clear();
                    InboxMessages = new Queue<string>();

                    return true;
                }
                else
                    bytes = null;
            }
            return false;
        }
        public override bool PeekBytes(out byte[] bytes)
        {
            lock (InboxLock)
            {
                if (InboxBytes.Count > 0)
                {
                    bytes = InboxBytes.ToArray();
                    return true;
                }
                else
                    bytes = null;
            }
            return false;
        }
        /// <summary>
        /// Decodes the whole byte buffer as ASCII and searches it, so text not yet ended by a
        /// delimiter is found too.
        /// </summary>
        public override bool FindInBuffer(string substring)
        {
            lock (InboxLock)
            {
                byte[] bytes = this.InboxBytes.ToArray();
                String enc = Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                return (enc.Contains(substring));
            }
        }
        public override ConnectionType Type { get { return ConnectionType.Bluetooth; } }
        /// <summary>
        /// The getter returns a copy; the setter replaces the whole list, and the next Receiver
        /// pass splits with the new set.
        /// </summary>
        public override char[] MessageDelimiters { get { return EOMdelim.ToArray(); } set { EOMdelim.Clear(); foreach (Char val in value) EOMdelim.Add(val); } }
        public override bool SearchingForAddresses { get; set; }
        public override String CurrentAddress { get; set;}
        /// <summary>
        /// A null client reports false rather than throwing.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                try
                {
                    return client.Connected;
                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Always 1 for this connection type.
        /// </summary>
        public override int AttachedDevices { get { return 1; } }
        public override int ByteCount { get { lock (InboxLock) { return InboxBytes.Count; } } }
        public override int MessageCount { get { lock (InboxLock) { return InboxMessages.Count; } } }


        #region Private Functions
        // Initialize Network
        private void InitBluetooth()
        {
            // Builds a new client and search component and subscribes AddressFound before
            // SearchComplete. A multicast event calls handlers in that order, so each finished
            // inquiry first rebuilds Addresses and then counts down and restarts the search.
            try
            {
                client = new BluetoothClient();
                Search = new BluetoothComponent(client);
                Search.DiscoverDevicesComplete += new EventHandler<DiscoverDevicesEventArgs>(AddressFound);
                Search.DiscoverDevicesComplete += new EventHandler<DiscoverDevicesEventArgs>(SearchComplete);
            }
            //Throw a generic exception if there is no bluetooth module available
            catch(PlatformNotSupportedException e)
            {
                // Re-raised with the original exception's text as the message.
                throw new PlatformNotSupportedException(e.ToString());
            }
        }

        //Clear paired devices
        //Clear all bluetooth paired devices, if any are paired, this can be dangerous and the user should be aware of it, only unknown but already paired devices 
        //are ones that have been bonded with the "connected" function and will be ones that were just detected and already ones that are bonded on the previous Linux / Mac implementations
        private void ClearPairedDevices()
        {
            // Uses its own client with a one-second inquiry, so the main client's settings are
            // left untouched.
            InTheHand.Net.Sockets.BluetoothClient local = new InTheHand.Net.Sockets.BluetoothClient();
            local.InquiryLength = new TimeSpan(0, 0, 1);
            // This call blocks the background thread until the inquiry returns.
            InTheHand.Net.Sockets.BluetoothDeviceInfo[] local_devices = local.DiscoverDevices(255, true, true, false);

            foreach (BluetoothDeviceInfo device in local_devices)
            {
                // Only devices whose name starts with this prefix are unpaired; all other pairings
                // are left in place, and a failed removal is ignored.
                if (device.DeviceName.StartsWith("WELNONEX")) // Cause those are AGDs
                {
                    try
                    {
                        BluetoothSecurity.RemoveDevice(device.DeviceAddress);
                    }
                    catch { }
                }
            }
            local.Close();
        }

        //Each device discovered during the scan is added to the list of addresses in the AddAddress function, which replaces names that are still
        //mac addresses with the remote machine name when it can be obtained.

        private void AddressFound(object sender, DiscoverDevicesEventArgs e)
        {
            // Results are dropped once EndSearchForAddresses has set IgnoreSearch.
            if (!IgnoreSearch)
            {
                InTheHand.Net.Sockets.BluetoothDeviceInfo[] infos = e.Devices;
                // Addresses is emptied on every inquiry, so it lists only the devices reported by
                // the latest round; SearchComplete then passes the same devices through AddAddress
                // again.
                Addresses.Clear();

                //Add each device to the list
                foreach (InTheHand.Net.Sockets.BluetoothDeviceInfo device in infos)
                {
                    AddAddress(device);
                }

                //Fire User Complete
                OnSearchDiscovery(null);
            }
        }
        /// <summary>
        /// Entries are keyed by the device address string. The value is a display name, upgraded
        /// from a MAC-looking name to the remote machine name when one can be fetched.
        /// </summary>
        private void AddAddress(BluetoothDeviceInfo BluetoothDevice)
        {
            String Address = BluetoothDevice.DeviceAddress.ToString();
            String FoundName = BluetoothDevice.DeviceName;
            String PreviousName = "";

            //Attempt a dictionary caching until no mac address is obtained
            if (Addresses.TryGetValue(Address, out PreviousName))
            {
                // An existing entry is rewritten only while its stored name still looks like a
                // MAC; a real name is kept.
                if (IsMacAddr(PreviousName))
                {
                    //This address was already previously added and already updated
                    if (IsMacAddr(FoundName))
                    {
                        BluetoothAddress RemoteAddress = BluetoothAddress.Parse(Address);
                        // GetRemoteMachineName queries the remote device, so this call blocks the
                        // event thread while the query runs.
                        FoundName = client.GetRemoteMachineName(RemoteAddress);
                    }

                    Addresses[Address] = FoundName;
                }
            }
            else
            {

                if (IsMacAddr(FoundName))
                {
                    BluetoothAddress RemoteAddress = BluetoothAddress.Parse(Address);
                    FoundName = client.GetRemoteMachineName(RemoteAddress);

                    // If the name still looks like a MAC, the device info is refreshed and
                    // updated, but FoundName keeps the MAC-like value, so a later pass through the
                    // first branch can replace it.
                    if (IsMacAddr(FoundName)) //for some reason, message passing doesn't work properly the first time.
                    {
                        BluetoothDevice.Refresh();
                        BluetoothDevice.Update();
                    }
                }

                if (!Addresses.ContainsKey(Address))
                    Addresses.Add(Address, FoundName);
            }
        }
        private bool IsMacAddr(string value)
        {
            // The pattern is not anchored, so a name counts as MAC-like when any part of it holds
            // six groups of two hex-like characters, e.g. "00:1B:B0:12:34:56", or the same
            // characters separated by '-' or by nothing.
            string macAddressPattern = @"((?:(\d{1,2}|[a-fA-F]{1,2}){2})(?::|-*)){6}";
            return Regex.IsMatch(value, macAddressPattern);
        }

        //After the callback to the host bluetooth stack finishes with a bluetooth scan it will call this function with the list of all bluetooth devices. It then enters every found device through AddAddress,
        //lowers the search timeout by 10 seconds and starts another scan. When the timeout runs out Searching = false and Search_Completed is fired to indicate search completion.

        private void SearchComplete(object sender, DiscoverDevicesEventArgs e)
        {
            // Runs after AddressFound for the same finished inquiry.
            if (!IgnoreSearch)
            {
                BluetoothDeviceInfo[] infos = e.Devices;

                foreach (BluetoothDeviceInfo device in infos)
                {
                    AddAddress(device);
                }

                OnSearchDiscovery(null);

                // Example: TimeoutSeconds 25 becomes 15 after the first round, 5 after the second
                // and -5 after the third, which ends the search after three inquiries.
                SearchTimeout = SearchTimeout - 10;
                if (SearchTimeout <= 0)
                    SearchingForAddresses = false;

                if (SearchingForAddresses)
                {
                    // The restart passes a different final flag than the first call. The chain
                    // continues until the budget is spent or IgnoreSearch is set.
                    Search.DiscoverDevicesAsync(255, false, false, true, true, null);
                }
                else
                {
                    SearchingForAddresses = false;
                    // OnSearchComplete is raised only here or in EndSearchForAddresses.
                    OnSearchComplete(null);
                }
            }
        }

        //verified async call finished, enqueue message to display user and start new data monitoring
        private void AsyncConnectFinished(IAsyncResult result)
        {
            // AsyncState is the instance passed to client.BeginConnect, so connection and this are
            // the same object.
            ConnectionBluetooth connection = (ConnectionBluetooth)result.AsyncState;

            try
            {
                // Any exception while reading the endpoint or opening the stream is swallowed,
                // which leaves no stream and no read loop.
                if (result.IsCompleted)
                {
                    //Connecting is completed
                    Properties.Settings.Default.LastBluetoothMac = CurrentAddress = connection.client.RemoteEndPoint.Address.ToString();
                    // Persisting the MAC lets the parameterless BeginConnect reconnect to this
                    // device.
                    Properties.Settings.Default.Save();

                    connection._bluetoothStream = connection.client.GetStream();
                    connection.WaitForRXData();
                }
            }
            catch
            {
            }

            // Raised whether or not the connect succeeded, so listeners should check IsConnected.
            connection.OnConnectFinished(null);
        }
        private void WaitForRXData()
        {
            // Only one read is pending at a time; Receiver starts the next one only after it has
            // consumed this buffer.
            _bluetoothStream.BeginRead(RXBuffer, 0, RXBuffer.Length, new AsyncCallback(Receiver), this);
        }
        private void Receiver(IAsyncResult result)
        {
            ConnectionBluetooth connection = (ConnectionBluetooth)result.AsyncState;

            try
            {
                // Zero bytes means the remote side ended the stream.
                int read_in = connection._bluetoothStream.EndRead(result);
                if (read_in > 0)
                {
                    for (int x = 0; x < read_in; x++)
                    {
                        lock (InboxLock)
                        {
                            connection.InboxBytes.Enqueue(connection.RXBuffer[x]);
                        }
                    }
                    // Raised once per read, whereas the telnet receiver raises it once per byte.
                    OnBytesReceived(null);
                    connection.Message += Encoding.ASCII.GetString(connection.RXBuffer, 0, read_in);

                }
                else
                {
                    //Client has disconnected
                    connection._bluetoothStream.Close();
                }
            }
            catch
            {
                // Any read failure closes the stream; the split below still runs on text that was
                // already accumulated.
                connection._bluetoothStream.Close();
            }

            // Same splitting as the telnet receiver: each delimiter ends a message that keeps the
            // delimiter, e.g. "A\rB" queues "A\r" and leaves "B" waiting for more data.
            char[] endMessageChars = connection.MessageDelimiters;
            for (int x = 0; x < connection.Message.Length; x++)
            {
                for (int y = 0; y < endMessageChars.Length; y++)
                {
                    if (connection.Message != "" && connection.Message[x] == endMessageChars[y])
                    {
                        //Message[x] is equal to the EndofMessage character, dequeue message and start a new one.
                        String message = connection.Message.Substring(0, x + 1);
                        lock (InboxLock)
                        {
                            connection.InboxMessages.Enqueue(message);
                        }
                        OnMessageReceived(null);

                        connection.Message = connection.Message.Remove(0, x + 1);

                        // Scanning restarts at the front of the shortened string after each cut:
                        // the outer x++ takes -1 to 0.
                        x = -1;//reset x
                        break;
                    }
                }
            }

            // The next read is started only while the client still reports connected; otherwise
            // the receive loop ends here.
            if (connection.client.Connected)
                connection.WaitForRXData();
        }
        #endregion


    }
}
