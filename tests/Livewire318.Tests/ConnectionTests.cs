using System.IO;
using System.Net.Sockets;
using ComsLibrary;
using Xunit;

namespace Livewire318.Tests
{
    /// <summary>
    /// Each link is ended from the far side, and closed here only once its receive thread has seen
    /// that: closing it while that thread is still handling data races with the thread.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void BluetoothSearchFindsTheDeviceThenConnectsSendsAndReceivesWholeMessages()
        {
            TcpListener device = Links.Listen();
            // The address is 0x001BB0000000 plus the port as twelve hex digits, so port 50000
            // (0xC350) gives 001BB000C350.
            string address = Links.AddBluetoothDevice("WELNONEX-318-7001", device.Port());
            ConnectionBluetooth bluetooth = new ConnectionBluetooth();
            string foundName = null;
            bool searchEnded = false;
            // The discovered list can hold devices that other tests added to the same variable, so
            // only this address is looked up.
            bluetooth.SearchDiscovery += (s, e) => { if (bluetooth.Addresses.ContainsKey(address)) foundName = bluetooth.Addresses[address]; };
            bluetooth.SearchComplete += (s, e) => searchEnded = true;

            Assert.True(bluetooth.BeginSearchForAddresses());
            Assert.True(bluetooth.SearchingForAddresses);
            Assert.True(Links.WaitFor(() => foundName != null, 30000));
            Assert.Equal("WELNONEX-318-7001", foundName);
            bluetooth.EndSearchForAddresses();
            // Checked with no wait, so SearchComplete has been raised by the time
            // EndSearchForAddresses returns.
            Assert.True(searchEnded);

            bool finished = false;
            bluetooth.ConnectFinished += (s, e) => finished = true;
            // On success BeginConnect returns the connection itself, while a refused address gives
            // null.
            Assert.Same(bluetooth, bluetooth.BeginConnect(address));
            using (TcpClient far = device.AcceptTcpClient())
            {
                Assert.True(Links.WaitFor(() => finished));
                Assert.True(bluetooth.IsConnected);
                Assert.True(bluetooth.Send("*VER?\r"));
                Assert.Equal("*VER?\r", Links.ReadUntil(far.GetStream(), "\r"));

                Links.Write(far.GetStream(), "#VER?318-00-002 A");
                // The first write has no delimiter, so its text waits and the second write's bytes
                // extend it: the first message is both writes joined up to the CR.
                Links.Write(far.GetStream(), "PP MI-151-2\r#SU?K\r");
                Assert.True(Links.WaitFor(() => bluetooth.MessageCount == 2));
                string[] messages;
                Assert.True(bluetooth.ReadMessages(out messages));
                Assert.Equal(new[] { "#VER?318-00-002 APP MI-151-2\r", "#SU?K\r" }, messages);
            }
            // Leaving the using block closes the far socket, and the connection sees that end and
            // turns IsConnected false.
            Assert.True(Links.WaitFor(() => !bluetooth.IsConnected));
            bluetooth.Close();
        }

