/*****************************************************************
 * File name: ConnectionTelnet.cs
 * 
 * Purpose:
 * 
 * This file contains the definition of the ConnectionTelnet class which implements the Connection interface. This allow the connection class to 
 * use a telnet protocol when connected to a robot.
 * 
 * *****************************************************************/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.Net.Sockets;

namespace ComsLibrary
{
    /// <summary>
    /// Telnet-style connection over a plain TCP socket. BeginConnect starts an asynchronous
    /// connect, and AsyncConnectFinished records the "ip:port" address and arms the first read.
    /// Receiver keeps re-arming reads while it appends each chunk both to a byte queue and to a
    /// text accumulator, which is cut into messages at any delimiter character. The Read and Peek
    /// methods drain or copy those two queues under locks, because Receiver runs on a socket
    /// callback thread.
    /// </summary>
    public class ConnectionTelnet : Connection
    {
        //Private search variables
        //The search function lists the addresses of the connections currently held open by this library, each stored under its own address.

        //Connection quickly loses sight of the network sockets found during a search, so this data is stored in a global static variable, accessible
        //by any part of the application. This list holds any connection/robot specific information as well. such as number of connections (always 1 for telnet)
        private struct ConnectionInstance
        {
            /// <summary>
            /// DevicesAttached counts how many times the same address was registered through
            /// AddInstance; a new entry starts at 1.
            /// </summary>
            public Connection ConObject; public int DevicesAttached;
        }
        /// <summary>
        /// Static, so the registry is shared by every ConnectionTelnet in the process;
        /// BeginSearchForAddresses reports from it and AttachedDevices reads from it.
        /// </summary>
        private static List<ConnectionInstance> OpenConnections = new List<ConnectionInstance>();

        //Local variable declarations
        //These are all of the classes variables

        //Socket management variables
        private Socket _socket;
        /// <summary>
        /// Created fresh for each connect attempt; it carries the socket in UserToken and the
        /// completion handler AsyncConnectFinished.
        /// </summary>
        private SocketAsyncEventArgs _socketArgs;

        //EOM/EOL delimiter, EOM is conditional checking of a received message to see if it has a particular character sequence, EOL is the command that is sent to a device
        //as an acknowledge of message completion and is device specific.
        private List<char> EOMdelim = new List<char> ();

        //Message storage and properties
        //Message holder variable, this holds messages as they arrive until they are seen as complete then they are queued in the received message Queue.
        //Received message queue
        //Received byte queue
        //Telnet don't really use buffers, but global variables used in sockets to handle the received information, all received info pulled from here

        private String Message = "";
        /// <summary>
        /// Holds every received byte in arrival order. ReadMessage removes one byte per character
        /// of the message it returns, which keeps this queue aligned with InboxMessages because
        /// ASCII decoding maps each byte to one char.
        /// </summary>
        private Queue<byte> InboxBytes = new Queue<byte>();
        /// <summary>
        /// Complete messages, each ending with its delimiter character; text after the last
        /// delimiter waits in Message until more data arrives.
        /// </summary>
        private Queue<String> InboxMessages = new Queue<String>();
        /// <summary>
        /// Guards both queues. The readers replace the queue objects, so the queues themselves
        /// cannot serve as locks, and several readers change both queues in one step.
        /// </summary>
        private readonly object InboxLock = new object();
        /// <summary>
        /// Receive target for BeginReceive. Only one read is outstanding at a time, since Receiver
        /// re-arms it only after copying the received bytes out, so a chunk is never overwritten
        /// while it is being processed.
        /// </summary>
        public byte[] DataBuffer = new byte[1024];
        /// <summary>
        /// Built once in the constructor so every read reuses the same Receiver delegate.
        /// </summary>
        private AsyncCallback RxCallback;

        //Class Construction
        public ConnectionTelnet()
        {
            //Add default EOM/EOL chars
            EOMdelim.Add('\r');
            // With both '\r' and '\n' as delimiters, a "\r\n" line ending yields two messages (see
            // Receiver).
            EOMdelim.Add('\n');

            //Set the async callback
            RxCallback = new AsyncCallback(Receiver);

            //Clear the search variable
            SearchingForAddresses = false;
        }

        //BeginSearchForAddresses function initiates and finishes the search for addresses. It does not scan the network,
        //it adds the address of every open telnet connection to the addresses dictionary and fires the discovery and complete events.

