/*
 * Exposes serial-cable links through an abstract Connection contract and one serial implementation
 * that keeps its port settings in the application's saved settings. A caller searches with
 * BeginSearchForAddresses to fill Addresses, then calls BeginConnect, which opens a SerialPort
 * from the saved settings and registers the object in a process-wide table of open ports. Incoming
 * data reaches Receiver on the port's event thread, goes into a byte queue and a pending text
 * string, and is split into messages at each delimiter character. The Read and Peek methods drain
 * or copy those two queues. Close removes the object from the open-port table and empties both
 * queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Ports;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Security.Permissions;

namespace ComsLibrary
{
    #region Connection_Abstract
    /// <summary>
    /// Base contract for every connection type: it holds the events, raised through protected On
    /// methods so subclasses can fire them, plus the shared settings property and the abstract
    /// members each transport must supply.
    /// </summary>
    public abstract class Connection
    {
       
        /// <summary>
        /// All of the available types of connections that are managed through Coms Library.
        /// </summary>
        public enum ConnectionType { Bluetooth, SerialCable, Telnet };

        /// <summary>
        /// The structure that Coms Library will use to handle connection settings in the
        /// Connect and Search methods.
        /// </summary>
        public SerialConfiguration SerialSettings
        {
            // Each get builds a fresh SerialConfiguration from the saved settings, so changing the
            // returned object alters nothing until it is assigned back through the setter.
            get { return new SerialConfiguration(); }
            set
            {
                // The setter copies every field into the application settings and saves them at
                // once, so the next BeginConnect that reads those settings uses the new values.
                Properties.Settings.Default.PortName = value.PortName;
                Properties.Settings.Default.BaudRate = value.BaudRate;
                Properties.Settings.Default.Parity = value.Parity;
                Properties.Settings.Default.DataBits = value.DataBits;
                Properties.Settings.Default.StopBits = value.StopBits;
                Properties.Settings.Default.Handshake = value.FlowControl;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// The delegate that is called when the Coms Library receives a termination character.
        /// This is indicative of a finished message. These characters are typically carrage return
        /// and line feed, but can be set to other characters.
        /// </summary>
        /// <param name="sender">the connection object that the event was defined in</param>
        /// <param name="e">the EventArgs object that is passed with the event</param>
        public delegate void ComsEventHandler(object sender, EventArgs e);

        /// <summary>
        /// The event that you want to register to if using event driven reads. Refer
        /// to the MSDN for more information about C# events.
        /// </summary>
        public event ComsEventHandler MessageReceived;
        /// <summary>
        /// Each On method checks for subscribers before invoking, because invoking an event with no
        /// handlers would throw a NullReferenceException.
        /// </summary>
        protected virtual void OnMessageReceived(EventArgs e) { if (MessageReceived != null) MessageReceived(this, e); }

        /// <summary>
        /// The event that you want to register to if using event driven byte reads. Refer
        /// to the MSDN for more information about C# events.
        /// </summary>
        public event ComsEventHandler BytesReceived;
        protected virtual void OnBytesReceived(EventArgs e) { if (BytesReceived != null) BytesReceived(this, e); }

        /// <summary>
        /// The event that you would register to if you are using event driven search for
        /// searching for addresses. A search event is complete when there are no longer
        /// any addresses searching.
        /// </summary>
        public event ComsEventHandler SearchComplete;
        protected virtual void OnSearchComplete(EventArgs e) { if (SearchComplete != null) SearchComplete(this, e); }

        /// <summary>
        /// The event that you would register to if you are using event driven search for
        /// searching for addresses. A search event can be complete and have discovered many
        /// addresses. This will fire for each address located.
        /// </summary>
        public event ComsEventHandler SearchDiscovery;
        protected virtual void OnSearchDiscovery(EventArgs e) { if (SearchDiscovery != null) SearchDiscovery(this, e); }

        /// <summary>
        /// The event that you would register to if you are using event driven Connect for
        /// connecting to addresses. A connect event is complete when a connection has occured.
        /// </summary>
        public event ComsEventHandler ConnectFinished;
        protected virtual void OnConnectFinished(EventArgs e) { if (ConnectFinished != null) ConnectFinished(this, e); }

        /// <summary>
        /// Clears every subscriber list in one step, which is how a caller detaches all listeners
        /// before Close, since Close does not touch the events.
        /// </summary>
        public void EventsRemove()
        {
            MessageReceived = null;
            BytesReceived = null;
            SearchComplete = null;
            SearchDiscovery = null;
            ConnectFinished = null;
        }

        #region Cookie-cutter Methods

        /// <summary>
        /// Lets callers tell the transport apart without type checks; the serial class always
        /// returns SerialCable.
        /// </summary>
        public abstract ConnectionType Type { get; }

        /// <summary>
        /// The message delimiters range, that is an array of characters the library should recognise
        /// as message terminators.
        /// </summary>
        public abstract char [] MessageDelimiters { get; set; }

        /// <summary>
        /// A flag raised if a search is in progress. This will typically always be false on a bluetooth or
        /// telephone connection Connection, because the search is completed to its full extent before the
        /// BeginSearch method returns (which is why it may be useful to search using a second thread)
        /// </summary>
        public abstract bool SearchingForAddresses { get; set; }

        /// <summary>
        /// The address of the currently connected device object handled by this Connection.
        /// </summary>
        public abstract string CurrentAddress { get; set; }

        /// <summary>
        /// If there is actually a peer Connection at the moment. If this is you can establish a proper
        /// channel.
        /// </summary>
        public abstract bool IsConnected { get; } 

        /// <summary>
        /// This is the initialisation method. It begins a search subroutine, which will search for
        /// available peers. This returns a bool that informs that the search can be opened.
        /// Subscribe to the relevant event.
        /// </summary>
        public abstract bool BeginSearchForAddresses();

        /// <summary>
        /// This method has a timeout argument provided, which the search objects will sleep
        /// for this many seconds.
        /// </summary>
        public abstract bool BeginSearchForAddresses(int TimeoutSeconds);

        /// <summary>
        /// Aborts the search of connection addresses.
        /// </summary>
        public abstract bool EndSearchForAddresses();

        /// <summary>
        /// This is the method to call to connect to a device, and returns a device argument. Refer
        /// to the tutorial/guide to see how to initialise this Connection given the guide provided.
        /// </summary>
        public abstract Connection BeginConnect();

        /// <summary>
        /// This is a Connect overload that takes a port name to connect to, and 
        /// returns a device argument.
        /// </summary>
        public abstract Connection BeginConnect(string Port);

        /// <summary>
        /// Sends bytes onto the serial channel.
        /// </summary>
        /// <param name="OutboxBytes">The bytes that will be sent onto the line</param>
        public abstract bool Send(byte[] OutboxBytes);

        /// <summary>
        /// Sends a Message onto the serial channel.
        /// </summary>
        /// <param name="Message">The large string that will be sent onto the line</param>
        public abstract bool Send(string Message);

        /// <summary>
        /// Filled by the search methods. For the serial cable the key and the value are both the
        /// trimmed port name, and entries build up across searches without being removed.
        /// </summary>
        public Dictionary<string, string> Addresses = new Dictionary<string, string>();

        /// <summary>
        /// Reads the entire queue of Messages held inside the Receiver. Messages must end
        /// in the specified terminators, so once the queue is emptied.
        /// </summary>
        /// <param name="Msg">A collection of Messages demarcated in the returning array.</param>
        /// <returns>A boolean that indicates if any Messages were raised.</returns>
        public abstract bool ReadMessages(out string [] Msg);

        /// <summary>
        /// Reads the latest Message. Once retrieved this Message is removed from Memory by the
        /// library and is not accessible after calling this method. Returns false if there is
        /// no Message present.
        /// </summary>
        /// <param name="Msg">The largest Message to be held, at the bottom of the stack.</param>
        /// <returns>A boolean that asserts that a Message was raised.</returns>
        public abstract bool ReadMessage(out string Msg);

        /// <summary>
        /// Peeks at the entire amassed queue of Messages and saves them to
        /// the passed out parameter. Does not remove these Messages from the Message Queue.
        /// </summary>
        /// <param name="Msg">An array of Messages contained in the read.</param>
        /// <returns>A boolean indicating that Messages were heard.</returns>
        public abstract bool PeekMessages(out string[] Msg);

        /// <summary>
        /// If byte mode has been set, ReadBytes puts the whole content of the byte
        /// queue in the string passed, and then emptys it. So it always returns the entire
        /// queue of received bytes since the last call (of this or PeekBytes)
        /// </summary>
        /// <param name="bytes">The result of the method; the collection of read Bytes.</param>
        /// <returns>A boolean which indicates that any bytes were heard.</returns>
        public abstract bool ReadBytes(out byte[] bytes);

        /// <summary>
        /// If byte mode has been set, PeekBytes puts the whole content of the byte
        /// queue in the string passed. Returns the entire queue of received bytes since
        /// the last call (of this or ReadBytes)
        /// </summary>
        /// <param name="bytes">The result of the method; the collection of read Bytes.</param>
        /// <returns>A boolean which indicates that any bytes were heard.</returns>
        public abstract bool PeekBytes(out byte[] bytes);

        /// <summary>
        /// Returns true if a Message starting at the first data in the stream contains 
        /// the substring.
        /// </summary>
        /// <param name="substring">The substring that you wish to find in the Message</param>
        /// <returns>A boolean to indicate that it matches.</returns>
        public abstract bool FindInBuffer(string substring);
        /// <summary>
        /// Clears all data recieved so far in message queue and byte queue.
        /// </summary>
        public abstract void ClearBuffers();

        /// <summary>
        /// Closes the device Connection and tidies up the device.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Returns the number of bytes in the inbuffer
        /// </summary>
        public abstract int ByteCount { get; }

        /// <summary>
        /// Returns the number of messages in the message queue.
        /// </summary>
        public abstract int MessageCount { get; }

        /// <summary>
        /// Returns the number of devices with the same socket open as this socket.
        /// </summary>
        public abstract int AttachedDevices { get; }

        #endregion
    }
    #endregion

    #region Serial_Cable_Configuration
    /// <summary>
    /// Plain snapshot of the six saved serial settings, used to read or replace them as one group
    /// through Connection.SerialSettings.
    /// </summary>
    public class SerialConfiguration
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake FlowControl { get; set; }

        /// <summary>
        /// Reads the current saved values at construction time, so each new instance reflects
        /// whatever was last saved.
        /// </summary>
        public SerialConfiguration()
        {
            PortName = Properties.Settings.Default.PortName;
            BaudRate = Properties.Settings.Default.BaudRate;
            Parity = Properties.Settings.Default.Parity;
            DataBits = Properties.Settings.Default.DataBits;
            StopBits = Properties.Settings.Default.StopBits;
            FlowControl = Properties.Settings.Default.Handshake;
        }
    }
    #endregion

    #region Connection_Serial
    /// <summary>
    /// The class this library uses to connect over a serial cable. Connection checking should
    /// be handled through the testing of the IsConnected variable.
    /// A note about events; The event registration model is not entirely clean for this library, and
    /// so you MUST de-register any event listeners you may have before you Close the device.
    /// The Message reciever queue must be manually constructed. This means that two Methods, PeekMessages and
    /// ReadMessages must not look at the same index of the stream. This is a lazy-cleanup method, but good
    /// practice in any case.
    /// </summary>
    public class ConnectionSerialCable : Connection
    {
        /// <summary>
        /// A single SerialPort that lives as long as this object; every BeginConnect reconfigures
        /// and reopens this same instance instead of creating a new one.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Delimiters that end a message. The constructor sets carriage return and line feed as
        /// defaults, and MessageDelimiters replaces them.
        /// </summary>
        private List<char> EOMdelim = new List<char>();

        /// <summary>
        /// Private string to construct the messages.
        /// </summary>
        private string Message = "";

        /// <summary>
        /// Stream queue of incoming bytes.
        /// </summary>
        private Queue<byte> InboxBytes = new Queue<byte>();

        /// <summary>
        /// Incoming messages end in either a carrage return or line feed.
        /// </summary>
        private Queue<string> InboxMessages = new Queue<string>();

        /// <summary>
        /// Guards both queues. The readers replace the queue objects, so the queues themselves
        /// cannot serve as locks, and several readers change both queues in one step.
        /// </summary>
        private readonly object InboxLock = new object();

        /// <summary>
        /// The handler is kept in a field so that BeginConnect attaches it and Close detaches the
        /// same delegate from the port's DataReceived event.
        /// </summary>
        private SerialDataReceivedEventHandler ReceiveEvent;

        /// <summary>
        /// Static, so all serial connection objects in the process share one table of open ports,
        /// matched on each entry's ConObject.CurrentAddress.
        /// </summary>
        private static List<PortInstance> OpenPorts = new List<PortInstance>();
        /// <summary>
        /// A struct, so GetInstance returns a copy. To change a count, the code removes the old
        /// value from the list and adds the edited copy back. List.Remove finds the entry by
        /// comparing both fields.
        /// </summary>
        private struct PortInstance
        {
            public Connection ConObject;
            public int DevicesAttached;
        }

        /// <summary>
        /// Creates a Connection object that can be used to connect to and manage serial cable
        /// connections
        /// </summary>
        public ConnectionSerialCable()
        {
            // Carriage return and line feed are the defaults, so lines ending in either character
            // are split into messages with no further setup.
            EOMdelim.Add('\r');
            EOMdelim.Add('\n');
            ReceiveEvent = new SerialDataReceivedEventHandler(Receiver);
            this.SearchingForAddresses = false;
        }

        /// <summary>
        /// Returns every queued message, oldest first. It also empties the byte queue, because the
        /// bytes and the messages hold the same incoming data, so reading one view consumes the
        /// other.
        /// </summary>
        public override bool ReadMessages(out string[] Msgs)
        {
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {
                    Msgs = InboxMessages.ToArray();
                    InboxMessages.Clear();
                    InboxMessages = new Queue<string>();
                    InboxBytes.Clear();
                    InboxBytes = new Queue<byte>();
                    return true;
                }
                Msgs = null;
                return false;
            }
        }

        public override bool ReadMessage(out string Msg)
        {
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {
                    // Takes the oldest message, then drops as many bytes from the byte queue as
                    // the message has characters, keeping both views in step. Text is decoded as
                    // ASCII, one byte per character, so taking "OK\r" drops three bytes.
                    Msg = InboxMessages.Dequeue();
                    for (int i = 0; i < Msg.Length; i++)
                        if (InboxBytes.Count > 0)
                            InboxBytes.Dequeue();
                    // A queue that has been emptied is replaced with a new instance.
                    if (InboxMessages.Count == 0)
                        InboxMessages = new Queue<string>();
                    if (InboxBytes.Count == 0)
                        InboxBytes = new Queue<byte>();
                    return true;
                }
                Msg = null;
                return false;
            }
        }

        /// <summary>
        /// Copies the queued messages without removing them, so a later ReadMessages or ReadMessage
        /// still returns them.
        /// </summary>
        public override bool PeekMessages(out string[] Msg)
        {
            lock (InboxLock)
            {
                if (InboxMessages.Count > 0)
                {
                    Msg = InboxMessages.ToArray();
                    return true;
                }
                Msg = null;
                return false;
            }
        }

        /// <summary>
        /// Returns all buffered bytes and also empties the message queue, the mirror of
        /// ReadMessages, so data is not handed out a second time as messages.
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
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Copy-only view of the byte queue; nothing is removed, so ReadBytes or ReadMessages
        /// returns the same data later.
        /// </summary>
        public override bool PeekBytes(out byte[] bytes)
        {
            lock (InboxLock)
            {
                if (InboxBytes.Count > 0)
                {
                    bytes = InboxBytes.ToArray();
                    return true;
                }
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Decodes the whole byte queue as ASCII, including bytes not yet closed by a delimiter,
        /// and does an ordinal substring test. An empty substring always matches, even when the
        /// queue is empty.
        /// </summary>
        public override bool FindInBuffer(string substring)
        {
            lock (InboxLock)
            {
                byte[] mArray = InboxBytes.ToArray();
                string MessBuffer = Encoding.ASCII.GetString(mArray, 0, mArray.Length);
                if (MessBuffer.Contains(substring))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The getter returns a copy, so editing that array has no effect. The setter replaces the
        /// whole set. An empty array means Receiver never finishes a message, while bytes are still
        /// queued.
        /// </summary>
        public override char[] MessageDelimiters
        {
            get { return EOMdelim.ToArray(); }
            set
            {
                EOMdelim.Clear();
                foreach (char x in value)
                {
                    EOMdelim.Add(x);
                }
            }
        }

        public override bool SearchingForAddresses { get; set; }

        public override string CurrentAddress { get; set; }

        /// <summary>
        /// Reports the port's open state; a NullReferenceException during the check is treated as
        /// not connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                try { return _serialPort.IsOpen; }
                catch (System.NullReferenceException) { return false; }
            }
        }

        public override ConnectionType Type
        {
            get { return ConnectionType.SerialCable; }
        }

        public override int ByteCount
        {
            get { lock (InboxLock) { return InboxBytes.Count; } }
        }

        public override int MessageCount
        {
            get { lock (InboxLock) { return InboxMessages.Count; } }
        }

        /// <summary>
        /// Looks up the shared table by CurrentAddress. When no entry matches, GetInstance returns
        /// a default struct, so the result is 0.
        /// </summary>
        public override int AttachedDevices
        {
            get { return GetInstance(CurrentAddress).DevicesAttached; }
        }

        /// <summary>
        /// This search method, which doesn't take a parameter will search the entire
        /// machine to find serial cable interfaces, and produce options.
        /// </summary>
        public override bool BeginSearchForAddresses()
        {
            // The timeout is ignored by the serial search, so this passes 0.
            return BeginSearchForAddresses(0);
        }

        /// <summary>
        /// This is the method to call to begin a search for port names.
        /// The serial cable search completes before this method returns.
        /// </summary>
        /// <param name="TimeoutSeconds">Not used by the serial cable search.</param>
        public override bool BeginSearchForAddresses(int TimeoutSeconds)
        {
            SearchingForAddresses = true;
            string[] PortNames = SerialPort.GetPortNames();
            foreach (string x in PortNames)
            {
                int dt;
                string s = x;
                // Cuts trailing characters until the name ends in a digit, so a reported "COM3x"
                // is stored as "COM3", while "COM12" stays as it is.
                while (!int.TryParse(s[(s.Length - 1)].ToString(), out dt)) { s = s.Remove((s.Length - 1)); }
                // Port names already in Addresses are skipped, so repeated searches add no
                // duplicate keys.
                if (!Addresses.ContainsKey(s))
                    Addresses.Add(s, s);
            }
            SearchingForAddresses = false;
            OnSearchDiscovery(null);
            OnSearchComplete(null);
            return true;
        }


        /// <summary>
        /// This will end the search for addresses if it is enabled. May be useful for applications that
        /// cannot guarantee the discovery of a relevant connection or do not achieve discovery
        /// in a reasonable amount of time.
        /// </summary>
        /// <returns> Returns true if search has been ended </returns>
        public override bool EndSearchForAddresses()
        {
            // Only resets the flag, because the serial search has already finished by the time
            // this can be called.
            SearchingForAddresses = false;
            return true;
        }

        /// <summary>
        /// This method will connect the serial port Stream to an existing serial port,
        /// declared in the defaults setting menu for the project (by default the last
        /// entered of all coms port parameters)
        /// </summary>
        /// <returns>The connection upon use</returns>
        public override Connection BeginConnect()
        {
            // Reconnects to the port name saved by the last successful BeginConnect or by the
            // SerialSettings setter.
            return BeginConnect(Properties.Settings.Default.PortName);
        }

        /// <summary>
        /// This method will connect the serial port Stream to a 
        /// passed argument.
        /// </summary>
        /// <param name="Port">The port to connect to.</param>
        /// <returns>The connection upon use</returns>
        public override Connection BeginConnect(string Port)
        {
            // Closing first removes this object's entry from the shared table and detaches its
            // handler before the port is reconfigured.
            if (IsConnected)
            {
                Close();
            }

            try
            {
                _serialPort.PortName = Port;
                _serialPort.BaudRate = Properties.Settings.Default.BaudRate;
                _serialPort.Parity = Properties.Settings.Default.Parity;
                _serialPort.DataBits = Properties.Settings.Default.DataBits;
                _serialPort.StopBits = Properties.Settings.Default.StopBits;
                _serialPort.Handshake = Properties.Settings.Default.Handshake;
                // SerialPort timeouts are in milliseconds, so a read may wait 20 seconds and a
                // write gives up after half a second.
                _serialPort.ReadTimeout = 20000;
                _serialPort.WriteTimeout = 500;
                _serialPort.ReadBufferSize = 1024;
                // With a threshold of 1, DataReceived is raised once at least one byte is waiting,
                // so Receiver handles data in small chunks rather than whole lines.
                _serialPort.ReceivedBytesThreshold = 1;
                _serialPort.RtsEnable = false;
                _serialPort.DtrEnable = true;
                // The handler is attached before Open so no incoming data is missed once the port
                // opens.
                _serialPort.DataReceived += ReceiveEvent;
                _serialPort.Open();
                // CurrentAddress must be set before AddInstance, because AddInstance finds and
                // creates table entries by CurrentAddress. The port name is also saved as the new
                // default.
                Properties.Settings.Default.PortName = CurrentAddress = Port;
                Properties.Settings.Default.Save();
                // false in the event arguments marks a fresh connection made by this object.
                OnConnectFinished(new ConnectFinishedEventArgs(false, this));
                return AddInstance(this);
            }
            catch
            {
                #region Failed_To_Connect

                //           The port could not be opened here, so the connection already
                //           registered at this port name is offered to the user instead,
                //           and its count of attached devices is incremented.
                PortInstance pn = GetInstance(Port);
                // No connection holds this port, so the connect has failed.
                if (pn.ConObject == null)
                    return null;
                // Here the event carries true and the already registered connection. For example,
                // a second object opening COM3 while the first holds it gets the first object
                // back, and that entry's count goes from 1 to 2.
                OnConnectFinished(new ConnectFinishedEventArgs(true, (ConnectionSerialCable)pn.ConObject));
                return AddInstance(pn.ConObject);

                #endregion
            }
        }

        /// <summary>
        /// This method sends a string onto the serial port.
        /// </summary>
        /// <param name="message">The long string to place in the serial cable buffer ready
        /// to send through the serial port</param>
        public override bool Send(string message)
        {
            try
            {
                // A null message writes nothing yet still returns true. False comes only from an
                // exception, such as the port being closed or the 500 ms write timeout running
                // out.
                if (message != null && _serialPort != null)
                    _serialPort.Write(message);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// This method sends a byte array onto the serial port.
        /// </summary>
        /// <param name="OutboxBytes">The bytes to place in the serial cable buffer ready
        /// to send through the serial port</param>
        public override bool Send(byte[] OutboxBytes)
        {
            try
            {
                // An empty array writes nothing and returns true. A null array throws inside the
                // try and is reported as false.
                if (OutboxBytes.Length > 0 && _serialPort != null)
                    _serialPort.Write(OutboxBytes, 0, OutboxBytes.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method clears the inbound buffers of the Connection.
        /// </summary>
        public override void ClearBuffers()
        {
            // The queues are cleared one after the other, and text waiting for its delimiter is
            // dropped with them, so it cannot start the first message of a later session.
            lock (InboxLock)
                InboxBytes.Clear();
            lock (InboxLock)
                InboxMessages.Clear();
            Message = "";
        }

        /// <summary>
        /// This method closes and deregisters all handlers to the serial port as well
        /// as clearing the inbound buffers.
        /// To reset the class, construct a new Connection object.
        /// </summary>
        public override void Close()
        {
            // The table entry is found by the port's name and decremented or removed before the
            // handler is detached and the port closed. CurrentAddress is then blanked so the table
            // no longer matches this object.
            if (_serialPort != null)
            {
                // Only an open port is this object's own entry in the table.
                if (_serialPort.IsOpen)
                    RemoveInstance(_serialPort.PortName);
                _serialPort.DataReceived -= ReceiveEvent;
                _serialPort.Close();
                CurrentAddress = "";
            }
            // Buffers are emptied even if no port exists; the event subscribers are left in place.
            ClearBuffers();



        }

        /// <summary>
        /// Keeps the port name and the saved default in step, writing both and saving the settings
        /// at once.
        /// </summary>
        private string DefaultPort
        {
            get { return this._serialPort.PortName; }
            set { Properties.Settings.Default.PortName = this._serialPort.PortName = value; Properties.Settings.Default.Save(); }
        }

        /// <summary>
        /// Adds a table entry with a count of 1 for a new address, or raises the count of the
        /// existing entry by one. The same Con is returned unchanged.
        /// </summary>
        private Connection AddInstance(Connection Con)
        {
            PortInstance port = GetInstance(Con.CurrentAddress);
            if (port.ConObject != null)
            {
                OpenPorts.Remove(port);
                port.DevicesAttached++;
                OpenPorts.Add(port);
            }
            else
            {
                port.DevicesAttached = 1;
                port.ConObject = Con;
                OpenPorts.Add(port);
            }
            return Con;
        }

        /// <summary>
        /// Linear scan comparing each registered object's CurrentAddress. When nothing matches it
        /// returns a default PortInstance with a null ConObject and a count of 0, which callers
        /// test.
        /// </summary>
        private PortInstance GetInstance(string Address)
        {
            for (int i = 0; i < OpenPorts.Count; i++)
            {
                PortInstance port = OpenPorts[i];
                if (port.ConObject.CurrentAddress == Address)
                    return port;
            }
            return new PortInstance();
        }


        /// <summary>
        /// With more than one user the count drops by one; otherwise the entry is removed. If the
        /// address is not registered, the default struct matches nothing and the list stays
        /// unchanged.
        /// </summary>
        private void RemoveInstance(string Address)
        {
            PortInstance port = GetInstance(Address);
            if (port.DevicesAttached > 1)
            {
                OpenPorts.Remove(port);
                port.DevicesAttached--;
                OpenPorts.Add(port);
            }
            else
            {
                OpenPorts.Remove(port);
            }
        }

        /// <summary>
        /// Runs on the thread SerialPort uses for DataReceived, not on the caller's thread, so the
        /// queues are locked while being changed.
        /// </summary>
        private void Receiver(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Reads only what is buffered right now, so one call may carry part of a message,
                // one message, or several.
                int NumBytesInSerialBuffer = _serialPort.BytesToRead;
                byte[] MessageArray = new byte[NumBytesInSerialBuffer];
                if (NumBytesInSerialBuffer > 0)  // Read in the seriable buffer -> MessageArray  
                    Array.Resize(ref MessageArray, _serialPort.Read(MessageArray, 0, NumBytesInSerialBuffer));

                foreach (byte x in MessageArray)
                {
                    // BytesReceived is raised once per byte, after that byte has been queued and
                    // the lock released.
                    lock (InboxLock)
                        InboxBytes.Enqueue(x);
                    OnBytesReceived(null);
                }

                // New text is appended to Message, which carries any unfinished text from earlier
                // calls until a delimiter arrives.
                Message += Encoding.ASCII.GetString(MessageArray, 0, MessageArray.Length);
            }
            catch { }

            // Takes one copy of the delimiters so the scan uses a fixed set even if
            // MessageDelimiters is replaced meanwhile.
            char[] delims = MessageDelimiters;
            for (int i = 0; i < Message.Length; i++)
            {
                foreach (char x in delims)
                {
                    if (Message != "" && Message[i] == x)
                    {
                        // The message includes its delimiter. With pending "AB\rC", a match at
                        // index 2 queues "AB\r", raises MessageReceived, and leaves "C" waiting
                        // for more data.
                        string MessageBit = Message.Substring(0, i + 1);
                        lock (InboxLock)
                            InboxMessages.Enqueue(MessageBit);
                        OnMessageReceived(null);
                        Message = Message.Remove(0, (i + 1));
                        // The outer i++ takes -1 to 0, so the scan restarts at the front.
                        i = -1;
                        break;
                    }
                }
            }



        }

    }
    #endregion

#region ConnectFinishedEventArgs

/// <summary>
/// Sent with ConnectFinished. ConnectionExisted is false after a fresh open and true when the open
/// failed and an already registered connection was returned in ConnectionObject.
/// </summary>
public class ConnectFinishedEventArgs : EventArgs
{
    public bool ConnectionExisted { get; set; }
    public ConnectionSerialCable ConnectionObject { get; set; }

    public ConnectFinishedEventArgs(bool ConnectionAlreadyExists, ConnectionSerialCable ExistingConnection)
    {
        ConnectionExisted = ConnectionAlreadyExists;
        ConnectionObject = ExistingConnection;
    }

}
#endregion
}