        [Fact]
        public void TelnetConnectsToIpAndPortSendsAndReceives()
        {
            TcpListener device = Links.Listen();
            ConnectionTelnet telnet = new ConnectionTelnet();
            bool finished = false;
            telnet.ConnectFinished += (s, e) => finished = true;

            // An address with no port, and one naming a host rather than an IP, both give null.
            Assert.Null(telnet.BeginConnect("127.0.0.1"));
            Assert.Null(telnet.BeginConnect("localhost:" + device.Port()));
            Assert.Same(telnet, telnet.BeginConnect("127.0.0.1:" + device.Port()));
            using (TcpClient far = device.AcceptTcpClient())
            {
                Assert.True(Links.WaitFor(() => finished && telnet.IsConnected));
                Assert.Equal("127.0.0.1:" + device.Port(), telnet.CurrentAddress);
                // Searching twice in a row must not fail, and the addresses then list the current
                // one as a key.
                telnet.BeginSearchForAddresses();
                telnet.BeginSearchForAddresses();
                Assert.Contains(telnet.CurrentAddress, telnet.Addresses.Keys);

                Assert.True(telnet.Send("*SU?\r"));
                Assert.Equal("*SU?\r", Links.ReadUntil(far.GetStream(), "\r"));

                // The bytes of a message's start are read before its end arrives, so the message
                // is longer than the bytes left for it.
                Links.Write(far.GetStream(), "#SU?");
                // ByteCount counts raw bytes received, with no delimiter needed.
                Assert.True(Links.WaitFor(() => telnet.ByteCount == 4));
                byte[] start;
                Assert.True(telnet.ReadBytes(out start));
                Links.Write(far.GetStream(), "K\r");
                string message = null;
                // ReadMessage returns false until a whole message is buffered, so it serves as the
                // wait condition. Taking the start with ReadBytes left the message text whole.
                Assert.True(Links.WaitFor(() => telnet.ReadMessage(out message)));
                Assert.Equal("#SU?K\r", message);
            }
            Assert.True(Links.WaitFor(() => !telnet.IsConnected));
            telnet.Close();
        }

        [Fact]
        public void EachDelimiterEndsAMessageEvenRightAfterAnotherTextWithoutOneWaitsAndAClearDropsIt()
        {
            // The same message rules are checked for telnet and Bluetooth through the shared
            // Connection type, each with its own listener.
            foreach (Connection connection in new Connection[] { new ConnectionTelnet(), new ConnectionBluetooth() })
            {
                TcpListener device = Links.Listen();
                string address = connection is ConnectionTelnet
                    ? "127.0.0.1:" + device.Port()
                    : Links.AddBluetoothDevice("WELNONEX-318-7002", device.Port());
                connection.BeginConnect(address);
                using (TcpClient far = device.AcceptTcpClient())
                {
                    Assert.True(Links.WaitFor(() => connection.IsConnected));
                    // Traced: OK\r ends at the CR, and the LF right after is a message of its own.
                    // Then come A\n, a lone \n and B\r, giving five, while C waits; D\r later
                    // completes CD\r as the sixth.
                    Links.Write(far.GetStream(), "OK\r\nA\n\nB\rC");
                    Assert.True(Links.WaitFor(() => connection.MessageCount == 5));
                    Links.Write(far.GetStream(), "D\r");
                    Assert.True(Links.WaitFor(() => connection.MessageCount == 6));
                    string[] messages;
                    connection.ReadMessages(out messages);
                    Assert.Equal(new[] { "OK\r", "\n", "A\n", "\n", "B\r", "CD\r" }, messages);

                    // Clearing the buffers also drops text still waiting for its delimiter.
                    Links.Write(far.GetStream(), "E");
                    // Waiting for the one byte makes sure E has arrived before the clear, so the
                    // clear, not timing, is what drops it.
                    Assert.True(Links.WaitFor(() => connection.ByteCount == 1));
                    connection.ClearBuffers();
                    Links.Write(far.GetStream(), "F\r");
                    // Only one message follows: F\r, without the dropped E.
                    Assert.True(Links.WaitFor(() => connection.MessageCount == 1));
                    connection.ReadMessages(out messages);
                    Assert.Equal(new[] { "F\r" }, messages);
                }
                Assert.True(Links.WaitFor(() => !connection.IsConnected));
                connection.Close();
            }
        }

        [Fact]
        public void SerialPortThatDoesNotOpenIsAFailedConnect()
        {
            ConnectionSerialCable serial = new ConnectionSerialCable();

            // A path in the temp folder that is no serial port: BeginConnect gives null and the
            // link stays down.
            Assert.Null(serial.BeginConnect(Path.Combine(Path.GetTempPath(), "no-such-serial-port")));
            Assert.False(serial.IsConnected);
        }
    }
}