        public override bool BeginSearchForAddresses()
        {
            // Delegates with a zero timeout, which the overload does not use anyway.
            return BeginSearchForAddresses(0);
        }
        /// <summary>
        /// Completes synchronously: TimeoutSeconds is ignored, and both the discovery and the
        /// complete events fire with a null argument before this returns.
        /// </summary>
        public override bool BeginSearchForAddresses(int TimeoutSeconds)
        {
            SearchingForAddresses = true;

            // Each open connection's CurrentAddress ("ip:port" once connected) is used as both the
            // key and the display name.
            foreach (ConnectionInstance instance in OpenConnections)
            {
                string Address = instance.ConObject.CurrentAddress;

                Addresses[Address] = Address;
            }
            SearchingForAddresses = false;

            OnSearchDiscovery(null);
            OnSearchComplete(null);

            return true;
        }
        public override bool EndSearchForAddresses()
        {
            // Nothing runs asynchronously for a telnet search, so ending it only clears the flag.
            SearchingForAddresses = false;
            return true;
        }

        //BeginConnect function connects to a robot either passed the address string or the known default address. This function then
        //returns a Connection reference and performs further asynchronous connection activities. The OnConnectFinished event handler
        //is fired when the connection has finished attaching and performing basic intialization.

        //This functions makes reference to the assisting functions AsyncConnectFinished and WaitForData.

        //The default address for this object is the last address connected to, kept in the settings.
        public override Connection BeginConnect()
        {
            // Uses the last address saved by AsyncConnectFinished; with no saved address there is
            // nothing to connect to, and null is returned.
            if (Properties.Settings.Default.LastIPAddress != null)
                return BeginConnect(Properties.Settings.Default.LastIPAddress);
            return null;
        }
        public override Connection BeginConnect(String Address)
        {
            //verify any past connection is closed
            if (IsConnected)
                Close();

            //split the array by : and get address and port
            try
            {
                string[] addrs = Address.Split(':');
                IPAddress ipaddr = null;
                int port = -1;

                //as long as the ip and the port are formatted correctly
                if (addrs.Length > 1 && IPAddress.TryParse(addrs[0], out ipaddr) && int.TryParse(addrs[1], out port))
                {
                    //create a remote end point and open a telnet socket, assign the file socket to the current instance address.
                    IPEndPoint remoteEndPoint = new IPEndPoint(ipaddr, port);
                    // Always an IPv4 TCP socket, matching AddressFamily.InterNetwork for the
                    // parsed endpoint.
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _socketArgs = new SocketAsyncEventArgs();
                    // AsyncConnectFinished runs when the connect completes; it stores the address,
                    // starts reading and raises OnConnectFinished.
                    _socketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(AsyncConnectFinished);
                    _socketArgs.RemoteEndPoint = remoteEndPoint;
                    _socketArgs.UserToken = _socket;

                    //attempt to connect; false means it completed at once and Completed will not fire
                    if (!_socket.ConnectAsync(_socketArgs))
                        AsyncConnectFinished(_socket, _socketArgs);

                    // Returns immediately, before the connection is established, so callers must
                    // wait for the connect-finished event or check IsConnected. The registry
                    // lookup uses CurrentAddress as it is at this moment, because the new address
                    // is assigned only in AsyncConnectFinished.
                    return AddInstance(this);
                }
                //Either the address or the port could not be determined to be of a valid format, the connection is canceled
            }
            catch (SocketException)
            {}
            // Reached for a malformed address or for a SocketException raised while starting the
            // connect.
            return null;
        }

        //Send function takes a message in format of a string and sends it across the telnet network. 
        public override bool Send(String message)
        {
            try
            {
                // A null message or a socket that was never created returns false; exceptions from
                // a closed socket are also turned into false.
                if (message != null && _socket != null)
                {
                    // The ASCII encoder turns characters above 127 into '?'.
                    byte[] dataBytes = Encoding.ASCII.GetBytes(message);

                    // Blocking send on the calling thread, unlike the asynchronous receive path.
                    _socket.Send(dataBytes);

                    return true;
                }
            }
            catch { }
            return false;
        }

        //Send function takes a message in format of Bytes and sends it across the telenet network.
        public override bool Send(byte[] OutboxBytes)
        {
            try
            {
                // An empty array returns false without touching the socket; a null array throws
                // inside the try and also yields false.
                if (OutboxBytes.Length > 0 && _socket != null)
                {
                    _socket.Send(OutboxBytes);
                    return true;
                }
            }
            catch { }
            return false;
        }

