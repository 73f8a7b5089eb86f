/*
 * STAND-IN for the 318 radar detector, a device that is not rebuilt here. It listens on 127.0.0.1 and
 * speaks the detector's serial protocol as ../shared/DETECTOR-PROTOCOL.md gives it, to one connection
 * at a time (stubs/InTheHand.Net carries the program's Bluetooth link here). It keeps its settings:
 * sets change them, defaults restore them and queries report them. It sends a heartbeat every 10 s
 * while HBP=10; three lone '!' put its Bluetooth module in AT mode, where the module's name is read
 * and written; it reboots, and takes a firmware load after an erase. It detects nothing itself: Send
 * passes unsolicited messages, such as targets and output states, to the connected program.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Detector318
{
    public sealed class StandInDetector : IDisposable
    {
        /// <summary>
        /// The ten descending echo powers (dB) of the unit's sensitivity steps.
        /// </summary>
        private const string Sensitivities = "-40,-45,-50,-55,-60,-65,-70,-75,-80,-85";

        private static readonly string[] Restorable = { "DIR", "LED", "ANGLE", "SU", "OPTO1", "OPTO2" };

        private static readonly Regex OptoForm = new Regex(@"^(OFF|CONGESTION|HEARTBEAT,\d+,\d+|FAULT,\d+|DETECTION,[ARBN],[0-9.]+,\d+,\d+,[0-9.]+,[0-9.]+,\d+(,\d+)?)$");

        /// <summary>
        /// The values each setting may be set to; any other set is refused with #ERR.
        /// </summary>
        private static readonly Dictionary<string, Regex> SetForms = new Dictionary<string, Regex>
        {
            { "DIR", new Regex("^[ARB]$") },
            { "LED", new Regex("^(ON|OFF|DETECT)$") },
            { "ANGLE", new Regex("^([0-9]|[12][0-9]|30)$") },
            { "SU", new Regex("^[MK]$") },
            { "OPTO1", OptoForm },
            { "OPTO2", OptoForm },
            { "TEXT", new Regex("^.*$") },
            { "CHAN", new Regex("^[12]$") },
            { "QUIET", new Regex("^[01]$") },
            { "HBP", new Regex("^(10|0)$") },
        };

        private readonly object Sync = new object();
        private readonly TcpListener Listener;
        private readonly bool Lite;
        private readonly string Firmware;
        private readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        private string ModuleName;
        private bool Boot;
        private bool Quiet;
        private bool AtMode;
        /// <summary>
        /// True from an erase until the new application is loaded: lines are then firmware.
        /// </summary>
        private bool Loading;
        private int FirmwareLines;
        private Timer Heartbeat;
        private NetworkStream Link;

        /// <param name="port">0 takes a free port.</param>
        /// <param name="lite">A Lite unit (one zone up to 70 m) rather than a Full one.</param>
        /// <param name="firmware">Its firmware version, e.g. MI-151-2; issue 2 on takes a minimum sensitivity.</param>
        /// <param name="boot">Whether it starts in its boot loader, with no application.</param>
        /// <param name="moduleName">Its Bluetooth module's name.</param>
        public StandInDetector(int port, bool lite, string firmware, bool boot, string moduleName)
        {
            Lite = lite;
            Firmware = firmware;
            Boot = boot;
            ModuleName = moduleName;
            foreach (string key in Restorable)
                Settings[key] = Default(key);
            Settings["TEXT"] = "";
            Settings["CHAN"] = "1";
            Listener = new TcpListener(IPAddress.Loopback, port);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        /// <summary>
        /// A setting as the unit holds it, as a query reports it, e.g. this["OPTO1"].
        /// </summary>
        public string this[string key]
        {
            get { lock (Sync) return Settings[key]; }
        }

        /// <summary>
        /// Sends an unsolicited message (STX + line + CR) to the connected program, e.g. a target
        /// "02,1,0,0,A,45.0,K,35.0,-62.5" or output 1 on "OS,1,1". Targets go only while not quiet.
        /// </summary>
        public void Send(string line)
        {
            lock (Sync)
            {
                if (!(Quiet && line.StartsWith("02")))
                    Write("\u0002" + line);
            }
        }

        public void Dispose()
        {
            Listener.Stop();
            lock (Sync)
            {
                Beat(false);
                if (Link != null)
                    Link.Close();
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = Listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    // Stopped by Dispose.
                    return;
                }
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    lock (Sync)
                    {
                        Link = stream;
                        AtMode = false;
                    }
                    string pending = "";
                    byte[] buffer = new byte[4096];
                    try
                    {
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            pending = Take(pending + Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                    }
                    lock (Sync)
                        Link = null;
                }
            }
        }

        /// <summary>
        /// Handles each line ended by a CR and returns the rest; three lone '!' enter AT mode.
        /// </summary>
        private string Take(string pending)
        {
            int end;
            while ((end = pending.IndexOf('\r')) >= 0)
            {
                Handle(pending.Substring(0, end).Trim('\n'));
                pending = pending.Substring(end + 1);
            }
            if (pending != "!!!")
                return pending;
            lock (Sync)
                AtMode = true;
            return "";
        }

        private void Handle(string line)
        {
            lock (Sync)
            {
                if (line.Length == 0)
                    return;
                if (AtMode)
                {
                    Write(AtReply(line));
                    return;
                }
                if (Loading && line != "*LOADAPP!")
                {
                    FirmwareLines++;
                    return;
                }
                Match command = Regex.Match(line, @"^\*([A-Z]+[0-9]*)([?=^!])(.*)$");
                string key = command.Groups[1].Value;
                switch (command.Success ? command.Groups[2].Value : "")
                {
                    case "?": Write(Query(key)); break;
                    case "=": Write(Set(key, command.Groups[3].Value)); break;
                    case "^": Write(Restore(key)); break;
                    case "!": Act(key); break;
                    default: Write("#ERR"); break;
                }
            }
        }

        private string Query(string key)
        {
            string value;
            if (key == "VER")
                return "#VER?318-00-00" + (Lite ? 1 : 2) + " " + (Boot ? "BOOT" : "APP") + " " + Firmware;
            if (key == "SENS")
                return "#SENS?" + Sensitivities;
            if (key == "TEXT")
                return "#TEXT?" + (Settings["TEXT"].Length == 0 ? "EMPTY" : Settings["TEXT"]);
            return Settings.TryGetValue(key, out value) ? "#" + key + "?" + value : "#ERR";
        }

        private string Set(string key, string value)
        {
            Regex form;
            if (!SetForms.TryGetValue(key, out form) || !form.IsMatch(value))
                return "#ERR";
            if (key == "QUIET")
                Quiet = value == "1";
            else if (key == "HBP")
                Beat(value == "10");
            else
                Settings[key] = value;
            return "#" + key + "=" + value;
        }

        private string Restore(string key)
        {
            if (!Restorable.Contains(key))
                return "#ERR";
            Settings[key] = Default(key);
            return "#" + key + "^";
        }

        private void Act(string key)
        {
            switch (key)
            {
                case "REBOOT":
                    // A restart forgets the link's modes; the settings are kept.
                    Quiet = false;
                    Loading = false;
                    Beat(false);
                    Banner();
                    break;
                case "ERASEFLASH":
                    Boot = true;
                    Loading = true;
                    FirmwareLines = 0;
                    Write("#ERASEFLASH!OK");
                    break;
                case "LOADAPP":
                    if (Loading && FirmwareLines > 0)
                    {
                        Loading = false;
                        Boot = false;
                        Banner();
                    }
                    else
                        Write("#ERR");
                    break;
                default:
                    Write("#ERR");
                    break;
            }
        }

        private string AtReply(string line)
        {
            Match name = Regex.Match(line, "^AT\\+BT[NF]=\"(.*)\"$");
            if (line == "AT" || line == "AT&W")
                return "OK";
            if (line == "AT+BTN?")
                return "\"" + ModuleName + "\"";
            if (name.Success)
            {
                ModuleName = name.Groups[1].Value;
                return "OK";
            }
            if (line != "ATO")
                return "ERROR";
            AtMode = false;
            return "CONNECT";
        }

        /// <summary>
        /// The line the unit writes a moment after it starts.
        /// </summary>
        private void Banner()
        {
            Task.Delay(500).ContinueWith(t => { lock (Sync) Write("318 DSP Software version " + Firmware); });
        }

        private void Beat(bool on)
        {
            if (Heartbeat != null)
                Heartbeat.Dispose();
            Heartbeat = on ? new Timer(s => Send("HB,10"), null, 10000, 10000) : null;
        }

        /// <summary>
        /// The factory setting of one of the restorable settings.
        /// </summary>
        private string Default(string key)
        {
            switch (key)
            {
                case "DIR": return "B";
                case "LED": return "ON";
                case "ANGLE": return "0";
                case "SU": return "K";
                case "OPTO1": return Lite ? Detection(30, 50) : Detection(100, 140);
                default: return Lite ? "OFF" : Detection(20, 60);
            }
        }

        /// <summary>
        /// Vehicle detection both ways from low to high metres, held 1 s, for 5 to 200 kph at
        /// sensitivity 5, and from issue 2 on no lower than sensitivity 1.
        /// </summary>
        private string Detection(int low, int high)
        {
            int issue;
            bool minimum = int.TryParse(Firmware.Substring(Firmware.LastIndexOf('-') + 1), out issue) && issue >= 2;
            return string.Format(CultureInfo.InvariantCulture, "DETECTION,B,1,{0},{1},5,200,5", low, high) + (minimum ? ",1" : "");
        }

        /// <summary>
        /// Sends a reply line to the connected program, if there is one; callers hold Sync.
        /// </summary>
        private void Write(string line)
        {
            if (Link == null)
                return;
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r");
            try
            {
                Link.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }
    }
}