        //ClearBuffers function, clears the RX buffers from the current connection
        public override void ClearBuffers()
        {
            // Each queue is cleared separately, the same way Receiver fills them one at a time.
            // Text waiting for its delimiter is dropped too, so it cannot start the first message
            // of a later connection.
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
            // Only a connected socket is removed from the registry and closed; a socket that never
            // connected is left open here, but its address is still cleared.
            if (_socket != null)
            {
                if (_socket.Connected)
                {
                    //get the relavent information
                        IPEndPoint serverEndpoint = (IPEndPoint)_socket.RemoteEndPoint;
                    if (serverEndpoint != null)
                        RemoveInstance(serverEndpoint.Address + ":" + serverEndpoint.Port);

                    _socket.Close();
                }
                this.CurrentAddress = "";
            }
            // Buffers are emptied even when there was no socket, so Close also acts as a reset.
            ClearBuffers();
        }

        //Class Properties

        //Properties of the form getvar() provide the Connection specific information. These include the address of the current robot connected, a list of currently found robot addresses,
        //a property name used to used  distiguish variations of a robot like the 1300 from the 2333, Different firmware versions on the same/similar robot, etc...
        //The name of the connection protocol currently in use. The number of bytes still waiting to be processed in the current buffer so the user can take apporpriate action, and many others.

        public override bool ReadMessages(out String[] Msgs)
        {
            // Returns every queued message at once and also discards all buffered bytes, so the
            // byte view and the message view stay in step after a full read.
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
        /// Removes the oldest message and the same number of bytes from the front of InboxBytes;
        /// for example, reading "OK\r" drops three bytes. Queues that end up empty are replaced
        /// with fresh instances.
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
        /// Copies the queued messages without removing anything; returns null and false when the
        /// queue is empty.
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
        /// Counterpart of ReadMessages: returns every buffered byte and clears the message queue as
        /// well, so neither view keeps data the other has already handed out.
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
        /// <summary>
        /// Copy only; the queue keeps its contents.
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
                else
                    bytes = null;
            }
            return false;
        }
        /// <summary>
        /// Decodes all buffered bytes as ASCII before searching, so the search also covers a
        /// partial message that has no delimiter yet.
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
        /// <summary>
        /// The getter returns a copy, so changing the returned array does not affect splitting. The
        /// setter replaces the whole list, and an empty list means incoming text is never cut into
        /// messages.
        /// </summary>
        public override char[] MessageDelimiters { get { return EOMdelim.ToArray(); } set { EOMdelim.Clear(); foreach (Char val in value) EOMdelim.Add(val); } }
        public override bool SearchingForAddresses { get; set; }
        public override string CurrentAddress { get; set;}
        /// <summary>
        /// Before the first connect the socket is null; the resulting NullReferenceException is
        /// reported as not connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                try
                {
                    return _socket.Connected;
                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }
        }
        public override ConnectionType Type { get { return ConnectionType.Telnet; } }
        public override int ByteCount { get { lock (InboxLock) { return InboxBytes.Count; } } }
        public override int MessageCount { get { lock (InboxLock) { return InboxMessages.Count; } } }
        /// <summary>
        /// When no registry entry matches CurrentAddress, GetInstance returns a default instance
        /// whose count is 0.
        /// </summary>
        public override int AttachedDevices { get { return GetInstance(CurrentAddress).DevicesAttached; } }


        //Getters and setters
        private String DefaultAddress { get { return Properties.Settings.Default.LastIPAddress; } set { Properties.Settings.Default.LastIPAddress = value; Properties.Settings.Default.Save(); } }

        /// <summary>
        /// Looks up Con by its current address. When none matches, a new entry with count 1 holding
        /// Con is appended to the shared list.
        /// </summary>
        private Connection AddInstance(Connection Con)
        {

            ConnectionInstance ToAdd = GetInstance(Con.CurrentAddress);
            if (ToAdd.ConObject != null)
            {
                ToAdd.DevicesAttached++;
            }
            else
            {
                ToAdd.DevicesAttached = 1;
                ToAdd.ConObject = Con;
                OpenConnections.Add(ToAdd);
            }

            return Con;
        }
        /// <summary>
        /// Linear search by each entry's live CurrentAddress, so an entry is found under whatever
        /// address its connection holds now. No match gives default(ConnectionInstance) with a null
        /// ConObject, which AddInstance tests for.
        /// </summary>
        private ConnectionInstance GetInstance(string Address)
        {
            for (int i = 0; i < OpenConnections.Count; i++)
            {
                ConnectionInstance aCon = OpenConnections[i];
                if (aCon.ConObject.CurrentAddress == Address)
                    return aCon;
            }

            return default(ConnectionInstance);
        }
        /// <summary>
        /// List.Remove compares the struct by value, so when no entry matches, the default instance
        /// is not found in the list and nothing is removed.
        /// </summary>
        private void RemoveInstance(String Address)
        {
            if (GetInstance(Address).DevicesAttached > 1)
            {
                ConnectionInstance changedAddr = GetInstance(Address);
                changedAddr.DevicesAttached -= 1;
            }
            else
            {
                OpenConnections.Remove(GetInstance(Address));
            }
            return;
        }

        //TCPClient has connected, set the default address, start listening for data, and fire off user connection complete delegates
        private void AsyncConnectFinished(object sender, SocketAsyncEventArgs e)
        {
            // The handler runs for failed connects too. Only a connected socket gets an address
            // and a read loop, while OnConnectFinished fires in either case, so listeners must
            // check IsConnected.
            if (_socket.Connected)
            {
                IPEndPoint serverEndpoint = (IPEndPoint)e.RemoteEndPoint;
                this.DefaultAddress = this.CurrentAddress = serverEndpoint.Address + ":" + serverEndpoint.Port;

                //Wait and listen for the first data to come
                WaitForData(_socket);

            }
            OnConnectFinished(null);
        }

        //Wait for the data to begin coming async, or fire an error if the read fails and close the connection
        private void WaitForData(Socket Connection)
        {
            // Passes the socket as state so Receiver ends the read on the same socket that started
            // it.
            try
            {
                //Read async
                Connection.BeginReceive(DataBuffer, 0, DataBuffer.Length, SocketFlags.None, RxCallback, Connection);
            }
            catch (ObjectDisposedException)
            {
                //Remote Disconnection (my monitoring program or watch dog prog. may have killed it)
                this.Close();
            }
            catch (SocketException e)
            {
                throw e;
            }
        }

        //Async callback when the connection gets data from the model, this function accumulates the data into message strings delimited by any of the EOMdelim chars,
        //placing them in a queue
        private void Receiver(IAsyncResult asyn)
        {
            //cast back to the connection
             Socket Connection = (Socket)asyn.AsyncState;

            //Remote connection has disconnected or error occured
            bool RemoteDisconnect = false;

            // i stays 0 if EndReceive throws ObjectDisposedException, so neither branch below runs
            // and no further read is started.
            int i = 0;
            try
            {
                //end the async read for this buffer
                i = Connection.EndReceive(asyn);

                // Zero bytes from EndReceive means the remote side closed the connection in an
                // orderly way.
                if (i == 0)
                    RemoteDisconnect = true;
            }
            catch (SocketException)
            {
                RemoteDisconnect = true;
            }
            catch (ObjectDisposedException)
            {
                //loop back to connection, monitoring program/watch dog prog. has killed it
            }

            //We got some data
            if (i > 0)
            {
                //add all of the data to the two instant buffers, Bytes and Messages
                for (int x = 0; x < i; x++)
                {
                    // Each byte is enqueued under the lock because readers may be draining
                    // InboxBytes concurrently; OnBytesReceived fires once for every byte.
                    lock (InboxLock)
                    {
                        InboxBytes.Enqueue(DataBuffer[x]);
                    }
                    OnBytesReceived(null);
                }
                // Text is accumulated separately from InboxBytes so a message can span several
                // reads; for example, "HEL" followed by "LO\n" becomes the single message
                // "HELLO\n".
                Message += Encoding.ASCII.GetString(DataBuffer, 0, i);

                //check if we got an EOM char
                char[] endMessageChars = MessageDelimiters;
                // Trace for Message "OK\r\n": '\r' at x=2 matches, so "OK\r" is queued and Message
                // becomes "\n". The scan then restarts at x=0, where '\n' matches, "\n" is queued
                // as a second message, and Message is left empty.
                for (int x = 0; x < Message.Length; x++)
                {
                    for (int y = 0; y < endMessageChars.Length; y++)
                    {
                        // The emptiness check stops indexing once a removal has consumed all of
                        // Message while the inner loop is still running.
                        if (Message != "" && Message[x] == endMessageChars[y])
                        {
                            //Message[x] is equal to the EndofMessage character, dequeue message and start a new one.
                            String message = Message.Substring(0, x + 1);
                            lock (InboxLock)
                            {
                                InboxMessages.Enqueue(message);
                            }

                            OnMessageReceived(null);


                            // The delimiter stays at the end of the queued message, and everything
                            // up to it is cut from the accumulator.
                            Message = Message.Remove(0, x + 1);

                            // Scanning restarts at the front of the shortened string: the outer
                            // x++ takes -1 to 0.
                            x = -1;//reset x
                            break;
                        }
                    }
                }
                
                //wait for more data
                WaitForData(Connection);

            }
            else if (RemoteDisconnect)
            {
                // Close removes the registry entry, closes the socket and clears both queues, so
                // unread data is lost on a remote disconnect.
                this.Close();
            }

        }
    }
}
